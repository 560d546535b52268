/*
 * Holds the CMP (BeiDou) measurements of one satellite in CmpObsev and gathers the satellites of
 * one epoch in CmpOneObserv. Both types serialize by hand through ISerializable: GetObjectData
 * writes each field under a fixed string key and the deserializing constructor reads the same keys
 * back, so a key renamed on one side only breaks reading. In CmpObsev the PRN and base observables
 * are required keys. The lock times, channels, correction addends and the _3 group are read inside
 * one try block, so data stored without them still loads with defaults in their place.
 */
using System;
using System.Runtime.Serialization;

namespace GPSData
{
    /// <summary>
    /// 一颗CMP卫星观测值
    /// </summary>
    [Serializable]
    public class CmpObsev : ISerializable
    {
        /// <summary>
        /// 卫星的PRN号
        /// </summary>
        public Int16 Prn;
        /// <summary>
        /// L1载波观测值
        /// </summary>
        public double L1;
        /// <summary>
        /// L2载波观测值
        /// </summary>
        public double L2;
        /// <summary>
        /// L5载波观测值
        /// </summary>
        public double L5;
        /// <summary>
        /// L1伪距观测值
        /// </summary>
        public double C1;
        /// <summary>
        /// P1伪距观测值
        /// </summary>
        public double P1;
        /// <summary>
        /// C2伪距观测值
        /// </summary>
        public double C2;
        /// <summary>
        /// P2伪距观测值
        /// </summary>
        public double P2;
        /// <summary>
        /// P5伪距观测值
        /// </summary>
        public double P5;
        /// <summary>
        /// L1多普勒频率
        /// </summary>
        public double D1;
        /// <summary>
        /// L2多普勒频率
        /// </summary>
        public double D2;
        /// <summary>
        /// L5多普勒频率
        /// </summary>
        public double D5;
        /// <summary>
        /// L1信号强度
        /// </summary>
        public double S1;
        /// <summary>
        /// L2信号强度
        /// </summary>
        public double S2;
        /// <summary>
        /// L5信号强度
        /// </summary>
        public double S5;

        /// <summary>
        /// Per-band channel tags. Only the parameterless constructor sets them to Channel.UnKnown,
        /// so a deserialized object whose data lacks the ch keys holds the enum's default value
        /// instead.
        /// </summary>
        public Channel Ch1;
        public Channel Ch1A;
        public Channel Ch2;
        public Channel Ch2A;
        public Channel Ch5;
        public Channel Ch5A;

        #region 一下出现的变量是不可断周周跳改正之后有用
        /// <summary>
        /// L1经周跳改正附加值
        /// </summary>
        public double L1A;
        /// <summary>
        /// L2经周跳改正附加值
        /// </summary>
        public double L2A;
        /// <summary>
        /// L5经周跳改正附加值
        /// </summary>
        public double L5A;
        /// <summary>
        /// C2经周跳改正附加值
        /// </summary>
        public double C2A;
        /// <summary>
        /// P5经周跳改正附加值
        /// </summary>
        public double P5A;
        /// <summary>
        /// S1经周跳改正附加值
        /// </summary>
        public double S1A;
        /// <summary>
        /// S2经周跳改正附加值
        /// </summary>
        public double S2A;
        /// <summary>
        /// S5经周跳改正附加值
        /// </summary>
        public double S5A;
        /// <summary>
        /// D1经周跳改正附加值
        /// </summary>
        public double D1A;
        /// <summary>
        /// D2经周跳改正附加值
        /// </summary>
        public double D2A;
        /// <summary>
        /// D5经周跳改正附加值
        /// </summary>
        public double D5A;
        #endregion

        /// <summary>
        /// A further set of band 1 and band 5 values with its own channels and lock times. It is
        /// serialized under the same names with the _3 suffix and is read last in the deserializing
        /// constructor, so it is lost whenever any earlier optional key is missing.
        /// </summary>
        public double C1_3;
        public double C5_3;
        public double L1_3;
        public double L5_3;
        public double D1_3;
        public double D5_3;
        public double S1_3;
        public double S5_3;
        public Channel Ch1_3;
        public Channel Ch5_3;

        /// <summary>
        /// L1失锁标志,[-1 无失锁信息] [0 无失锁] [1 第一次失锁] [大于1 前后观测历元的时间差]
        /// </summary>
        public Int32 Locktime1 = -1;
        /// <summary>
        /// L2失锁标志,[-1 无失锁信息] [0 无失锁] [1 第一次失锁] [大于1 前后观测历元的时间差]
        /// </summary>
        public Int32 Locktime2 = -1;
        /// <summary>
        /// L5失锁标志,[-1 无失锁信息] [0 无失锁] [1 第一次失锁] [大于1 前后观测历元的时间差]
        /// </summary>
        public Int32 Locktime5 = -1;

        /// <summary>
        /// Starts at -1 like Locktime1, both from this initializer and from the constructors that
        /// run it.
        /// </summary>
        public Int32 Locktime1_3 = -1;

        public Int32 Locktime5_3 = -1;

        /// <summary>
        /// 构造函数
        /// </summary>
        public CmpObsev()
        {
            // Reassigns the lock times already set by their initializers and sets every Channel
            // field, including the two _3 ones, to UnKnown. Field initializers also run before the
            // deserializing constructor, but these Channel assignments do not.
            this.Locktime1 = -1; this.Locktime2 = -1; this.Locktime5 = -1;
            Ch1 = Channel.UnKnown;
            Ch1A = Channel.UnKnown;
            Ch2 = Channel.UnKnown;
            Ch2A = Channel.UnKnown;
            Ch5 = Channel.UnKnown;
            Ch5A = Channel.UnKnown;
            Locktime1_3 = -1; Locktime5_3 = -1;
            Ch1_3 = Channel.UnKnown;
            Ch5_3 = Channel.UnKnown;
        }
        #region ISerializable 成员
        //反序列化构造函数
        public CmpObsev(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // Prn and the thirteen base observables are read outside the try block, so a missing
            // key here throws out of the constructor and no object is built.
            this.Prn = info.GetInt16("Prn");
            this.L1 = info.GetDouble("L1");
            this.L2 = info.GetDouble("L2");
            this.L5 = info.GetDouble("L5");
            this.C1 = info.GetDouble("C1");
            this.P1 = info.GetDouble("P1");
            this.P2 = info.GetDouble("P2");
            this.P5 = info.GetDouble("P5");
            this.D1 = info.GetDouble("D1");
            this.D2 = info.GetDouble("D2");
            this.D5 = info.GetDouble("D5");
            this.S1 = info.GetDouble("S1");
            this.S2 = info.GetDouble("S2");
            this.S5 = info.GetDouble("S5");
            // From here on every key is optional. A missing key throws, the empty catch swallows
            // the exception, and every field after that key keeps its default: doubles 0, lock
            // times -1 from their initializers, channels the enum default. The order of these
            // reads therefore decides which fields survive partial data.
            try
            {
                // The keys here are lower-case (locktime1, ch1) while the fields are capitalised.
                // They must stay character-for-character identical to the strings in
                // GetObjectData.
                this.Locktime1 = info.GetInt32("locktime1");
                this.Locktime2 = info.GetInt32("locktime2");
                this.Locktime5 = info.GetInt32("locktime5");
                this.Ch1 = (Channel)info.GetValue("ch1", typeof(Channel));
                this.Ch1A = (Channel)info.GetValue("ch1A", typeof(Channel));
                this.Ch2 = (Channel)info.GetValue("ch2", typeof(Channel));
                this.Ch2A = (Channel)info.GetValue("ch2A", typeof(Channel));
                this.Ch5 = (Channel)info.GetValue("ch5", typeof(Channel));
                this.Ch5A = (Channel)info.GetValue("ch5A", typeof(Channel));
                this.L1A = info.GetDouble("L1A");
                this.L2A = info.GetDouble("L2A");
                this.L5A = info.GetDouble("L5A");
                this.C2A = info.GetDouble("C2A");
                this.P5A = info.GetDouble("P5A");
                this.S1A = info.GetDouble("S1A");
                this.S2A = info.GetDouble("S2A");
                this.S5A = info.GetDouble("S5A");
                this.D1A = info.GetDouble("D1A");
                this.D2A = info.GetDouble("D2A");
                this.D5A = info.GetDouble("D5A");
                this.C1_3 = info.GetDouble("C1_3");
                this.C5_3= info.GetDouble("C5_3");
                this.L1_3= info.GetDouble("L1_3");
                this.L5_3 = info.GetDouble("L5_3");
                this.D1_3 = info.GetDouble("D1_3");
                this.D5_3 = info.GetDouble("D5_3");
                this.S1_3 = info.GetDouble("S1_3");
                this.S5_3 = info.GetDouble("S5_3");
                this.Locktime1_3=info.GetInt32("locktime1_3");
                this.Locktime5_3=info.GetInt32("locktime5_3");
                this.Ch1_3 = (Channel)info.GetValue("ch1_3", typeof(Channel));
                this.Ch5_3 = (Channel)info.GetValue("ch5_3", typeof(Channel));
            }
            catch (Exception)
            {
            }
        }
        //序列化方法
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // Writes exactly the key set the deserializing constructor reads, optional groups
            // included, so data written here supplies every key that the try block looks for.
            info.AddValue("Prn", Prn);
            info.AddValue("L1", L1);
            info.AddValue("L2", L2);
            info.AddValue("L5", L5);
            info.AddValue("C1", C1);
            info.AddValue("P1", P1);
            info.AddValue("P2", P2);
            info.AddValue("P5", P5);
            info.AddValue("D1", D1);
            info.AddValue("D2", D2);
            info.AddValue("D5", D5);
            info.AddValue("S1", S1);
            info.AddValue("S2", S2);
            info.AddValue("S5", S5);
            info.AddValue("locktime1", Locktime1);
            info.AddValue("locktime2", Locktime2);
            info.AddValue("locktime5", Locktime5);
            info.AddValue("ch1", this.Ch1);
            info.AddValue("ch1A", this.Ch1A);
            info.AddValue("ch2", this.Ch2);
            info.AddValue("ch2A", this.Ch2A);
            info.AddValue("ch5", this.Ch5);
            info.AddValue("ch5A", this.Ch5A);
            info.AddValue("L1A", L1A);
            info.AddValue("L2A", L2A);
            info.AddValue("L5A", L5A);
            info.AddValue("C2A", C2A);
            info.AddValue("P5A", P5A);
            info.AddValue("S1A", S1A);
            info.AddValue("S2A", S2A);
            info.AddValue("S5A", S5A);
            info.AddValue("D1A", D1A);
            info.AddValue("D2A", D2A);
            info.AddValue("D5A", D5A);
            info.AddValue("C1_3", this.C1_3);
            info.AddValue("C5_3", this.C5_3);
            info.AddValue("L1_3", this.L1_3);
            info.AddValue("L5_3", this.L5_3);
            info.AddValue("D1_3", this.D1_3);
            info.AddValue("D5_3", this.D5_3);
            info.AddValue("S1_3", this.S1_3);
            info.AddValue("S5_3", this.S5_3);
            info.AddValue("locktime1_3", this.Locktime1_3);
            info.AddValue("locktime5_3", this.Locktime5_3);
            info.AddValue("ch1_3", this.Ch1_3);
            info.AddValue("ch5_3", this.Ch5_3);
        }
        #endregion
    }

    /// <summary>
    /// 一个历元的Cmp观测值(各颗星)
    /// </summary>
    [Serializable]
    public class CmpOneObserv : ISerializable
    {
        /// <summary>
        /// 历元时间
        /// </summary>
        public GPStime Gpstime;
        /// <summary>
        /// 各颗星的观测值
        /// </summary>
        public CmpObsev[] CmpObsevN;
        /// <summary>
        /// 观测星的颗数
        /// </summary>
        public int obsnum;

        /// <summary>
        /// CmpOneObserv的构造函数
        /// </summary>
        public CmpOneObserv()
        {
            // Starts with an empty array rather than null, and a zero count. Nothing shown keeps
            // obsnum equal to CmpObsevN.Length, so code that fills the array must update both.
            Gpstime = new GPStime(); CmpObsevN = new CmpObsev[0]; obsnum = 0;
        }
        #region ISerializable 成员
        //反序列化构造函数
        public CmpOneObserv(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // All three keys are required, with no fallback. The array is restored by the
            // formatter, and each element goes through CmpObsev's own deserializing constructor.
            Gpstime = (GPStime)info.GetValue("Gpstime", typeof(GPStime));
            CmpObsevN = (CmpObsev[])info.GetValue("CmpObsevN", typeof(CmpObsev[]));
            obsnum = info.GetInt32("obsnum");
        }
        //序列化方法
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Gpstime", Gpstime);
            info.AddValue("CmpObsevN", CmpObsevN);
            info.AddValue("obsnum", obsnum);
        }
        #endregion
    }
}

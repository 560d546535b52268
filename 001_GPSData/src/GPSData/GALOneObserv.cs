/*
 * Defines two serializable containers. GALObsev holds one satellite's carrier, pseudorange,
 * Doppler and signal-power values on bands 1, 5, 7, 8 and 6, with a channel tag and lock-time
 * counter per band. GALOneObserv groups an array of them under one epoch time. When a GALOneObserv
 * is serialized, each GALObsev element goes through its own GetObjectData and serialization
 * constructor. The band-6 entries are optional on read, and the lock-time counters are not
 * serialized at all.
 */
using System;
using System.Runtime.Serialization;
namespace GPSData
{
    /// <summary>
    /// 存观测数据的一组，用于RTK时上传数据
    /// </summary>
    [Serializable()]
    public class GALObsev : ISerializable
    {
        /// <summary>
        /// Field initializers like this one, the -1 lock times and the UnKnown channels also run
        /// before the serialization constructor, so any value that constructor does not read keeps
        /// these defaults.
        /// </summary>
        public short Prn = 0;

        public double L1;//L1载波

        public double L5;//L5载波
        public double L7;//L7载波
        public double L8;//L8载波
        public double L6;//L6载波
        public double C1;//L1伪距

        public double C5;//L5伪距
        public double C7;
        public double C8;
        public double C6;
        public double S1;  //L1载波上信号功率

        public double S5; //L5载波上信号功率
        public double S7;
        public double S8;
        public double S6;
        public double D1;//L1多普勒
        public double D5;//L5多普勒
        public double D7;
        public double D8;
        public double D6;
        public Channel Ch1 = Channel.UnKnown;
        public Channel Ch5 = Channel.UnKnown, Ch7 = Channel.UnKnown, Ch8 = Channel.UnKnown, Ch6 = Channel.UnKnown;

        /// <summary>
        /// -1 is the starting value of every lock-time counter. GetObjectData writes no Locktime
        /// field, so a deserialized GALObsev has all five at -1.
        /// </summary>
        public int Locktime1 = -1;  //L1的锁定时间计数器

        public int Locktime5 = -1;
        public int Locktime7 = -1;
        public int Locktime8 = -1;
        public int Locktime6 = -1;

        /// <summary>
        /// Repeats the field initializers; the explicit assignments produce the same -1 and UnKnown
        /// values.
        /// </summary>
        public GALObsev()
        {
            Locktime1 = -1;

            Locktime5 = -1;
            Locktime7 = -1;
            Locktime8 = -1;
            Locktime6 = -1;
            Ch1 = Channel.UnKnown;
            Ch5 = Channel.UnKnown;
            Ch7 = Channel.UnKnown;
            Ch8 = Channel.UnKnown;
            Ch6 = Channel.UnKnown;
        }
        public GALObsev(SerializationInfo info, StreamingContext context)
        {
            Prn = info.GetInt16("Prn");
            L1 = info.GetDouble("L1");

            L5 = info.GetDouble("L5");
            L7 = info.GetDouble("L7");
            L8 = info.GetDouble("L8");

            C1 = info.GetDouble("C1");

            C5 = info.GetDouble("C5");
            C7 = info.GetDouble("C7");
            C8 = info.GetDouble("C8");

            D1 = info.GetDouble("D1");
            D5 = info.GetDouble("D5");
            D7 = info.GetDouble("D7");
            D8 = info.GetDouble("D8");
            S1 = info.GetDouble("S1");
            S5 = info.GetDouble("S5");
            S7 = info.GetDouble("S7");
            S8 = info.GetDouble("S8");
            // Channel keys are spelled with a lower-case ch here and in GetObjectData; the two
            // spellings must stay identical or the Get call throws.
            Ch1 = (Channel)info.GetValue("ch1", typeof(Channel));
            Ch5 = (Channel)info.GetValue("ch5", typeof(Channel));
            Ch7 = (Channel)info.GetValue("ch7", typeof(Channel));
            Ch8 = (Channel)info.GetValue("ch8", typeof(Channel));
            // The band-6 values are read in one try block so that a payload without them still
            // loads. The block stops at the first absent key: if L6 exists but C6 does not, C6, S6
            // and D6 stay 0 and Ch6 stays UnKnown.
            try
            {
                L6 = info.GetDouble("L6");
                C6 = info.GetDouble("C6");
                S6 = info.GetDouble("S6");
                D6 = info.GetDouble("D6");
                Ch6 = (Channel)info.GetValue("ch6", typeof(Channel));
            }
            catch (Exception ex)
            {
            }
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Prn", Prn);        //添加卫星的编号信息
            info.AddValue("L1", L1);    //L1载波
            info.AddValue("L5", L5);
            info.AddValue("L7", L7);
            info.AddValue("L8", L8);

            info.AddValue("C1", C1);    //L1伪距
            info.AddValue("C5", C5);
            info.AddValue("C7", C7);
            info.AddValue("C8", C8);

            info.AddValue("D1", D1);    //L1多普勒
            info.AddValue("D5", D5);
            info.AddValue("D7", D7);
            info.AddValue("D8", D8);

            info.AddValue("S1", S1);    //L1载波上信号功率

            info.AddValue("S5", S5);
            info.AddValue("S7", S7);
            info.AddValue("S8", S8);

            info.AddValue("ch1", Ch1);
            info.AddValue("ch5", Ch5);
            info.AddValue("ch7", Ch7);
            info.AddValue("ch8", Ch8);

            info.AddValue("L6", L6);
            info.AddValue("C6", C6);
            info.AddValue("D6", D6);
            info.AddValue("S6", S6);
            info.AddValue("ch6", Ch6);
        }
    }
    /// <summary>
    /// 存储伽利略卫星某个历元时刻的观测数据
    /// </summary>
    [Serializable()]
    public class GALOneObserv : ISerializable
    {
        public GPStime Gpstime;//历元时刻
        /// <summary>
        /// The default constructor makes this an empty array rather than null; after
        /// deserialization it is whatever array was stored.
        /// </summary>
        public GALObsev[] GALObsevN;//观测数组
        /// <summary>
        /// obsnum is stored and restored separately from GALObsevN, and nothing in this class keeps
        /// it equal to GALObsevN.Length.
        /// </summary>
        public int obsnum;
        /// <summary>
        /// 数据类的初始化
        /// </summary>
        public GALOneObserv()
        {
            Gpstime = new GPStime();
            GALObsevN = new GALObsev[0];
            obsnum = 0;
        }
        /// <summary>
        /// 从序列化信息对象中恢复类的成员
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public GALOneObserv(SerializationInfo info, StreamingContext context)
        {
            Gpstime = (GPStime)info.GetValue("Gpstime", typeof(GPStime));
            // The array is stored under the key CmpObsevN, which must match the key written in
            // GetObjectData below.
            GALObsevN = (GALObsev[])info.GetValue("CmpObsevN", typeof(GALObsev[]));
            obsnum = info.GetInt32("obsnum");

        }
        /// <summary>
        /// 将类的成员存储到序列化信息对象中，并且提供给格式化器
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Gpstime", Gpstime);
            info.AddValue("CmpObsevN", GALObsevN);
            info.AddValue("obsnum", obsnum);

        }
    }
}

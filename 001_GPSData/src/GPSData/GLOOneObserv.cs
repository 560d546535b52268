/*
 * Defines GlonassObsev and GloOneObserv. GlonassObsev holds one satellite's observations on bands
 * 1, 2 and 5, plus a second, A-suffixed set of carrier, code, power and Doppler values and channel
 * tags. GloOneObserv groups an array of them with an epoch time stored as a plain double. Both
 * serialize through ISerializable using explicit keys. In GlonassObsev the prn, channel, carrier,
 * code, Doppler and power keys are required. The lock-time counters, channel tags and A-suffixed
 * values are read in one optional block.
 */
using System;
using System.Runtime.Serialization;
namespace GPSData
{
    /// <summary>
    /// 存观测数据的一组，用于RTK时上传数据
    /// </summary>
    [Serializable()]
    public class GlonassObsev : ISerializable//存储用于RTk上传的观测值里一颗格洛纳斯的观测量
    {
        public short Prn = 0;//卫星编号
        /// <summary>
        /// channel is a short slot number, separate from the Channel-typed Ch fields below.
        /// </summary>
        public short channel = 0;//通道号
        public double L1;//L1波段载波观测值
        public double L2;//L2波段载波观测值
        public double L5;
        public double C1;//L1上C/A码观测值
        public double P1;//L1上P码观测值
        public double P2;//L2上P码观测值
        public double P5;//L5上P码观测值
        public double D1;
        public double D2;
        public double D5;
        public double S1;  //L1载波上信号功率
        public double S2; //L2载波上信号功率
        public double S5; //L5载波上信号功率
        /// <summary>
        /// Starts at -1. Unlike in GALObsev, these counters are serialized, under the lower-case
        /// keys locktime1, locktime2 and locktime5.
        /// </summary>
        public int Locktime1 = -1;  //L1的锁定时间计数器
        public int Locktime2 = -1;  //L2的锁定时间计数器
        public int Locktime5 = -1;
        public Channel Ch1 = Channel.UnKnown, Ch1A = Channel.UnKnown, Ch2 = Channel.UnKnown, Ch2A = Channel.UnKnown, Ch5 = Channel.UnKnown, Ch5A = Channel.UnKnown;
        /// <summary>
        /// The A set covers L1A, L2A, L5A, C2A, P5A and the power and Doppler values; there is no
        /// C1A, P1A or P2A.
        /// </summary>
        public Double L1A, L2A, L5A, C2A, P5A, S1A, S2A, S5A, D1A, D2A, D5A;

        public GlonassObsev()
        {
            Locktime1 = -1;
            Locktime2 = -1;
            Locktime5 = -1;
            Ch1 = Channel.UnKnown;
            Ch1A = Channel.UnKnown;
            Ch2 = Channel.UnKnown;
            Ch2A = Channel.UnKnown;
            Ch5 = Channel.UnKnown;
            Ch5A = Channel.UnKnown;
        }
        /// <summary>
        /// Field initializers run before this body, so anything skipped below keeps -1 lock times,
        /// UnKnown channels and zero doubles.
        /// </summary>
        public GlonassObsev(SerializationInfo info, StreamingContext context)
        {
            Prn = info.GetInt16("Prn");
            channel = info.GetInt16("channel");
            L1 = info.GetDouble("L1");
            L2 = info.GetDouble("L2");
            L5 = info.GetDouble("L5");
            C1 = info.GetDouble("C1");
            P1 = info.GetDouble("P1");
            P2 = info.GetDouble("P2");
            P5 = info.GetDouble("P5");
            D1 = info.GetDouble("D1");
            D2 = info.GetDouble("D2");
            D5 = info.GetDouble("D5");
            S1 = info.GetDouble("S1");
            S2 = info.GetDouble("S2");
            S5 = info.GetDouble("S5");
            // Everything after S5 sits in one try block so that a payload lacking these keys still
            // loads. The block stops at the first absent key. For example, if locktime1 and
            // locktime2 exist but locktime5 does not, Locktime5 stays -1, and all channel tags and
            // A values keep their defaults even if they were written.
            try
            {
                Locktime1 = info.GetInt32("locktime1");
                Locktime2 = info.GetInt32("locktime2");
                Locktime5 = info.GetInt32("locktime5");
                Ch1 = (Channel)info.GetValue("ch1", typeof(Channel));
                Ch1A = (Channel)info.GetValue("ch1A", typeof(Channel));
                Ch2 = (Channel)info.GetValue("ch2", typeof(Channel));
                Ch2A = (Channel)info.GetValue("ch2A", typeof(Channel));
                Ch5 = (Channel)info.GetValue("ch5", typeof(Channel));
                Ch5A = (Channel)info.GetValue("ch5A", typeof(Channel));
                L1A = info.GetDouble("L1A");
                L2A = info.GetDouble("L2A");
                L5A = info.GetDouble("L5A");
                C2A = info.GetDouble("C2A");
                P5A = info.GetDouble("P5A");
                S1A = info.GetDouble("S1A");
                S2A = info.GetDouble("S2A");
                S5A = info.GetDouble("S5A");
                D1A = info.GetDouble("D1A");
                D2A = info.GetDouble("D2A");
                D5A = info.GetDouble("D5A");
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Writes every field, optional ones included, so a round trip through this class never
        /// reaches the catch in the constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Prn", Prn);        //添加卫星的编号信息
            info.AddValue("channel", channel);       //通道号
            info.AddValue("L1", L1);    //L1载波

            info.AddValue("L2", L2);    //L2载波

            info.AddValue("L5", L5);

            info.AddValue("C1", C1);    //L1伪距
             
            info.AddValue("P1", P1);    //P1码观测值

            info.AddValue("P2", P2);    //P2码观测值

            info.AddValue("P5", P5);

            info.AddValue("D1", D1);    //L1多普勒

            info.AddValue("D2", D2);    //L2多普勒

            info.AddValue("D5", D5);

            info.AddValue("S1", S1);    //L1载波上信号功率

            info.AddValue("S2", S2); //L2载波上信号功率

            info.AddValue("S5", S5);

            info.AddValue("locktime1", Locktime1);//L1的锁定时间计数器

            info.AddValue("locktime2", Locktime2);//L2的锁定时间计数器

            info.AddValue("locktime5", Locktime5);

            info.AddValue("ch1", Ch1);

            info.AddValue("ch1A", Ch1A);

            info.AddValue("ch2", Ch2);

            info.AddValue("ch2A", Ch2A);

            info.AddValue("ch5", Ch5);

            info.AddValue("ch5A", Ch5A);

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
        }
    }

    /// <summary>
    /// 存储格洛纳斯卫星某个历元时刻的观测数据
    /// </summary>
    [Serializable()]
    public class GloOneObserv : ISerializable
    {
        public double tk;//历元时刻
        /// <summary>
        /// The default constructor makes this an empty array rather than null.
        /// </summary>
        public GlonassObsev[] GlonassObsevN;//观测数组
        /// <summary>
        /// Serialized beside the array but never derived from it; nothing in this class keeps it
        /// equal to GlonassObsevN.Length.
        /// </summary>
        public int obsnum;

        /// <summary>
        /// 数据类的初始化
        /// </summary>
        public GloOneObserv()
        {
            tk = 0;
            GlonassObsevN = new GlonassObsev[0];
            obsnum = 0;
        }

        /// <summary>
        /// 从序列化信息对象中恢复类的成员
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public GloOneObserv(SerializationInfo info, StreamingContext context)
        {
            // The epoch is a double here, unlike GALOneObserv's GPStime, and all three keys are
            // required.
            tk = info.GetDouble("tk");
            GlonassObsevN = (GlonassObsev[])info.GetValue("GlonassObsevN", typeof(GlonassObsev[]));
            obsnum = info.GetInt32("obsnum");
        }

        /// <summary>
        /// 将类的成员存储到序列化信息对象中，并且提供给格式化器
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("tk", tk);
            info.AddValue("GlonassObsevN", GlonassObsevN);
            info.AddValue("obsnum", obsnum);

        }


    }
}

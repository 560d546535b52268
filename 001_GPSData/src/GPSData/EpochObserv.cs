/*
 * Bundles one epoch of receiver observations: a time, one per-satellite container per
 * constellation (GPS and QZS both use Observ), and a receiver clock offset. The parameterless
 * constructor leaves no container null. The deserializing constructor keeps Gal and QZS non-null
 * even when the stored data has no such keys.
 */
using System;
using System.Runtime.Serialization;

namespace GPSData
{
    /// <summary>
    /// 接收机GPS观测值
    /// </summary>
    [Serializable]
    public class EpochObserv : ISerializable
    {
        /// <summary>
        /// 历元时间
        /// </summary> 
        public GPStime EpochTime;

        /// <summary>
        /// GPS观测值
        /// </summary>
        public Observ Gps = null;
        /// <summary>
        /// Glonass观测值
        /// </summary>
        public GloOneObserv Glo = null;
        /// <summary>
        /// 北斗观测值
        /// </summary>
        public CmpOneObserv Cmp = null;

        public GALOneObserv Gal = null;

        public Observ QZS = null;

        /// <summary>
        /// 接收机钟差改正数
        /// </summary>
        public double clockoffset;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EpochObserv()
        {
            EpochTime = new GPStime(); Gps = new Observ(); Glo = new GloOneObserv(); Cmp = new CmpOneObserv(); Gal = new GALOneObserv(); this.QZS = new Observ();
            clockoffset = 0.0;
        }
        #region ISerializable 成员
        //反序列化构造函数
        public EpochObserv(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext ctxt)
        {
            // EpochTime, Gps, Glo and Cmp are required keys; a missing one throws out of the
            // constructor.
            this.EpochTime = (GPStime)info.GetValue("EpochTime", typeof(GPStime));
            this.Gps = (Observ)info.GetValue("Gps", typeof(Observ));
            this.Glo = (GloOneObserv)info.GetValue("Glo", typeof(GloOneObserv));
            this.Cmp = (CmpOneObserv)info.GetValue("Cmp", typeof(CmpOneObserv));
            // Gal and QZS are optional keys. If either lookup throws, the catch replaces both with
            // empty containers, so a Gal value already read is discarded when only QZS is missing.
            try
            {
                this.Gal = (GALOneObserv)info.GetValue("Gal", typeof(GALOneObserv));
                this.QZS = (Observ)info.GetValue("QZS", typeof(Observ));
            }
            catch (Exception)
            {
                Gal = new GALOneObserv();
                QZS = new Observ();
            }
        }
        //序列化方法
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("EpochTime", EpochTime);
            info.AddValue("Gps", Gps);
            info.AddValue("Glo", Glo);
            info.AddValue("Cmp", Cmp);
            info.AddValue("Gal", Gal);
            info.AddValue("QZS", QZS);
        }
        #endregion
    }
}

/*
 * Describes one marker segment: names, N/E/H corrections, XYZ coordinates, start and end GPS
 * times, epoch count and antenna type. Clone makes an independent copy, serialization stores each
 * field under its own key, and CompareTo orders segments by start time and then end time.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace GPSData
{
    [Serializable]
    /// <summary>
    /// 静态观测文件中OneKinematic信息
    /// </summary>
    public class OneKinematic : IComparable,ISerializable
    {
        /// <summary>
        /// 基线测站名称
        /// </summary>
        public string markername = "";

        /// <summary>
        /// 接收机编号
        /// </summary>
        public string markerNumber = "";

        /// <summary>
        /// H值改正数
        /// </summary>
        public double deltaH = 0;

        /// <summary>
        /// N值改正数
        /// </summary>
        public double deltaN = 0;

        /// <summary>
        /// E值改正数
        /// </summary>
        public double deltaE = 0;

        /// <summary>
        /// 点位X坐标
        /// </summary>
        public double X = 0;

        /// <summary>
        /// 点位Y坐标
        /// </summary>
        public double Y = 0;

        /// <summary>
        /// 点位Z坐标
        /// </summary>
        public double Z = 0;

        /// <summary>
        /// 开始时间
        /// </summary>
        public GPStime starttime = new GPStime();

        /// <summary>
        /// 结束时间
        /// </summary>
        public GPStime endtime = new GPStime();

        /// <summary>
        /// 点位历元个数
        /// </summary>
        public int epochcount = 0;

        /// <summary>
        /// 天线类型：0：不可拆卸天线 1：可拆卸天线
        /// </summary>
        public int anttype = 0;

        public OneKinematic()
        {
        }

        /// <summary>
        /// Strings are immutable and numbers are copied by value. The two times are cloned through
        /// GPStime.Clone, so changing the copy's times leaves this object's times untouched.
        /// </summary>
        public OneKinematic Clone()
        {
            OneKinematic kinematicdelta = new OneKinematic();
            kinematicdelta.markername = this.markername;
            kinematicdelta.markerNumber = this.markerNumber;
            kinematicdelta.deltaH = this.deltaH;
            kinematicdelta.deltaN = this.deltaN;
            kinematicdelta.deltaE = this.deltaE;
            kinematicdelta.X = this.X;
            kinematicdelta.Y = this.Y;
            kinematicdelta.Z = this.Z;
            kinematicdelta.starttime = this.starttime.Clone();
            kinematicdelta.endtime = this.endtime.Clone();
            kinematicdelta.epochcount = this.epochcount;
            kinematicdelta.anttype = this.anttype;
            return kinematicdelta;
        }
        #region ISerializable 成员
        //反序列化构造函数
        public OneKinematic(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // Names, corrections, coordinates and both times are required keys; a missing one
            // throws out of the constructor.
            markername = info.GetString("markername");
            markerNumber = info.GetString("markerNumber");
            deltaH = info.GetDouble("deltaH");
            deltaN = info.GetDouble("deltaN");
            deltaE = info.GetDouble("deltaE");
            X = info.GetDouble("X");
            Y = info.GetDouble("Y");
            Z = info.GetDouble("Z");
            starttime = (GPStime)info.GetValue("starttime", typeof(GPStime));
            endtime = (GPStime)info.GetValue("endtime", typeof(GPStime));
            // epochcount and anttype are optional. If epochcount is missing, the catch also skips
            // anttype, and both stay 0 from their initializers.
            try
            {
                epochcount = info.GetInt32("epochcount");
                anttype = info.GetInt32("anttype");
            }
            catch (Exception)
            {
            }
        }
        //序列化方法
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // Writes every key the constructor reads, the two optional ones included.
            info.AddValue("markername", markername);
            info.AddValue("markerNumber", markerNumber);
            info.AddValue("deltaH", deltaH);
            info.AddValue("deltaN", deltaN);
            info.AddValue("deltaE", deltaE);
            info.AddValue("X", X);
            info.AddValue("Y", Y);
            info.AddValue("Z", Z);
            info.AddValue("starttime", starttime);
            info.AddValue("endtime", endtime);
            info.AddValue("epochcount", epochcount);
            info.AddValue("anttype", anttype);            
        }
        #endregion

        #region IComparable 成员
        /// <summary>
        /// Orders by starttime and breaks ties with endtime: two segments that start together and
        /// end 100 s and 200 s into the same week compare as -1 for the first. Any other argument
        /// type, null included, throws NotImplementedException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is OneKinematic)
            {
                OneKinematic okobj = (OneKinematic)obj;
                int res = this.starttime.CompareTo(okobj.starttime);
                if (res == 0)
                {
                    return this.endtime.CompareTo(okobj.endtime);
                }
                else
                {
                    return res;
                }
            }
            throw new NotImplementedException();
        }
        #endregion
    }
}

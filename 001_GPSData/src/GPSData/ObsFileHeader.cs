/*
 * Carries the header of an observation data file: marker identity, approximate position,
 * observation-type table, time span, sampling interval, antenna and receiver details, ionosphere
 * and UTC parameters, file type and version, and a list of OneKinematic segments. All defaults
 * come from field initializers, which run for both constructors, so the deserializing constructor
 * starts from the same defaults before overwriting them. Serialization uses string keys shared by
 * GetObjectData and the deserializing constructor, and only agency and observer are optional when
 * reading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AntennaAndReceiver;
using System.Runtime.Serialization;

namespace GPSData
{
    /// <summary>
    /// 观测数据文件头信息
    /// </summary>
    [Serializable]
    public class ObsFileHeader : ISerializable
    {
        /// <summary>
        /// 点名
        /// </summary>
        public string MarkerName = "";
        /// <summary>
        /// 点号
        /// </summary>
        public string MarkerNumber = "";
        /// <summary>
        /// Starts empty rather than null. Sorting it with the default comparer orders segments by
        /// start time, then end time, through OneKinematic.CompareTo.
        /// </summary>
        public List<OneKinematic> KinematicInfo = new List<OneKinematic>();

        /// <summary>
        /// 坐标系统
        /// </summary>
        public int ApproxPosSourceType;
        /// <summary>
        /// 接收机概略位置
        /// </summary>
        public Position.SpatialPosition ApproxPos = new Position.SpatialPosition();

        /// <summary>
        /// GPS观测值类型 13个元素 必有非GPS数据通道个数+1项(sat system)
        /// </summary>
        public int[] GPSObsType = new int[13];

        /// <summary>
        /// ZHD文件时间
        /// </summary>
        public GPStime quadatiaTime = new GPStime();

        /// <summary>
        /// 开始时刻
        /// </summary>
        public GPStime startTime = new GPStime();

        /// <summary>
        /// 结束时刻
        /// </summary>
        public GPStime endTime = new GPStime();

        /// <summary>
        /// 开始周
        /// </summary>
        public int NavStartWeek;

        /// <summary>
        /// 结束周
        /// </summary>
        public int NavEndWeek;

        /// <summary>
        /// 观测值历元个数
        /// </summary>
        public int EpochNum;

        /// <summary>
        /// 采样间隔
        /// </summary>
        public double Internal;

        /// <summary>
        /// UTC时间偏移量整数秒
        /// </summary>
        public double UTCLeap;

        /// <summary>
        /// 观测员名
        /// </summary>
        public string observer = "whoever";

        /// <summary>
        /// 操作批次的机构
        /// </summary>
        public string agency = "LANTERIA";

        /// <summary>
        /// 天线编码及天线名
        /// </summary>
        public Antenna ant = new Antenna("", "unknown");

        /// <summary>
        /// 接收机ID
        /// </summary>
        public string RoverID = "1234567";

        /// <summary>
        /// 接收机型号及软件版本
        /// </summary>
        public Receiver rover = new Receiver();

        /// <summary>
        /// 天线高
        /// </summary>
        public double AntiHeight;

        /// <summary>
        /// 天线高类型
        /// </summary>
        public int AntHType;

        /// <summary>
        /// 东坐标偏移
        /// </summary>
        public double deltaE;

        /// <summary>
        /// 北坐标偏移
        /// </summary>
        public double deltaN;

        /// <summary>
        /// 真实天线高
        /// </summary>
        public double trueAntiHeight;

        /// <summary>
        /// 是否有电离层参数
        /// </summary>
        public bool IsHaveIonParameters;

        /// <summary>
        /// 电离层参数
        /// </summary>
        public double[] IonoAlpha = new double[4];

        /// <summary>
        /// 电离层参数
        /// </summary>
        public double[] IonoBeta = new double[4];

        /// <summary>
        /// UTC时参数 A0
        /// </summary>
        public double UTC_A0;

        /// <summary>
        /// UTC时参数 A1
        /// </summary>
        public double UTC_A1;

        /// <summary>
        /// UTC时参数 T
        /// </summary>
        public ulong UTC_T;

        /// <summary>
        /// UTC时参数 W
        /// </summary>
        public int UTC_W;

        /// <summary>
        /// 观测文件的类型
        /// </summary>
        public ObsFileType ObsType;

        /// <summary>
        /// 观测文件版本号
        /// </summary>
        public int iObsVersion;

        /// <summary>
        /// Does nothing itself. Arrays get their fixed lengths (13 observation types, 4 alpha and 4
        /// beta terms), and strings and nested objects get their values, from the initializers.
        /// </summary>
        public ObsFileHeader()
        {
        }
        #region ISerializable 成员
        //反序列化构造函数
        public ObsFileHeader(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // Every key up to iObsVersion is required and is read in order. A missing or mistyped
            // key throws, and the header is not built.
            MarkerName = info.GetString("MarkerName");
            MarkerNumber = info.GetString("MarkerNumber");
            KinematicInfo = (List<OneKinematic>)info.GetValue("KinematicInfo", typeof(List<OneKinematic>));
            ApproxPosSourceType = info.GetInt32("ApproxPosSourceType");
            ApproxPos = (Position.SpatialPosition)info.GetValue("ApproxPos", typeof(Position.SpatialPosition));
            // The array is taken as stored, so its length is whatever was written, not necessarily
            // the 13 from the initializer.
            GPSObsType = (int[])info.GetValue("GPSObsType", typeof(int[]));
            quadatiaTime = (GPStime)info.GetValue("quadatiaTime", typeof(GPStime));
            startTime = (GPStime)info.GetValue("startTime", typeof(GPStime));
            endTime = (GPStime)info.GetValue("endTime", typeof(GPStime));
            NavStartWeek = info.GetInt32("NavStartWeek");
            NavEndWeek = info.GetInt32("NavEndWeek");
            EpochNum = info.GetInt32("EpochNum");
            Internal = info.GetDouble("Internal");
            UTCLeap = info.GetDouble("UTCLeap");
            ant = (Antenna)info.GetValue("ant", typeof(Antenna));
            RoverID = info.GetString("RoverID");
            rover = (Receiver)info.GetValue("rover", typeof(Receiver));
            AntiHeight = info.GetDouble("AntiHeight");
            AntHType = info.GetInt32("AntHType");
            deltaE = info.GetDouble("deltaE");
            deltaN = info.GetDouble("deltaN");
            trueAntiHeight = info.GetDouble("trueAntiHeight");
            IsHaveIonParameters = info.GetBoolean("IsHaveIonParameters");
            // IonoAlpha and IonoBeta likewise take their stored lengths rather than the 4 from the
            // initializers.
            IonoAlpha = (double[])info.GetValue("IonoAlpha",typeof(double[]));
            IonoBeta = (double[])info.GetValue("IonoBeta", typeof(double[]));
            UTC_A0 = info.GetDouble("UTC_A0");
            UTC_A1 = info.GetDouble("UTC_A1");
            UTC_T = info.GetUInt64("UTC_T");
            UTC_W = info.GetInt32("UTC_W");
            // The enum is read back through GetValue with its own type, matching the boxed value
            // that GetObjectData wrote.
            ObsType = (ObsFileType)info.GetValue("ObsType",typeof(ObsFileType));
            iObsVersion = info.GetInt32("iObsVersion");
            // agency is read before observer. If agency is missing, the catch skips observer too,
            // and both keep their initializer defaults.
            try
            {
                agency = info.GetString("agency");
                observer = info.GetString("observer");
            }
            catch(Exception)
            {
            }
        }
        //序列化方法
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            // Writes each key read above, agency and observer included, so headers written here
            // load without needing the fallback.
            info.AddValue("MarkerName", MarkerName);
            info.AddValue("MarkerNumber", MarkerNumber);
            // The list is handed to the formatter, which writes each OneKinematic through its own
            // GetObjectData.
            info.AddValue("KinematicInfo", KinematicInfo);
            info.AddValue("ApproxPosSourceType", ApproxPosSourceType);
            info.AddValue("ApproxPos", ApproxPos);
            info.AddValue("GPSObsType", GPSObsType);
            info.AddValue("quadatiaTime", quadatiaTime);
            info.AddValue("startTime", startTime);
            info.AddValue("endTime", endTime);
            info.AddValue("NavStartWeek", NavStartWeek);
            info.AddValue("NavEndWeek", NavEndWeek);
            info.AddValue("EpochNum", EpochNum);
            info.AddValue("Internal", Internal);
            info.AddValue("UTCLeap", UTCLeap);
            info.AddValue("ant", ant);
            info.AddValue("RoverID", RoverID);
            info.AddValue("rover", rover);
            info.AddValue("AntiHeight", AntiHeight);
            info.AddValue("AntHType", AntHType);
            info.AddValue("deltaE", deltaE);
            info.AddValue("deltaN", deltaN);
            info.AddValue("trueAntiHeight", trueAntiHeight);
            info.AddValue("IsHaveIonParameters", IsHaveIonParameters);
            info.AddValue("IonoAlpha", IonoAlpha);
            info.AddValue("IonoBeta", IonoBeta);
            info.AddValue("UTC_A0", UTC_A0);
            info.AddValue("UTC_A1", UTC_A1);
            info.AddValue("UTC_T", UTC_T);
            info.AddValue("UTC_W", UTC_W);
            info.AddValue("ObsType", ObsType);
            info.AddValue("iObsVersion", iObsVersion);
            info.AddValue("agency", agency);
            info.AddValue("observer", observer);
        }
        #endregion
    }
}

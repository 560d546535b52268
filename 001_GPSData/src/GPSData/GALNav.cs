/*
 * Holds one satellite's ephemeris, clock terms, two broadcast group delays and a message
 * transmission time, and round-trips them through ISerializable. GetObjectData writes each field
 * under its own name, and the serialization constructor reads the same names back. Unlike CMPNav
 * and GLONav, nothing here is optional: no read sits in a try block, so a payload that lacks any
 * key fails to deserialize. The orbit and clock fields share names and types with NavData, while
 * the issue-of-data, accuracy and delay fields are IODnav, dSISA, BGD1, BGD2 and DataSources
 * instead.
 */
using System;
using System.Runtime.Serialization;
namespace GPSData
{
    [Serializable()]
    public class GALNav : ISerializable
    {

        public GPStime referenceTime;  //星历参考时刻
        public double lToc;//卫星钟参考时刻
        public long lWeek;//周数
        public UInt64 ulPRN;//卫星PRN号
        public double dAf0;//卫星钟差改正数
        public double dAf1;//卫星钟速改正数
        public double dAf2;//卫星钟速改正数的变化率
        public int IODnav;//星历的数据龄期
        public double dCrs;//轨道半径的正弦调和项改正振幅
        public double dDlta_N;//卫星平均角速度与计算值之差
        public double dM0;//开普勒星历参考时刻卫星的平近点角
        public double dCuc;//纬度幅角的余弦调和项改正振幅
        public double dE;//轨道偏心率
        public double dCus;//纬度幅角正弦调和项改正振幅
        public double dSqr_A;//卫星轨道长半径
        public double lToe;//参考时刻t0e的周内秒
        public double dCic;//轨道倾角的余弦调和项改正振幅
        public double dOmega;//开普勒星历参考时刻的升交点赤经
        public double dCis;//轨道倾角的正弦调和项改正振幅
        public double dI;//开普勒星历参考时刻轨道的倾角
        public double dCrc;//轨道半径的余弦调和项改正振幅
        public double dW;//近地点角距
        public double dOmegaDot;//升交点赤经变化率
        public double dIdot;//轨道倾角变化率
        public int DataSources;
        public UInt64 ulRefWeek;//参考周计数
        public double dSISA;
        public int iSatHealth;//卫星健康状况
        public double BGD1;//广播群延迟1
        public double BGD2;//广播群延迟2
        public double TransTimeofMessage;

        /// <summary>
        /// Sets nothing, so every field keeps its type default until the caller assigns it.
        /// </summary>
        public GALNav() { }

        /// <summary>
        /// Reads every key GetObjectData writes. Each Get call must keep the same key text and a
        /// type matching its field; for example, ulPRN uses GetUInt64, and lToe uses GetDouble
        /// because it is a double despite its l prefix.
        /// </summary>
        public GALNav(SerializationInfo info, StreamingContext context)
        {
            referenceTime = (GPStime)info.GetValue("referenceTime", typeof(GPStime));
            lToc = info.GetDouble("lToc");
            lWeek = info.GetInt64("lWeek");
            ulPRN = info.GetUInt64("ulPRN");
            dAf0 = info.GetDouble("dAf0");
            dAf1 = info.GetDouble("dAf1");
            dAf2 = info.GetDouble("dAf2");
            IODnav = info.GetInt32("IODnav");
            dCrs = info.GetDouble("dCrs");
            dDlta_N = info.GetDouble("dDlta_N");
            dM0 = info.GetDouble("dM0");
            dCuc = info.GetDouble("dCuc");
            dE = info.GetDouble("dE");
            dCus = info.GetDouble("dCus");
            dSqr_A = info.GetDouble("dSqr_A");
            lToe = info.GetDouble("lToe");
            dCic = info.GetDouble("dCic");
            dOmega = info.GetDouble("dOmega");
            dCis = info.GetDouble("dCis");
            dI = info.GetDouble("dI");
            dCrc = info.GetDouble("dCrc");
            dW = info.GetDouble("dW");
            dOmegaDot = info.GetDouble("dOmegaDot");
            dIdot = info.GetDouble("dIdot");
            // DataSources is an int carried through unchanged; nothing in this class interprets
            // its value.
            DataSources = info.GetInt32("DataSources");
            ulRefWeek = info.GetUInt64("ulRefWeek");
            dSISA = info.GetDouble("dSISA");
            iSatHealth = info.GetInt32("iSatHealth");
            BGD1 = info.GetDouble("BGD1");
            BGD2 = info.GetDouble("BGD2");
            TransTimeofMessage = info.GetDouble("TransTimeofMessage");
        }
        /// <summary>
        /// Adding a field means an AddValue here and a Get call in the constructor under the same
        /// key. Reading a key that a stored payload lacks throws, unless that read is wrapped the
        /// way dTGD2 is in CMPNav.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("referenceTime", referenceTime);
            info.AddValue("lToc", lToc);
            info.AddValue("lWeek", lWeek);
            info.AddValue("ulPRN", ulPRN);
            info.AddValue("dAf0", dAf0);
            info.AddValue("dAf1", dAf1);
            info.AddValue("dAf2", dAf2);
            info.AddValue("IODnav", IODnav);
            info.AddValue("dCrs", dCrs);
            info.AddValue("dDlta_N", dDlta_N);
            info.AddValue("dM0", dM0);
            info.AddValue("dCuc", dCuc);
            info.AddValue("dE", dE);
            info.AddValue("dCus", dCus);
            info.AddValue("dSqr_A", dSqr_A);
            info.AddValue("lToe", lToe);
            info.AddValue("dCic", dCic);
            info.AddValue("dOmega", dOmega);
            info.AddValue("dCis", dCis);
            info.AddValue("dI", dI);
            info.AddValue("dCrc", dCrc);
            info.AddValue("dW", dW);
            info.AddValue("dOmegaDot", dOmegaDot);
            info.AddValue("dIdot", dIdot);
            info.AddValue("DataSources", DataSources);
            info.AddValue("ulRefWeek", ulRefWeek);
            info.AddValue("dSISA", dSISA);
            info.AddValue("iSatHealth", iSatHealth);
            info.AddValue("BGD1", BGD1);
            info.AddValue("BGD2", BGD2);
            info.AddValue("TransTimeofMessage", TransTimeofMessage);

        }
    }
}

/*
 * Holds one satellite's broadcast ephemeris and clock model as public fields and round-trips it
 * through ISerializable. GetObjectData writes each field under its own name. The serialization
 * constructor reads the same names back, using an accessor that matches each field's type. Every
 * key is required and there is no fallback for a missing entry, so a payload lacking any one of
 * them fails. CMPNav uses these same keys plus an optional dTGD2.
 */
using System;
using System.Runtime.Serialization;
namespace GPSData
{
    /// <summary>
    /// 星历信息
    /// 全部按照文档中的单位，不转换
    /// </summary>
    [Serializable()]
    public class NavData : ISerializable
    {
        public GPStime referenceTime;  //星历参考时刻
        /// <summary>
        /// A double despite the l prefix, as is lToe; both are read with GetDouble and must stay
        /// that way while the fields are doubles.
        /// </summary>
        public double lToc;//卫星钟参考时刻
        public long lWeek;//GPS周
        /// <summary>
        /// Unsigned 64-bit, written as UInt64 and read with GetUInt64; changing the type needs
        /// matching changes on both sides.
        /// </summary>
        public UInt64 ulPRN;//卫星PRN号
        public double dAf0;//卫星钟差改正数
        public double dAf1;//卫星钟速改正数
        public double dAf2;//卫星钟速改正数的变化率
        public int iIODE;//星历的数据龄期
        public double dCrs;//轨道半径的正弦调和项改正振幅
        public double dDlta_N;//卫星平均角速度与计算值之差
        public double dM0;//开普勒星历参考时刻卫星的平近点角
        public double dCuc;//纬度幅角的余弦调和项改正振幅
        public double dE;//轨道偏心率
        public double dCus;//纬度幅角正弦调和项改正振幅
        public double dSqr_A;//卫星轨道长半径
        public double lToe;//参考时刻t0e的GPS周内秒
        public double dCic;//轨道倾角的余弦调和项改正振幅
        public double dOmega;//开普勒星历参考时刻的升交点赤经
        public double dCis;//轨道倾角的正弦调和项改正振幅
        public double dI;//开普勒星历参考时刻轨道的倾角
        public double dCrc;//轨道半径的余弦调和项改正振幅
        public double dW;//近地点角距
        public double dOmegaDot;//升交点赤经变化率
        public double dIdot;//轨道倾角变化率
        public int iL2;//L2码通道指示
        public UInt64 ulRefWeek;//参考周计数
        public int iL2p;//L2码数据流P码指示
        public double dSatPrec;//卫星精度
        public int iSatHealth;//卫星健康状况
        public double dTGD;//L1和L2P(Y)通道之间的群延时差
        public double dIODC;
        public double tom;
        public Int64 Fit_Interval; //拟合区间
        /// <summary>
        /// Sets nothing, so all fields stay at their type defaults until assigned.
        /// </summary>
        public NavData() { }

        /// <summary>
        /// Keys are read by name, so the order here need not match GetObjectData. Every name
        /// written must be read with identical spelling, and a renamed field must keep its key
        /// string or stored payloads stop loading.
        /// </summary>
        public NavData(SerializationInfo info, StreamingContext context)
        {
            referenceTime = (GPStime)info.GetValue("referenceTime", typeof(GPStime));
            lToc = info.GetDouble("lToc");
            lWeek = info.GetInt64("lWeek");
            ulPRN = info.GetUInt64("ulPRN");
            dAf0 = info.GetDouble("dAf0");
            dAf1 = info.GetDouble("dAf1");
            dAf2 = info.GetDouble("dAf2");
            iIODE = info.GetInt32("iIODE");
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
            iL2 = info.GetInt32("iL2");
            ulRefWeek = info.GetUInt64("ulRefWeek");
            iL2p = info.GetInt32("iL2p");
            dSatPrec = info.GetDouble("dSatPrec");
            iSatHealth = info.GetInt32("iSatHealth");
            dTGD = info.GetDouble("dTGD");
            dIODC = info.GetDouble("dIODC");
            tom = info.GetDouble("tom");
            Fit_Interval = info.GetInt64("Fit_Interval");
        }
        /// <summary>
        /// Writes the same key set the constructor reads. A new field needs an AddValue here and a
        /// Get call there; wrap that Get call the way dTGD2 is wrapped in CMPNav if payloads
        /// without the key must still load.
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
            info.AddValue("iIODE", iIODE);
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
            info.AddValue("iL2", iL2);
            info.AddValue("ulRefWeek", ulRefWeek);
            info.AddValue("iL2p", iL2p);
            info.AddValue("dSatPrec", dSatPrec);
            info.AddValue("iSatHealth", iSatHealth);
            info.AddValue("dTGD", dTGD);
            info.AddValue("dIODC", dIODC);
            info.AddValue("tom", tom);
            info.AddValue("Fit_Interval", Fit_Interval);
        }
    }
}

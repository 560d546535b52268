/*
 * Holds the shared numeric basis for GNSS processing: the speed of light, carrier frequencies and
 * their wavelengths for GPS, BeiDou, Galileo and GLONASS, Earth and time constants, and one global
 * satellite numbering from 1 to 180 in which each system takes a consecutive block. GetSatSys and
 * GetSatNo convert between that global number and a system code with an in-system number. The
 * GLONASS helpers turn a slot into a frequency channel, then turn the channel into a frequency or
 * wavelength. The time helpers shift GPS or UTC times by three hours into seconds of the GLONASS
 * day, and GetLeapSecond looks up a leap-second count from a dated table of leapseconds entries.
 * The remaining methods are separate math routines: an azimuth, a robust down-weighting factor,
 * and normal, chi-square and Student-t distributions whose inverses call the forward function for
 * Newton steps, plus UTM scale and earth-radius formulas.
 */
using System;
using System.Collections.Generic;
using static System.Math;
using Position;

namespace GPSData
{
    /// <summary>
    /// 静态常量数据---统一
    /// </summary>
    public class Constant
    {
        /// <summary>
        /// 角度制，例如高度角小于Stadard
        /// </summary>
        public const int Standard = 10;

        /// <summary>
        /// 光速
        /// </summary>
        public const double C = 299792458;

        /// <summary>
        /// 趋近于0的小数
        /// </summary>
        public const double NZ = 1e-20;

        /// <summary>
        /// 卫星数目---gps
        /// </summary>
        public const int satelliteTotalNumber = 35;

        /// <summary>
        /// GLONASS卫星数目
        /// </summary>
        public const int GlosatelliteTotalNumber = 32;

        /// <summary>
        /// 北斗卫星数目
        /// </summary>
        public const int CMPsatelliteTotalNumber = 64;

        /// <summary>
        /// BDS-2 历史上曾经发射过的卫星数量
        /// </summary>
        public const int BDS2TotalNum = 36;

        /// <summary>
        /// 伽利略卫星数目
        /// </summary>
        public const int GALsatelliteTotalNumber = 40;

        /// <summary>
        /// QZSS 预留给QZSS的最大号码
        /// </summary>
        public const int QZSSatelliteTotalNum = 9;
        public const int QZSDefaultMinusNum = 192;
        /// <summary>
        /// GNSS卫星数目
        /// </summary>
        public const int GNSSTotalNumber = 180;

        /// <summary>
        /// gps_l1频率1575.42MHz 
        /// </summary>
        public const double F1 = 1575.42e6;
        /// <summary>
        /// gps_l2频率1227.6MHz  
        /// </summary>
        public const double F2 = 1227.6e6;
        /// <summary>
        /// gps_l5频率1176.45MHz 
        /// </summary>

        public const double F5 = 1176.45e6;

        // 190.29367279837
        // 244.21021342457
        // 254.82804879085 

        /// <summary>
        /// gps_l1频率光速=波长×频率 0.190293672798365
        /// </summary>
        public const double B1 = C / F1;
        /// <summary>
        /// gps_l2频率光速=波长×频率  0.244210213424569
        /// </summary>
        public const double B2 = C / F2;
        /// <summary>
        /// gps_l5频率光速=波长×频率 0.254828048790851
        /// </summary>
        public const double B5 = C / F5;
        /// <summary>
        /// (F1/F2)², the GPS L2 ionospheric delay in units of the L1 delay.
        /// </summary>
        public const double C1_5 = F1 / F2 * (F1 / F2);

        /// <summary>
        /// 北斗b1载波频率1561.098 ---------
        /// </summary>
        public const double F1_CMP = 1561098e3;
        /// <summary>
        /// 北斗b2频率 1207.14
        /// </summary>
        public const double F2_CMP = 1207140e3;
        /// <summary>
        /// 北斗b3频率  1268.52
        /// </summary>
        public const double F5_CMP = 1268520e3;

        /// <summary>
        /// 北斗b1载波频率1575.42
        /// </summary>
        public const double F1_CMP_3 = 1575420e3;
        /// <summary>
        /// 北斗b3频率 1176.45         
        /// </summary>
        public const double F5_CMP_3 = 1176450e3;

        /// <summary>
        /// 北斗b1频率光速=波长×频率 0.192039486310276 
        /// </summary>
        public const double B1_CMP = C / F1_CMP;
        /// <summary>
        /// 北斗b2频率光速=波长×频率   0.248349369584307
        /// </summary>
        public const double B2_CMP = C / F2_CMP;
        /// <summary>
        /// 北斗b3频率光速=波长×频率 0.236332464604420
        /// </summary>
        public const double B5_CMP = C / F5_CMP;


        /// <summary>
        /// F1_CMP_3 and F5_CMP_3 equal F1 and F5 exactly, so these wavelengths equal B1 (about
        /// 0.1903 m) and B5 (about 0.2548 m).
        /// </summary>
        public const double B1_CMP_3 = C / F1_CMP_3;
        public const double B5_CMP_3 = C / F5_CMP_3;


        //伽利略卫星
        /// <summary>
        /// GALE1频率1575.42e6
        /// </summary>

        public const double F1_GAL = 1575.42e6;
        /// <summary>
        /// GALE5a频率1176.45e6
        /// </summary>

        public const double F5_GAL = 1176.45e6;
        /// <summary>
        /// GALE5b频率1207.14e6
        /// </summary>

        public const double F7_GAL = 1207.14e6;

        /// <summary>
        /// 5a/b频率1191.795e6 
        /// </summary>

        public const double F8_GAL = 1191.795e6;
        /// <summary>
        /// GALE6频率1278.75
        /// </summary>
        public const double F6_GAL = 1278.75e6;

        /// <summary>
        /// GALB1频率光速=波长×频率
        /// </summary>
        public const double B1_GAL = C / F1_GAL;
        /// <summary>
        /// GALB E5a频率光速=波长×频率
        /// </summary>
        public const double B5_GAL = C / F5_GAL;
        /// <summary>
        /// Worked values: 299792458 / 1207.14e6 gives about 0.24835 m, the same as B2_CMP because
        /// F7_GAL equals F2_CMP. 299792458 / 1191.795e6 gives about 0.25155 m.
        /// </summary>
        public const double B7_GAL = C / F7_GAL;
        public const double B8_GAL = C / F8_GAL;

        /// <summary>
        /// GALB6频率光速=波长×频率       
        /// </summary>
        public const double B6_GAL = C / F6_GAL;

        /// <summary>
        /// 标记设备延时
        /// </summary>
        public const double machineDelay = 0;

        /// <summary>
        /// 一周秒数
        /// </summary>
        public const int secondsNumberOfAWeek = 604800;
        /// <summary>
        /// 24小时的秒数
        /// </summary>
        public const int secondsNumberOfADay = 24 * 3600;
        /// <summary>
        /// 一小时秒数
        /// </summary>
        public const int secondsNumberOfAHour = 3600;
        /// <summary>
        /// 一天分钟
        /// </summary>
        public const int minutesNumberOfADay = 60 * 24;
        /// <summary>
        /// 一天小时
        /// </summary>
        public const int hoursNumberOfADay = 24;
        /// <summary>
        /// GPS系统常数GM
        /// </summary>
        public const double GM = 3.986005e14;
        /// <summary>
        /// GPS系统常数we
        /// </summary>
        public const double we = 7.2921151467e-5;
        /// <summary>
        /// GPS国际大地GM2000椭球-第二带谐系数原始数据  C20=-0.48416935e-3
        /// </summary>
        public const double C2 = -0.00048416685;
        /// <summary>
        /// GPS国际大地GM2000椭球偏心率，e2=2f-f2其中e是椭圆的偏心率，f是椭圆的扁平率。
        /// </summary>
        public const double f = 0.00335281066474748; /* Flattening      */
        ///// <summary>
        ///// 偏心率平方Eccentricity^2
        ///// </summary>
        public const double ee = 0.0066943799901413165; /* Eccentricity^2  */
        /// <summary>
        /// 国际大地GM2000椭球长轴A
        /// </summary>
        public const double A = 6378137.000; /* Semi-major axis  */

        public const double FR = -4.442807633e-10; /* [sec/m^(1/2)] */ /* relatovistic correction term constant   */


        //BD系统常数
        /// <summary>
        /// 北斗系统常数GM
        /// </summary>
        public const double GM_BD = 3.986004418e14;

        public const double we_BD = 7.2921150e-5;   //北斗系统常数we

        //GLONASS系统参数
        public static double GLO_FREQU_L1_BASE = 1602e6;
        /// <summary>
        /// These GLONASS base and step values are static fields, not const, so any assignment
        /// elsewhere changes every later result of GetGloL1Fre, GetGloL2Fre, GetGloL1B1 and
        /// GetGloL2B2.
        /// </summary>
        public static double GLO_FREQU_L2_BASE = 1246e6;
        public static double GLO_FREQU_L1_STEP = 562500;
        public static double GLO_FREQU_L2_STEP = 437500;

        /// <summary>
        /// GLO_GM and GLO_Ae are in kilometre units (6378.136 against A = 6378137 in metres), so
        /// they need scaling by 1e9 and 1e3 before being mixed with the metre-based constants
        /// above.
        /// </summary>
        public const double GLO_GM = 398600.44;
        public const double GLO_Ae = 6378.136;
        public const double GLO_We = 7.2921150e-5;

        /// <summary>
        /// GLONASS国际大地GM2000椭球-第二带谐系数原始数据  
        /// </summary>
        public const double GLO_C2 = -0.00108263;

        /// <summary>
        /// 伽利略系统常数GM
        /// </summary>
        public const double GAL_GM = 3.986004418e14;

        public const double GAL_we = 7.29211514670e-5;  //伽利略系统常数we
        /// <summary>
        /// 获取_卫星的系统
        /// </summary>
        /// <param name="Prn">卫星号</param>
        /// <returns>返回0GPS, 1GLO 2北斗卫星 3 GAL 4 QZSS</returns>
        public static int GetSatSys(int Prn)
        {
            // The system blocks are tested in order, and each block excludes its lower bound and
            // includes its upper bound. For example, 35 is GPS, 36 is GLONASS and 172 is QZSS.
            if (Prn > 0 && Prn <= satelliteTotalNumber)//1-35
            {
                return 0;
            }
            if (Prn > satelliteTotalNumber && Prn <= satelliteTotalNumber+GlosatelliteTotalNumber) // 36-67
            {
                return 1;
            }
            if (Prn > satelliteTotalNumber + GlosatelliteTotalNumber && Prn <= satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber)//68-131
            {
                return 2;
            }
            if (Prn > satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber && Prn <= satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber + GALsatelliteTotalNumber)//132-171
            {
                return 3;
            }
            if (Prn > satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber + GALsatelliteTotalNumber && Prn <= GNSSTotalNumber)//172-180
            {
                return 4;
            }
            // Prn values of 0, negative numbers and anything above GNSSTotalNumber (180) fall
            // through every block.
            return -1;
        }
        /// <summary>
        /// Overload that also returns the number inside the system, with the same ranges as the
        /// one-argument overload: 175 gives QZSS, system 4, with svId 4.
        /// </summary>
        public static int GetSatSys(int Prn, ref int svId)
        {
            // svId is cleared first, so a -1 return leaves it at 0 rather than holding a value
            // from an earlier call.
            svId = 0;
            if (Prn > 0 && Prn <= satelliteTotalNumber)//1-35
            {
                svId = Prn;
                return 0;
            }
            if (Prn > satelliteTotalNumber && Prn <= satelliteTotalNumber + GlosatelliteTotalNumber) // 36-67
            {
                svId = Prn - satelliteTotalNumber;
                return 1;
            }
            if (Prn > satelliteTotalNumber + GlosatelliteTotalNumber && Prn <= satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber)//68-131
            {
                // Example: Prn 100 gives 100 − 35 − 32 = 33, so BeiDou number 33.
                svId = Prn - satelliteTotalNumber - GlosatelliteTotalNumber;
                return 2;
            }
            if (Prn > satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber && Prn <= satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber + GALsatelliteTotalNumber)//132-171
            {
                svId = Prn - satelliteTotalNumber - GlosatelliteTotalNumber - CMPsatelliteTotalNumber;
                return 3;
            }
            if (Prn > satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber + GALsatelliteTotalNumber && Prn <= GNSSTotalNumber)//172-180
            {
                svId = Prn - satelliteTotalNumber - GlosatelliteTotalNumber - CMPsatelliteTotalNumber - GALsatelliteTotalNumber;
                return 4;
            }
            return -1;
        }

        /// <summary>
        /// 获取卫星全球唯一编号
        /// </summary>
        /// <param name="sys">系统类型</param>
        /// <param name="prn">卫星prn</param>
        /// <returns>0错误;[1～35]GPS;[36~67]Glonass;[68~131]BDS;[132~171]GAL;</returns>
        public static int GetSatNo(int sys, int prn)
        {
            // Only systems 0 to 3 are accepted, so QZSS (system 4 in GetSatSys) always maps to 0
            // here. 0 doubles as the failure value because no global number starts at 0.
            if (prn < 0 || sys < 0 || sys > 3)
            {
                return 0;
            }
            // Each test is strict, so the accepted prn ranges are 0–34 for GPS, 0–31 for GLONASS,
            // 0–63 for BeiDou and 0–39 for Galileo.
            if (sys == 0 && prn < satelliteTotalNumber)
            {
                return prn;
            }
            if (sys == 1 && prn < GlosatelliteTotalNumber)
            {
                return satelliteTotalNumber + prn;
            }
            if (sys == 2 && prn < CMPsatelliteTotalNumber)
            {
                // Example: sys 2, prn 5 gives 35 + 32 + 5 = 72, and GetSatSys(72, ref svId)
                // returns 2 with svId 5.
                return satelliteTotalNumber + GlosatelliteTotalNumber + prn;
            }
            if (sys == 3 && prn < GALsatelliteTotalNumber)
            {
                return satelliteTotalNumber + GlosatelliteTotalNumber + CMPsatelliteTotalNumber + prn;
            }
            return 0;
        }

        /// <summary>
        /// 获取glonasss L1频点
        /// </summary>
        /// <param name="chel">glonass频道号 -7～6</param>
        /// <returns>glonass L1频点</returns>
        public static double GetGloL1Fre(int chel)
        {
            // Frequency is base plus channel times step. Channel −7 gives 1602e6 − 3937500 =
            // 1598.0625 MHz, and channel 6 gives 1605.375 MHz.
            int chel1 = chel;
            return GLO_FREQU_L1_BASE + chel1 * GLO_FREQU_L1_STEP;
        }

        /// <summary>
        /// 获取glonasss L2频点
        /// </summary>
        /// <param name="chel">glonass频道号 -7～6</param>
        /// <returns>glonass L2频点</returns>
        public static double GetGloL2Fre(int chel)
        {
            // Example: channel 1 gives 1246e6 + 437500 = 1246.4375 MHz, and channel −7 gives
            // 1242.9375 MHz.
            int chel1 = chel;
            return GLO_FREQU_L2_BASE + chel1 * GLO_FREQU_L2_STEP;
        }

        /// <summary>
        /// 获取glonasss L1波长
        /// </summary>
        /// <param name="chel">glonass频道号 -7～6</param>
        /// <returns>glonass L1波长</returns>
        public static double GetGloL1B1(int chel)
        {
            int chel1 = chel;
            // This uses the same frequency as GetGloL1Fre, divided into C. Channel 0 gives
            // 299792458 / 1602e6, about 0.18714 m.
            return Constant.C / (GLO_FREQU_L1_BASE + chel1 * GLO_FREQU_L1_STEP);
        }

        /// <summary>
        /// 获取glonasss L2波长
        /// </summary>
        /// <param name="chel">glonass频道号 -7～6</param>
        /// <returns>glonass L2波长</returns>
        public static double GetGloL2B2(int chel)
        {
            int chel1 = chel;
            // Example: channel 0 gives 299792458 / 1246e6, about 0.24060 m.
            return Constant.C / (GLO_FREQU_L2_BASE + chel1 * GLO_FREQU_L2_STEP);
        }

        /// <summary>
        /// 获取瞬时格洛纳斯时(Tk)=天内从时元开始计算的秒数_以UTC为准
        /// </summary>
        /// <param name="gt">当前GPS时间</param>
        /// <param name="UTCleap">当前秒</param>
        /// <returns>格洛纳斯时的秒数_以UTC为准</returns>
        public static double GetTKFromGT(GPStime gt, int UTCleap)
        {
            DateTime newTime = gt.datetime;
            // A TimeSpan tick is 100 ns, so 1e7 ticks make one second. The shift is (10800 −
            // UTCleap) seconds: three hours forward and the leap seconds back. Example: 23:30:00
            // with UTCleap 18 becomes 02:29:42 on the next day.
            TimeSpan spane = new TimeSpan((long)((-UTCleap + 10800) * 1e7));
            newTime = gt.datetime + spane;
            // Only the time of day is kept, so a shift across midnight wraps. The 02:29:42 example
            // returns 2·3600 + 29·60 + 42 = 8982.
            return DateTimeToGloSecond(newTime);
        }

        /// <summary>
        /// 获取瞬时格洛纳斯时(Tk)=天内从时元开始计算的秒数_以UTC时间为准
        /// </summary>
        /// <param name="utcTime">gpstime时间</param>
        /// <returns>格洛纳斯时的秒数_以UTC为准</returns>
        public static double GetTKFromUTC(GPStime utcTime)
        {
            DateTime newTime = utcTime.datetime;
            // 3 × 3600 × 10^7 ticks is three hours. Unlike GetTKFromGT, no leap seconds are
            // removed, because the input is already UTC.
            TimeSpan spane = new TimeSpan(3L * 3600 * 10000000);  //3个小时
            newTime = utcTime.datetime + spane;
            return DateTimeToGloSecond(newTime);
        }

        /// <summary>
        /// 获取从格洛纳斯的天开始所经过的秒数
        /// </summary>
        /// <param name="t">时间</param>
        /// <returns>从格洛纳斯的天开始所经过的秒数</returns>
        public static double DateTimeToGloSecond(DateTime t)
        {
            double hour = t.Hour;
            double min = t.Minute;
            double Sec = t.Second;
            double Msec = t.Millisecond / 1000.0;
            double gloSec = hour * Constant.secondsNumberOfAHour + min * 60 + Sec + Msec;
            return gloSec;
        }

        /// <summary>
        ///  获取UTC的时间
        /// </summary>
        /// <param name="gpstime"></param>
        /// <param name="tk"></param>
        /// <returns></returns>
        public static int GetUTCSecond(GPStime gpstime, double tk)
        {
            // GPS time is moved forward three hours with no leap-second correction, and reduced to
            // seconds of the day like tk.
            double localSecond = Constant.DateTimeToGloSecond(gpstime.datetime + new TimeSpan(3L * 3600 * 10000000));
            double sec = localSecond - tk;

            // A difference below minus half a day means tk lies in the previous day. Example:
            // local 100 s and tk 86300 s give −86200, plus 86400 gives 200. The cast to int then
            // truncates toward zero.
            if (sec < -43200)
            {
                sec = sec + 86400; //昨天时间

            }
            return (int)sec;

        }

        /// <summary>
        /// 计算汤微司托模型 方位角
        /// </summary>
        /// <param name="n"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static double GetAziRad(double n, double e)
        {
            double azi = 0;
            // atan(e/n) only spans −π/2 to π/2, so the quadrant is restored from the signs. n =
            // −1, e = 1 gives −π/4 + π = 3π/4, and n = 1, e = −1 gives −π/4 + 2π = 7π/4. The
            // result lies in [0, 2π), measured clockwise from north.
            if (n != 0 && e != 0)
            {
                azi = Atan(e / n);
                if (n < 0)
                {
                    azi = azi + PI;
                }
                if (n > 0 && e < 0)
                {
                    azi = azi + 2 * PI;
                }
            }
            // The axis cases are set separately because the atan branch is skipped when either
            // component is zero, which also avoids dividing by n = 0.
            if (n == 0 && e > 0)
            {
                azi = PI / 2;
            }
            if (n == 0 && e < 0)
            {

                azi = 3 * PI / 2;
            }
            if (n > 0 && e == 0)
            {
                azi = 0.0;
            }
            if (n < 0 && e == 0)
            {
                azi = PI;
            }
            // With both components zero there is no direction, so 0 is returned.
            if (n == 0 && e == 0)
            {
                azi = 0.0;
            }
            return azi;
        }


        /// <summary>
        /// 等价观测值，Yang (1999), Gao and Shen (2001)
        /// </summary>
        /// <param name="VStd"></param>
        /// <param name="k0"></param>
        /// <param name="k1"></param>
        /// <returns></returns>
        public static double CalPxishu_Yang(double VStd, double k0, double k1)
        {
            // This is a three-segment weight factor. |VStd| ≤ k0 keeps full weight 1, |VStd| > k1
            // gives 0, and between them the weight falls smoothly to 0. Example: k0 = 1.5, k1 = 3,
            // VStd = 2 gives 0.75 × (1/1.5)² ≈ 0.333.
            if (Math.Abs(VStd) <= k0)
            {
                return 1;
            }
            else if (Math.Abs(VStd) > k0 && Math.Abs(VStd) <= k1)
            {
                return 1 * k0 / Math.Abs(VStd) * Math.Pow((k1 - Math.Abs(VStd)) / (k1 - k0), 2);
            }
            else if (Math.Abs(VStd) > k1)
            {
                return 0;
            }
            // This return is reached only when VStd is NaN, since every comparison with NaN is
            // false, so NaN keeps weight 1.
            return 1;

        }

        /// <summary>
        /// Returns the two-sided 95 % chi-square bounds for n degrees of freedom. x975 receives the
        /// smaller (lower) bound and x025 the larger one. For n ≤ 0 both stay 0.
        /// </summary>
        public static void ChiSquare(int n, out double x975, out double x025)
        {
            x975 = 0.0;
            x025 = 0.0;
            // The table stores one (lower, upper) pair per degree of freedom from n = 1 to 45,
            // with the lower value at index 2(n−1) and the upper one next to it.
            double[] E = { 0.001, 5.024, 0.051, 7.378, 0.216, 9.348, 0.484, 11.143, .831, 12.833, 1.237, 14.449, 1.690, 16.013, 2.180, 17.535, 2.700, 19.023, 3.247, 20.483, 3.816, 21.920, 4.404, 23.337, 5.009, 24.736, 5.629, 26.119, 6.262, 27.488, 6.908, 28.845, 7.564, 30.191, 8.231, 31.526, 8.907, 32.852, 9.591, 34.170, 10.283, 35.479, 10.982, 36.781, 11.689, 38.076, 12.401, 39.364, 13.120, 40.646, 13.844, 41.923, 14.573, 43.194, 15.308, 44.461, 16.047, 45.722, 16.791, 46.979, 17.539, 48.232, 18.291, 49.480, 19.047, 50.725, 19.806, 51.966, 20.569, 53.203, 21.336, 54.437, 22.106, 55.668, 22.878, 56.896, 23.654, 58.120, 24.433, 59.342, 25.215, 60.561, 25.999, 61.777, 26.785, 62.990, 27.575, 64.201, 28.366, 65.410 };

            // Example: n = 3 reads E[4] = 0.216 and E[5] = 9.348.
            if (n > 0 && n <= 45)
            {
                x975 = E[2 * (n - 1)];
                x025 = E[2 * (n - 1) + 1];
            }
            else if (n > 45)
            {
                // Beyond the table, the bounds come from a square-root normal approximation using
                // ±1.96. For n = 50, sqrt(99) ≈ 9.950, giving about 31.92 and 70.92.
                x975 = 0.5 * Math.Pow((-1.96 + Math.Sqrt(2 * n - 1.0)), 2);
                x025 = 0.5 * Math.Pow((1.96 + Math.Sqrt(2 * n - 1.0)), 2);
            }

        }

        /// <summary>
        /// 卡方检验
        /// </summary>
        /// <param name="n"></param>
        /// <param name="x"></param>
        /// <param name="f"></param>
        /// <returns></returns>
        public static double chi2(int n, double x, out double f)
        {

            double y, v;
            // Computes the chi-square distribution value P(X ≤ x) for n degrees of freedom, and
            // returns the density at x through f. n must be at least 1 and x positive, because f
            // divides by x.
            double g = x / 2.0;
            double P = 3.141592653589793;
            // Odd n starts from the 1-degree result 2Φ(√x) − 1, and even n starts from the
            // 2-degree result 1 − e^(−x/2). Each loop pass then adds two degrees of freedom.
            if (n % 2 != 0)
            {
                v = Math.Sqrt(g / P) * Math.Exp(-g);
                y = 2.0 * norm(Math.Sqrt(x)) - 1.0;
                double i = 0.5;
                // i steps by whole numbers from 0.5 or 1, so it reaches n/2 exactly and the
                // equality test ends the loop.
                while (i != 0.5 * n)
                {
                    y -= v / i;
                    v = v * g / i;
                    i = i + 1.0;
                }
            }
            else
            {
                v = g * Math.Exp(-g);
                y = 1.0 - Math.Exp(-g);
                double i = 1;
                while (i != 0.5 * n)
                {
                    y -= v / i;
                    v = v * g / i;
                    i = i + 1.0;
                }
            }
            // The final v divided by x is the density. Example: n = 2, x = 2 gives y = 1 − e^(−1)
            // ≈ 0.632 and f = e^(−1)/2 ≈ 0.184.
            f = v / x;
            return y;
        }

        /// <summary>
        /// 卡方逆运算
        /// </summary>
        /// <param name="n"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static double re_chi2(int n, double p)
        {
            // p is capped just below 1, so the n = 2 logarithm never sees 0 and the normal
            // quantile stays finite.
            if (p > 1 - 1e-7)
                p = 1 - 1e-7;
            // For one degree of freedom, X ≤ x means |Z| ≤ √x, so the quantile is the square of
            // the normal quantile at (1−p)/2. The sign is lost in squaring.
            if (n == 1)
            {
                double x = re_norm((1.0 - p) / 2.0);
                return x * x;
            }
            // For two degrees of freedom the distribution is closed-form. Example: p = 0.95 gives
            // −2·ln 0.05 ≈ 5.991.
            if (n == 2)
                return -2.0 * Math.Log(1.0 - p);

            // The starting guess is n(1 − g + u√g)³ with g = 2/(9n), a cube-of-normal
            // approximation that is already close for moderate n.
            double u = re_norm(p);
            double g = 2.0 / (9.0 * n);
            double x0 = 1.0 - g + u * Math.Sqrt(g);
            x0 = n * x0 * x0 * x0;
            double f = 0.0;
            while (true)
            {
                // Newton step: chi2 supplies both the distribution value y and the density f used
                // as the slope.
                double y = chi2(n, x0, out f);
                // A density too small to change 1.0 in double precision would make the step blow
                // up, so the current guess is returned instead.
                if (f + 1.0 == 1.0)
                    return x0;
                double x1 = x0 - (y - p) / f;
                // The loop stops once a step moves less than 1e-3.
                if (Math.Abs(x0 - x1) < 1e-3)
                {
                    return x1;
                }
                else
                    x0 = x1;
            }
        }


        /// <summary>
        /// 标准正态分布函数
        /// </summary>
        /// <param name="u"></param>
        /// <returns></returns>
        public static double norm(double u)
        {
            // Outside ±5 the result is clamped to exactly 0 or 1. re_norm mirrors this clamping
            // with its ±5 limits.
            if (u < -5)
                return 0.0;
            if (u > 5)
                return 1.0;
            double x = Math.Abs(u) / Math.Sqrt(2.0);
            // The polynomial is built in x = |u|/√2, and 1 − y^(−16) approximates the error
            // function of x.
            double y = 1.0 + x * (0.0705230784 + x * (0.0422820123 + x * (0.0092705272 + x * (0.0001520143 + x * (0.0002765672 + x * 0.0000430638)))));
            // The error function gives the area between −|u| and |u|, so half of it is added to or
            // subtracted from 0.5 by the sign of u. u = 0 gives y = 1, z = 0 and a result of 0.5.
            double z = 1.0 - Math.Pow(y, -16);
            if (u < 0.0)
                y = 0.5 - 0.5 * z;
            else
                y = 0.5 + 0.5 * z;
            return y;
        }

        /// <summary>
        /// 标准正态分布分位数
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static double re_norm(double p)
        {
            // Returns u such that norm(u) ≈ p. Tails beyond 0.9999997 or below 0.0000003 are
            // clamped to ±5, matching norm.
            if (p == 0.5)
                return 0;
            if (p > 0.9999997)
                return 5.0;
            if (p < 0.0000003)
                return -5.0;
            // The quantile is odd-symmetric, so only p ≥ 0.5 is computed directly.
            if (p < 0.5)
                return -re_norm(1.0 - p);
            // x = −ln(4p(1−p)) is 0 at the median and grows toward the tail. The polynomial maps
            // it to u². Example: p = 0.975 gives x ≈ 2.328 and returns about 1.96.
            double x = -Math.Log(4.0 * p * (1.0 - p));
            x = x * (1.570796288 + x * (0.03706987906 + x * (-0.0008364353589 + x * (-0.0002250947176 + x * (6.841218299E-6 + x * (5.824238515E-6 + x * (-1.04527497E-6 + x * (8.360937017E-8 + x * (-3.231081277E-9 + x * (3.657763036E-11 + x * 6.936233982E-13))))))))));
            return Math.Sqrt(x);
        }

        /// <summary>
        /// Computes a regularized incomplete beta value for half-integer parameters n1/2 and n2/2
        /// at x in (0, 1), and leaves the last recurrence term in Ux. t calls it with n1 = 1.
        /// </summary>
        public static double B(int n1, int n2, double x, ref double Ux)
        {

            int i = 0, j = 0;
            double y = 0;
            double P = 3.141592653589793;
            // The parities of n1 and n2 pick one of four closed-form starts, with i and j set to 1
            // or 2. The odd–odd start divides by x, so x must not be 0.
            if (n1 % 2 != 0 && n2 % 2 != 0)
            {
                Ux = Math.Sqrt(x * (1.0 - x)) / P;
                y = 1.0 - 2.0 * Math.Atan(Math.Sqrt((1.0 - x) / x)) / P;
                i = j = 1;
            }
            if (n1 % 2 != 0 && n2 % 2 == 0)
            {
                Ux = Math.Sqrt(x) * (1.0 - x) / 2.0;
                y = Math.Sqrt(x);
                i = 1;
                j = 2;
            }
            if (n1 % 2 == 0 && n2 % 2 != 0)
            {
                Ux = x * Math.Sqrt(1.0 - x) / 2.0;
                y = 1.0 - Math.Sqrt(1.0 - x);
                i = 2;
                j = 1;
            }
            if (n1 % 2 == 0 && n2 % 2 == 0)
            {
                Ux = x * (1.0 - x);
                y = x;
                i = j = 2;
            }
            // j climbs by 2 to n2 and then i climbs by 2 to n1. The parities match the start, so
            // the equality tests are reached. Example: n1 = n2 = 2 skips both loops and returns x.
            while (j != n2)
            {
                y = y + 2.0 * Ux / j;
                Ux = Ux * (1.0 + i / (j + 0.0)) * (1.0 - x);
                j = j + 2;
            }
            while (i != n1)
            {
                y = y - 2.0 * Ux / i;
                Ux = Ux * (1.0 + j / (0.0 + i)) * x;
                i = i + 2;
            }
            return y;
        }

        public static double t(int nn, double t, ref double f)
        {
            // A t too small to change 1.0 is treated as 0, giving the median 0.5. f is left as the
            // caller passed it.
            if (t + 1.0 == 1.0)
                return 0.5;
            // x = t²/(nn + t²) drops the sign, so the sign of t picks the lower or upper half.
            double x = t * t / (nn + t * t);
            // B returns the probability that |T| < |t|, so half of it is the area between 0 and
            // |t|.
            double y = 0.5 * B(1, nn, x, ref f);
            if (t < 0.0)
                y = 0.5 - y;
            else
                y = 0.5 + y;
            // Dividing B's final term by |t| gives the t density. Example: nn = 1, t = 1 gives
            // 0.75 and f = 1/(2π) ≈ 0.159.
            f = f / Math.Abs(t);
            return y;
        }

        public static double re_t(int n, double p)
        {
            // Upper-half quantiles are computed, and the lower half uses t's symmetry around 0.
            if (p < 0.5)
                return -re_t(n, 1.0 - p);
            // The median is 0 for every n. The Newton start there would be 0, where t returns
            // 0.5 with no density to step by.
            if (p == 0.5)
                return 0.0;
            double tv;
            double P = 3.141592653589793;
            // One degree of freedom is closed-form. Example: p = 0.75 gives tan(π/4) = 1.
            if (n == 1)
                tv = Math.Tan(P * (p - 0.5));
            else if (n == 2)
            {
                // Two degrees of freedom is closed-form too. Example: p = 0.975 gives x = 0.9025
                // and tv = sqrt(1.805/0.0975) ≈ 4.303.
                double x = 2.0 * p - 1.0;
                x = x * x;
                tv = Math.Sqrt(2.0 * x / (1.0 - x));
            }
            else
            {
                // The start is the normal quantile scaled by the t standard deviation
                // sqrt(n/(n−2)). Newton steps using t's density then run until a step is below
                // 1e-3.
                tv = re_norm(p) * Math.Sqrt(n / (n - 2.0));
                double g, u, z;
                do
                {
                    g = 0.0;
                    u = t(n, tv, ref g);
                    // g is reset before each call so that t fills it with the density at the
                    // current tv.
                    z = (u - p) / g;
                    tv = tv - z;
                } while (Math.Abs(z) >= 1e-3);
            }
            return tv;
        }

        /// <summary>
        /// 闰秒表
        /// </summary>
        private static leapseconds[] leap = 
		{
			new leapseconds(01, 07, 1981, 20),new leapseconds(01, 07, 1982, 21),new leapseconds(01, 07, 1983, 22),
			new leapseconds(01, 07, 1985, 23),new leapseconds(01, 01, 1988, 24),new leapseconds(01, 01, 1990, 25),
			new leapseconds(01, 01, 1991, 26),new leapseconds(01, 07, 1992, 27),new leapseconds(01, 07, 1993, 28),
            
			new leapseconds(01, 07, 1994, 29),new leapseconds(01, 01, 1996, 30),new leapseconds(01, 07, 1997, 31),
			new leapseconds(01, 01, 1999, 32),new leapseconds(01, 01, 2006, 33),new leapseconds(01, 01, 2009, 34),
            
			new leapseconds(01, 07, 2012, 35),new leapseconds(01, 07, 2015, 36), new leapseconds(01, 01, 2017, 37),new leapseconds(01, 1, 1, 0)
        };

        /// <summary>
        /// 返回utc秒数
        /// </summary>
        /// <param name="date">指定的时间</param>
        /// <param name="leapsec">闰秒</param>
        /// <returns>1成功，0失败</returns>
        public static int GetLeapSecond(GPStime date, ref int leapsec)
        {
            // Dates before the first table entry return 0 and leave leapsec unchanged.
            if (date.datetime < leap[0].date)
            {
                return 0;
            }

            // Each pass compares an entry with the next one. The final entry, dated 0001-01-01,
            // only marks the end of the table.
            for (int i = 0; i < leap.GetLength(0) - 1; i++)
            {
                // Each entry is dated on the day its offset takes effect, from 00:00 of that day.
                if (date.datetime >= leap[i].date && date.datetime < leap[i + 1].date)
                {
                    // Example: 2016-03-01 falls between the 2015 and 2017 entries, so leapsec
                    // becomes 36 − 19 = 17.
                    leapsec = leap[i].LeapSec;
                    return 1;
                }
                else if (date.datetime >= leap[i].date && date.datetime > leap[i + 1].date && leap[i + 1].date.Year == 1)
                {
                    // For the last real entry, the next date is year 1, so the first test can
                    // never hold and this branch applies. Example: 2020-06-01 gives 37 − 19 = 18.
                    leapsec = leap[i].LeapSec; //当前时间已经大于最后一个时间表
                    return 1;
                }
            }
            // This is reached only when no pair matches, which the earlier date check and the
            // year-1 end marker leave for dates outside the table.
            return 0;
        }

        /// <summary>
        /// 逆矩阵、求解线性方程组都要进行比较因此使用此数组作为一个范围
        /// </summary>
        public static float[] F = { 8.900000f, 8.590000f, 8.310000f, 8.050000f, 7.810000f, 7.590000f, 7.380000f, 7.180000f, 7.000000f, 6.830000f, 6.670000f, 6.520000f, 6.370000f, 6.240000f, 6.110000f, 5.990000f, 5.870000f, 5.760000f, 5.660000f, 5.560000f, 5.470000f, 5.380000f, 5.290000f, 5.210000f, 5.130000f, 5.050000f, 4.980000f, 4.910000f, 4.850000f, 4.780000f, 4.720000f, 4.660000f, 4.600000f, 4.550000f, 4.490000f, 4.440000f, 4.390000f, 4.340000f, 4.300000f, 4.250000f, 4.210000f, 4.170000f, 4.120000f, 4.080000f, 4.050000f, 4.010000f, 3.970000f, 3.940000f, 3.900000f, 3.870000f, 3.840000f, 3.800000f, 3.770000f, 3.740000f, 3.710000f, 3.690000f, 3.660000f, 3.630000f, 3.600000f, 3.580000f, 3.550000f, 3.530000f, 3.500000f, 3.480000f, 3.460000f, 3.430000f, 3.410000f, 3.390000f, 3.370000f, 3.350000f, 3.330000f, 3.310000f, 3.290000f, 3.270000f, 3.250000f, 3.230000f, 3.220000f, 3.200000f, 3.180000f, 3.160000f, 3.150000f, 3.130000f, 3.120000f, 3.100000f, 3.090000f, 3.070000f, 3.060000f, 3.040000f, 3.030000f, 3.010000f, 3.000000f, 2.990000f, 2.970000f, 2.960000f, 2.950000f, 2.930000f, 2.920000f, 2.910000f, 2.900000f, 2.880000f, 2.870000f, 2.860000f, 2.850000f, 2.840000f, 2.830000f, 2.820000f, 2.810000f, 2.800000f, 2.780000f, 2.770000f, 2.760000f, 2.750000f, 2.740000f, 2.740000f, 2.730000f, 2.720000f, 2.710000f, 2.700000f, 2.690000f, 2.680000f, 2.670000f, 2.660000f, 2.650000f, 2.650000f, 2.640000f, 2.630000f, 2.620000f, 2.610000f, 2.600000f, 2.600000f, 2.590000f, 2.580000f, 2.570000f, 2.570000f, 2.560000f, 2.550000f, 2.540000f, 2.540000f, 2.530000f, 2.520000f, 2.520000f, 2.510000f, 2.500000f, 2.500000f, 2.490000f, 2.480000f, 2.480000f, 2.470000f, 2.460000f, 2.460000f, 2.450000f, 2.450000f, 2.440000f, 2.430000f, 2.430000f, 2.420000f, 2.420000f, 2.410000f, 2.410000f, 2.400000f, 2.390000f, 2.390000f, 2.380000f, 2.380000f, 2.370000f, 2.370000f, 2.360000f, 2.360000f, 2.350000f, 2.350000f, 2.340000f, 2.340000f, 2.330000f, 2.330000f, 2.320000f, 2.320000f, 2.310000f, 2.310000f, 2.300000f, 2.300000f, 2.290000f, 2.290000f, 2.290000f, 2.280000f, 2.280000f, 2.270000f, 2.270000f, 2.260000f, 2.260000f, 2.260000f, 2.250000f, 2.250000f, 2.240000f, 2.240000f, 2.240000f, 2.230000f, 2.230000f, 2.220000f, 2.220000f, 2.220000f, 2.210000f, 2.210000f, 2.200000f, 2.200000f, 2.200000f, 2.190000f, 2.190000f, 2.190000f, 2.180000f, 2.180000f, 2.180000f, 2.170000f, 2.170000f, 2.170000f, 2.160000f, 2.160000f, 2.150000f, 2.150000f, 2.150000f, 2.150000f, 2.140000f, 2.140000f, 2.140000f, 2.130000f, 2.130000f, 2.130000f, 2.120000f, 2.120000f, 2.120000f, 2.110000f, 2.110000f, 2.110000f, 2.100000f, 2.100000f, 2.100000f, 2.100000f, 2.090000f, 2.090000f, 2.090000f, 2.080000f, 2.080000f, 2.080000f, 2.080000f, 2.070000f, 2.070000f, 2.070000f, 2.060000f, 2.060000f, 2.060000f, 2.060000f, 2.050000f, 2.050000f, 2.050000f, 2.050000f, 2.040000f, 2.040000f, 2.040000f, 2.040000f, 2.030000f, 2.030000f, 2.030000f, 2.030000f, 2.020000f, 2.020000f, 2.020000f, 2.020000f, 2.010000f, 2.010000f, 2.010000f, 2.010000f, 2.000000f, 2.000000f, 2.000000f, 2.000000f, 2.000000f, 1.990000f, 1.990000f, 1.990000f, 1.990000f, 1.980000f, 1.980000f, 1.980000f, 1.980000f, 1.980000f, 1.970000f, 1.970000f, 1.970000f, 1.970000f, 1.970000f, 1.960000f, 1.960000f, 1.960000f, 1.960000f, 1.960000f, 1.950000f, 1.950000f, 1.950000f, 1.950000f, 1.950000f, 1.940000f, 1.940000f, 1.940000f, 1.940000f, 1.940000f, 1.930000f, 1.930000f, 1.930000f, 1.930000f, 1.930000f, 1.920000f, 1.920000f, 1.920000f, 1.920000f, 1.920000f, 1.920000f, 1.910000f, 1.910000f, 1.910000f, 1.910000f, 1.910000f, 1.900000f, 1.900000f, 1.900000f, 1.900000f, 1.900000f, 1.900000f, 1.890000f, 1.890000f, 1.890000f, 1.890000f, 1.890000f, 1.890000f, 1.880000f, 1.880000f, 1.880000f, 1.880000f, 1.880000f, 1.880000f, 1.870000f, 1.870000f, 1.870000f, 1.870000f, 1.870000f, 1.870000f, 1.870000f, 1.860000f, 1.860000f, 1.860000f, 1.860000f, 1.860000f, 1.860000f, 1.850000f, 1.850000f, 1.850000f, 1.850000f, 1.850000f, 1.850000f, 1.850000f, 1.840000f, 1.840000f, 1.840000f, 1.840000f, 1.840000f, 1.840000f, 1.840000f, 1.830000f, 1.830000f, 1.830000f, 1.830000f, 1.830000f, 1.830000f, 1.830000f, 1.820000f, 1.820000f, 1.820000f, 1.820000f, 1.820000f, 1.820000f, 1.820000f, 1.820000f, 1.810000f, 1.810000f, 1.810000f, 1.810000f, 1.810000f, 1.810000f, 1.810000f, 1.800000f, 1.800000f, 1.800000f, 1.800000f, 1.800000f, 1.800000f, 1.800000f, 1.800000f, 1.790000f, 1.790000f, 1.790000f, 1.790000f, 1.790000f, 1.790000f, 1.790000f, 1.790000f, 1.790000f, 1.780000f, 1.780000f, 1.780000f, 1.780000f, 1.780000f, 1.780000f, 1.780000f, 1.780000f, 1.770000f, 1.770000f, 1.770000f, 1.770000f, 1.770000f, 1.770000f, 1.770000f, 1.770000f, 1.770000f, 1.760000f, 1.760000f, 1.760000f, 1.760000f, 1.760000f, 1.760000f, 1.760000f, 1.760000f, 1.760000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.750000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.740000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.730000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.720000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.710000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.700000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.690000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.680000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.670000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.660000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.650000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.640000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.630000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.620000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.610000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.600000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.590000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.580000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.570000f, 1.560000f };

        /// <summary>
        /// 获取glonass卫星号与频道号得字典
        /// 另外，历书还提供了各颗卫星可能使用的频道号,FDMA，最多24颗卫星
        /// </summary>
        /// <param name="prn">18号,1号卫星分别对应+1，-4 最多24信号(GPRN 36+ 32)</param>
        /// <returns>频道号-7～6</returns>
        public static int GetGloChannel(int prn)
        {
            try
            {
                // The dictionary is rebuilt on every call. Its keys are slots 1 to 24, so the
                // number inside the GLONASS system must be passed (svId from GetSatSys), not a
                // global number such as 40.
                Dictionary<int, int> dict = new Dictionary<int, int>();
                dict.Add(1, 1);
                dict.Add(2, -4);
                dict.Add(3, 5);
                dict.Add(4, 6);
                dict.Add(5, 1);
                dict.Add(6, -4);
                dict.Add(7, 5);
                dict.Add(8, 6);
                dict.Add(9, -2);
                dict.Add(10, -7);
                dict.Add(11, 0);
                dict.Add(12, -1);
                dict.Add(13, -2);
                dict.Add(14, -7);
                dict.Add(15, 0);
                dict.Add(16, -1);
                dict.Add(17, 4);
                dict.Add(18, -3);
                dict.Add(19, 3);
                dict.Add(20, 2);
                dict.Add(21, 4);
                dict.Add(22, -3);
                dict.Add(23, 3);
                dict.Add(24, 2);
                // Example: slot 2 gives channel −4, which GetGloL1Fre turns into 1602e6 − 2.25e6 =
                // 1599.75 MHz. Several slots share a channel, such as 1 and 5.
                int e = dict[prn];
                return e;
            }
            catch (Exception)
            {
                // A missing key throws inside the try and lands here. 0 is also a real channel
                // (slots 11 and 15), so callers cannot tell the two cases apart.
                return 0;
            }
        }

        /// <summary>
        /// 计算UTM尺度比=UTM尺度比 * 高程比
        /// </summary>
        /// <param name="point">计算点位</param>
        /// <param name="e">偏心距e暂时使用wgs84</param>
        /// <param name="L0">当前投影带中央子午线</param>
        /// <returns>UTM尺度比</returns>
        public static double GetUTMSacleFactor(GeoPosition point, double e, double L0)
        {
            double f = 0;
            // point.b and point.l go through Cos and Tan, so they must be in radians, and L0 must
            // use the same unit. The local f hides the class constant f inside this method.
            double c = Cos(point.b);
            double t = Tan(point.b);
            // The argument e enters only as e·cos²b, which feeds the (1 + n) term.
            double n = e * c * c;
            double l = point.l - L0;
            double k = 0;
            // The series uses the longitude difference l from the central meridian. On the
            // meridian, l = 0 gives k = 1 and the result is 0.9996.
            k = 1 + l * l * c * c * (1 + n) / 2 + Pow(l, 4) * Pow(c, 4) * (5 - 4 * Pow(t, 2)) / 24;
            f = 0.9996 * k;
            return f;
        }

        /// <summary>
        /// 计算 UTM 尺度比×椭球高程比=UTM尺度比 * 点高度
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static double GetUTMEleFactor(GeoPosition point)
        {
            double z = 0;
            double r = GetEarthRadius(point);
            // Example: r ≈ 6371000 m and h = 1000 m give about 0.999843. h is used directly as a
            // length in metres.
            z = r / (r + point.h);
            return z;
        }

        /// <summary>
        /// 计算地点对应的地球半径
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static double GetEarthRadius(GeoPosition point)
        {
            double r = A;
            double c = Cos(point.b);
            double s = Sin(point.b);
            // The literals equal A² (6378137²) and 6356752², so this is the distance from the
            // ellipsoid's centre at latitude b. b = 0 gives A, and b = π/2 gives 6356752.
            r = Sqrt((Pow(40680631590769.0 * c, 2) + Pow(40408295989504.0 * s, 2)) / (Pow(A * c, 2) + Pow(6356752 * s, 2)));
            return r;
        }
    }

    /// <summary>
    /// 闰秒基本类型,utc_gps=19s
    /// </summary>
    public class leapseconds
    {
        /// <summary>
        /// 闰秒转换表时间
        /// </summary>       
        public DateTime date = new DateTime();

        /// <summary>
        /// 闰秒
        /// </summary>      
        public int LeapSec;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="day">天</param>
        /// <param name="month">月</param>
        /// <param name="year">年</param>
        /// <param name="leapsec">闰秒</param>
        public leapseconds(int day, int month, int year, int leapsec)
        {
            // The table passes day, month and year in that order. The end marker (1, 1, 1) builds
            // 0001-01-01.
            date = new DateTime(year, month, day);
            // The stored value is the table figure less 19. Example: the 2017 entry of 37 is
            // stored as 18.
            LeapSec = leapsec - 19;//初始闰秒值
        }
    }
}

/*
 * Computes the ionospheric delay in meters for one station and satellite, using static model state
 * shared by all callers. SetIonParameter stores four alpha and four beta coefficients and switches
 * GetIon to the broadcast coefficient model. ReSetIonParameter zeroes them and switches back to a
 * fixed electron-density model that needs no parameters.
 */
using System;

namespace TropAndIon
{
    /// <summary>
    /// 电离层模型
    /// </summary>
    public class IonDelay
    {
        /// <summary>
        /// Selects the branch in GetIon; it stays false until SetIonParameter runs.
        /// </summary>
        public static bool m_bCorrectData = false;
        /// <summary>
        /// 广播星历中的电离层改正参数
        /// </summary>
        public static double[] m_dIonoAlpha = new double[4];			//广播星历中的电离层改正参数
        public static double[] m_dIonoBeta = new double[4];
        /// <summary>
        /// 从广播星历中读取电离层改正参数
        /// </summary>
        /// <param name="Alpha"></param>
        /// <param name="Beta"></param>
        public static void SetIonParameter(double[] Alpha, double[] Beta)
        {
            // Reads exactly the first four values of each array, so both arrays must hold at least
            // four.
            for (int i = 0; i < 4; i++)
            {
                m_dIonoAlpha[i] = Alpha[i];
                m_dIonoBeta[i] = Beta[i];
            }
            m_bCorrectData = true;
        }
        /// <summary>
        /// 内部函数，使电离层参数无效
        /// </summary>
        public static void ReSetIonParameter()
        {
            for (int i = 0; i < 4; i++)
            {
                m_dIonoAlpha[i] = 0;
                m_dIonoBeta[i] = 0;
            }
            m_bCorrectData = false;
        }
        /// <summary>
        /// 计算延迟值
        /// </summary>
        /// <param name="StationPos">测站坐标</param>
        /// <param name="t">卫星发射信号的时间</param>
        /// <param name="Ele">卫星的高度角</param>
        /// <param name="Azi">卫星的方位角</param>
        /// <returns>电离层延迟值，单位为米</returns>
        public static double GetIon(Position.SpatialPosition StationPos, double t, double Ele, double Azi)
        {
            double dIon = 0;
            //将测站的坐标转换为经纬度格式
            Position.GeoPosition GeoStationPos = StationPos.ConvertToGeoPosition();
            double m_dLongitude = GeoStationPos.l;
            double m_dLatitude = GeoStationPos.b;
            double m_dHeight = GeoStationPos.h;
            // Stations above 100000 get no delay. This cap also keeps D below zm in the fallback
            // branch, so Fz stays under 1 and the square root stays real.
            if (m_dHeight > 100000)					//如果测站高度过高
                return 0;
            //如果难以获取广播星历中的电子浓度参数，则采用不同的电子浓度模型
            if (m_bCorrectData == false)
            {
                double R = 6.3773972E6;
                double Hm = 350000;
                double C1 = 1E17;
                double C2 = 3E17;
                double f = GPSData.Constant.F1;
                double D, z, zm, I, Theta, Fz;
                z = Math.PI / 2 - Ele;
                //根据高度角计算穿刺点高度
                D = R + m_dHeight;
                zm = R + Hm;
                // Fz is the sine of the zenith angle at a layer 350000 above R, and thetae is that
                // angle, via atan(Fz/√(1−Fz²)), used for the 1/cos slant factor. At zenith Fz is 0
                // and the factor is 1.
                Fz = D / zm * Math.Sin(z);
                double xc = Math.Sqrt(1 - Fz * Fz);
                double thetae = Math.Atan(Fz / xc);
                //由电波穿刺点的极坐标计算本地时间t,单位为1小时
                double ts = (t % 86400) / (3600) + (m_dLongitude) * 12 / Math.PI;
                if (ts < 0) ts += 24.0;
                if (ts > 24) ts -= 24;
                //计算修改后的电离层电子浓度
                double Nm = C1;
                // The daytime term peaks at hour 14, where Nm = 4e17, and is zero at hours 8 and
                // 20. The curve is therefore continuous with the night value of 1e17.
                if (ts > 8 && ts < 20)
                    Nm = Nm + C2 * Math.Cos(((ts - 14) / 12) * Math.PI);
                dIon = 40.3 / (f * f) / Math.Cos(thetae) * Nm;
            }
            else //如果广播星历中的电子浓度参数可以获取，则必须使用广播星历中的参数
            {//方位角和高度角换算为半圆形单位
                // Angles are converted to semicircles; aS·2π recovers the azimuth in radians for
                // the cos and sin below.
                double eS = (Ele) / Math.PI;
                double aS = (Azi) / (2 * Math.PI);
                double Phi_M = m_dLatitude / Math.PI;//纬度的单位变换为半圆周单位
                double lambda_M = m_dLongitude / Math.PI;
                double Psi_f = 0.0137 / (eS + 0.11) - 0.022;
                double Phi_i = Phi_M + Psi_f * Math.Cos(aS * 2 * Math.PI);
                // The pierce-point latitude is clamped to ±0.416 semicircles before the longitude
                // and the shifted latitude Phi_m use it.
                if (Phi_i > 0.416) Phi_i = 0.416;
                if (Phi_i < -0.416) Phi_i = -0.416;
                double lambda_i = lambda_M + Psi_f * Math.Sin(aS * 2 * Math.PI) / Math.Cos(Phi_i * Math.PI);
                double Phi_m = Phi_i + 0.064 * Math.Cos((lambda_i - 1.617) * Math.PI);
                double A = 0, T = 0;
                int n;
                for (n = 0; n < 4; n++)
                {
                    A += m_dIonoAlpha[n] * Math.Pow(Phi_m, n);
                    T += m_dIonoBeta[n] * Math.Pow(Phi_m, n);
                }
                // The amplitude is clamped at 0 and the period at a minimum of 72000, so the
                // daytime term never turns negative.
                if (A < 0) A = 0;
                if (T < 72000) T = 72000;
                //计算4点本地时
                double tt = 43200 * lambda_i + t % 86400;
                if (tt >= 86400) tt -= 86400;
                if (tt < 0) tt += 86400;
                // X is the phase relative to 50400 local time. Inside ±1.57 the cosine is replaced
                // by its fourth-order series; outside it only the constant 5e-9 remains. Both are
                // scaled by F and converted by Constant.C into the returned meters.
                double X = 2 * Math.PI * (tt - 50400) / T;
                double F = 1.0 + 16 * Math.Pow((0.53 - eS), 3);
                double ddIon = 0;
                if (Math.Abs(X) < 1.57)
                    ddIon = F * (5E-9 + A * (1.0 - Math.Pow(X, 2) / 2.0 + Math.Pow(X, 4) / 24.0));
                else
                    ddIon = F * 5E-9;
                dIon = ddIon * GPSData.Constant.C;
            }
            return dIon;
        }
    }
}

/*
 * Computes the tropospheric delay in meters from a station position and an elevation angle, using
 * the Hopfield or the Saastamoinen model as the TropType argument chooses. Both models start from
 * static surface pressure, temperature and humidity, which SetAtmosphereParameter replaces. Both
 * reduce those values to station height with the same formulas. Any other TropType value returns
 * 0.
 */
using System;
using GPSData;

namespace TropAndIon
{
    /// <summary>
    /// 对流层模型
    /// </summary>
    public class TropDelay
    {
        //考虑本地环境的影响
        private static double m_dPS = 1013.25;
        private static double m_dTS = 25.0;
        private static double m_dHS = 50.0;
        /// <summary>
        /// 设置本地大气参数
        /// </summary>
        /// <param name="t">温度</param>
        /// <param name="p">压力</param>
        /// <param name="h">湿度</param>
        public static void SetAtmosphereParameter(double t, double p, double h)
        {
            // Each value is range-checked on its own against an open interval. A value outside its
            // interval falls back to the same default the field starts with: for example, p = 3000
            // sets 1013.25 while valid t and h are still accepted.
            double DefaultT = 25.0, DefaultP = 1013.25, DefaultH = 50.0;
            if (t > -50 && t < 100)
                m_dTS = t;
            else
                m_dTS = DefaultT;
            if (p > 500 && p < 2000)
                m_dPS = p;
            else
                m_dPS = DefaultP;
            if (h > 0 && h < 100)
                m_dHS = h;
            else
                m_dHS = DefaultH;
        }
        /// <summary>
        /// 计算延迟值
        /// </summary>
        /// <param name="StationPos">测站坐标</param>
        /// <param name="Ele">卫星的高度角</param>
        /// <returns>对流层延迟值，单位为米</returns>
        public static double GetTropDelay(TropType troptype, Position.SpatialPosition StationPos, double Ele)
        {
            Position.GeoPosition GeoStationPos = StationPos.ConvertToGeoPosition();
            double height = GeoStationPos.h;                   //测站高
            // Stations more than 10000 above or below the reference height get 0 from both models.
            if (Math.Abs(height) > 10000)						//如果测站高度过高
                return 0;
            double latitude = GeoStationPos.b;                  //测站的纬度
            double dTrop = 0;
            switch (troptype)
            {
                case TropType.Hopfield:
                    dTrop = GetHopfieldTropDelay(height, Ele);
                    break;
                case TropType.Saatamoinen:
                    dTrop = GetSaatamoinenTropDelay(latitude, height, Ele);
                    break;
                default:
                    break;
            }
            return dTrop;
        }
        /// <summary>
        /// Hopfield对流层模型
        /// </summary>
        /// <param name="Height">测站高度</param>
        /// <param name="Ele">卫星的高度角</param>
        /// <returns>对流层延迟值，单位为米</returns>
        private static double GetHopfieldTropDelay(double Height, double Ele)
        {
            double dTrop = 0;
            if (Ele < 0.0)
                return 0;
            double zero_h = Height;
            // Surface values are reduced to station height. Pressure follows a power law,
            // temperature falls by 0.0065 per unit of height, and humidity decays exponentially;
            // for example, at height 1000 a temperature of 25 becomes 18.5.
            double p = m_dPS * Math.Pow((1 - 2.26E-5 * zero_h), 5.225);
            double t = m_dTS - zero_h * 0.0065;
            double h = m_dHS * Math.Exp(-6.396E-4 * zero_h);
            double T0 = t + 273.15;
            // e is the water-vapour pressure, from relative humidity and an exponential in the
            // absolute temperature T0.
            double e = (h / 100) * Math.Exp(-37.2465 + 0.213166 * T0 - 2.56908E-4 * T0 * T0);
            double[] AA = new double[9];
            double[] K = new double[2];				//hopfield 模型参数
            double[] HH = new double[2];				//hopfield 模型参数
            double ae;
            double smt, smt2, NormE, NormE2, sinE, cosE;
            //计算参数
            K[0] = 7.76E-5 * p / (T0);
            K[1] = 3.73E-1 * e / T0 / T0;
            HH[0] = 40.136 + 0.14872 * (T0 - 273.16);
            HH[1] = 11.0;
            ae = (6378.00 + zero_h / 1000);		//相对于地心的地球半径
            dTrop = 0;
            sinE = Math.Sin(Ele);
            cosE = Math.Cos(Ele);
            for (int i = 0; i < 2; i++)
            {
                // smt is the slant distance in km from the station to the top of layer i, along
                // elevation Ele.
                smt = (ae + HH[i]) * (ae + HH[i]) - ae * cosE * (ae * cosE);
                smt = Math.Sqrt(smt) - ae * sinE;
                NormE = -sinE / HH[i];					//standard element normal
                NormE2 = -cosE * cosE / (2 * HH[i] * ae);
                AA[0] = 1;
                AA[1] = 4 * NormE;
                AA[2] = 6 * NormE * NormE + 4 * NormE2;
                AA[3] = 4 * NormE * (NormE * NormE + 3 * NormE2);
                AA[4] = NormE * NormE * NormE * NormE + 12 * NormE * NormE * NormE2 + 6 * NormE2 * NormE2;
                AA[5] = 4 * NormE * NormE2 * (NormE * NormE + 3 * NormE2);
                AA[6] = NormE2 * NormE2 * (6 * NormE * NormE + 4 * NormE2);
                AA[7] = 4 * NormE * NormE2 * NormE2 * NormE2;
                AA[8] = NormE2 * NormE2 * NormE2 * NormE2;

                double a1, sm;
                a1 = 0;
                sm = 1;
                // Sums AA[ii]·smt^(ii+1)/(ii+1) over nine terms. The factor 1000 then turns km
                // into meters before scaling by K.
                for (int ii = 0; ii < 9; ii++)
                {
                    sm = sm * smt;
                    a1 += AA[ii] / (ii + 1) * sm;
                }
                dTrop += 1000 * a1 * K[i];
            }
            return dTrop;
        }
        /// <summary>
        /// Saastomoinen对流层模型
        /// </summary>
        /// <param name="B">测站纬度</param>
        /// <param name="Height">测站高度</param>
        /// <param name="Ele">卫星的高度角</param>
        /// <returns>对流层延迟值，单位为米</returns>
        private static double GetSaatamoinenTropDelay(double B, double Height, double Ele)
        {
            double dTrop = 0;
            if (Ele < 0.0)
                return 0;
            double zero_h = Height;
            double p = m_dPS * Math.Pow((1 - 2.26E-5 * zero_h), 5.225);
            double t = m_dTS - zero_h * 0.0065;
            double h = m_dHS * Math.Exp(-6.396E-4 * zero_h);
            double T0 = t + 273.15;
            double tempRH = h / 100;
            double tempRWV = tempRH * Math.Exp(-37.2465 + 0.213166 * T0 - 2.56908E-4 * T0 * T0);
            // tempH is the height in km used for the gravity term in tempR, where B is the
            // latitude in radians.
            double tempH = Height / 1000.0;
            double tempe = (h / 100) * 6.11 * Math.Pow(10, 7.5 * t / (t + 237.3));
            double tempR = 1 - 0.00266 * Math.Cos(2 * B) - 0.00028 * tempH;
            // At sea level with p = 1013.25 and B = 0, tempR is 0.99734 and dHD is about 2.313 m.
            double dHD = 0.002277 * p / tempR;			//zenith hydrostatic delay  单位为米
            double dWD = 0.002277 * (1255.0 / T0 + 0.05) * tempe / tempR;	//zenith wet delay  单位为米
            //膨胀函数
            double mSH = 1.0 / (Math.Sin(Ele) + 0.00143 / (Math.Tan(Ele) + 0.0455));
            double mSW = 1.0 / (Math.Sin(Ele) + 0.00035 / (Math.Tan(Ele) + 0.017));
            dTrop = dHD * mSH + dWD * mSW;
            return dTrop;
        }
    }

}

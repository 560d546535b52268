/*
 * Holds one satellite's ephemeris in state-vector form, meaning position, velocity and
 * acceleration on each axis plus clock corrections and timing fields. It round-trips this through
 * ISerializable, with keys named after the fields. Every key except TauC is required on read; TauC
 * is optional and stays 0 when absent.
 */
using System;
using System.Runtime.Serialization;
namespace GPSData
{
    /// <summary>
    /// GLONASS星历参数
    /// </summary>
    [Serializable()]
    public class GLONav : ISerializable
    {
        public int prn;
        public GPStime referenceTime;  //星历参考时刻
        public double Tb;//星历参考时刻
        public double TauC;
        public double TauN;//卫星钟差改正数
        public double GammaN;//卫星相对频率偏差
        public double Tk;//电文帧时刻
        public int leapseconds;//跳秒
        public double x;//X坐标
        public double u;//X方向速度
        public double xls;//X方向加速度
        public int status;//卫星健康状况
        public double y;//Y坐标
        public double v;//Y方向速度
        public double yls;//Y方向加速度
        public int channel;
        public double z;//Z坐标
        public double w;//Z方向速度
        public double zls;//Z方向加速度
        public int rundays;


        public GLONav() { }
        /// <summary>
        /// Keys are read by name in any order, but each key and Get type must mirror GetObjectData;
        /// for example, prn, status, channel, leapseconds and rundays are ints read with GetInt32.
        /// </summary>
        public GLONav(SerializationInfo info, StreamingContext context)
        {
            prn = info.GetInt32("prn");
            referenceTime = (GPStime)info.GetValue("referenceTime", typeof(GPStime));
            Tb = info.GetDouble("Tb");
            TauN = info.GetDouble("TauN");
            GammaN = info.GetDouble("GammaN");
            Tk = info.GetDouble("Tk");
            leapseconds = info.GetInt32("leapseconds");
            x = info.GetDouble("x");
            u = info.GetDouble("u");
            xls = info.GetDouble("xls");
            status = info.GetInt32("status");
            y = info.GetDouble("y");
            v = info.GetDouble("v");
            yls = info.GetDouble("yls");
            channel = info.GetInt32("channel");
            z = info.GetDouble("z");
            w = info.GetDouble("w");
            zls = info.GetDouble("zls");
            rundays = info.GetInt32("rundays");
            // TauC is fetched last, inside a try, so a payload without it does not lose the whole
            // object. When GetDouble throws, no assignment happens and TauC keeps its default 0.
            try
            {
                TauC = info.GetDouble("TauC");
            }
            catch (Exception ex)
            {

            }

        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("prn", prn);
            info.AddValue("referenceTime", referenceTime);
            info.AddValue("Tb", Tb);
            info.AddValue("TauN", TauN);
            info.AddValue("GammaN", GammaN);
            info.AddValue("Tk", Tk);
            info.AddValue("leapseconds", leapseconds);
            info.AddValue("x", x);
            info.AddValue("u", u);
            info.AddValue("xls", xls);
            info.AddValue("status", status);
            info.AddValue("y", y);
            info.AddValue("v", v);
            info.AddValue("yls", yls);
            info.AddValue("channel", channel);
            info.AddValue("z", z);
            info.AddValue("w", w);
            info.AddValue("zls", zls);
            info.AddValue("rundays", rundays);
            // TauC is always written, so objects serialized by this class carry it and read back
            // without the fallback.
            info.AddValue("TauC", TauC);

        }

    }




}

using System;

namespace BaseGPSData {
    /// <summary>
    /// RTK定位PPK模式数据
    /// </summary>
    public class PPKData {
        /// <summary>
        /// 位置精度因子
        /// </summary>
        public float Dop = 0f;
        /// <summary>
        /// 卫星数
        /// </summary>
        public byte SatNum = 0;
        /// <summary>
        /// 平面精度：水平均方根
        /// </summary>
        public float Prms = 0;
        /// <summary>
        /// 高程精度：垂直均方根
        /// </summary>
        public float Hrms = 0;
        /// <summary>
        /// X精度
        /// </summary>
        public double sdx = 0;
        /// <summary>
        /// Y精度
        /// </summary>
        public double sdy = 0;
        /// <summary>
        /// Z精度
        /// </summary>
        public double sdz = 0;
        /// <summary>
        /// 基站纬度
        /// </summary>
        public double baseb = 0;
        /// <summary>
        /// 基站经度
        /// </summary>
        public double basel = 0;
        /// <summary>
        /// 基站大地高
        /// </summary>
        public double baseh = 0;
        /// <summary>
        /// 流动站天线高
        /// </summary>
        public double roverAntHeight = 0;
        /// <summary>
        /// RTK定位模式
        /// </summary>
        public int PosType = -1;
        /// <summary>
        /// 记录时间,GPST格式
        /// </summary>
        public DateTime StoreTime = new DateTime();
        /// <summary>
        /// 测站大地坐标系位置，单位：度和米，保留六位小数
        /// </summary>
        public BLH BLH84 = new BLH();

        /// <summary>
        /// 解析PPK定位数据
        /// </summary>
        /// <param name="bs"></param>
        /// <param name="s"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static bool TryParse(byte[] bs, int s, out PPKData pt) {
            // Record layout from offset s: seven 4-byte ints (type, year, month, day, hour,
            // minute, second), three 8-byte doubles (B, L, H), then four 2-byte fields; 46 bytes
            // in all, read in machine byte order.
            pt = new PPKData();
            pt.PosType = BitConverter.ToInt32(bs, s);
            s += 4;
            int year = BitConverter.ToInt32(bs, s);
            s += 4;
            int month = BitConverter.ToInt32(bs, s);
            s += 4;
            int day = BitConverter.ToInt32(bs, s);
            s += 4;
            int hour = BitConverter.ToInt32(bs, s);
            s += 4;
            int min = BitConverter.ToInt32(bs, s);
            s += 4;
            int sec = BitConverter.ToInt32(bs, s);
            s += 4;
            // DateTime throws on an out-of-range field, so a corrupt record raises an exception
            // instead of returning false.
            pt.StoreTime = new DateTime(year, month, day, hour, min, sec);
            pt.BLH84.B = BitConverter.ToDouble(bs, s);
            s += 8;
            pt.BLH84.L = BitConverter.ToDouble(bs, s);
            s += 8;
            pt.BLH84.H = BitConverter.ToDouble(bs, s);
            s += 8;
            // Stored in tenths: a raw value of 15 gives a DOP of 1.5.
            pt.Dop = (float)(BitConverter.ToUInt16(bs, s) / 10.0);
            s += 2;
            // The satellite count takes a 2-byte slot but only its low byte is kept; counts above
            // 255 wrap.
            pt.SatNum = (byte)BitConverter.ToChar(bs, s);
            s += 2;
            pt.Hrms = (float)(BitConverter.ToUInt16(bs, s) / 10.0);
            s += 2;
            pt.Prms = (float)(BitConverter.ToUInt16(bs, s) / 10.0);
            return true;
        }
    }
}

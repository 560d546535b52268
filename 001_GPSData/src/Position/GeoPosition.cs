/*
 * Holds one geodetic position as public latitude b, longitude l and height h, with copy helpers,
 * ISerializable support, and conversions that hand this object to PositionTransform. The
 * transforms pass b and l straight to Math.Sin and Math.Cos, so both are in radians.
 */
using System;
using System.Runtime.Serialization;

namespace Position
{
    /// <summary>
    /// 地理坐标结构
    /// </summary>    
    [Serializable]
    public class GeoPosition : ISerializable
    {
        /// <summary>
        /// 纬度
        /// </summary>
        public double b;
        /// <summary>
        /// 经度
        /// </summary>
        public double l;
        /// <summary>
        /// 高程
        /// </summary>
        public double h;

        public GeoPosition(double B, double L, double H)
        {
            b = B;
            l = L;
            h = H;
        }

        public GeoPosition()
        {
            b = 0;
            l = 0;
            h = 0;
        }

        /// <summary>
        /// Copies values from pos, so later changes to either object do not affect the other; a
        /// null pos throws NullReferenceException.
        /// </summary>
        public GeoPosition(GeoPosition pos)
        {
            b = pos.b;
            l = pos.l;
            h = pos.h;
        }

        public GeoPosition Clone()
        {
            GeoPosition pos = new GeoPosition(b, l, h);
            return pos;
        }

        /// <summary>
        /// 转换成空间直角坐标系坐标
        /// </summary>
        /// <returns></returns>
        public SpatialPosition ConvertToSpatialPosition()
        {
            // Produces earth-centred x, y, z through the closed-form Geo2Spatial.
            return PositionTransform.Geo2Spatial(this);
        }

        /// <summary>
        /// 转换成平面站心坐标系坐标
        /// </summary>
        /// <returns></returns>
        public PlanePosition ConvertToZxdp(SpatialPosition carPosition0)
        {
            // carPosition0 is the station origin in spatial coordinates; the result is this
            // point's north, east and up offset from it.
            return PositionTransform.Geo2Zxdp(this, carPosition0);
        }



        /// <summary>
        /// 序列化类的构造函数
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public GeoPosition(SerializationInfo info, StreamingContext context)
        {
            // Reads the same keys that GetObjectData writes; renaming a key on only one side
            // breaks deserialization.
            b = info.GetDouble("b");
            l = info.GetDouble("l");
            h = info.GetDouble("h");
        }

        /// <summary>
        /// 将需要序列化的数据添加到SerializationInfo类中
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("b", b);
            info.AddValue("l", l);
            info.AddValue("h", h);
        }
    }
}

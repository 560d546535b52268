/*
 * Holds one earth-centred cartesian position x, y, z, with copy helpers, straight-line distance,
 * ISerializable support, and conversions that pass this object to PositionTransform.
 * ConvertToGeoPosition runs the iterative Spatial2Geo, while ConvertToZxdp treats this object as
 * the point and carPosition0 as the station origin.
 */
using System;
using System.Runtime.Serialization;

namespace Position
{
    /// <summary>
    /// 空间直角坐标
    /// </summary>
    [Serializable]
    public class SpatialPosition : ISerializable
    {
        /// <summary>
        /// 空间X坐标
        /// </summary>
        public double x;
        /// <summary>
        /// 空间Y坐标
        /// </summary>
        public double y;
        /// <summary>
        /// 空间Z坐标
        /// </summary>
        public double z;

        public SpatialPosition(double X, double Y, double Z)
        {
            x = X;
            y = Y;
            z = Z;
        }

        public SpatialPosition()
        {
            x = 0;
            y = 0;
            z = 0;
        }


        /// <summary>
        /// Copies the three coordinates into an independent object; a null pos throws
        /// NullReferenceException.
        /// </summary>
        public SpatialPosition(SpatialPosition pos)
        {
            x = pos.x;
            y = pos.y;
            z = pos.z;
        }


        /// <summary>
        /// 转换成大地坐标
        /// </summary>
        /// <returns></returns>
        public GeoPosition ConvertToGeoPosition()
        {
            // Result angles are in radians, and the height comes from the iteration that ends at a
            // 1e-11 radian change.
            return PositionTransform.Spatial2Geo(this);
        }

        /// <summary>
        /// 转换成平面站心坐标系坐标
        /// </summary>
        /// <returns></returns>
        public PlanePosition ConvertToZxdp(SpatialPosition carPosition0)
        {
            // Result is relative to carPosition0; passing this object as its own origin gives (0,
            // 0, 0).
            return PositionTransform.Spatial2Zxdp(this, carPosition0);
        }


        /// <summary>
        /// 求两点之间的距离
        /// </summary>
        /// <returns></returns>
        public static double Distance(SpatialPosition a, SpatialPosition b)
        {
            // Three-dimensional Euclidean distance in the coordinates' units; (1, 2, 2) and (0, 0,
            // 0) are 3 apart.
            return Math.Sqrt(((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z)));
        }


        public SpatialPosition Clone()
        {
            SpatialPosition pos = new SpatialPosition(this);
            return pos;
        }



        /// <summary>
        /// 序列化类的构造函数
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public SpatialPosition(SerializationInfo info, StreamingContext context)
        {
            // Keys mirror those written in GetObjectData; both sides must change together.
            x = info.GetDouble("x");
            y = info.GetDouble("y");
            z = info.GetDouble("z");
        }

        /// <summary>
        /// 将需要序列化的数据添加到SerializationInfo类中
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("x", x);
            info.AddValue("y", y);
            info.AddValue("z", z);
        }
    }
}

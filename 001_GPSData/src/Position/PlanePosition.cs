/*
 * Stores a local north, east, up offset from a station origin, as filled by
 * PositionTransform.Geo2Zxdp and Spatial2Zxdp, with copy helpers, horizontal distance and
 * ISerializable support.
 */
using System;
using System.Runtime.Serialization;

namespace Position
{
    /// <summary>
    /// 平面坐标结构
    /// </summary>
    [Serializable]
    public class PlanePosition : ISerializable
    {
        public double n;
        public double e;
        public double u;

        public PlanePosition(double N, double E, double U)
        {
            n = N;
            e = E;
            u = U;
        }

        public PlanePosition()
        {
            n = 0;
            e = 0;
            u = 0;
        }

        public PlanePosition(PlanePosition pos)
        {
            n = pos.n;
            e = pos.e;
            u = pos.u;
        }

        public PlanePosition Clone()
        {
            // Goes through the copy constructor, so the clone is independent of this object.
            PlanePosition pos = new PlanePosition(this);
            return pos;
        }


        /// <summary>
        /// Horizontal distance only; u is ignored, so (3, 4, 10) and (0, 0, 0) are 5 apart.
        /// </summary>
        public static double Distance(PlanePosition pos1, PlanePosition pos2)
        {
            double tmp = Math.Sqrt((pos1.n - pos2.n) * (pos1.n - pos2.n) + (pos1.e - pos2.e) * (pos1.e - pos2.e));
            return tmp;
        }

        /// <summary>
        /// 序列化类的构造函数
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public PlanePosition(SerializationInfo info, StreamingContext context)
        {
            // Keys mirror those written in GetObjectData; both sides must change together.
            n = info.GetDouble("n");
            e = info.GetDouble("e");
            u = info.GetDouble("u");
        }

        /// <summary>
        /// 将需要序列化的数据添加到SerializationInfo类中
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("n", n);
            info.AddValue("e", e);
            info.AddValue("u", u);
        }
    }
}

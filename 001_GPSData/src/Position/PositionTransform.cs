/*
 * Converts between geodetic (b, l, h), earth-centred (x, y, z) and local north-east-up
 * coordinates, and builds 3×3 matrices between their differentials. Geo2Spatial and Spatial2Geo
 * are the base pair; the station-centred transforms call them and then rotate a coordinate
 * difference by the origin's latitude and longitude. All methods are static and keep no state,
 * reading only GPSData.Constant.A and ee, and every angle is in radians.
 */
using System;
using Algorithm;

namespace Position
{
    /// <summary>
    /// 坐标系之间的变换类
    /// </summary>
    public class PositionTransform
    {
        /// <summary>
        /// 大地坐标转换成空间直角坐标
        /// </summary>
        /// <param name="wgsPosition"></param>
        /// <returns></returns>
        public static SpatialPosition Geo2Spatial(GeoPosition wgsPosition)
        {
            SpatialPosition carPosition;
            // N is A / sqrt(1 − ee·sin²b), and z scales it by (1 − ee). Example: b = 0 and l = 0
            // give x = A + h, y = 0 and z = 0.
            double N = GPSData.Constant.A / Math.Sqrt(1 - GPSData.Constant.ee * Math.Pow(Math.Sin(wgsPosition.b), 2));
            double x = (N + wgsPosition.h) * Math.Cos(wgsPosition.b) * Math.Cos(wgsPosition.l);
            double y = (N + wgsPosition.h) * Math.Cos(wgsPosition.b) * Math.Sin(wgsPosition.l);
            double z = (N * (1 - GPSData.Constant.ee) + wgsPosition.h) * Math.Sin(wgsPosition.b);

            carPosition = new SpatialPosition(x, y, z);
            return carPosition;
        }

        /// <summary>
        /// 空间直角坐标转换成大地坐标
        /// </summary>
        /// <param name="carPosition"></param>
        /// <returns></returns>
        public static GeoPosition Spatial2Geo(SpatialPosition carPosition)
        {
            GeoPosition geoposition;
            // Atan2 keeps the longitude in the right quadrant over the full −π to π range.
            double L = Math.Atan2(carPosition.y, carPosition.x);
            double tmp1, tmp2, B, B0, N;
            double r = Math.Sqrt(carPosition.x * carPosition.x + carPosition.y * carPosition.y + carPosition.z * carPosition.z);
            // Starts from atan(z / p), where p is the distance from the Z axis; when x and y are
            // both zero, z / p is ±infinity and the start is ±π/2.
            tmp1 = Math.Atan(carPosition.z / Math.Sqrt(carPosition.x * carPosition.x + carPosition.y * carPosition.y));
            B = tmp1;
            // Each pass recomputes N from the current B and refines B, stopping once successive
            // values differ by at most 1e-11 radians; after the loop, N is the value computed from
            // the previous B.
            do
            {
                B0 = B;
                tmp2 = Math.Sqrt(1 - GPSData.Constant.ee * Math.Sin(B) * Math.Sin(B));
                N = GPSData.Constant.A / tmp2;
                B = Math.Atan((carPosition.z + N * GPSData.Constant.ee * Math.Sin(B)) / Math.Sqrt(carPosition.x * carPosition.x + carPosition.y * carPosition.y));
            }
            while (Math.Abs(B - B0) > 0.00000000001);
            // r·cos(tmp1) equals p, so H is p / cos B − N.
            double H=r*Math.Cos(tmp1)/Math.Cos(B)-N;
            geoposition = new GeoPosition(B, L, H);
            return geoposition;
        }


        /// <summary>
        /// 求地理坐标向空间直角坐标的转换微分矩阵
        /// </summary>
        /// <param name="gpos"></param>
        /// <returns></returns>
        public static Matrix GetXYZToBLHDiffMatrix(GeoPosition gpos)
        {
            // A rotates earth-centred axes to north, east and up at gpos. B scales by 1/(M + h)
            // for latitude, 1/((N + h)·cos b) for longitude and 1 for height, so B·A maps dX, dY,
            // dZ to db, dl, dh. Only the diagonal of B is assigned.
            Matrix A = new Matrix(3, 3);
            Matrix B = new Matrix(3, 3);
            Matrix Jacob = new Matrix(3, 3);
            double sB = Math.Sin(gpos.b); double cB = Math.Cos(gpos.b);
            double sL = Math.Sin(gpos.l); double cL = Math.Cos(gpos.l);
            double e2 = GPSData.Constant.ee;
            double a = GPSData.Constant.A;
            // M = a / (1 − e2·sin²b)^1.5 and N = a / (1 − e2·sin²b)^0.5, the radii that convert
            // metres to radians of latitude and longitude.
            double M = a / Math.Pow((1 - e2 * sB * sB), 1.5);
            double N = a / Math.Pow((1 - e2 * sB * sB), 0.5);
            A[0, 0] = (-1) * sB * cL; A[0, 1] = (-1) * sB * sL; A[0, 2] = (1) * cB;
            A[1, 0] = (-1) * sL; A[1, 1] = (1) * cL; A[1, 2] = 0;
            A[2, 0] = cB * cL; A[2, 1] = cB * sL; A[2, 2] = sB;
            B[0, 0] = 1 / (M + gpos.h); B[1, 1] = 1 / (N + gpos.h) / cB; B[2, 2] = 1;
            Jacob = B * A;
            return Jacob;
        }
        /// <summary>
        /// 求空间直角坐标向地理坐标的转换微分矩阵
        /// </summary>
        /// <param name="gpos"></param>
        /// <returns></returns>
        public static Matrix GetBLHToXYZDiffMatrix(GeoPosition gpos)
        {

            // Here A is the transpose of the rotation above and B holds M + h, (N + h)·cos b and
            // 1, so A·B maps db, dl, dh to dX, dY, dZ. For example, entry [0,0] is −(M + h)·sin
            // b·cos l, the change in X per radian of latitude.
            Matrix A = new Matrix(3, 3);
            Matrix B = new Matrix(3, 3);
            Matrix Jacob = new Matrix(3, 3);
            double sB = Math.Sin(gpos.b); double cB = Math.Cos(gpos.b);
            double sL = Math.Sin(gpos.l); double cL = Math.Cos(gpos.l);
            double e2 = GPSData.Constant.ee;
            double a = GPSData.Constant.A;
            double M = a / Math.Pow((1 - e2 * sB * sB), 1.5);
            double N = a / Math.Pow((1 - e2 * sB * sB), 0.5);
            A[0, 0] = (-1) * sB * cL; A[0, 1] = (-1) * sL; A[0, 2] = cB * cL;
            A[1, 0] = (-1) * sB * sL; A[1, 1] = (1) * cL; A[1, 2] = cB * sL;
            A[2, 0] = cB; A[2, 1] = 0; A[2, 2] = sB;
            B[0, 0] = M + gpos.h; B[1, 1] = (N + gpos.h) * cB; B[2, 2] = 1;
            Jacob = A * B;
            return Jacob;
        }

        public static Matrix GetXYZToxyHDiffMatrix(GeoPosition gpos)
        {
            // Returns only the rotation from earth-centred differences to north, east and up, with
            // no scaling; gpos supplies just its two angles.
            Matrix A = new Matrix(3, 3);
            Matrix Jacob = new Matrix(3, 3);
            double sB = Math.Sin(gpos.b); double cB = Math.Cos(gpos.b);
            double sL = Math.Sin(gpos.l); double cL = Math.Cos(gpos.l);
            A[0, 0] = (-1) * sB * cL; A[0, 1] = (-1) * sB * sL; A[0, 2] = (1) * cB;
            A[1, 0] = (-1) * sL; A[1, 1] = (1) * cL; A[1, 2] = 0;
            A[2, 0] = cB * cL; A[2, 1] = cB * sL; A[2, 2] = sB;
            Jacob = A;
            return Jacob;
        }

        public static Matrix GetxyHToXYZDiffMatrix(GeoPosition gpos)
        {
            // Transpose of the rotation above; since that rotation is orthogonal, the two matrices
            // are each other's inverse.
            Matrix A = new Matrix(3, 3);
            Matrix Jacob = new Matrix(3, 3);
            double sB = Math.Sin(gpos.b); double cB = Math.Cos(gpos.b);
            double sL = Math.Sin(gpos.l); double cL = Math.Cos(gpos.l);
            A[0, 0] = (-1) * sB * cL; A[0, 1] = (-1) * sL; A[0, 2] = cB * cL;
            A[1, 0] = (-1) * sB * sL; A[1, 1] = (1) * cL; A[1, 2] = cB * sL;
            A[2, 0] = cB; A[2, 1] = 0; A[2, 2] = sB;
            Jacob = A;
            return Jacob;
        }

        /// <summary>
        /// 大地坐标(手动)转成站心坐标
        /// </summary>
        /// <param name="wgsPosition"></param>
        /// <param name="carPosition0"></param>
        /// <returns></returns>
        public static PlanePosition Geo2Zxdp(GeoPosition wgsPosition, SpatialPosition carPosition0)
        {
            PlanePosition psPosition = new PlanePosition();
            SpatialPosition tmpPos = new SpatialPosition();
            //先得到两个空间直角坐标系,然后把wgsPosition转成carPosition,相减得到x,y,z,然后套用公式转置得到n,e,u
            SpatialPosition carPosition = Geo2Spatial(wgsPosition);
            // The origin's angles come from Spatial2Geo on carPosition0, so the rotation uses
            // geodetic latitude and longitude at the origin.
            GeoPosition geoPosition0 = Spatial2Geo(carPosition0);

            tmpPos.x = carPosition.x - carPosition0.x;
            tmpPos.y = carPosition.y - carPosition0.y;
            tmpPos.z = carPosition.z - carPosition0.z;

            // At b0 = 0 and l0 = 0 these reduce to n = dz, e = dy and u = dx, and a point equal to
            // the origin gives (0, 0, 0).
            psPosition.n = (-Math.Sin(geoPosition0.b) * Math.Cos(geoPosition0.l) * tmpPos.x - Math.Sin(geoPosition0.b) * Math.Sin(geoPosition0.l) * tmpPos.y + Math.Cos(geoPosition0.b) * tmpPos.z);
            psPosition.e = (-Math.Sin(geoPosition0.l) * tmpPos.x + Math.Cos(geoPosition0.l) * tmpPos.y);
            psPosition.u = (Math.Cos(geoPosition0.b) * Math.Cos(geoPosition0.l) * tmpPos.x + Math.Cos(geoPosition0.b) * Math.Sin(geoPosition0.l) * tmpPos.y + Math.Sin(geoPosition0.b) * tmpPos.z);
            return psPosition;
        }

        /// <summary>
        /// 空间直角坐标转成站心坐标
        /// </summary>
        /// <param name="carPosition"></param>
        /// <param name="carPosition0"></param>
        /// <returns></returns>
        public static PlanePosition Spatial2Zxdp(SpatialPosition carPosition, SpatialPosition carPosition0)
        {
            // Same rotation as Geo2Zxdp, but the point is already in spatial coordinates, so no
            // Geo2Spatial step is needed.
            PlanePosition psPosition = new PlanePosition();
            SpatialPosition tmpPos = new SpatialPosition();
            //两个空间直角坐标相减得到x,y,z,然后套用公式转置得到n,e,u
            GeoPosition geoPosition0 = Spatial2Geo(carPosition0);

            tmpPos.x = carPosition.x - carPosition0.x;
            tmpPos.y = carPosition.y - carPosition0.y;
            tmpPos.z = carPosition.z - carPosition0.z;

            psPosition.n = (-Math.Sin(geoPosition0.b) * Math.Cos(geoPosition0.l) * tmpPos.x - Math.Sin(geoPosition0.b) * Math.Sin(geoPosition0.l) * tmpPos.y + Math.Cos(geoPosition0.b) * tmpPos.z);
            psPosition.e = (-Math.Sin(geoPosition0.l) * tmpPos.x + Math.Cos(geoPosition0.l) * tmpPos.y);
            psPosition.u = (Math.Cos(geoPosition0.b) * Math.Cos(geoPosition0.l) * tmpPos.x + Math.Cos(geoPosition0.b) * Math.Sin(geoPosition0.l) * tmpPos.y + Math.Sin(geoPosition0.b) * tmpPos.z);
            return psPosition;
        }
    }
}

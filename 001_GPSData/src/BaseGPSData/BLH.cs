/*
 * Geodetic coordinate B, L, H exposed through IObserveData. getObs1, getObs2 and getObs3 return B,
 * L and H in that order, and clone builds a new BLH from the same three values.
 */
using BaseObsData;

namespace BaseGPSData
{
    //大地坐标B:纬度,L;经度,H:高度
    public class BLH : IObserveData
    {
        public double B;
        public double H;
        public double L;

        public BLH()
        {
        }

        public BLH(double b, double l, double h)
        {
            B = b;
            L = l;
            H = h;
        }

        public object clone()
        {
            return new BLH(B, L, H);
        }

        public double getObs1() { return B; }
        public double getObs2() { return L; }
        public double getObs3() { return H; }
    }
}

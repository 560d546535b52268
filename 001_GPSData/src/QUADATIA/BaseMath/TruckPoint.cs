namespace QUADATIA.BaseMath
{
    /// <summary>
    /// Header record of a raw-data file: x, y and height of the start (S), end (T) and D points.
    /// </summary>
    public class TruckPoint
    {
        public bool IsUsing;
        public double Sx, Sy, Sh;
        public double Tx, Ty, Th;
        public double Dx, Dy, Dh;
    }
}

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// A datum's seven parameters from WGS84: translations in metres, rotations in radians and
    /// the scale in ppm.
    /// </summary>
    public class QUADATIADatumPar
    {
        public double DX, DY, DZ;
        public double RX, RY, RZ;
        public double Scale;
    }
}

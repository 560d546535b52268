namespace QUADATIA.CoordLib
{
    /// <summary>
    /// A datum: its seven parameters from WGS84 (translations in metres, rotations in radians,
    /// scale in ppm) and its ellipsoid.
    /// </summary>
    public class QUADATIADatumPar
    {
        public double DX, DY, DZ;
        public double RX, RY, RZ;
        public double Scale;
        /// <summary>Semi-major axis (m) and inverse flattening of the datum's ellipsoid.</summary>
        public double A = 6378137.0;
        public double InverseFlattening = 298.257223563;
    }

    /// <summary>
    /// A transverse Mercator (Gauss-Krüger) grid: central meridian in radians, scale on it, and
    /// the false northing and easting in metres.
    /// </summary>
    public class QUADATIATempPar
    {
        public double CentralMeridian;
        public double ScaleFactor = 1.0;
        public double FalseNorthing;
        public double FalseEasting = 500000.0;
    }
}

namespace QUADATIA.Data
{
    /// <summary>How an angle is written as text.</summary>
    public enum AngleType
    {
        DMS
    }

    /// <summary>Angle text of the raw-data exports.</summary>
    public static class Dms
    {
        /// <summary>Decimals of the seconds in degrees-minutes-seconds text.</summary>
        private const int SecondDecimals = 5;

        /// <summary>An angle in radians as degrees-minutes-seconds text with N/S or E/W (as Coord.Radian2DMS).</summary>
        public static string ToString(double radian, AngleType angleType, bool flag, bool isLatitude)
        {
            return CoordLib.Coord.Radian2DMS(SecondDecimals, radian, flag, isLatitude);
        }
    }
}

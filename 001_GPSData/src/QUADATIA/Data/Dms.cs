using System;
using System.Globalization;

namespace QUADATIA.Data
{
    /// <summary>How an angle is written as text.</summary>
    public enum AngleType
    {
        DMS,
        Degree,
        Radian
    }

    /// <summary>Angle text of the raw-data exports.</summary>
    public static class Dms
    {
        /// <summary>Decimals of the seconds in degrees-minutes-seconds text.</summary>
        private const int SecondDecimals = 5;

        /// <summary>
        /// An angle in radians as text: degrees-minutes-seconds with N/S or E/W (as
        /// Coord.Radian2DMS), decimal degrees, or radians.
        /// </summary>
        public static string ToString(double radian, AngleType angleType, bool flag, bool isLatitude)
        {
            switch (angleType)
            {
                case AngleType.Degree:
                    return (radian * 180.0 / Math.PI).ToString("0.000000000", CultureInfo.InvariantCulture);
                case AngleType.Radian:
                    return radian.ToString("0.000000000000", CultureInfo.InvariantCulture);
                default:
                    return CoordLib.Coord.Radian2DMS(SecondDecimals, radian, flag, isLatitude);
            }
        }
    }
}

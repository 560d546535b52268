using System;
using System.Globalization;
using Position;

namespace QUADATIA.CoordLib
{
    /// <summary>
    /// Angle text and coordinate conversions shared by the coordinate tool, the control-point
    /// files and the baseline solvers.
    /// </summary>
    public static class Coord
    {
        /// <summary>
        /// Radians to degrees-minutes-seconds text, D°MM'SS.s" followed by N/S for a latitude or
        /// E/W for a longitude, with seconds to the given number of decimals. The third argument
        /// is false at every caller and changes nothing.
        /// </summary>
        public static string Radian2DMS(int precision, double radian, bool flag, bool isLatitude)
        {
            char hemisphere = isLatitude ? (radian < 0 ? 'S' : 'N') : (radian < 0 ? 'W' : 'E');
            double seconds = Math.Round(Math.Abs(radian) * 180.0 / Math.PI * 3600.0, precision);
            int degree = (int)(seconds / 3600.0);
            seconds -= degree * 3600.0;
            int minute = (int)(seconds / 60.0);
            seconds = Math.Max(0, Math.Round(seconds - minute * 60.0, precision));
            string format = precision > 0 ? "00." + new string('0', precision) : "00";
            return degree.ToString(CultureInfo.InvariantCulture) + "°" + minute.ToString("00")
                + "'" + seconds.ToString(format, CultureInfo.InvariantCulture) + "\"" + hemisphere;
        }

        /// <summary>
        /// Degrees-minutes-seconds text to radians: degrees, then optional minutes and seconds,
        /// separated by °, ', ", ':' or spaces. A leading '-' or a trailing S or W makes it
        /// negative. Text that does not parse throws FormatException. The precision is that of
        /// the text written by Radian2DMS and is not needed to read it.
        /// </summary>
        public static double DMSParser(int precision, string dms)
        {
            string text = (dms ?? "").Trim().ToUpperInvariant();
            bool negative = false;
            if (text.Length > 0 && "NSEW".IndexOf(text[text.Length - 1]) >= 0)
            {
                negative = text[text.Length - 1] == 'S' || text[text.Length - 1] == 'W';
                text = text.Substring(0, text.Length - 1);
            }
            if (text.StartsWith("-"))
            {
                negative = !negative;
                text = text.Substring(1);
            }
            string[] parts = text.Split(new char[] { '°', '\'', '"', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts.Length > 3)
                throw new FormatException("Not a degrees-minutes-seconds angle: " + dms);
            double degrees = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                double v = double.Parse(parts[i], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
                if (i > 0 && v >= 60)
                    throw new FormatException("Minutes and seconds must be below 60: " + dms);
                degrees += v / Math.Pow(60, i);
            }
            return (negative ? -degrees : degrees) * Math.PI / 180.0;
        }

        /// <summary>
        /// WGS84 latitude and longitude (radians) and ellipsoidal height (m) to the project's grid
        /// northing x, easting y and height h: the seven-parameter shift of the datum, then the
        /// datum's ellipsoid, then the transverse Mercator projection.
        /// </summary>
        public static void BLHtoxyh(QUADATIADatumPar datum, QUADATIATempPar projection, double b, double l, double h,
            ref double x, ref double y, ref double hh)
        {
            SpatialPosition p = PositionTransform.Geo2Spatial(new GeoPosition(b, l, h));
            double k = 1 + datum.Scale * 1e-6;
            double X = datum.DX + k * (p.x + datum.RZ * p.y - datum.RY * p.z);
            double Y = datum.DY + k * (-datum.RZ * p.x + p.y + datum.RX * p.z);
            double Z = datum.DZ + k * (datum.RY * p.x - datum.RX * p.y + p.z);

            double a = datum.A, f = 1 / datum.InverseFlattening, e2 = f * (2 - f);
            double r = Math.Sqrt(X * X + Y * Y), lat = Math.Atan2(Z, r * (1 - e2)), n = a;
            for (int i = 0; i < 10; i++)
            {
                n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
                lat = Math.Atan2(Z + n * e2 * Math.Sin(lat), r);
            }
            n = a / Math.Sqrt(1 - e2 * Math.Sin(lat) * Math.Sin(lat));
            hh = r / Math.Cos(lat) - n;

            double dl = Math.Atan2(Y, X) - projection.CentralMeridian;
            double t = Math.Tan(lat), c = Math.Cos(lat), eta2 = e2 / (1 - e2) * c * c;
            double m = a * ((1 - e2 / 4 - 3 * e2 * e2 / 64 - 5 * e2 * e2 * e2 / 256) * lat
                - (3 * e2 / 8 + 3 * e2 * e2 / 32 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(2 * lat)
                + (15 * e2 * e2 / 256 + 45 * e2 * e2 * e2 / 1024) * Math.Sin(4 * lat)
                - 35 * e2 * e2 * e2 / 3072 * Math.Sin(6 * lat));
            double lc = dl * c, t2 = t * t;
            x = projection.FalseNorthing + projection.ScaleFactor * (m + n * t * (lc * lc / 2
                + (5 - t2 + 9 * eta2 + 4 * eta2 * eta2) * Math.Pow(lc, 4) / 24
                + (61 - 58 * t2 + t2 * t2) * Math.Pow(lc, 6) / 720));
            y = projection.FalseEasting + projection.ScaleFactor * n * (lc
                + (1 - t2 + eta2) * Math.Pow(lc, 3) / 6
                + (5 - 18 * t2 + t2 * t2 + 14 * eta2 - 58 * eta2 * t2) * Math.Pow(lc, 5) / 120);
        }
    }
}

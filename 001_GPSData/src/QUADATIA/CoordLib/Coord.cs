using System;
using System.Globalization;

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
    }
}

/*
 * Tests that antenna calibration files written to a temporary folder are read and looked up by
 * antenna type, and that receiver antenna heights come from comma-separated tables placed beside
 * the executable. The first test writes one NGS-style table and one ANTEX-style table and checks
 * the parsed offsets, which the files give in millimetres and the tests expect in metres. The
 * second test writes three receiver tables, queries heights and a survey antenna, and deletes the
 * tables afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AntennaAndReceiver;
using QUADATIA.Data;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>Antenna calibration tables and receiver antenna heights (001).</summary>
    public class AntennaTests
    {
        /// <summary>
        /// Two frequency blocks for one antenna, each an offset line followed by two lines of
        /// values; the second block's 128.0 is expected back as an up offset of 0.128.
        /// </summary>
        private const string Ngs =
            "ANTINFO header line\n" +
            "AOAD/M_T        NONEAOA D/M_T chokering      NGS ( 4)                   02/11/05\n" +
            "         .6      -.9     110.0\n" +
            "      .0     -.4     -.7     -.9     -.9     -.7     -.4      .0      .4      .7\n" +
            "     1.1     1.3     1.4     1.3     1.0      .4     -.4     -.0      .0\n" +
            "        -.2      -.1     128.0\n" +
            "      .0      .1      .3      .6      .8      .9      .9      .8      .6      .4\n" +
            "      .2     -.1     -.3     -.5     -.6     -.5     -.2      .0      .0\n";

        private static string AtxLine(string text, string label)
        {
            // ANTEX labels start at column 61, so the text is padded to 60 characters before the
            // label is appended.
            return text.PadRight(60) + label + "\n";
        }

        private static string Noazi()
        {
            // Writes 19 values, from 0.00 down to -1.80 in steps of 0.1, one for each 5-degree
            // zenith step from 0 to 90; the invariant culture keeps a decimal point on any machine
            // locale.
            return "   NOAZI" + string.Concat(Enumerable.Range(0, 19).Select(k => (-0.1 * k).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture).PadLeft(8))) + "\n";
        }

        /// <summary>One receiver antenna as an ANTEX file holds it: right-aligned values, a negative east offset.</summary>
        private static string Atx()
        {
            // The broken copy made later replaces this 11-character type with another 11-character
            // one, so the fixed columns stay in place.
            string text = AtxLine("", "START OF ANTENNA") + AtxLine("TRM59800.00     NONE", "TYPE / SERIAL NO")
                + AtxLine("     0.0", "DAZI") + AtxLine("     0.0  90.0   5.0", "ZEN1 / ZEN2 / DZEN")
                + AtxLine("     2", "# OF FREQUENCIES") + AtxLine("", "SINEX CODE");
            foreach (string f in new[] { "G01", "G02" })
            {
                // Both frequencies get the same offsets, written in millimetres.
                text += AtxLine("   " + f, "START OF FREQUENCY") + AtxLine("      1.06     -0.36     66.81", "NORTH / EAST / UP")
                    + Noazi() + AtxLine("   " + f, "END OF FREQUENCY");
            }
            return text + AtxLine("", "END OF ANTENNA");
        }

        [Fact]
        public void CalibrationTablesAreReadAndLookedUpByType()
        {
            // A fresh folder on each run keeps other files out of the lookup; the trailing
            // separator is needed because the paths below are joined by concatenation.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName + Path.DirectorySeparatorChar;
            File.WriteAllText(dir + "ANTINFO_NGS.txt", Ngs);
            File.WriteAllText(dir + "igs_14.atx", Atx());
            Antenna.Read(dir);
            // Each of the two files holds one antenna.
            Assert.Equal(2, Antenna.Antcal.Count);

            Antenna atx = new Antenna("TRM59800.00");
            Assert.True(atx.isHaveAntaData);
            // 66.81 mm in the file is expected as 0.06681 m.
            Assert.Equal(0.06681, atx.B_N[0].biasU, 9);
            // NOAZI[18] is the last written value, -0.1 × 18 = -1.80 mm, so -0.0018 m.
            Assert.Equal(-0.0018, atx.B_N[1].NOAZI[18], 9);
            Antenna ngs = new Antenna("AOAD/M_T");
            Assert.True(ngs.isHaveAntaData);
            Assert.Equal(0.128, ngs.B_N[1].biasU, 9);

            // An unknown type still constructs but carries no data.
            Assert.False(new Antenna("NOSUCH.ANT").isHaveAntaData);

            // This constructor reads the named file directly instead of the tables loaded by
            // Antenna.Read.
            Antenna direct = new Antenna(dir + "igs_14.atx", "TRM59800.00");
            Assert.True(direct.isHaveAntaData);
            Assert.Equal(0.06681, direct.B_N[0].biasU, 9);
            Assert.Equal(-0.00036, direct.B_N[1].biasE, 9);
            // NOAZI[5] was written as -0.50 mm.
            Assert.Equal(-0.0005, direct.B_N[1].NOAZI[5], 9);

            // An antenna whose block cannot be read has no data, and the file can still be read.
            File.WriteAllText(dir + "two.atx", Atx().Replace("TRM59800.00", "BROKEN.ANT ").Replace("1.06", "x.06") + Atx());
            // The broken block's north value, x.06, cannot be parsed, yet the valid antenna
            // appended after it must still be found.
            Assert.False(new Antenna(dir + "two.atx", "BROKEN.ANT").isHaveAntaData);
            Assert.True(new Antenna(dir + "two.atx", "TRM59800.00").isHaveAntaData);
        }

        [Fact]
        public void ReceiverHeightsComeFromTheTablesBesideTheProgram()
        {
            // The receiver tables are read from the executable's folder, so the test writes them
            // there and removes them in finally.
            string folder = Path.GetDirectoryName(Application.ExecutablePath);
            string lanteria = Path.Combine(folder, "LanteRia.arl"), user = Path.Combine(folder, "Userdefine.arl"), velmenia = Path.Combine(folder, "VelmeNia.arl");
            File.WriteAllText(velmenia, "");
            File.WriteAllText(lanteria, "TRM41249.00,Trimble Zephyr Geodetic,0.120,0.030,0.070,0.060,x,0.001,0.002,0.003,0.004\n");
            File.WriteAllText(user, "MY ANT,user antenna,0.100,0.020,0.050,0.040,x,0,0,0,0\n");
            try
            {
                Receiver receiver = new Receiver("TRM41249.00", "", "");
                // 0.095 is the mean of 0.070 and 0.060, which is 0.065, plus 0.030.
                Assert.Equal(0.095, receiver.GetPhaseHeight(), 9);
                Assert.True(receiver.GetTruePRPHeight(1, 1.5, out double slant));
                // Mode 1 takes 1.5 as a slant height to an edge at radius 0.120, so the result is
                // sqrt(1.5² − 0.12²) ≈ 1.4952 plus 0.065.
                Assert.Equal(Math.Sqrt(1.5 * 1.5 - 0.12 * 0.12) + 0.065, slant, 9);
                Assert.True(receiver.GetTruePRPHeight(2, 1.5, out double bottom));
                // Mode 2 adds both offsets to the measured 1.5: 1.5 + 0.065 + 0.030 = 1.595.
                Assert.Equal(1.5 + 0.065 + 0.030, bottom, 9);
                // For an unknown receiver the call returns false and passes the measured height
                // through unchanged.
                Assert.False(new Receiver("NOSUCH", "", "").GetTruePRPHeight(0, 1.5, out double unknown));
                Assert.Equal(1.5, unknown);

                // The survey antenna of a raw record is found by model in the same tables.
                Antenna survey = AntennaManager.createManager().getAntenna("Lab", "MYANT");
                // The model is asked for as MYANT while the user table writes it with a space, and
                // the first three numbers of that row come back as radius, eccentricity and phase
                // bias.
                Assert.Equal(new object[] { "Lab", "MYANT", 0.1, 0.02, 0.05 },
                    new object[] { survey.getManiFator(), survey.getModel(), survey.getRadius(), survey.getShmpEccentricity(), survey.getLPhaseBias() });
            }
            finally
            {
                // Deleting in finally keeps these files from affecting later runs, even when an
                // assertion fails.
                File.Delete(lanteria);
                File.Delete(velmenia);
                File.Delete(user);
            }
        }
    }
}

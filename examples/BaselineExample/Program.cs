/*
 * Generates dual-frequency observations for two stations from the library's orbit and delay models
 * and loads them, with the broadcast ephemerides, into a StaticLine. It runs StaticSloveAd on that
 * line and checks the fixed vector against the difference of the true positions. The rover's
 * result and station A then go through a control-point file and back. Each point read is placed on
 * a screen from its north and east relative to A. Main returns 1 when no fixed result comes back,
 * otherwise 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GPSData;
using Graphic;
using NetAdjust;
using Position;
using PostProcess;
using StaticBaselineSolve;
using TropAndIon;

namespace BaselineExample
{
    /// <summary>
    /// The libraries' caller: makes two stations' observations, solves the baseline, writes
    /// both stations to a control-point file, reads it back and places them on a screen.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// These are the true positions, given in degrees and metres and turned into radians before
        /// the Cartesian conversion; B minus A is the vector the solution is measured against, and
        /// the tests also use StationA as a station.
        /// </summary>
        public static readonly SpatialPosition StationA =
            new GeoPosition(30.5 * Math.PI / 180, 114.3 * Math.PI / 180, 30).ConvertToSpatialPosition();
        public static readonly SpatialPosition StationB =
            new GeoPosition(30.5073 * Math.PI / 180, 114.3062 * Math.PI / 180, 42.5).ConvertToSpatialPosition();

        /// <summary>
        /// The line from A to B with both stations' epochs, 30 s apart from half an hour before
        /// the ephemeris epoch; the rover starts a few metres off.
        /// </summary>
        public static StaticLine Line(StaticSloveMode mode, int epochs, out List<EpochObserv> refEpochs, out List<EpochObserv> roverEpochs)
        {
            // Line must call this before any Epoch call, since it fills the static Satellite store
            // and reseeds the noise with 1, so equal arguments always yield equal observations.
            SyntheticObservations.LoadConstellation();
            refEpochs = new List<EpochObserv>();
            roverEpochs = new List<EpochObserv>();
            for (int k = 0; k < epochs; k++)
            {
                // With 121 epochs, k runs from 0 to 120, so the times span Toe − 1800 to Toe +
                // 1800: one hour centred on the ephemeris reference time.
                GPStime t = new GPStime(SyntheticObservations.Week, SyntheticObservations.Toe - 1800 + 30 * k);
                // Each station gets its own integer ambiguity per satellite: PRN 5, for example,
                // gives N = −5 at A and −3 at B, with 2N on L2. Both stations use the Hopfield
                // troposphere.
                refEpochs.Add(SyntheticObservations.Epoch(t, StationA, TropType.Hopfield, prn => 3 * prn - 20));
                roverEpochs.Add(SyntheticObservations.Epoch(t, StationB, TropType.Hopfield, prn => 7 - 2 * prn));
            }
            StaticLine line = new StaticLine { LineName = "A-B", LineLength = SpatialPosition.Distance(StationA, StationB), EpochInternal = 30 };
            line.SolveConfig.SloveMode = mode;
            foreach (ObsFile file in new[] { line.RefObsfile, line.MovObsfile })
            {
                file.EphInfo.GPSEphemeris = SyntheticObservations.Constellation();
                file.OFileHeader.GPSObsType[5] = 1;
            }
            line.RefObsfile.ObsStationName = "A";
            line.RefObsfile.ObsStation.WGSSpatialPosition = StationA.Clone();
            line.RefObsfile.OFileHeader.ApproxPos = StationA.Clone();
            line.MovObsfile.ObsStationName = "B";
            // Only the rover station's own coordinate is shifted, by (2.1, −1.7, 2.9) m, about
            // 3.96 m in all; the header's approximate position keeps the true value.
            line.MovObsfile.ObsStation.WGSSpatialPosition = new SpatialPosition(StationB.x + 2.1, StationB.y - 1.7, StationB.z + 2.9);
            line.MovObsfile.OFileHeader.ApproxPos = StationB.Clone();
            return line;
        }

        public static int Main()
        {
            SpatialPosition a = StationA, b = StationB;
            StaticLine line = Line(StaticSloveMode.L1, 121, out List<EpochObserv> refEpochs, out List<EpochObserv> roverEpochs);
            line.ProDoc.ProinfoMsg += (sender, e) => Console.WriteLine(e.InfoType + ": " + e.Message);

            new StaticSloveAd(line).SolveStaticLine(false, refEpochs, roverEpochs);
            // The as-cast yields null when the last result is not a fixed one, and Main then stops
            // with exit code 1.
            StaticSloveFixedResult fixedResult = line.SolveResultManage.GetLastResult() as StaticSloveFixedResult;
            if (fixedResult == null)
            {
                Console.WriteLine("No fixed solution.");
                return 1;
            }
            Console.WriteLine("DX {0:0.0000}  DY {1:0.0000}  DZ {2:0.0000}  ratio {3:0.0}", fixedResult.DX, fixedResult.DY, fixedResult.DZ, fixedResult.Ratio);
            Console.WriteLine("difference from the true vector: {0:0.0000} {1:0.0000} {2:0.0000} m",
                fixedResult.DX - (b.x - a.x), fixedResult.DY - (b.y - a.y), fixedResult.DZ - (b.z - a.z));

            ObsStation rover = line.MovObsfile.ObsStation;
            // B is written with the rover's entry at PosIndex, A with its true coordinate.
            SpatialPosition solved = rover.Positions[rover.PosIndex].Item3;
            List<ControlPoint> points = new List<ControlPoint>
            {
                new ControlPoint("A", a, new PlanePosition()) { IsSelected = true },
                new ControlPoint("B", solved, new PlanePosition()) { IsSelected = true },
            };
            string path = Path.Combine(Path.GetTempPath(), "baseline-example.csv");
            CPFileStream.OutputCPFile(1, path, points, 1.0);
            List<ControlPoint> read = CPFileStream.ReadCPFile(1, path);
            Console.WriteLine("control points in {0}:", path);
            foreach (string text in File.ReadAllLines(path))
                Console.WriteLine("  " + text);

            // A, the first point read back, is the centre of the local frame for everything below,
            // so the screen centre and every point share one origin.
            PlanePosition origin = read[0].WGS84SpaPos.ConvertToZxdp(read[0].WGS84SpaPos);
            Convertor screen = new Convertor(800, 600, origin.n, origin.e) { k = 0.3 };
            foreach (ControlPoint point in read)
            {
                // For B this is its offset from A: about 810 m north and 595 m east, from the
                // 0.0073° and 0.0062° differences at 30.5° latitude.
                PlanePosition local = point.WGS84SpaPos.ConvertToZxdp(read[0].WGS84SpaPos);
                Point pixel = screen.Grid2Screen(local.n, local.e);
                Console.WriteLine("{0}: north {1:0.000} east {2:0.000} -> screen ({3}, {4})", point.PointName, local.n, local.e, pixel.X, pixel.Y);
            }
            return 0;
        }
    }
}

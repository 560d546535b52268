/*
 * Tests control-point files written and read through CPFileStream, and the adjustment data model
 * of lines, points and results. A shared list of three control points is written in each file
 * type: 0 for the .cpz form, 1 for geodetic text, and 2 and 3 for local grid text. Each file is
 * then read back and compared. Error cases cover an unknown type, a different version number, a
 * header row and an unsupported extension. The model test checks derived lengths and relative
 * errors, that a line's covariance is independent of its source, and a BinaryFormatter round trip
 * of a result tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Algorithm;
using NetAdjust;
using Position;
using Xunit;

namespace GnssSuite.Tests
{
    /// <summary>Control-point files and the adjustment data model (005).</summary>
    public class NetAdjustTests
    {
        private static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
        }

        /// <summary>
        /// G01 and G02 are selected and G03 leaves IsSelected unset. Only G02 carries WGS84 control
        /// flags and standard deviations, so the readers show whether those fields survive.
        /// </summary>
        private static List<ControlPoint> Points()
        {
            SpatialPosition a = new GeoPosition(0.689072115842710, 2.024582148244513, 35.421).ConvertToSpatialPosition();
            ControlPoint g01 = new ControlPoint("G01", a, new PlanePosition(4376543.21, 512345.678, 35.421)) { IsSelected = true, Comment = "first" };
            ControlPoint g02 = new ControlPoint("G02", new SpatialPosition(-2148744.352, 4426641.204, 4044655.856), new PlanePosition(4376600, 512400, 36)) { IsSelected = true };
            ControlPoint skipped = new ControlPoint("G03", a, new PlanePosition(1, 2, 3));
            g02.IsWGS84Controled = true;
            g02.WGS84ControlItems = new[] { true, true, true };
            g02.WGS84ControlStd = new[] { 0.005, 0.005, 0.01 };
            return new List<ControlPoint> { g01, g02, skipped };
        }

        [Fact]
        public void ControlPointFilesReadBackWhatIsWritten()
        {
            List<ControlPoint> points = Points();

            string cpz = TempFile(".cpz");
            Assert.True(CPFileStream.OutputCPFile(0, cpz, points, 1.0));
            List<ControlPoint> xml = CPFileStream.ReadCPFile(0, cpz);
            // Only the two selected points come back, in the order G02 then G01, and the index
            // checks below follow that order.
            Assert.Equal(new[] { "G02", "G01" }, xml.Select(p => p.PointName));
            Assert.True(xml[0].IsWGS84Controled);
            Assert.Equal(0.01, xml[0].WGS84ControlStd[2], 4);
            Assert.Equal(4426641.204, xml[0].WGS84SpaPos.y, 3);
            Assert.Equal(512345.678, xml[1].LocalPos.e, 3);
            Assert.Equal("first", xml[1].Comment);

            string wgs = TempFile(".csv");
            Assert.True(CPFileStream.OutputCPFile(1, wgs, points, 1.0));
            // Type 1 writes the name first, then the latitude as quoted degree-minute-second text.
            Assert.StartsWith("G01,\"39d28'51.", File.ReadAllLines(wgs)[0]);
            List<ControlPoint> geodetic = CPFileStream.ReadCPFile(1, wgs);
            Assert.Equal(2, geodetic.Count);
            // The geodetic text keeps enough digits that both points return within a millimetre in
            // XYZ.
            Assert.True(SpatialPosition.Distance(points[0].WGS84SpaPos, geodetic[0].WGS84SpaPos) < 0.001);
            Assert.True(SpatialPosition.Distance(points[1].WGS84SpaPos, geodetic[1].WGS84SpaPos) < 0.001);

            foreach (int type in new[] { 2, 3 })
            {
                string local = TempFile(".txt");
                Assert.True(CPFileStream.OutputCPFile(type, local, points, 1.0));
                List<ControlPoint> grid = CPFileStream.ReadCPFile(type, local);
                Assert.Equal(new[] { 4376543.21, 512345.678, 35.421 }, new[] { grid[0].LocalPos.n, grid[0].LocalPos.e, grid[0].LocalPos.u });
                Assert.True(grid[0].IsLocalControled);
            }
        }

        [Fact]
        public void ControlPointFileErrors()
        {
            // Type 4 on a path that was never written gives null, not an empty list.
            Assert.Null(CPFileStream.ReadCPFile(4, TempFile(".csv")));
            string cpz = TempFile(".cpz");
            Assert.True(CPFileStream.OutputCPFile(0, cpz, Points(), 1.1));
            // A .cpz file written with 1.1 in place of 1.0 reads back as an empty list, not null.
            Assert.Empty(CPFileStream.ReadCPFile(0, cpz));
            string header = TempFile(".csv");
            File.WriteAllText(header, "Name,N,E,U,Comment\nP1,1,2,3,\n");
            // A header row makes the type 2 reader return null for the whole file.
            Assert.Null(CPFileStream.ReadCPFile(2, header));
            string other = TempFile(".dat");
            // With a .dat path, type 2 output reports false and leaves no file behind.
            Assert.False(CPFileStream.OutputCPFile(2, other, Points(), 1.0));
            Assert.False(File.Exists(other));
        }

        [Fact]
        public void AdjustmentModelGivesLengthsAndSurvivesSerialization()
        {
            Matrix cov = new Matrix(3, 3);
            cov[0, 0] = 4e-6; cov[1, 1] = 9e-6; cov[2, 1] = 1e-6;
            Adjust3DLine line = new Adjust3DLine("A-B", "A", "B", 3000, 4000, 0, cov) { DX_Adjusted_STD = 0.003, DY_Adjusted_STD = 0.004 };
            Assert.Equal(5000, line.LineLength, 9);
            // The results fit √(0.003² + 0.004²) = 0.005 m divided by the length in parts per
            // million: 0.005 over 5000 m gives 1, and 0.005 over 1000 m gives 5 for the plane
            // line.
            Assert.Equal(1, line.RalativeError, 9);
            // cov[2,2] was left at zero and reads back as 1e-8. Changing cov afterwards leaves
            // DXYZ unchanged, so the line holds its own values.
            Assert.Equal(1e-8, line.DXYZ[2, 2]);
            cov[0, 0] = 1;
            Assert.Equal(4e-6, line.DXYZ[0, 0]);

            Adjust2DLine plane = new Adjust2DLine("A-B", "A", "B", 600, 800, cov) { Dx_Adjusted = 600, Dy_Adjusted = 800, Dx_Adjusted_STD = 0.003, Dy_Adjusted_STD = 0.004 };
            Assert.Equal(1000, plane.AdjustedLineLength, 9);
            Assert.Equal(5, plane.RalativeError, 9);

            SpatialPosition xyz = new GeoPosition(0.6, 2.0, 50).ConvertToSpatialPosition();
            AdjustPoint point = new AdjustPoint("A", xyz, new PlanePosition(10, 20, 30)) { RelatedCP = Points()[0] };
            // The geodetic position comes from the XYZ given to the constructor, while RelatedCP
            // reports G01's own latitude.
            Assert.Equal(0.6, point.WGS84GeoPos.b, 10);
            Assert.Equal(50, point.WGS84GeoPos.h, 4);
            Assert.Equal(0.689072115842710, point.RelatedCP.WGS84GeoPos.b, 10);

            AdjustFreeResult free = new AdjustFreeResult();
            free.Points.Add(point);
            free.UsedPoints.Add(point);
            free.Lines.Add(line);
            free.FCB = 1.3;
            AdjustResultManage manage = new AdjustResultManage { AdjustResultFree = free };
            MemoryStream stream = new MemoryStream();
            // BinaryFormatter keeps object identity, so the point added to both Points and
            // UsedPoints deserializes as one shared object.
            new BinaryFormatter().Serialize(stream, manage);
            stream.Position = 0;
            AdjustResultManage back = (AdjustResultManage)new BinaryFormatter().Deserialize(stream);
            // A result that was never set stays null after the round trip.
            Assert.Null(back.AdjustResult84Cont);
            Assert.Equal(1.3, back.AdjustResultFree.FCB);
            Assert.Same(back.AdjustResultFree.Points[0], back.AdjustResultFree.UsedPoints[0]);
            Assert.Equal("G01", back.AdjustResultFree.Points[0].RelatedCP.PointName);
            Assert.Equal(xyz.z, back.AdjustResultFree.Points[0].WGS84Pos.z, 6);
            Assert.Equal(9e-6, back.AdjustResultFree.Lines[0].DXYZ[1, 1]);
        }
    }
}

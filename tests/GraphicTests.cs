/*
 * Checks Convertor's screen-to-grid conversions and the static unit helpers of Unit. Each
 * Convertor test builds one from screen size and grid origin, sets zoom k, rotation r and optional
 * axis scales in an initializer, then compares a forward conversion with its inverse or with exact
 * pixels. The Unit tests change static state and restore it in finally blocks so that later tests
 * are unaffected.
 */
using System;
using Graphic;
using Xunit;

namespace GnssSuite.Tests
{
    public class GraphicTests
    {
        [Fact]
        public void GridToScreenAndBackWithRotation()
        {
            Convertor c = new Convertor(800, 600, 100, 200) { k = 2, r = 0.3 };
            double sx = 0, sy = 0, x = 0, y = 0;
            c.Grid2Screen(110, 230, ref sx, ref sy, false);
            // Screen2Grid takes whole pixels, so rounding moves the grid result by at most about
            // half a pixel divided by k, and a check at zero decimals absorbs that.
            c.Screen2Grid((int)Math.Round(sx), (int)Math.Round(sy), ref x, ref y, false);
            Assert.Equal(110, x, 0);
            Assert.Equal(230, y, 0);

            // With the x and y scales the flagged pair are inverses too.
            c = new Convertor(1000, 700, 3385000, 512000) { k = 2, r = Math.Atan2(0.6, 0.8), xScale = 1.5, yScale = 0.8 };
            // atan2(0.6, 0.8) gives cos r = 0.8 and sin r = 0.6 exactly, so both directions agree
            // to six decimals on the whole-pixel point 1050, 200.
            c.Grid2Screen(3385100, 512050, ref sx, ref sy, true);
            Assert.Equal(new[] { 1050.0, 200.0 }, new[] { Math.Round(sx, 6), Math.Round(sy, 6) });
            c.Screen2Grid(1050, 200, ref x, ref y, true);
            Assert.Equal(new[] { 3385100.0, 512050.0 }, new[] { Math.Round(x, 6), Math.Round(y, 6) });
        }

        [Fact]
        public void UnitLabelsAndConversions()
        {
            Assert.Equal(1500, Unit.Convert("mm", 1.5), 9);
            Assert.Equal(1.5, Unit.Con2Meter("km", 0.0015), 9);
            // A translated screen sets its own label text; the labels come out with it.
            string[] labels = Unit.Unitlable;
            Unit.Unitlable = new[] { "米", "毫米", "千米" };
            try
            {
                Assert.Equal("(千米):", Unit.GetLabel("(km):"));
                Assert.Equal("Width(千米):", Unit.Replacelabel("Width(km):"));
            }
            finally
            {
                Unit.Unitlable = labels;
            }
        }
    
        [Fact]
        public void DisplayUnitAndUnscaledPixels()
        {
            Unit.UnitType = 2;
            try
            {
                // Display unit 2 turns 1500 into 1.5, a factor of 1000.
                Assert.Equal(1.5, Unit.Convert(1500), 9);
            }
            finally
            {
                Unit.UnitType = 0;
            }
            Convertor c = new Convertor(800, 600, 100, 200) { k = 2, xScale = 2, yScale = 0.5 };
            double x = 0, y = 0;
            c.Grid2ScreenInt(110, 230, ref x, ref y, false);
            Assert.Equal(new[] { 460.0, 280.0 }, new[] { x, y });
            // The flagged call multiplies the unflagged 460, 280 by xScale 2 and yScale 0.5, which
            // gives 920, 140.
            c.Grid2ScreenInt(110, 230, ref x, ref y, true);
            Assert.Equal(new[] { 920.0, 140.0 }, new[] { x, y });
        }
    }
}

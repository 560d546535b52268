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
            c.Screen2Grid((int)Math.Round(sx), (int)Math.Round(sy), ref x, ref y, false);
            Assert.Equal(110, x, 0);
            Assert.Equal(230, y, 0);
        }

        [Fact]
        public void UnitLabelsAndConversions()
        {
            Assert.Equal(1500, Unit.Convert("mm", 1.5), 9);
            Assert.Equal(1.5, Unit.Con2Meter("km", 0.0015), 9);
            Assert.Equal("(km):", Unit.GetLabel("(km):"));
            Assert.Equal("Width(km):", Unit.Replacelabel("Width(km):"));
        }
    }
}

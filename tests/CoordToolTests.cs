/*
 * Drives CoordTool's main form through its named text boxes and buttons. The tests cover a
 * latitude, longitude and height round trip through Cartesian coordinates, input that fails to
 * parse, and the settings line that picks the language. Document.lang is static, so the last test
 * puts it back to 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Convert2Rinex;
using CoordTool;
using Xunit;

namespace GnssSuite.Tests
{
    public class CoordToolTests
    {
        /// <summary>
        /// The search includes nested controls; Single throws when the name is missing or appears
        /// twice, so a renamed control fails the test.
        /// </summary>
        private static TextBox Box(Form form, string name)
        {
            return (TextBox)form.Controls.Find(name, true).Single();
        }

        private static void Click(Form form, string name)
        {
            ((Button)form.Controls.Find(name, true).Single()).PerformClick();
        }

        [Fact]
        public void MainWindowConvertsBothWays()
        {
            using (frmMain form = new frmMain())
            {
                // PerformClick does nothing on a button that cannot be selected, and a button can
                // only be selected once the form is shown.
                form.Show();
                Box(form, "txtB").Text = "30°31'53.00000\"N";
                Box(form, "txtL").Text = "114°21'26.00000\"E";
                Box(form, "txtH").Text = "25.0";
                Click(form, "btnToXYZ");
                // Precision 3 compares after rounding to three decimals, that is, to the
                // millimetre.
                Assert.Equal(-2267751.761, double.Parse(Box(form, "txtX").Text), 3);
                Assert.Equal(5009168.731, double.Parse(Box(form, "txtY").Text), 3);
                Assert.Equal(3221265.067, double.Parse(Box(form, "txtZ").Text), 3);

                // B and H are cleared here, so the values asserted next can only come from the
                // reverse conversion.
                Box(form, "txtB").Text = "";
                Box(form, "txtH").Text = "";
                Click(form, "btnToBLH");
                Assert.Equal("30°31'53.00000\"N", Box(form, "txtB").Text);
                Assert.Equal("114°21'26.00000\"E", Box(form, "txtL").Text);
                Assert.Equal(25.0, double.Parse(Box(form, "txtH").Text), 3);
            }
        }

        [Fact]
        public void TextThatDoesNotParseLeavesTheOtherFields()
        {
            using (frmMain form = new frmMain())
            {
                form.Show();
                Box(form, "txtX").Text = "1";
                Box(form, "txtY").Text = "2";
                Box(form, "txtZ").Text = "3";
                Box(form, "txtB").Text = "north";
                Box(form, "txtL").Text = "114°21'26\"E";
                Box(form, "txtH").Text = "25";
                // A Windows Forms timer ticks on the UI thread even while a modal window runs its
                // own message loop. It closes any other form opened during the click, so
                // PerformClick can return.
                Timer closer = new Timer { Interval = 200 };
                closer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        open.Close();
                };
                closer.Start();
                Click(form, "btnToXYZ");
                closer.Stop();
                Assert.Equal(new[] { "1", "2", "3" }, new[] { "txtX", "txtY", "txtZ" }.Select(n => Box(form, n).Text));
            }
        }

        [Fact]
        public void SettingsLineSetsTheLanguageAndABadLineKeepsIt()
        {
            Document.lang = 0;
            Document.Read(new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("lang=1\n"))));
            Assert.Equal("en", Document.GetUILanguageString());
            Document.Read(new StreamReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes("lang 2\n"))));
            Assert.Equal(1, Document.lang);
            // The value is static, so it is restored for the tests that follow.
            Document.lang = 0;
        }
    }
}

/*
 * Builds a small window in code whose two buttons convert in either direction between a WGS84
 * latitude, longitude and height and earth-centred X, Y, Z. Each click parses one column of text
 * boxes. On a FormatException it shows a message box and leaves the other column untouched;
 * otherwise it overwrites the other column with the result. Angles are read and written as
 * degrees-minutes-seconds text through Coord, and lengths are shown to four decimals.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Position;
using QUADATIA.CoordLib;

namespace CoordTool
{
    /// <summary>
    /// Main window: converts a WGS84 latitude, longitude and ellipsoidal height to earth-centred
    /// X, Y, Z and back.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// Seconds are written with five decimals; DMSParser takes the same value but reads any
        /// number of decimals.
        /// </summary>
        private const int DmsPrecision = 5;
        private readonly TextBox txtB = new TextBox();
        private readonly TextBox txtL = new TextBox();
        private readonly TextBox txtH = new TextBox();
        private readonly TextBox txtX = new TextBox();
        private readonly TextBox txtY = new TextBox();
        private readonly TextBox txtZ = new TextBox();
        private readonly Button btnToXYZ = new Button();
        private readonly Button btnToBLH = new Button();

        public frmMain()
        {
            Text = "CoordTool (WGS84)";
            ClientSize = new Size(520, 200);
            AddField("B", txtB, 10, 10);
            AddField("L", txtL, 10, 45);
            AddField("H (m)", txtH, 10, 80);
            AddField("X (m)", txtX, 270, 10);
            AddField("Y (m)", txtY, 270, 45);
            AddField("Z (m)", txtZ, 270, 80);
            AddButton(btnToXYZ, "btnToXYZ", "B, L, H → X, Y, Z", 10, btnToXYZ_Click);
            AddButton(btnToBLH, "btnToBLH", "X, Y, Z → B, L, H", 270, btnToBLH_Click);
        }

        private void AddField(string caption, TextBox box, int left, int top)
        {
            Controls.Add(new Label { Text = caption, Left = left, Top = top + 3, Width = 50 });
            // The box name is "txt" plus the caption's first word, so "H (m)" gives txtH.
            box.Name = "txt" + caption.Split(' ')[0];
            box.SetBounds(left + 55, top, 180, 24);
            Controls.Add(box);
        }

        private void AddButton(Button button, string name, string caption, int left, EventHandler click)
        {
            button.Name = name;
            button.Text = caption;
            // Both buttons sit on one row below the fields and differ only in their left edge.
            button.SetBounds(left, 130, 235, 30);
            button.Click += click;
            Controls.Add(button);
        }

        private void btnToXYZ_Click(object sender, EventArgs e)
        {
            GeoPosition geo;
            try
            {
                // DMSParser reads the angles in the invariant culture, while double.Parse reads
                // the height in the current culture; only FormatException is caught.
                geo = new GeoPosition(Coord.DMSParser(DmsPrecision, txtB.Text),
                    Coord.DMSParser(DmsPrecision, txtL.Text), double.Parse(txtH.Text));
            }
            catch (FormatException ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            SpatialPosition xyz = geo.ConvertToSpatialPosition();
            txtX.Text = xyz.x.ToString("0.0000");
            txtY.Text = xyz.y.ToString("0.0000");
            txtZ.Text = xyz.z.ToString("0.0000");
        }

        private void btnToBLH_Click(object sender, EventArgs e)
        {
            SpatialPosition xyz;
            try
            {
                xyz = new SpatialPosition(double.Parse(txtX.Text), double.Parse(txtY.Text), double.Parse(txtZ.Text));
            }
            catch (FormatException ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            GeoPosition geo = xyz.ConvertToGeoPosition();
            // Example: B = 0.5 rad is 103132.40312 seconds of arc, which gives 28°38'52.40312"N.
            txtB.Text = Coord.Radian2DMS(DmsPrecision, geo.b, false, true);
            txtL.Text = Coord.Radian2DMS(DmsPrecision, geo.l, false, false);
            txtH.Text = geo.h.ToString("0.0000");
        }
    }
}

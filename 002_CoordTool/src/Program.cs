/*
 * Starts the Windows Forms application by loading CoordSettings.txt from the executable's folder
 * into Document, then setting the thread's UI and formatting cultures from Document's language
 * strings and running the main form. A missing or unreadable settings file only shows a message,
 * and startup continues.
 */
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Convert2Rinex;

namespace CoordTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
         [STAThread]
        static void Main()
        {
            //Read setting file
            string appDir = Application.ExecutablePath;
            // Keeps the folder with its trailing backslash, so "C:\App\Coord.exe" becomes
            // "C:\App\".
            appDir = appDir.Substring(0, appDir.LastIndexOf("\\") + 1);
            if (File.Exists(appDir + "CoordSettings.txt") == false)
            {
                MessageBox.Show("CoordSettings.txt is missing");
            }
            else
            {
                StreamReader rSetting = new StreamReader(appDir + "CoordSettings.txt");
                try
                {
                    Document.Read(rSetting);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    // Closes the reader whether Read succeeded or threw.
                    rSetting.Close();
                }
            }

            // Runs even when no settings were read.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(Document.GetUILanguageString());
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(Document.GetThreadLanguageString());
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}

using System.Globalization;
using System.IO;
using System.Windows.Forms;
using AntennaAndReceiver;

namespace QUADATIA.Data
{
    /// <summary>
    /// Finds survey antennas by model in the receiver antenna tables (.arl) beside the program.
    /// </summary>
    public class AntennaManager
    {
        public static AntennaManager createManager()
        {
            return new AntennaManager();
        }

        /// <summary>
        /// The antenna of that manufacturer and model. Its radius, bottom offset and L1 phase
        /// offset come from the model's .arl row (fields 2, 3 and 4); the tables are read in
        /// Receiver's order, so a later table overrides an earlier one. A model in no table keeps
        /// the offsets of the default antenna.
        /// </summary>
        public Antenna getAntenna(string manufacturer, string model)
        {
            Antenna antenna = new Antenna();
            antenna.Manufacturer = manufacturer;
            antenna.TYPE = model;
            string folder = Path.GetDirectoryName(Application.ExecutablePath);
            foreach (string table in new string[] { "LanteRia.arl", "VelmeNia.arl", "Userdefine.arl" })
            {
                string path = Path.Combine(folder, table);
                if (!File.Exists(path))
                    continue;
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] fields = line.Split(',');
                    if (fields.Length > 6 && fields[0].Replace(" ", "") == model.Replace(" ", ""))
                    {
                        antenna.Radius = double.Parse(fields[2], NumberFormatInfo.InvariantInfo);
                        antenna.ShmpEccentricity = double.Parse(fields[3], NumberFormatInfo.InvariantInfo);
                        antenna.B_N[0].biasU = double.Parse(fields[4], NumberFormatInfo.InvariantInfo);
                        break;
                    }
                }
            }
            return antenna;
        }
    }
}

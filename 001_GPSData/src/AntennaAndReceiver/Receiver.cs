/*
 * Describes a receiver by type, version and comment, and turns antenna height readings into phase
 * or bottom heights using comma-separated .arl tables in the executable's folder. Each lookup
 * scans LanteRia.arl, VelmeNia.arl and Userdefine.arl in that order and takes the first line in a
 * file whose column 0 matches ReceiverType. A match in a later file replaces the values taken from
 * an earlier one. ReadArlFile and ReadArlFile_whole hold the single-file scan used by
 * GetPhaseHeight and GetTruePRPHigh_inv, while GetTruePRPHeight and GetBottomHeight repeat the
 * scan inline to keep more columns. ReceiverType is the only state these lookups share, and the
 * three string fields round-trip through ISerializable.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace AntennaAndReceiver
{
    /// <summary>
    /// 天线类型
    /// </summary>
    [Serializable]
    public class Receiver : ISerializable
    {
        /// <summary>
        /// 接收机类型
        /// </summary>
        public string ReceiverType = "unkown";
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version = "unkown";
        /// <summary>
        /// 天线附加说明
        /// </summary>
        public string Comment = "unkown";


        /// <summary>
        /// Leaves all three fields at their "unkown" defaults.
        /// </summary>
        public Receiver()
        {
        }


        /// <summary>
        /// Version and Comment share the field names, so this. is needed to assign the fields
        /// rather than the parameters.
        /// </summary>
        public Receiver(string iReceiverType, string Version, string Comment)
        {
            ReceiverType = iReceiverType;
            this.Version = Version;
            this.Comment = Comment;
        }

        /// <summary>
        /// Scans one file for the first line with at least seven comma-separated fields whose
        /// column 0 matches ReceiverType, and on a match sets PhaseHeight to column 3 plus the mean
        /// of columns 4 and 5. PhaseHeight is left untouched when the file is missing, holds no
        /// match or ReceiverType is empty, which lets a caller chain several files and keep the
        /// last hit.
        /// </summary>
        public void ReadArlFile(string fs, ref double PhaseHeight)
        {
            double aotfuheight = 0;
            // A missing file is skipped without an exception and without changing PhaseHeight.
            if (File.Exists(fs))
            {
                StreamReader df = new StreamReader(fs);
                // For an empty file, ReadLine returns null on the first pass and the loop ends
                // without parsing.
                do
                {
                    if (ReceiverType == "")
                        break;
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    // Fields are split on every comma with no quoting, so column indices count raw
                    // commas; a line with fewer than seven fields is ignored rather than rejected.
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        // Matches on column 0 trimmed, or on both sides with every space removed,
                        // so a column of "AB 12" matches a ReceiverType of "AB12". A null
                        // ReceiverType fails the first comparison and then throws
                        // NullReferenceException at ReceiverType.Replace.
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            // AllowDecimalPoint alone accepts only digits and one decimal point,
                            // so a minus sign, an exponent or surrounding whitespace makes
                            // double.Parse throw FormatException, which propagates out of this
                            // method.
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            // Worked example: columns 3, 4 and 5 of 0.1, 0.06 and 0.08 give (0.06
                            // + 0.08) / 2 = 0.07, then 0.07 + 0.1 = 0.17.
                            PhaseHeight = (L1 + L2) / 2.0;
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            PhaseHeight = aotfuheight + PhaseHeight;

                            // Stops at the first match, so a later line for the same type in the
                            // same file is never read.
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }
        }

        /// <summary>
        /// Same scan as ReadArlFile, but it needs at least eleven fields and also fills the bias
        /// arrays. Index 2 of each array gets its height column plus column 3, and indices 0 and 1
        /// get columns 7–8 for L1bais or 9–10 for L2bais. Both arrays must be non-null with at
        /// least three elements; the method writes into them and never replaces them.
        /// </summary>
        public void ReadArlFile_whole(string fs, ref double PhaseHeight, ref double[] L1bais, ref double[] L2bais)
        {
            double aotfuheight = 0;
            if (File.Exists(fs))
            {
                StreamReader df = new StreamReader(fs);
                do
                {
                    if (ReceiverType == "")
                        break;
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    // A matching line with only seven to ten fields is skipped here, so such a
                    // file leaves PhaseHeight and both arrays untouched.
                    if (tempT2 != null && tempT2.Length > 10)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            //读取底高值
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo);
                            // This overload of double.Parse uses NumberStyles.Float with thousands
                            // separators, so unlike ReadArlFile it accepts a sign, an exponent and
                            // surrounding whitespace.
                            L1bais[2] = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo) + aotfuheight;
                            L1bais[0] = double.Parse(tempT2[7].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo);
                            L1bais[1] = double.Parse(tempT2[8].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo);

                            L2bais[2] = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo) + aotfuheight;
                            L2bais[0] = double.Parse(tempT2[9].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo);
                            L2bais[1] = double.Parse(tempT2[10].Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo);

                            // Both entries already include column 3, so the result equals what
                            // ReadArlFile gives for the same line: with 0.1, 0.06 and 0.08 it is
                            // (0.16 + 0.18) / 2 = 0.17.
                            PhaseHeight = (L1bais[2] + L2bais[2]) / 2.0;
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }
        }

        /// <summary>
        /// Reads the three files in this order, and each match overwrites the previous one.
        /// Userdefine.arl therefore takes precedence over VelmeNia.arl, which takes precedence over
        /// LanteRia.arl. Returns 0 when no file matches.
        /// </summary>
        public double GetPhaseHeight()
        {
            //路径
            double PhaseHeight = 0.0;
            string localpath = Application.ExecutablePath;
            // Keeps the trailing separator of the program folder; the "/" added after it is
            // accepted too.
            localpath = localpath.Substring(0, localpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // Paths are built from the executable's folder, not the working directory, so the
            // tables must sit next to the program.
            string s = localpath + "/LanteRia.arl";
            ReadArlFile(s, ref PhaseHeight);
            s = localpath + "/VelmeNia.arl";
            ReadArlFile(s, ref PhaseHeight);
            s = localpath + "/Userdefine.arl";
            ReadArlFile(s, ref PhaseHeight);
            return PhaseHeight;
        }

        /// <summary>
        /// 根据Type和高度读数计算真实高
        /// </summary>
        /// <param name="iType"></param>
        /// <param name="dAntHighReaded"></param>
        /// <param name="dTrueHigh"></param>
        /// <returns></returns>
        public bool GetTruePRPHeight(int iType, double dAntHighReaded, out double dTrueHigh)
        {
            // Preset so that an iType outside 0–3 returns the reading unchanged.
            dTrueHigh = dAntHighReaded;
            string localpath = Application.ExecutablePath;
            localpath = localpath.Substring(0, localpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // These hold the values from the last file that matched. With no match they stay 0 and
            // every formula below reduces to the reading itself; for iType 1, sqrt(r² − 0) with
            // the sign restored is r.
            double AHR_Target = 0.0;
            double PhaseHeight = 0.0;
            double aotfuheight = 0.0;
            // Becomes true if any of the three files matched and is the return value; the height
            // is still written when it is false.
            bool bFound = false;
            // Each of the three blocks repeats the same scan on one file, and a later match
            // overwrites all four values, so Userdefine.arl wins over VelmeNia.arl, which wins
            // over LanteRia.arl.
            if (File.Exists(localpath + "/LanteRia.arl"))
            {
                StreamReader df = new StreamReader(localpath + "/LanteRia.arl");
                do
                {
                    if (ReceiverType == "")
                        break;
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            bFound = true;
                            // Column 2 is read only here and in GetBottomHeight, where it is used
                            // as a in the iType 1 formula.
                            AHR_Target = double.Parse(tempT2[2].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            // Unlike ReadArlFile, PhaseHeight here leaves out column 3; that value
                            // is kept in aotfuheight and added only for iType 2.
                            PhaseHeight = (L1 + L2) / 2.0;
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }
            if (File.Exists(localpath + "/VelmeNia.arl"))
            {
                // This loop and the next have no empty-ReceiverType check, so with ReceiverType ""
                // a line whose column 0 is blank or only spaces matches.
                StreamReader df = new StreamReader(localpath + "/VelmeNia.arl");
                do
                {
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            bFound = true;
                            AHR_Target = double.Parse(tempT2[2].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            PhaseHeight = (L1 + L2) / 2.0;
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }
            if (File.Exists(localpath + "/Userdefine.arl"))
            {
                StreamReader df = new StreamReader(localpath + "/Userdefine.arl");
                do
                {
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            bFound = true;
                            AHR_Target = double.Parse(tempT2[2].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            PhaseHeight = (L1 + L2) / 2.0;
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }

            // For iType 1 the reading r is reduced by AHR_Target a as sqrt(r² − a²), and then the
            // sign of r is restored. Example: r 1.5 and a 0.9 give sqrt(2.25 − 0.81) = 1.2, and
            // adding PhaseHeight 0.07 gives 1.27.
            if (iType == 1)
            {
                double aotfuB = dAntHighReaded * dAntHighReaded - AHR_Target * AHR_Target;

                // A reading smaller in magnitude than AHR_Target gives 0 here instead of NaN from
                // Math.Sqrt.
                if (aotfuB < 0)
                    aotfuB = 0;
                aotfuB = Math.Sqrt(aotfuB);
                if (dAntHighReaded < 0)
                {
                    aotfuB = -aotfuB;
                }

                dTrueHigh = aotfuB + PhaseHeight;
            }
            else if (iType == 0)
                dTrueHigh = dAntHighReaded + PhaseHeight;
            else if (iType == 2)
            {
                // iType 2 adds both the mean of columns 4 and 5 and column 3: 1.2 + 0.07 + 0.1 =
                // 1.37.
                dTrueHigh = dAntHighReaded + PhaseHeight;
                dTrueHigh = dTrueHigh + aotfuheight;
            }
            else if (iType == 3)
                dTrueHigh = dAntHighReaded;

            return bFound;
        }

        /// <summary>
        /// 根据Type和真实高计算底高
        /// </summary>
        /// <param name="Type"></param>
        /// <param name="TruePRPHigh"></param>
        /// <returns></returns>
        public void GetTruePRPHigh_inv(int Type, double TruePRPHigh, ref double BottomHigh, ref double[] L1Bias, ref double[] L2Bias)
        {
            // Preset so that a Type outside 0–4 passes TruePRPHigh through unchanged.
            BottomHigh = TruePRPHigh;
            //路径
            double PhaseHeight = 0.0;
            string localpath = Application.ExecutablePath;
            localpath = localpath.Substring(0, localpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            // Unlike GetTruePRPHeight, these calls use ReadArlFile_whole, so PhaseHeight includes
            // column 3 and the bias arrays come from the last matching file. If nothing matches,
            // L1Bias and L2Bias keep whatever the caller put in them.
            string s = localpath + "/LanteRia.arl";
            ReadArlFile_whole(s, ref PhaseHeight, ref L1Bias, ref L2Bias);
            s = localpath + "/VelmeNia.arl";
            ReadArlFile_whole(s, ref PhaseHeight, ref L1Bias, ref L2Bias);
            s = localpath + "/Userdefine.arl";
            ReadArlFile_whole(s, ref PhaseHeight, ref L1Bias, ref L2Bias);

            if (Type == 0 || Type == 1 || Type == 4)
            {
                // Types 0, 1 and 4 subtract the full phase height: TruePRPHigh 1.27 with
                // PhaseHeight 0.17 gives 1.10.
                BottomHigh = TruePRPHigh - PhaseHeight;
            }
            else if (Type == 2 || Type == 3)
            {
                BottomHigh = TruePRPHigh;
            }
        }

        /// <summary>
        /// 根据Type和高度读数计算底高
        /// </summary>
        /// <param name="iType"></param>
        /// <param name="dAntHighReaded"></param>
        /// <param name="dTrueHigh"></param>
        /// <returns></returns>
        public bool GetBottomHeight(int iType, double dAntHighReaded, out double dTrueHigh)
        {
            // The out value is preset to the reading, so an iType outside 0–3 returns it
            // unchanged.
            dTrueHigh = dAntHighReaded;
            string localpath = Application.ExecutablePath;
            localpath = localpath.Substring(0, localpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            double AHR_Target = 0.0;
            double aotfuheight = 0.0;
            bool bFound = false;
            // Same three-file scan as GetTruePRPHeight, but only columns 2 and 3 feed the result,
            // and none of these loops checks for an empty ReceiverType.
            if (File.Exists(localpath + "/LanteRia.arl"))
            {
                StreamReader df = new StreamReader(localpath + "/LanteRia.arl");
                do
                {
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            bFound = true;
                            AHR_Target = double.Parse(tempT2[2].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }
            if (File.Exists(localpath + "/VelmeNia.arl"))
            {
                StreamReader df = new StreamReader(localpath + "/VelmeNia.arl");
                do
                {
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            bFound = true;
                            AHR_Target = double.Parse(tempT2[2].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }
            if (File.Exists(localpath + "/Userdefine.arl"))
            {
                StreamReader df = new StreamReader(localpath + "/Userdefine.arl");
                do
                {
                    string tempT1 = df.ReadLine();
                    if (tempT1 == null)
                        break;
                    string[] tempT2 = null;
                    tempT2 = tempT1.Split(',');
                    if (tempT2 != null && tempT2.Length > 6)
                    {
                        if (tempT2[0].Trim() == ReceiverType || tempT2[0].Replace(" ", "") == ReceiverType.Replace(" ", ""))
                        {
                            bFound = true;
                            AHR_Target = double.Parse(tempT2[2].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L1 = double.Parse(tempT2[4].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            double L2 = double.Parse(tempT2[5].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            aotfuheight = double.Parse(tempT2[3].Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
                            break;
                        }
                    }
                }
                while (!df.EndOfStream);
                df.Close();
            }

            if (iType == 1)
            {
                double aotfuB = dAntHighReaded * dAntHighReaded - AHR_Target * AHR_Target;

                if (aotfuB < 0)
                    aotfuB = 0;
                aotfuB = Math.Sqrt(aotfuB);
                if (dAntHighReaded < 0)
                {
                    aotfuB = -aotfuB;
                }

                // Same slant reduction as GetTruePRPHeight, then column 3 is subtracted: r 1.5, a
                // 0.9 and column 3 of 0.1 give 1.2 − 0.1 = 1.1.
                dTrueHigh = aotfuB - aotfuheight;
            }
            else if (iType == 0)
                dTrueHigh = dAntHighReaded - aotfuheight;
            else if (iType == 2)
                dTrueHigh = dAntHighReaded;
            else if (iType == 3)
                dTrueHigh = dAntHighReaded;

            return bFound;
        }

        /// <summary>
        /// 序列化类的构造函数
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Receiver(SerializationInfo info, StreamingContext context)
        {
            // Reads the keys that GetObjectData writes; GetString throws SerializationException if
            // one is absent.
            this.ReceiverType = info.GetString("ReceiverType");
            this.Version = info.GetString("Version");
            this.Comment = info.GetString("Comment");
        }

        /// <summary>
        /// 将需要序列化的数据添加到SerializationInfo类中
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores each field under its own name, the same keys the serialization constructor
            // reads back.
            info.AddValue("ReceiverType", this.ReceiverType);
            info.AddValue("Version", this.Version);
            info.AddValue("Comment", this.Comment);
        }
    }
}

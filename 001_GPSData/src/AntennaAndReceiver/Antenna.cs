/*
 * Loads receiver-antenna phase-centre calibrations and turns the one that matches a requested
 * antenna type into per-frequency offsets and elevation-only variation arrays. Read fills the
 * shared static Antcal list from two files in a directory: a fixed-layout table (ANTINFO_NGS.txt)
 * and an ANTEX file. It then sorts the list by type and drops repeated types. The Antenna(string
 * type) constructor searches that list, so Read must run first. A second constructor parses one
 * ANTEX file directly without the shared list, and the parameterless one builds a fixed
 * placeholder antenna.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace AntennaAndReceiver
{
    /// <summary>
    /// 天线偏心及NOAZI信息
    /// </summary>
    [Serializable]
    public class BiasAndNOAZI : ISerializable
    {
        /// <summary>
        /// North, east and up offset for one frequency. Both fill paths scale the file value by
        /// 0.001.
        /// </summary>
        public double biasN, biasE, biasU;//.ATX文件中指定类型天线相位中心偏移信息
        /// <summary>
        /// One value per zenith grid step, with index 0 at ZEN1. The length is n = (ZEN2 - ZEN1) /
        /// DZEN + 1, for example 19 for 0 to 90 by 5.
        /// </summary>
        public double[] NOAZI;//非全向的.ATX文件中对应天线的相位中心变量值

        public BiasAndNOAZI(int n)
        {
            NOAZI = new double[n];//非全向的.ATX文件中对应天线的相位中心变量值之元素
        }

        /// <summary>
        /// Leaves NOAZI null until it is assigned.
        /// </summary>
        public BiasAndNOAZI()
        { }

        #region ISerializable 成员

        /// <summary>
        /// Keys must match those written by GetObjectData. A key missing from the stream makes
        /// SerializationInfo throw SerializationException.
        /// </summary>
        public BiasAndNOAZI(SerializationInfo info, StreamingContext context)
        {
            biasN = (double)info.GetDouble("biasN");
            biasE = (double)info.GetDouble("biasE");
            biasU = (double)info.GetDouble("biasU");
            NOAZI = (double[])info.GetValue("NOAZI", typeof(double[]));

        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("biasN", biasN);
            info.AddValue("biasE", biasE);
            info.AddValue("biasU", biasU);
            info.AddValue("NOAZI", NOAZI);
        }
        #endregion
    }

    /// <summary>
    /// Raw calibration for one frequency as held in Antcal. m_PCO holds north, east and up. m_PCV
    /// has a fixed 19 slots, enough for a grid such as 0 to 90 degrees by 5.
    /// </summary>
    public class OneFreqCal
    {
        public double[] m_PCO = new double[3];
        public double[] m_PCV = new double[19];
        public  OneFreqCal()
        { 
        }
    }
    /// <summary>
    /// One calibration entry in Antcal. The constructor sets 2 frequencies and a zero grid but
    /// leaves m_OneAntCal null, so each reader allocates one OneFreqCal per frequency itself.
    /// </summary>
    public class OneAntCal
    {
        /// <summary>
        /// Trimmed type string as read. For ANTEX entries it is the first 20 columns, so it can
        /// hold a model, spaces and a second token, which the type lookup compares with NONE.
        /// </summary>
        public string m_AntType;
        public int NUMBER_OF_FREQUENCIES;
        public double ZEN1;
        public double ZEN2;
        public double DZEN;
        public OneFreqCal[] m_OneAntCal;
        public double DAZI;
        public OneAntCal()
        {
            m_AntType = "";
            NUMBER_OF_FREQUENCIES = 2;
            ZEN1 = ZEN2 = DZEN = DAZI = 0.0;
        }
    }
    /// <summary>
    /// 接收机天线（振子）类
    /// </summary>
    [Serializable]
    public class Antenna : ISerializable
    {
        #region 公共变量
        public string TYPE;             //天线类型
        public string SERIAL_No;            //天线序列号
        public double DAZI;             //方位角（度）
        public double ZEN1;             //天顶距始（度）
        public double ZEN2;             //天顶距终（度）
        public double DZEN;             //天顶距间隔（度）
        public int NUMBER_OF_FREQUENCIES;//频率
        public string SINEX_CODE;       //天线测试站编号
        public FileStream fileStream;   //文件流
        private StreamReader streamR;   //文件读取器

        /// <summary>
        /// Index into Antcal of the entry chosen by the type lookup. It stays -1 when nothing
        /// matched or another constructor was used.
        /// </summary>
        public int idx = -1;
        /// <summary>
        /// Shared by every Antenna: Read clears and refills it, and Antenna(string type) searches
        /// it.
        /// </summary>
        public static List<OneAntCal> Antcal=new List<OneAntCal>(); 

        /// <summary>
        /// True only when a constructor found matching data. The placeholder constructor leaves it
        /// false.
        /// </summary>
        public bool isHaveAntaData;     //是否有匹配的天线改正信息
        /// <summary>
        /// One entry per frequency. It stays null when the type was blank, unknown or not found.
        /// </summary>
        public BiasAndNOAZI[] B_N;      //某点高度角影响结果存储——保存同一高度角信息
        #endregion

        /// <summary>         
        /// 构造函数
        /// </summary>
        /// <param name="data">天线信息</param>
        public Antenna(byte[] data)
        {
            // Only stores the bytes and parses nothing, so B_N stays null and isHaveAntaData
            // false.
            antennaInfo = data;
        }
        private byte[] antennaInfo;
        /// <summary>
        /// Looks up type in Antcal and copies the first matching entry into this object. A blank or
        /// "unknown" type becomes "unknown" without a search.
        /// </summary>
        public Antenna(string type)
        {
            TYPE = type;
            string m_antType;
            string m_Nome = "";
            isHaveAntaData = false;

            if (type.Trim() == "unknown" || type.Trim() == "")
            {
                TYPE = "unknown";
                return;
            }
            // Read has not filled Antcal, or it failed and cleared it, so the object reports no
            // antenna data.
            if (Antcal.Count <= 0)
            {
                return;
            }
            for (int i = 0; i < Antcal.Count; i++)
            {
                // A type shorter than 20 characters is treated as a bare model. It matches an
                // entry whose first token equals it and whose second token is NONE. For example,
                // ABC123 matches a stored "ABC123   NONE" but not ABC123 followed by another
                // token.
                if (type.Length < 20)
                {
                    string[] strAnt = Antcal[i].m_AntType.Split(new char[]{' ',}, StringSplitOptions.RemoveEmptyEntries);
                    m_antType = strAnt[0];
                    if (strAnt.Length > 1)
                    {
                        m_Nome = strAnt[1];
                    }
                    if (m_antType == type && m_Nome == "NONE")
                    {
                        isHaveAntaData = true;
                        idx = i;
                    }
                }
                else
                {
                    // A type of 20 or more characters must equal the stored, trimmed string
                    // exactly.
                    m_antType = Antcal[i].m_AntType;
                    if (m_antType  == type)
                    {
                        isHaveAntaData = true;
                        idx = i;
                    }
                }
                if(isHaveAntaData)
                {
                    // TYPE takes the stored string, so after a short-name match it also carries
                    // the second token.
                    TYPE = Antcal[i].m_AntType;              //天线类型
                    DAZI = Antcal[i].DAZI;               //方位角（度）
                    ZEN1 = Antcal[i].ZEN1;              //天顶距始（度）
                    ZEN2 = Antcal[i].ZEN2; ;              //天顶距终（度）
                    DZEN = Antcal[i].DZEN;             //天顶距间隔（度）
                    NUMBER_OF_FREQUENCIES = Antcal[i].NUMBER_OF_FREQUENCIES;//频率
                    B_N = new BiasAndNOAZI[NUMBER_OF_FREQUENCIES];
                    // Grid points per frequency. For a table entry (90, 0, -5) this is (0 - 90) /
                    // -5 + 1 = 19. For an ANTEX grid of 0 to 90 by 5 it is also 19.
                    int n = (int)((ZEN2 - ZEN1) / (DZEN)) + 1;

                    for (int i1 = 0; i1 < NUMBER_OF_FREQUENCIES; i1++)
                    {
                        B_N[i1] = new BiasAndNOAZI(n);
                        B_N[i1].biasN = Antcal[i].m_OneAntCal[i1].m_PCO[0];        ;
                        B_N[i1].biasE = Antcal[i].m_OneAntCal[i1].m_PCO[1];
                        B_N[i1].biasU = Antcal[i].m_OneAntCal[i1].m_PCO[2];
                        for (int i2 = 0; i2 < n; i2++)
                        {
                            // Copies the first n variation values, which Decodef has already
                            // scaled by 0.001.
                            B_N[i1].NOAZI[i2] = Antcal[i].m_OneAntCal[i1].m_PCV[i2];
                        }
                    }
                    // Stops at the first match, so idx and every copied value come from a single
                    // entry.
                    break;
                }
            }
        }
        /// <summary>
        /// Rebuilds Antcal from dic + ANTINFO_NGS.txt and then dic + igs_14.atx. The names are
        /// appended directly, so dic must end with a path separator. An exception in either file
        /// clears the whole list, and AntUnique still runs on the empty list afterwards.
        /// </summary>
        public static void Read(string dic)
        {
            Antcal.Clear();
            string antFile = dic + "ANTINFO_NGS.txt";
            string antFile_14 = dic + "igs_14.atx";

            try
            {
                FileStream fs = new FileStream(antFile, FileMode.Open);
                StreamReader reader = new StreamReader(fs);
                string strLine;
                double[] dPcv = new double[10];
                DateTime dt = new DateTime();
                // The first line of the table is skipped unread.
                reader.ReadLine();
                while (!reader.EndOfStream)
                {
                    strLine = reader.ReadLine();
                    // Lines with '|' at index 61, empty lines and lines starting with a space are
                    // not entry headers.
                    if (strLine.Length >= 62 && strLine[61] == '|')
                    {
                        continue;
                    }
                    if (strLine == "" || strLine[0] == ' ')
                    {
                        continue;
                    }

                    // A header line must carry a date at columns 72-79; the parsed date is used
                    // only for this test. A line shorter than 80 characters throws here, which
                    // ends the whole read through the catch.
                    if (!StrToDate(strLine.Substring(72, 8), ref dt))
                    {
                        continue;
                    }
                    string strType = strLine.Substring(0, 20).Trim();
                    OneAntCal ant = new OneAntCal();
                    ant.m_AntType = strType;
                    // The table gives no grid, so a fixed 90 to 0 by -5 grid is assigned. That
                    // gives 19 points, matching the 10 + 9 values read per frequency.
                    ant.ZEN1 = 90;
                    ant.ZEN2 = 0;
                    ant.DZEN = -5;
                    ant.DAZI = 0;
                    ant.NUMBER_OF_FREQUENCIES = 2;
                    ant.m_OneAntCal = new OneFreqCal[2];
                    ant.m_OneAntCal[0] = new OneFreqCal();
                    strLine = reader.ReadLine();
                    // Each frequency spans three lines: 3 offsets, then 10 variation values, then
                    // 9 more. A count mismatch abandons this entry without revisiting the lines
                    // already read, so scanning resumes after them.
                    if (3 != Decodef(strLine, 3, ant.m_OneAntCal[0].m_PCO))
                    {
                        continue;
                    }
                    strLine = reader.ReadLine();
                    if (10 != Decodef(strLine, 10, ant.m_OneAntCal[0].m_PCV))
                        continue;
                    strLine = reader.ReadLine();
                    if (9 != Decodef(strLine, 9, dPcv))
                    {
                        continue;
                    }
                    // The third line fills slots 10-18, after the second line's 10 values.
                    for (int i1 = 0; i1 < 9; i1++)
                    {
                        ant.m_OneAntCal[0].m_PCV[10 + i1] = dPcv[i1];
                    }
                    ant.m_OneAntCal[1] = new OneFreqCal();
                    strLine = reader.ReadLine();
                    if (3 != Decodef(strLine, 3, ant.m_OneAntCal[1].m_PCO))
                    {
                        continue;
                    }
                    strLine = reader.ReadLine();
                    if (10 != Decodef(strLine, 10, ant.m_OneAntCal[1].m_PCV))
                        continue;
                    strLine = reader.ReadLine();
                    if (9 != Decodef(strLine, 9, dPcv))
                    {
                        continue;
                    }
                    for (int i1 = 0; i1 < 9; i1++)
                    {
                        ant.m_OneAntCal[1].m_PCV[10 + i1] = dPcv[i1];
                    }
                    Antcal.Add(ant);
                }
                reader.Close();
                fs.Close();

                //用相位中心修正模型文件“igs_14.atx"，更多的天线类型
                fs = new FileStream(antFile_14, FileMode.Open);
                reader = new StreamReader(fs);
                while ((strLine = reader.ReadLine()) != null)
                {
                    // ANTEX part: each START OF ANTENNA block is read line by line until END OF
                    // ANTENNA.
                    if (strLine.Contains("START OF ANTENNA"))
                    { //start of antenna
                        OneAntCal ant = new OneAntCal();
                        bool isSatelliteAntenna = false;
                        strLine = reader.ReadLine();//type / serial no
                        while (!strLine.Contains("END OF ANTENNA"))
                        {
                            if (strLine.Contains("TYPE / SERIAL NO"))
                            {
                                // A non-blank character at index 20 of the TYPE / SERIAL NO line
                                // marks a satellite antenna, which is abandoned and not added. The
                                // rest of that block is passed over by the outer loop, which
                                // reacts only to START OF ANTENNA.
                                String sTemp = strLine.Substring(20, 1).Trim();
                                if ("" != sTemp) 
                                {
                                    isSatelliteAntenna = true;
                                    break;
                                }
                                ant.m_AntType = strLine.Substring(0, 20).Trim();
                            }
                            else if (strLine.Contains("DAZI"))
                            {
                                // Commas become points before parsing with the invariant format.
                                // AllowDecimalPoint alone rejects a leading sign.
                                ant.DAZI = Double.Parse(strLine.Substring(0,9).Trim().Replace(',', '.'),
                                        System.Globalization.NumberStyles.AllowDecimalPoint,
                                        System.Globalization.NumberFormatInfo.InvariantInfo);
                            }
                            else if (strLine.Contains("ZEN1 / ZEN2 / DZEN"))
                            {
                                // Fixed columns: ZEN1 in 0-8, ZEN2 in 9-14 and DZEN in 15-20.
                                ant.ZEN1 = Double.Parse(strLine.Substring(0, 9).Trim().Replace(',', '.'),
                                       System.Globalization.NumberStyles.AllowDecimalPoint,
                                       System.Globalization.NumberFormatInfo.InvariantInfo);
                                ant.ZEN2 = Double.Parse(strLine.Substring(9, 6).Trim().Replace(',', '.'),
                                       System.Globalization.NumberStyles.AllowDecimalPoint,
                                       System.Globalization.NumberFormatInfo.InvariantInfo);
                                ant.DZEN = Double.Parse(strLine.Substring(15, 6).Trim().Replace(',', '.'),
                                       System.Globalization.NumberStyles.AllowDecimalPoint,
                                       System.Globalization.NumberFormatInfo.InvariantInfo);
                            }
                            else if (strLine.Contains("# OF FREQUENCIES"))
                            {
                                // Allocates one OneFreqCal per frequency, then consumes lines
                                // until it has seen as many END OF FREQUENCY lines as there are
                                // frequencies. f selects the frequency being filled.
                                ant.NUMBER_OF_FREQUENCIES = Int32.Parse(strLine.Substring(0, 6).Trim(),new System.Globalization.CultureInfo("zh-cn").NumberFormat);
                                ant.m_OneAntCal = new OneFreqCal[ant.NUMBER_OF_FREQUENCIES];
                                for (int i1 = 0; i1 < ant.NUMBER_OF_FREQUENCIES; i1++)
                                {
                                    ant.m_OneAntCal[i1] = new OneFreqCal();
                                }
                                int f = 0;
                                //start of frequency
                                do
                                {
                                    strLine = reader.ReadLine();
                                    if (strLine.Contains("START OF FREQUENCY"))
                                    {
                                        continue;
                                    }
                                    else if (strLine.Contains("NORTH / EAST / UP"))
                                    {
                                        // Offsets come from the first 30 columns.
                                        Decodef(strLine.Substring(0, 30).Trim(), 3, ant.m_OneAntCal[f].m_PCO);
                                    }
                                    else if (strLine.Contains("NOAZI"))
                                    {
                                        // Values start at column 8 and take 8 columns each. For
                                        // example, 0 to 90 by 5 gives nCol = 19 and reads columns
                                        // 8-159. The continue on a count mismatch only moves on to
                                        // the next line.
                                        int nCol = (int)((ant.ZEN2 - ant.ZEN1) / ant.DZEN)+1;
                                        if (nCol != Decodef(strLine.Substring(8, 8 * nCol).Trim(), nCol, ant.m_OneAntCal[f].m_PCV))
                                        {
                                            continue;
                                        }
                                    }
                                    else if (strLine.Contains("END OF FREQUENCY"))
                                    {
                                        f++;
                                    }

                                } while (f < ant.NUMBER_OF_FREQUENCIES);
                            }
                            // Advances within the block. A file that ends before END OF ANTENNA
                            // yields a null line, which throws.
                            strLine = reader.ReadLine();
                        }

                        if (!isSatelliteAntenna)
                        {
                            Antcal.Add(ant);
                        }
                    }
                }

                reader.Close();
                fs.Close();
            }

            catch(Exception m)
            {
                // A failure in either file discards everything read so far, including a fully read
                // first file.
                Antcal.Clear();
            }
            AntUnique();
        }

        /// <summary>
        /// Sorts Antcal by type and then removes repeats, which DeleteRepeatedAnt finds only when
        /// they are adjacent. List.Sort is not stable, so when both files hold the same type, file
        /// order does not decide which entry survives.
        /// </summary>
        public static void AntUnique()
        {
            Antcal.Sort(delegate(OneAntCal a, OneAntCal b)
            {
                return a.m_AntType.CompareTo(b.m_AntType);
            });
            DeleteRepeatedAnt(Antcal);
        }


        /// <summary>
        /// Removes every entry whose type equals the one just before it, keeping one per run of
        /// equal types, so the list must already be sorted. For types A, A, A, B it records indices
        /// 1 and 2, removes 2 and then 1, and leaves A, B. A null or empty list is left as it is.
        /// </summary>
        public static void DeleteRepeatedAnt(List<OneAntCal> antlist)
        {
            if (antlist == null)
            {
                return;
            }
            int total = antlist.Count;
            if (total == 0)
            {
                return;
            }
            int[] deleteIndex = new int[antlist.Count];

            int deleteNumber = 0;
            for (int i = 0; i < antlist.Count; i++)
            {
                if (i < antlist.Count - 1)
                {
                    if (antlist[i].m_AntType == antlist[i + 1].m_AntType)
                    {
                        deleteIndex[deleteNumber++] = i + 1;
                    }
                }
            }
            if (deleteNumber == 0)
            {
                return;
            }

            // Removing from the highest index down keeps the lower recorded indices valid.
            for (int i = deleteNumber - 1; i >= 0; i--)
            {
                int index = deleteIndex[i];
                antlist.RemoveAt(index);
            }


        }






        /// <summary>
        /// Splits on '/' into year, month and day. A two-digit year above 80 goes to the 1900s and
        /// any other to the 2000s, so 95 gives 1995 and 80 gives 2080. Any parse or range error, or
        /// fewer than three parts, returns false and leaves time unchanged.
        /// </summary>
        private static bool StrToDate(string str, ref DateTime time)
        {
            if (str == "")
            {
                return false;
            }
            try
            {
                string[] strTime = str.Split(new char[] { '/', });
                int year = int.Parse(strTime[0]);
                year = (year > 80) ? (year + 1900) : (year + 2000);
                int month = int.Parse(strTime[1]);
                int day = int.Parse(strTime[2]);
                time = new DateTime(year, month, day);
                return true;

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Trims and converts with Convert.ToInt32. On failure it returns false and leaves value
        /// unchanged.
        /// </summary>
        private static bool StrToInt(string str,ref int value)
        {
            try
            {
                str = str.Trim();
                value = System.Convert.ToInt32(str);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Zeroes the first n slots, then splits str on spaces and parses each token into value,
        /// scaled by 0.001. It returns the number of tokens, not the number parsed, so a token that
        /// fails to parse leaves its slot at 0 but still counts. Callers compare the result with
        /// the count they expect.
        /// </summary>
        private static int Decodef(string str, int n, double[] value)
        {
            int i;
            for (i = 0; i < n; i++)
            {
                value[i] = 0.0;
            }

            char[] delimiter = new char[] { ' ' };
            string[] strs = str.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
            for (i = 0; i < strs.Length; i++)
            {
                try
                {
                    // Adds a leading zero: ".5" becomes "0.5" and "-.5" becomes "-0.5".
                    if ((strs[i].IndexOf('.') == 0))
                    {
                        strs[i] = "0" + strs[i];
                    }
                    else if (strs[i].IndexOf('.') == 1 && strs[i].Substring(0, 1) == "-")
                    {
                        strs[i] = strs[i].Insert(1, "0");
                    }
                    // The sign is stripped and reapplied because the parse allows only a decimal
                    // point. For example, "-0.5" parses "0.5" and gives 0.5 * 0.001 * -1 =
                    // -0.0005.
                    int nFlag = 0;
                    if (strs[i].Substring(0, 1) == "-")
                    {
                        nFlag = -1;
                    }
                    else if (strs[i].Substring(0, 1) == "+")
                    {
                        nFlag = 1;
                    }
                    if ((nFlag == 1) || (nFlag == -1))
                    {
                        value[i] = Double.Parse(strs[i].Substring(1, strs[i].Length - 1).Replace(',', '.'),
                                System.Globalization.NumberStyles.AllowDecimalPoint,
                                System.Globalization.NumberFormatInfo.InvariantInfo) * 0.001 * nFlag;
                    }
                    else
                    {
                        value[i] = Double.Parse(strs[i].Replace(',', '.'),
                                System.Globalization.NumberStyles.AllowDecimalPoint,
                                System.Globalization.NumberFormatInfo.InvariantInfo) * 0.001;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return i;
        }
        /// <summary>         
        /// 构造函数
        /// </summary>
        /// <param name="antFileName">天线偏移信息数据文件 ……igs_01.atx</param>
        /// <param name="type">天线类型</param>
        public Antenna(string antFileName, string type)
        {
            // Reads one antenna straight from the file, without Antcal. Every line starting with
            // type starts a new read, so a later match overwrites earlier values. Exceptions are
            // swallowed; fields keep whatever was read before the failure, the object then
            // reports no antenna data, and the file is closed.
            TYPE = type;//天线类型
            isHaveAntaData = false;
            if (type.Trim() == "unknown" || type.Trim() == "")
            {
                TYPE = "unknown";
                return;
            }
            try
            {
                // Opens with read-write access, sharing only reading, so this process needs write
                // permission on the file and other writers are blocked while it is open. The
                // buffer is 1024 bytes and the stream is opened for asynchronous use.
                fileStream = new FileStream(antFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read,1024,true);   //创建文件流
                streamR = new StreamReader(fileStream);                                     //创建文件读取器   
                string str;
                while ((str = streamR.ReadLine()) != null)
                {
                    if (str.StartsWith(type))
                    {//是否有匹配的信息
                        isHaveAntaData = true;
                        // Header lines are read until SINEX CODE. A block without one runs into
                        // the end of the file, where the null line throws and the catch applies.
                        while (true)
                        {//文件读入第一行
                            str = streamR.ReadLine();
                            if (str.Contains("DAZI"))
                            {
                                DAZI = Double.Parse(str.Substring(0, 9).Trim(),
                                    System.Globalization.NumberStyles.AllowDecimalPoint,
                                    System.Globalization.NumberFormatInfo.InvariantInfo);
                            }
                            else if (str.Contains("ZEN1 / ZEN2 / DZEN"))
                            {
                                ZEN1 = Double.Parse(str.Substring(0, 9).Trim().Replace(',', '.'),
                                    System.Globalization.NumberStyles.AllowDecimalPoint,
                                    System.Globalization.NumberFormatInfo.InvariantInfo);
                                ZEN2 = Double.Parse(str.Substring(9, 6).Trim().Replace(',', '.'),
                                    System.Globalization.NumberStyles.AllowDecimalPoint,
                                    System.Globalization.NumberFormatInfo.InvariantInfo);
                                DZEN = Double.Parse(str.Substring(15, 6).Trim().Replace(',', '.'),
                                    System.Globalization.NumberStyles.AllowDecimalPoint,
                                    System.Globalization.NumberFormatInfo.InvariantInfo);
                            }
                            else if (str.Contains("# OF FREQUENCIES"))
                            {
                                // B_N gets one slot per frequency here. A slot stays null if its
                                // offset line is not found below.
                                NUMBER_OF_FREQUENCIES = Int32.Parse(str.Substring(0, 9).Trim());
                                B_N = new BiasAndNOAZI[NUMBER_OF_FREQUENCIES];
                            }
                            else if (str.Contains("SINEX CODE"))
                            {
                                break;
                            }

                        }//创建备用变量

                        string str1, str2;
                        // Each frequency is taken as exactly four consecutive lines: one skipped,
                        // the offset line, the NOAZI line and one more skipped.
                        for (int i = 0; i < NUMBER_OF_FREQUENCIES; i++)
                        {
                            streamR.ReadLine();//第二行
                            str1 = streamR.ReadLine();//第三行
                            str2 = streamR.ReadLine();//第四行
                            streamR.ReadLine();//第五行
                            int n = 0;
                            if (str1.Contains("NORTH / EAST / UP"))
                            {
                                // Offsets are read from 11-column fields starting at column 0 and
                                // divided by 1000. For example, a north field of 1.5 gives 0.0015.
                                n = (int)((ZEN2 - ZEN1) / DZEN) + 1;
                                B_N[i] = new BiasAndNOAZI(n);
                                B_N[i].biasN = Double.Parse(str1.Substring(0, 11).Trim().Replace(',', '.'),
                                        System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign,
                                        System.Globalization.NumberFormatInfo.InvariantInfo) / 1000.0; ;
                                B_N[i].biasE = Double.Parse(str1.Substring(11, 11).Trim().Replace(',', '.'),
                                        System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign,
                                        System.Globalization.NumberFormatInfo.InvariantInfo) / 1000.0;
                                B_N[i].biasU = Double.Parse(str1.Substring(22, 11).Trim().Replace(',', '.'),
                                        System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign,
                                        System.Globalization.NumberFormatInfo.InvariantInfo) / 1000.0;
                            }
                            if (str2.Contains("NOAZI"))
                            {
                                string[] strs;
                                strs = str2.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                // Values are kept only when the token count after the NOAZI label
                                // equals n. Otherwise NOAZI stays all zero.
                                if ((strs.Length - 1) == n)
                                {
                                    for (int j = 0; j < n; j++)
                                    {
                                        B_N[i].NOAZI[j] = Convert.ToDouble(strs[j + 1]) / 1000.0;
                                    }
                                }
                            }
                        }
                    }
                }
                streamR.Close();
                fileStream.Close();//文件操作结束，关闭天线文件流
            }
            catch (Exception err)
            {
                isHaveAntaData = false;
                // The null checks cover a failure that happens before the stream or the reader
                // exists.
                streamR?.Close();
                fileStream?.Close();
            }
        }

        /// <summary>
        /// 构造函数——虚拟天线
        /// </summary>
        public Antenna()
        {
            // Fixed placeholder antenna. isHaveAntaData keeps its default false.
            TYPE = "TRM29659.00";               //天线类型
            DAZI = 0.0;             //方位角（度）
            ZEN1 = 0.0;             //天顶距始（度）
            ZEN2 = 90.0;             //天顶距终（度）
            DZEN = 5.0;             //天顶距间隔（度）
            NUMBER_OF_FREQUENCIES = 2;//频率
            SINEX_CODE = "IGS_01";       //天线测试站编号


            // Two frequencies with 19 variation slots each, matching the 0 to 90 by 5 grid. All
            // variations stay zero, so only the up offsets below are non-zero.
            B_N = new BiasAndNOAZI[NUMBER_OF_FREQUENCIES];
            for (int i = 0; i < NUMBER_OF_FREQUENCIES; i++)
            {
                B_N[i] = new BiasAndNOAZI(19);
            }

            B_N[0].biasN = 0.0;//（米量度）
            B_N[0].biasE = 0.0;
            B_N[0].biasU = 0.11;

            B_N[1].biasN = 0.0;//（米量度）
            B_N[1].biasE = 0.0;
            B_N[1].biasU = 0.128;

        }
        /// <summary>
        /// Survey-antenna data of a raw-data record: manufacturer, radius and bottom offset in
        /// metres, from the receiver antenna tables (AntennaManager). Not serialized.
        /// </summary>
        public string Manufacturer = "";
        public double Radius;
        public double ShmpEccentricity;

        public string getManiFator() { return Manufacturer; }
        public string getModel() { return TYPE; }
        public double getRadius() { return Radius; }
        public double getShmpEccentricity() { return ShmpEccentricity; }
        /// <summary>The L1 phase-centre height above the bottom, in metres.</summary>
        public double getLPhaseBias() { return B_N[0].biasU; }

        #region ISerializable 成员

        /// <summary>
        /// Reads the keys written by GetObjectData. idx, the file stream and the survey fields are
        /// not stored, so they come back at their initial values: idx -1, Manufacturer empty and
        /// Radius 0.
        /// </summary>
        public Antenna(SerializationInfo info, StreamingContext context)
        {
            TYPE = (string)info.GetString("TYPE");
            SERIAL_No = (string)info.GetString("SERIAL_No");
            DAZI = (double)info.GetDouble("DAZI");
            ZEN1 = (double)info.GetDouble("ZEN1");
            ZEN2 = (double)info.GetDouble("ZEN2");
            DZEN = (double)info.GetDouble("DZEN");
            NUMBER_OF_FREQUENCIES = (int)info.GetInt32("NUMBER_OF_FREQUENCIES");
            SINEX_CODE = (string)info.GetString("SINEX_CODE");
            isHaveAntaData = (bool)info.GetBoolean("isHaveAntaData");
            B_N = (BiasAndNOAZI[])info.GetValue("B_N", typeof(BiasAndNOAZI[]));
        }

        /// <summary>
        /// Key names here must stay identical to those read in the deserialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("TYPE", TYPE);
            info.AddValue("SERIAL_No", SERIAL_No);
            info.AddValue("DAZI", DAZI);
            info.AddValue("ZEN1", ZEN1);
            info.AddValue("ZEN2", ZEN2);
            info.AddValue("DZEN", DZEN);
            info.AddValue("NUMBER_OF_FREQUENCIES", NUMBER_OF_FREQUENCIES);
            info.AddValue("SINEX_CODE", SINEX_CODE);
            info.AddValue("isHaveAntaData", isHaveAntaData);
            info.AddValue("B_N", B_N);

        }
        #endregion
    }

}

/*
 * Imports and exports lists of control points in two layouts chosen by an integer type. Type 0 is
 * an XML document with one Point element per point; types 1 to 3 are comma-separated lines of
 * name, three coordinates and comment, with 1 holding quoted WGS84 latitude and longitude plus
 * height, and 2 and 3 holding local plane coordinates in N,E,U or E,N,U order. ReadCPFile and
 * OutputCPFile only dispatch on that type to the private reader or writer. Readers return null on
 * any exception and writers return false; only points whose IsSelected is true are written.
 */
using System;
using System.Collections.Generic;

using System.Text;

using System.IO;

using System.Xml;

namespace NetAdjust
{
    /// <summary>
    /// 控制点文件流封装类
    /// </summary>
    public class CPFileStream
    {
        /// <summary>
        /// 导入控制点成果表
        /// </summary>
        /// <param name="fileType">类型：0——CPZ格式；1——WGS84；2——本地NE；3——本地EN</param>
        /// <param name="CPFilePath">文件路径</param>
        /// <returns>控制点列表</returns>
        public static List<ControlPoint> ReadCPFile(int fileType,string CPFilePath)
        {
            // Types 1, 2 and 3 share one text reader, which uses the passed type to decide how to
            // read columns 1 to 3; any other type returns null, the same value a failed read
            // returns.
            switch (fileType)
            {
                case 0:
                    return ReadLanteRiaCPFile(CPFilePath);
                case 1://USAMode WGS84;
                    return ReadUSACPFile(fileType,CPFilePath);
                case 2: //USAMODE Local;
                    return ReadUSACPFile(fileType, CPFilePath);
                case 3://USAMOde local;
                    return ReadUSACPFile(fileType, CPFilePath);
            }
            return null;
        }
        /// <summary>
        /// 导出控制点
        /// </summary>
        /// <param name="fileType">类型：0——CPZ格式；1——WGS84；2——本地NE；3——本地EN</param>
        /// <param name="CPFilePath">文件路径</param>
        /// <param name="CPoints">控制点列表</param>
        /// <returns>true——成功；false——失败</returns>
        public static bool OutputCPFile(int fileType, string CPFilePath, List<ControlPoint> CPoints,double Ver)
        {
            // A null list or an unrecognized type gives false without touching the file.
            if (CPoints == null) return false;
            switch (fileType)
            {
                case 0:
                    return OutputLanteRiaCPFile(CPFilePath, CPoints, Ver);
                case 1://USAMode WGS84;
                    return OutputUSACPFile(CPFilePath, CPoints,1, Ver);
                case 2://USAMODE Local NE;
                    return OutputUSACPFile(CPFilePath, CPoints,2, Ver);
                case 3://USAMOde local EN;
                    return OutputUSACPFile(CPFilePath, CPoints,3, Ver);
            }
            return false;
        }
        /// <summary>
        /// 读取CPZ格式控制点文件
        /// </summary>
        /// <param name="CPFilePath"></param>
        /// <returns></returns>
        private static List<ControlPoint> ReadLanteRiaCPFile(string CPFilePath)
        {
            List<ControlPoint> tmpControlPointList = new List<ControlPoint>();

            XmlDocument xmlDoc = new XmlDocument();
            // Clearing the resolver keeps Load from fetching external DTDs or entities referenced
            // by the file.
            xmlDoc.XmlResolver = null;
            
            try
            {
                xmlDoc.Load(CPFilePath);
                // Only a root version of exactly "1.0" is parsed; any other value, or no attribute
                // (GetAttribute then returns an empty string), gives an empty list rather than
                // null. The writer formats the version with "0.0##", so Ver = 1 gives "1.0" and
                // reads back, while Ver = 1.05 gives "1.05" and reads back empty.
                if (xmlDoc.DocumentElement.GetAttribute("version") == "1.0")
                {
                    // Each child of the root is one point. Every attribute read here except
                    // Comment is required: a missing one makes GetNamedItem return null, and that
                    // exception, like any malformed bool or number, abandons the whole file with
                    // null.
                    for (int i = 0; i < xmlDoc.DocumentElement.ChildNodes.Count; i++)
                    {
                        ControlPoint cp = new ControlPoint();

                        cp.PointName = xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("PointName").Value;
                        cp.IsWGS84Controled = bool.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("IsWGS84Controled").Value);

                        string tmpType = xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("WGS84CoordType").Value;
                        // Three space-separated booleans such as "True False True", as the writer
                        // produces; fewer than three tokens throws.
                        string[] tmpStr = xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("WGS84ControlItems").Value.Split(new char[]{' '});
                        for (int j = 0; j < 3; j++)
                        {
                            cp.WGS84ControlItems[j] = bool.Parse(tmpStr[j]);
                        }
                        double x = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("XorB").Value);
                        double y = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("YorL").Value);
                        double z = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("ZorH").Value);
                        // "Spatial" stores x, y, z as a spatial position with type 0 and
                        // "Geodetic" as a geodetic position with type 1; any other text sets
                        // neither and leaves the values the new ControlPoint started with.
                        if (tmpType == "Spatial")
                        {
                            cp.WgsCoordType = 0;
                            cp.WGS84SpaPos = new Position.SpatialPosition(x, y, z);
                        }
                        else if (tmpType == "Geodetic")
                        {
                            cp.WgsCoordType = 1;
                            cp.WGS84GeoPos = new Position.GeoPosition(x, y, z);
                        }

                        cp.WGS84ControlStd[0] = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("XorBStd").Value);
                        cp.WGS84ControlStd[1] = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("YorLStd").Value);
                        cp.WGS84ControlStd[2] = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("ZorHStd").Value);

                        cp.IsLocalControled = bool.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("IsLocalControled").Value);

                        string tymp = xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("LocalCpType").Value;
                        // The writer's mapping in reverse: "Country" is 0, "Region" is 1, and
                        // anything else leaves LocalCPType unchanged.
                        if (tymp == "Country") cp.LocalCPType = 0;
                        else if (tymp == "Region") cp.LocalCPType = 1;

                        tmpStr = xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("LocalControlItems").Value.Split(new char[] { ' ' });
                       for (int k = 0; k < 3; k++)
                        {
                            cp.LocalControlItems[k] = bool.Parse(tmpStr[k]);
                        }

                       double n = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("n").Value);
                       double e = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("e").Value);
                       double u = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("u").Value);
                       // n, e and u are always read, whether or not the point is locally
                       // controlled.
                       cp.LocalPos = new Position.PlanePosition(n,e,u);
                       cp.LocalControlStd[0] = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("nStd").Value);
                       cp.LocalControlStd[1] = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("eStd").Value);
                       cp.LocalControlStd[2] = double.Parse(xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("uStd").Value);

                       // Comment is optional: a missing attribute throws inside this inner try,
                       // the exception is ignored, and the point is still added.
                       try
                       {
                           cp.Comment = xmlDoc.DocumentElement.ChildNodes[i].Attributes.GetNamedItem("Comment").Value;
                       }
                       catch (Exception)
                       { }

                        tmpControlPointList.Add(cp);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return tmpControlPointList;
        }

        private static List<ControlPoint> ReadUSACPFile(int fileType,string CPFilePath)
        {
            List<ControlPoint> tmpControlPointList = new List<ControlPoint>();
         
            try
            {
                StreamReader sr = null;
              
                // A StreamReader given an explicit encoding still honours a byte-order mark, so a
                // .txt file written as Unicode by OutputUSACPFile is read correctly; a file
                // without a mark is decoded with Encoding.Default.
                sr = new StreamReader(CPFilePath, Encoding.Default);
                while (!sr.EndOfStream)
                {
                    string[] tmpStr = sr.ReadLine().Split(new char[]{','});
                    // Lines with fewer than five comma-separated fields are skipped silently.
                    // Fields are split on every comma, so a comment that itself contains commas
                    // keeps only the part before its first comma.
                    if (tmpStr.Length >= 5)
                    {
                        ControlPoint cp = new ControlPoint();

                        // Null characters are stripped from every field before use; a line whose
                        // name is empty after that is skipped.
                        cp.PointName = tmpStr[0].Replace("\0","");
                        if (cp.PointName != null && cp.PointName != "")
                        {
                            if (fileType == 1) //WGS84格式；
                            {
                                cp.IsWGS84Controled = true;
                                cp.IsLocalControled = false;
                                cp.WgsCoordType = 1;

                                cp.WGS84ControlItems = new bool[] { true,true,true};
                                // Latitude and longitude arrive as quoted DMS text with "d" in
                                // place of the degree sign, as OutputUSACPFile writes them. The
                                // sign is restored, then the first and last characters, the
                                // quotes, are removed before parsing. A field shorter than two
                                // characters makes Remove throw, and the whole read returns null.
                                string strB = tmpStr[1].Replace("d", "°").Replace("\0","");
                                strB=strB.Remove(0,1);
                                strB =strB.Remove(strB.Length-1,1);
                                double B=QUADATIA.CoordLib.Coord.DMSParser(7,strB);
                                
                                string strL = tmpStr[2].Replace("d", "°").Replace("\0","");
                                strL = strL.Remove(0, 1);
                                strL= strL.Remove(strL.Length - 1, 1);
                                double L = QUADATIA.CoordLib.Coord.DMSParser(7, strL);

                                // Height is a plain number; the three geodetic values are
                                // converted with ConvertToSpatialPosition and stored through
                                // WGS84SpaPos.
                                double H = double.Parse(tmpStr[3].Replace("\0", ""));
                                cp.WGS84SpaPos = new Position.GeoPosition(B, L, H).ConvertToSpatialPosition();
                            }
                            else if (fileType == 2||fileType==3) // 区域格式；
                            {
                                cp.IsWGS84Controled = false;
                                cp.IsLocalControled = true;
                                // Local points always get local type 0 with all three items
                                // controlled. Type 2 reads the columns as n, e, u and type 3 as e,
                                // n, u, so the same line gives swapped plane coordinates under the
                                // two types.
                                cp.LocalCPType = 0;
                                cp.LocalControlItems = new bool[3] { true, true, true };
                                if (fileType == 2)
                                {
                                    cp.LocalPos.n = double.Parse(tmpStr[1].Replace("\0", ""));
                                    cp.LocalPos.e = double.Parse(tmpStr[2].Replace("\0", ""));
                                    cp.LocalPos.u = double.Parse(tmpStr[3].Replace("\0", ""));
                                }
                                else if (fileType == 3)
                                {
                                    cp.LocalPos.e = double.Parse(tmpStr[1].Replace("\0",""));
                                    cp.LocalPos.n = double.Parse(tmpStr[2].Replace("\0", ""));
                                    cp.LocalPos.u = double.Parse(tmpStr[3].Replace("\0", ""));
                                }
                            }
                            // Only field 4 becomes the comment; any fields after it are ignored.
                            cp.Comment = tmpStr[4].Replace("\0","");
                            tmpControlPointList.Add(cp);
                        }
                    }
                }
                sr.Close();
                sr.Dispose();
            }
            catch (Exception)
            {
                // Any failure, whether in opening the file or in parsing any line, discards the
                // points read so far and returns null.
                return null;
            }

            return tmpControlPointList;
        }

        /// <summary>
        /// 导出CPZ格式控制点文件
        /// </summary>
        /// <param name="CPFilePath"></param>
        /// <param name="ControlPoints"></param>
        /// <returns></returns>
        private static bool OutputLanteRiaCPFile(string CPFilePath, List<ControlPoint> ControlPoints, double Ver)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // The root carries the save path and the version; the reader checks only the
                // version.
                doc.LoadXml("<ControlPoint> </ControlPoint>");
                XmlAttribute att = doc.CreateAttribute("path");
                att.Value = CPFilePath;
                doc.DocumentElement.Attributes.Append(att);
                att = doc.CreateAttribute("version");
                att.Value = Ver.ToString("0.0##");
                doc.DocumentElement.Attributes.Append(att);

                // Walks the list from the end, so selected points appear in the file in reverse
                // order: [A, B, C] is written C, B, A and reads back in that reversed order.
                for (int i = ControlPoints.Count - 1; i >= 0; i--)
                {
                    if (ControlPoints[i].IsSelected)
                    {
                        XmlElement elment = doc.CreateElement("Point");
                        att = doc.CreateAttribute("PointName");
                        att.Value = ControlPoints[i].PointName;
                        elment.Attributes.Append(att);

                        att = doc.CreateAttribute("IsWGS84Controled");
                        att.Value = ControlPoints[i].IsWGS84Controled.ToString();
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("WGS84CoordType");
                        // WgsCoordType 0 is written as "Spatial" and any other value as
                        // "Geodetic", so on reading back every non-zero type becomes 1.
                        if (ControlPoints[i].WgsCoordType == 0) att.Value = "Spatial";
                        else att.Value = "Geodetic";
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("WGS84ControlItems");
                        att.Value = ControlPoints[i].WGS84ControlItems[0].ToString() + " " + ControlPoints[i].WGS84ControlItems[1].ToString() + " " + ControlPoints[i].WGS84ControlItems[2].ToString();
                        elment.Attributes.Append(att);
                        // Spatial coordinates keep four decimals, while geodetic b and l keep
                        // fifteen and h keeps four. The "#.0000" pattern drops a leading zero,
                        // e.g. 0.005 becomes ".0050", which double.Parse in the reader still
                        // accepts.
                        if (ControlPoints[i].WgsCoordType == 0)
                        {
                            att = doc.CreateAttribute("XorB");
                            att.Value = ControlPoints[i].WGS84SpaPos.x.ToString("#.0000");
                            elment.Attributes.Append(att);
                            att = doc.CreateAttribute("YorL");
                            att.Value = ControlPoints[i].WGS84SpaPos.y.ToString("#.0000");
                            elment.Attributes.Append(att);
                            att = doc.CreateAttribute("ZorH");
                            att.Value = ControlPoints[i].WGS84SpaPos.z.ToString("#.0000");
                            elment.Attributes.Append(att);
                        }
                        else
                        {
                            att = doc.CreateAttribute("XorB");
                            att.Value = ControlPoints[i].WGS84GeoPos.b.ToString("#.000000000000000");
                            elment.Attributes.Append(att);
                            att = doc.CreateAttribute("YorL");
                            att.Value = ControlPoints[i].WGS84GeoPos.l.ToString("#.000000000000000");
                            elment.Attributes.Append(att);
                            att = doc.CreateAttribute("ZorH");
                            att.Value = ControlPoints[i].WGS84GeoPos.h.ToString("#.0000");
                            elment.Attributes.Append(att);
                        }
                        att = doc.CreateAttribute("XorBStd");
                        att.Value = ControlPoints[i].WGS84ControlStd[0].ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("YorLStd");
                        att.Value = ControlPoints[i].WGS84ControlStd[1].ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("ZorHStd");
                        att.Value = ControlPoints[i].WGS84ControlStd[2].ToString("#.0000");
                        elment.Attributes.Append(att);

                        att = doc.CreateAttribute("IsLocalControled");
                        att.Value = ControlPoints[i].IsLocalControled.ToString();
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("LocalCpType");
                        // LocalCPType 0 is written as "Country" and any other value as "Region",
                        // mirroring the reader.
                        if (ControlPoints[i].LocalCPType == 0) att.Value = "Country";
                        else att.Value = "Region";
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("LocalControlItems");
                        att.Value = ControlPoints[i].LocalControlItems[0].ToString() + " " + ControlPoints[i].LocalControlItems[1].ToString() + " " + ControlPoints[i].LocalControlItems[2].ToString();
                        elment.Attributes.Append(att);
                        // Local n, e, u and all six standard deviations are written for every
                        // point, controlled or not, because the reader requires each of these
                        // attributes.
                        att = doc.CreateAttribute("n");
                        att.Value = ControlPoints[i].LocalPos.n.ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("e");
                        att.Value = ControlPoints[i].LocalPos.e.ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("u");
                        att.Value = ControlPoints[i].LocalPos.u.ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("nStd");
                        att.Value = ControlPoints[i].LocalControlStd[0].ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("eStd");
                        att.Value = ControlPoints[i].LocalControlStd[1].ToString("#.0000");
                        elment.Attributes.Append(att);
                        att = doc.CreateAttribute("uStd");
                        att.Value = ControlPoints[i].LocalControlStd[2].ToString("#.0000");
                        elment.Attributes.Append(att);

                        // Comment is written last and is the one attribute the reader treats as
                        // optional.
                        att = doc.CreateAttribute("Comment");
                        att.Value = ControlPoints[i].Comment;
                        elment.Attributes.Append(att);

                        doc.DocumentElement.AppendChild(elment);
                    }
                }
                // Saving replaces any existing file at this path; an exception here or earlier
                // returns false.
                doc.Save(CPFilePath);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static bool OutputUSACPFile(string CPFilePath, List<ControlPoint> ControlPoints,int filetype,double Ver)
        {
            try
            {
                StreamWriter sw=null;
                // The extension decides the encoding: exactly ".csv" uses Encoding.Default and
                // exactly ".txt" uses Unicode. Any other extension, including upper-case ".CSV",
                // returns false before a file is created.
                if (Path.GetExtension(CPFilePath) == ".csv")
                {
                    sw = new StreamWriter(CPFilePath, false,Encoding.Default);
                }
                else if (Path.GetExtension(CPFilePath) == ".txt")
                {
                    sw = new StreamWriter(CPFilePath, false, Encoding.Unicode);
                }
                else return false;
         
                // Unlike the XML writer, this writes selected points in list order.
                for (int i = 0; i < ControlPoints.Count; i++)
                {
                    if (ControlPoints[i].IsSelected)
                    {
                        string str = "";
                        str = ControlPoints[i].PointName + ",";
                        if (filetype == 1)//WGS84
                        {
                            Position.GeoPosition p =ControlPoints[i].WGS84GeoPos;
                            // Angles are turned into DMS text, the degree sign is replaced by "d",
                            // and the result is wrapped in quotes followed by a comma, which is
                            // exactly what ReadUSACPFile strips off again.
                            string B =QUADATIA.CoordLib.Coord.Radian2DMS(7,p.b,false,true);
                            string L = QUADATIA.CoordLib.Coord.Radian2DMS(7, p.l, false, false);
                            B = "\"" + B.Replace("°", "d") + "\",";
                            L = "\"" + L.Replace("°", "d") + "\",";
                            str = str + B + L + p.h.ToString("0.000") + ",";
                        }
                        else if (filetype == 2) //NE
                        {
                            Position.PlanePosition p =ControlPoints[i].LocalPos;
                            // Plane coordinates and heights keep three decimals, e.g. 1234.5678
                            // becomes "1234.568".
                            str = str + p.n.ToString("##0.000") +"," + p.e.ToString("##0.000") + "," + p.u.ToString("0.000") + ",";
                        }
                        else if (filetype == 3)
                        {
                            Position.PlanePosition p = ControlPoints[i].LocalPos;
                            str = str + p.e.ToString("##0.000") + "," +p.n.ToString("##0.000") + "," + p.u.ToString("0.000") + ",";
                        }
                        // The comment closes the line, giving the name plus four more fields, the
                        // minimum of five that ReadUSACPFile accepts.
                        str += ControlPoints[i].Comment;
                        sw.WriteLine(str);
                    }
                }
                sw.Close();
                sw.Dispose();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}

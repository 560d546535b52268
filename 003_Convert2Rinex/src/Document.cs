/*
 * Keeps one process-wide language index, maps it to culture strings for the UI and the thread
 * culture, and stores it as a single "lang=N" line that Read expects to find at the reader's
 * current position.
 */
using System;
using System.IO;

namespace Convert2Rinex
{
   public class Document
    {       
        public static bool IsAbroad = true;
        public static int lang = 0;
        public static string GetUILanguageString()
        {
            if (lang == 0) return "zh-cn";
            else if (lang == 1) return "en";
            else if (lang == 2) return "ru";
            else if (lang == 3) return "pt";
            else if (lang == 4) return "es-AR";
            else return "zh-cn";
        }

        public static string GetThreadLanguageString()
        {
            if (lang == 0) return "zh-cn";
            if (lang == 1) return "en";
            // Indices 2 to 4 keep their own UI culture but use "en" for the thread culture.
            if (lang == 2) return "en";
            if (lang == 3) return "en";
            if (lang == 4) return "en";
            else return "zh-cn";
        }

        public static void Save(StreamWriter fs)
        {
            fs.WriteLine("lang=" + lang.ToString());
        }

        public static void Read(StreamReader fs)
        {
            try
            {
                string comment = "";
                string sLine = fs.ReadLine();
                // A missing line, a line without '=', or a non-integer value throws, and the empty
                // catch leaves lang unchanged.
                comment = sLine.Split(new char[] { '=' })[1];
                lang = Int32.Parse(comment);
                // When IsAbroad is false, the stored value is discarded and lang is forced to 0
                // ("zh-cn").
                if (!IsAbroad) lang = 0;
            }
            catch
            {
            }
        }  
   }
}

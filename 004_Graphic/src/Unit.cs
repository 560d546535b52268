/*
 * Converts distances between metres and a display unit, and rewrites unit labels. UnitRatio gives
 * metres per unit, indexed the same as Unitlable and PreUnitlable (0 metre, 1 millimetre, 2
 * kilometre). Convert divides a metre value by a ratio and Con2Meter multiplies back. The static
 * UnitType picks the ratio for the one-argument Convert. GetLabel and Replacelabel map
 * PreUnitlable entries to Unitlable entries at the same index; as initialised, both arrays hold
 * the same strings.
 */
using System;

namespace Graphic
{
    //单位类
    public class Unit
    {
        /// <summary>
        /// The unit of Convert(double); Convert(string, double) and Con2Meter pick the unit from
        /// their string argument instead.
        /// </summary>
        public static int UnitType = 0;
        //单位下标 0=m, 1=mm, 2=km
        public static double[] UnitRatio = new double[] { 1, 0.001, 1000 };                                                                                                                    //距离单位转换比率 1m, 1mm, 1km
        /// <summary>
        /// Labels written out by GetLabel and Replacelabel; their order must stay aligned with
        /// UnitRatio.
        /// </summary>
        public static string[] Unitlable = new string[] { "m", "mm", "km" };
        public static string[] PreUnitlable = new string[] { "m", "mm", "km" };    //显示单位标签
        /// <summary>
        /// 获取单位标签
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetLabel(string type)
        {
            // Only exact matches, including the bracket and colon decorations, are rebuilt from
            // Unitlable, e.g. "(mm):" becomes "(" + Unitlable[1] + "):"; any other string comes
            // back unchanged.
            switch (type)
            {
                case "m": return Unit.Unitlable[0];
                case "mm": return Unit.Unitlable[1];
                case "km": return Unit.Unitlable[2];
                case "(m)": return "(" + Unit.Unitlable[0] + ")";
                case "(mm)": return "(" + Unit.Unitlable[1] + ")";
                case "(km)": return "(" + Unit.Unitlable[2] + ")";
                case "(m):": return "(" + Unit.Unitlable[0] + "):";
                case "(mm):": return "(" + Unit.Unitlable[1] + "):";
                case "(km):": return "(" + Unit.Unitlable[2] + "):";
                case "[m]:": return "[" + Unit.Unitlable[0] + "]:";
                case "[mm]:": return "[" + Unit.Unitlable[1] + "]:";
                case "[km]:": return "[" + Unit.Unitlable[2] + "]:";
                default: return type;
            }
        }

        /// <summary>
        /// 转换数值
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Convert(string type, double value)
        {

            // A metre value is divided by metres-per-unit: 2500 with "km" gives 2500 / 1000 = 2.5,
            // and with "mm" gives 2500 / 0.001 = 2500000, up to floating-point rounding; an
            // unknown type leaves the value as is.
            switch (type)
            {
                case "m": return value / Unit.UnitRatio[0];
                case "mm": return value / Unit.UnitRatio[1];
                case "km": return value / Unit.UnitRatio[2];
                default: return value;
            }
        }
        //反向转换
        public static double Con2Meter(string type, double value)
        {
            switch (type)
            {
                // Inverse of Convert: 2.5 with "km" gives 2.5 * 1000 = 2500 metres.
                case "m": return value * Unit.UnitRatio[0];
                case "mm": return value * Unit.UnitRatio[1];
                case "km": return value * Unit.UnitRatio[2];
                default: return value;
            }
        }
        /// <summary>
        /// 替换标签字符
        /// </summary>
        /// <param name="lb"></param>
        /// <returns></returns>
        public static string Replacelabel(string lb)
        {
            string rslt = "";
            int ind1 = -1, ind2 = -1;
            // Uses the last pair of parentheses, so a trailing "(unit)" is the part rewritten.
            ind1 = lb.LastIndexOf("(");  //单位 英文字母为1字节
            ind2 = lb.LastIndexOf(")");
            // With no parentheses, the whole string must equal a known label or "m/°" to be
            // mapped; otherwise it is returned untouched.
            if (ind1 == -1 || ind2 == -1)   //不含有括号
            {
                string vstr = lb;
                if (vstr == PreUnitlable[2])                 //km
                {
                    vstr = vstr.Replace(PreUnitlable[2], Unitlable[2]);
                }
                else if (vstr == PreUnitlable[1])            //mm
                {
                    vstr = vstr.Replace(PreUnitlable[1], Unitlable[1]);
                }
                else if (vstr == PreUnitlable[0])            //m
                {
                    vstr = vstr.Replace(PreUnitlable[0], Unitlable[0]);
                }
                else if (vstr == (PreUnitlable[0] + "/°"))            //[m/°]
                {
                    vstr = vstr.Replace(PreUnitlable[0], Unitlable[0]);
                }
                return vstr;
            }
            // Expects the last ")" after the last "("; for "Length (km)" ind1 = 7, ind2 = 10, so
            // this takes Substring(8, 2) = "km".
            string str1 = lb.Substring(ind1 + 1, ind2 - ind1 - 1);
            if (str1 == PreUnitlable[2])                 //km
            {
                str1 = str1.Replace(PreUnitlable[2], Unitlable[2]);
            }
            else if (str1 == PreUnitlable[1])            //mm
            {
                str1 = str1.Replace(PreUnitlable[1], Unitlable[1]);
            }
            else if (str1 == PreUnitlable[0])            //m
            {
                str1 = str1.Replace(PreUnitlable[0], Unitlable[0]);
            }
            else if (str1 == (PreUnitlable[0] + "/°"))            //[m/°]
            {
                str1 = str1.Replace(PreUnitlable[0], Unitlable[0]);
            }
            // Rejoins the text up to and including "(", the mapped unit, and everything from ")"
            // onward, e.g. "Length (" + "km" + ")".
            rslt = lb.Substring(0, ind1 + 1) + str1 + lb.Substring(ind2, lb.Length - ind2);
            return rslt;

        }
        /// <summary>
        /// 转换数值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double Convert(double value)
        {
            // UnitType must be 0 to 2 to index UnitRatio; with UnitType = 1, 3 metres gives 3 /
            // 0.001 = 3000.
            return value / Unit.UnitRatio[UnitType];
        }
    }
}

/*
 * Small static helpers for byte arrays, number and string formatting, and turning epoch-based
 * times into .NET values. None of them keeps state, so they can be called in any order.
 */
using System;

namespace BaseObsData {
    /// <summary>
    /// RTK相关的小函数集合
    /// </summary>
    public class U {
        /// <summary>
        /// 大小端倒换
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static byte[] swap(byte[] b) {
            // Reverses the array in place by swapping ends toward the middle. The caller's array
            // is changed and the same array is returned, e.g. {1,2,3} becomes {3,2,1}, with an odd
            // middle byte left where it is.
            byte t = 0;
            for (int i = 0; i < b.Length / 2; i++) {
                t = b[i];
                b[i] = b[b.Length - i - 1];
                b[b.Length - i - 1] = t;
            }
            return b;
        }
        /// <summary>
        /// 判断两个字节数据是否相等
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns></returns>
        public static bool isEquals(byte[] b1, byte[] b2) {
            // Two nulls also compare unequal. Only non-null arrays of the same length with every
            // byte matching return true.
            if (b1 == null || b2 == null) {
                return false;
            }
            if (b1.Length != b2.Length) {
                return false;
            }
            for (int i = 0; i < b1.Length; i++) {
                if (b1[i] != b2[i]) {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 格式化double字符串,NAN则显示为NaN
        /// </summary>
        /// <param name="prec"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public static String toString(int prec, double num) {
            if (double.IsNaN(num)) {
                return "NaN";
            }
            // Builds a fixed-point format string, e.g. prec 3 gives "f3" and 1.23456 becomes
            // "1.235". The text follows the current culture.
            string f = "f" + prec;
            return num.ToString(f);
        }
        /// <summary>
        /// 字符串长度不足时添加n个指定字符,期望长度小于等于字符长度不做处理
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static String padRight(String text, int length, char c) {
            if (length <= 0) {
                return text;
            }
            // A length not above the text's own length truncates the text, e.g. "abcdef" with
            // length 3 gives "abc". A null text throws here.
            if (length <= text.Length) {
                return text.Substring(0, length);
            }
            // Appends the shortfall one character at a time, e.g. "ab" with length 5 and '0' gives
            // "ab000".
            for (int i = (length - text.Length), j = 0; j < i; j++) {
                text += c;
            }
            return text;
        }

        /// <summary>
        /// javaDate转换为donet时间,part时间部分:1ms=10000deniT
        /// </summary>
        /// <param name="timezone"></param>
        /// <param name="t"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static long javaDateToDonetDate(double timezone, long t, int version) {
            DateTime java = new DateTime(1970, 1, 1, 0, 0, 0);
            //此处是使用抄收的小电台时间则不用减去时区时间,会自动加上,不过使用网络发送时候需要注意
            if (version >= 11) {
                java = java.AddHours(0);
            } else {
                java = java.AddHours(timezone);
            }
            //ms to 100ns
            long part = java.Ticks + (t * 10000);
            return part;
        }
        /// <summary>
        /// Unix系统中指的当前时间是从1970年01月01开始流逝的秒数
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime UnixTimestampToDateTime(DateTime target, long timestamp) {
            // Only the Kind of target is used, so the result carries that Kind. timestamp is in
            // whole seconds.
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            return start.AddSeconds(timestamp);
        }
    }
}

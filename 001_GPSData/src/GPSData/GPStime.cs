/*
 * Represents a GPS time as a week count plus seconds into that week (604800 seconds per week),
 * counted from the datum DateTime built in the code. Constructors taking a DateTime, a week and
 * second, or calendar fields all reduce to that pair. The week/second constructor and the
 * arithmetic operators carry whole weeks so that Second normally stays within 0 to 604800.
 * Comparisons and subtraction flatten both times to total seconds or days first. Clone goes
 * through the week/second constructor and operator + through operator -, and serialization stores
 * just the two fields.
 */
using System;
using System.Runtime.Serialization;
using Position;

namespace GPSData
{
    /// <summary>
    /// GPS时间
    /// </summary>
    [Serializable]
    public class GPStime : IComparable, ISerializable
    {

        /// <summary>
        /// GPS周
        /// </summary>
        public int Week;
        /// <summary>
        /// GPS周内秒
        /// </summary>
        public double Second;
        /// <summary>
        /// 将GPS时间转化为Datetime格式的UTC时间
        /// </summary>
        /// <returns></returns>
        public DateTime ConvertToDatetime()
        {
            // Adds the total seconds to the datum. A NaN Second returns the datum itself, and any
            // exception thrown while adding, such as a result outside DateTime's range, returns
            // default(DateTime) instead of propagating.
            try
            {
                DateTime datumTime = new DateTime(1980, 1, 6, 0, 0, 0);
                if (double.IsNaN(this.Second) || double.IsNaN((double)this.Week))
                {
                    return datumTime.AddSeconds(0);
                }
                else
                {
                    return datumTime.AddSeconds(this.Week * 7 * 24 * 3600 + Second);
                }
            }
            catch (Exception)
            {
                return new DateTime();
            }
        }
        /// <summary>
        /// 将GPS时间转化为Datetime格式的UTC时间，并将尾数(秒以下)转出
        /// </summary>
        /// <param name="resSecond"></param>
        /// <returns></returns>
        public DateTime ConvertToDatetime(out double resSecond)
        {
            // Unlike the overload above, this one has no try block. Second is truncated toward
            // zero before adding and the fraction is returned separately: Second 12.75 gives a
            // DateTime 12 s into the week and resSecond 0.75.
            resSecond = 0;
            DateTime datumTime = new DateTime(1980, 1, 6, 0, 0, 0);
            if (double.IsNaN(this.Second) || double.IsNaN((double)this.Week))
            {
                return datumTime.AddSeconds(0);
            }
            double temp = (int)this.Second;//将秒以下尾数去除
            DateTime resTime = datumTime.AddSeconds(this.Week * 7 * 24 * 3600 + temp);
            resSecond = Second - temp;
            return resTime;
        }
        /// <summary>
        /// 一周之内的第几天（从0开始）
        /// </summary>
        /// <returns></returns>
        public int GetDayofWeek()
        {
            // Gives whole days into the week. For example, Second 90000 gives 90000/86400 = 1.04,
            // which truncates to 1.
            return (int)(Second / 3600.0 / 24.0);
        }
        /// <summary>
        /// Datetime格式的GPStime
        /// </summary>
        public DateTime datetime
        {
            get
            {
                return this.ConvertToDatetime();
            }
            set
            {
                DateTime datumTime = new DateTime(1980, 1, 6, 0, 0, 0);
                // Same conversion as the DateTime constructor. dif is cast to int before dividing,
                // so Week gets the whole weeks and Second the remainder with its fraction:
                // 1209600.5 s gives Week 2 and Second 0.5.
                double dif = (value - datumTime).TotalSeconds;
                Week = (int)dif / 604800;
                Second = dif % 604800;
            }
        }
        /// <summary>
        /// GPS总秒数
        /// </summary>
        public double TotalSecond
        {
            // Multiplying by a double constant keeps the product in double arithmetic.
            get { return Week * 604800.00 + Second; }
        }
        /// <summary>
        /// 是否两个时间节点相同
        /// </summary>
        /// <param name="gt"></param>
        /// <returns></returns>
        public bool Equals(GPStime gt)
        {
            // Compares both fields exactly, so equal instants stored differently (Week 1 Second 0
            // versus Week 0 Second 604800) are not equal. This is an overload, not an override of
            // object.Equals.
            if (this.Week == gt.Week && this.Second == gt.Second)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 小于等于
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static bool operator <=(GPStime t1, GPStime t2)
        {
            // Compares in days (Week*7 plus Second as a fraction of a day), whereas >= and
            // CompareTo compare in seconds.
            if (t1.Week * 7 + t1.Second / 3600.0 / 24.0 <= t2.Week * 7 + t2.Second / 3600.0 / 24.0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 大于等于
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="t2"></param>
        /// <returns></returns>
        public static bool operator >=(GPStime t1, GPStime t2)
        {
            if (t1.Week * 7 * 24 * 3600 + t1.Second >= t2.Week * 7 * 24 * 3600 + t2.Second)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 两个时间相减返回相差的秒数
        /// </summary>
        public static double operator -(GPStime t1, GPStime t2)
        {
            double subSeconds = 0;
            // Gives t1 minus t2 in seconds, which may be negative. For example, Week 2 Second 10
            // minus Week 1 Second 604790 gives 604800 + 10 - 604790 = 20.
            subSeconds = (t1.Week - t2.Week) * 7 * 24 * 3600 + t1.Second - t2.Second;
            return subSeconds;
        }

        public static GPStime operator -(GPStime t1, double second)
        {
            // Works on a clone, so t1 itself is not changed. If Second goes negative, whole weeks
            // are borrowed: Second 100 minus 200 gives -100, addWeek = 0 + 1 = 1, Week drops by
            // one and Second becomes 604700. If Second reaches a week or more, as when a negative
            // amount is subtracted, the surplus weeks are carried into Week.
            GPStime res = t1.Clone();
            res.Second = res.Second - second;
            int addWeek = 0;

            if (res.Second < 0)
            {
                addWeek = (-1) * (int)res.Second / 604800 + 1;
                res.Week = res.Week - addWeek;
                res.Second = res.Second + 604800 * addWeek;
            }
            if (res.Second >= 604800)
            {
                addWeek = (int)res.Second / 604800;
                res.Week = res.Week + addWeek;
                res.Second = res.Second - 604800 * addWeek;
            }
            return res;
        }
        /// <summary>
        /// 相加
        /// </summary>
        /// <param name="t1"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static GPStime operator +(GPStime t1, double second)
        {
            // Adding is done by subtracting the negated amount, so both directions share the week
            // carry in operator -. The result is then copied into a new instance.
            double add = -second;
            return new GPStime(t1 - add);
        }

        /// <summary>
        /// 将UTC或北京时间Datetime格式转化为GPStime
        /// </summary>
        /// <param name="dt"></param>
        public GPStime(DateTime dt)
        {
            // DateTime subtraction ignores DateTime.Kind, so the value is used as given, with no
            // zone shift.
            DateTime datumTime = new DateTime(1980, 1, 6, 0, 0, 0);
            double dif = (dt - datumTime).TotalSeconds;
            Week = (int)dif / 604800;
            Second = dif % 604800;
        }
        /// <summary>
        /// GPStime构造函数
        /// </summary>
        public GPStime()
        {
            Week = 0; Second = 0.0;
        }

        /// <summary>
        /// GPStime拷贝构造函数
        /// </summary>
        /// <param name="gt"></param>
        public GPStime(GPStime gt)
        {
            this.Week = gt.Week;
            this.Second = gt.Second;
        }
        /// <summary>
        /// 用GPS周和周内秒构造
        /// </summary>
        /// <param name="week"></param>
        /// <param name="second"></param>
        public GPStime(int week, double second)
        {
            // 效验second赋值是否超出一个周的秒张，如果超出，则向week进位
            int temp = (int)(second / 604800.0);
            // A second of 700000 gives temp 1, so Week rises by one and Second becomes 95200. The
            // cast truncates toward zero, so a negative second is not borrowed from Week.
            Week = week + temp;
            Second = second - (temp) * 604800;
        }
        /// <summary>
        /// 用年月日时分秒构造
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <param name="hour"></param>
        /// <param name="minute"></param>
        /// <param name="second"></param>
        public GPStime(int year, int month, int day, int hour, int minute, double second)
        {
            // The fraction is kept apart because DateTime is built from whole seconds; it is added
            // to Second afterwards. Each overflow check carries at most once: a second of 75
            // becomes one more minute and 15 seconds.
            int second1 = (int)second;
            double second2 = second - second1;

            if (second1 >= 60)
            {
                minute++;
                second1 -= 60;
            }
            if (minute >= 60)
            {
                hour++;
                minute -= 60;
            }
            if (hour >= 24)
            {
                day++;
                hour -= 24;
            }
            // This check runs after the carries. Any other out-of-range month or day is left to
            // the DateTime constructor, which throws for values it does not accept.
            if (second < 0 || minute < 0 || hour < 0 || day < 0 || month < 0 || year < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Two-digit years below 80 are treated as 20xx; 80 to 99 are treated as 19xx.
            if (year < 80)
            {
                year += 2000;
            }
            else if (year < 100)
            {
                year += 1900;
            }
            DateTime dt = new DateTime(year, month, day, hour, minute, second1, 0);
            DateTime datumTime = new DateTime(1980, 1, 6, 0, 0, 0);
            double dif = (dt - datumTime).TotalSeconds;
            Week = (int)dif / 604800;
            Second = dif % 604800;
            Second += second2;
            // Applies the same week borrow and carry as operator - once the fraction has been
            // added back.
            int addWeek = 0;
            if (Second < 0)
            {
                addWeek = (-1) * (int)Second / 604800 + 1;
                Week = Week - addWeek;
                Second = Second + 604800 * addWeek;
            }
            if (Second >= 604800)
            {
                addWeek = (int)Second / 604800;
                Week = Week + addWeek;
                Second = Second - 604800 * addWeek;
            }
        }
        /// <summary>
        /// 把本对象转换为用字符串表达出的对象
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("GPSWeek={0},GPSSecond={1:F3}", Week, Second);
        }

        public GPStime Clone()
        {
            // Built through the week/second constructor, so a Second of a week or more is carried
            // into Week in the copy.
            GPStime time = new GPStime(this.Week, this.Second);
            return time;
        }
        #region IComparable 成员

        public int CompareTo(object obj)
        {
            // Flattens both times to seconds and compares them. Any other argument type, null
            // included, throws.
            if (obj is GPStime)
            {
                GPStime t = (GPStime)obj;
                double total = this.Week * 7 * 24 * 3600 + this.Second;
                double total1 = t.Week * 7 * 24 * 3600 + t.Second;
                return total.CompareTo(total1);
            }
            else
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }
        /// <summary>
        /// 比较两个gps时间的先后 返回1 后者小于前者
        /// </summary>
        /// <param name="gt"></param>
        /// <returns></returns>
        public int CompareTo(GPStime gt)
        {
            double total = this.Week * 7 * 24 * 3600 + this.Second;
            double total1 = gt.Week * 7 * 24 * 3600 + gt.Second;
            return total.CompareTo(total1);
        }
        #endregion

        #region ISerializable 成员
        //反序列化构造函数
        public GPStime(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            Week = info.GetInt32("Week");
            Second = info.GetDouble("Second");
        }
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("Week", Week);
            info.AddValue("Second", Second);
        }
        #endregion
    }
}

/*
 * General helpers shared by the report code. Dates are handled as year-month-day strings:
 * GetDateByStr parses them, GetStrByDate formats them with a zero-padded month and day, and the
 * next-day, previous-day and add-days helpers pass through both. Ages are written as
 * "years.months" strings, which GetAgeArray tallies by band and getAgeMonth turns back into
 * months. The other helpers cover ratios, weekday counts, lenient parsing, text escaping,
 * width-limited cutting, XPath evaluation and sorting, and daily log files. The class keeps no
 * state of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Web;
using Alritia.AppFrame;
using System.Text.RegularExpressions;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 共用工具方法
    /// </summary>
    public static class Function
    {
        /// <summary>
        /// 数组切片
        /// </summary>
        /// <param name="arr">原数组</param>
        /// <param name="beginIndex">开始位置下标</param>
        /// <param name="endIndex">结束位置下标</param>
        public static string[] Slice(string[] arr, int beginIndex, int endIndex)
        {

            // Only the end index is clamped to the last index, so Slice(["a","b","c"], 1, 5)
            // returns ["b","c"]. beginIndex is used as given and must not exceed the clamped end
            // by more than one.
            endIndex = endIndex > arr.Length - 1 ? arr.Length - 1 : endIndex;
            string[] targetArray = new string[endIndex - beginIndex + 1];
            for (int i = beginIndex; i <= endIndex; i++)
            {
                targetArray[i - beginIndex] = arr[i];
            }
            return targetArray;
        }

        /// <summary>
        /// 根据字符串获取日期
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime GetDateByStr(string date)
        {
            // Needs at least three '-' separated numeric parts. Extra parts are ignored, and a
            // non-numeric part makes Convert.ToInt32 throw.
            string[] arr = date.Split('-');
            DateTime returnDate = new DateTime();
            // With fewer than three parts the result is DateTime's default value rather than an
            // error.
            if (arr.Length < 3) { return returnDate; }
            returnDate = new DateTime(Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1]), Convert.ToInt32(arr[2]));
            return returnDate;
        }

        /// <summary>
        /// 根据日期获取日期串
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static string GetStrByDate(DateTime d)
        {
            // Month and day are padded to two digits, so month 3, day 5 gives "-03-05" after the
            // year; the year itself is not padded.
            string month = (d.Month >= 10 ? d.Month.ToString() : "0" + d.Month);
            string date = (d.Day >= 10 ? d.Day.ToString() : "0" + d.Day);
            string fhstr = d.Year.ToString() + "-" + month + "-" + date;
            return fhstr;
        }

        /// <summary>
        /// 两个日期相差天数
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <returns></returns>
        public static int DateDiff(DateTime d1, DateTime d2)
        {
            // Ordering the two dates first keeps the result non-negative whichever order the
            // arguments come in.
            if (d1.CompareTo(d2) < 0)
            {
                DateTime tmpd = d1;
                d1 = d2;
                d2 = tmpd;
            }
            // Convert.ToInt32 rounds TotalDays to the nearest integer, with halves going to the
            // even number, so 1.5 days gives 2 and 2.5 days also gives 2.
            return Convert.ToInt32((d1.Subtract(d2)).TotalDays);
        }

        /// <summary>
        /// 获取次日
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetNextDate(string date)
        {
            // A string with fewer than three parts gives the default date plus one day, formatted
            // as "1-01-02".
            DateTime d = GetDateByStr(date);
            d = d.AddDays(1);
            return GetStrByDate(d);
        }

        /// <summary>
        /// 获取前日
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string GetPreviousDate(string date)
        {
            DateTime d = GetDateByStr(date);
            d = d.AddDays(-1);
            return GetStrByDate(d);
        }

        /// <summary>
        /// 给日期加天数 返回日期
        /// </summary>
        /// <param name="Begindate"></param>
        /// <param name="days"></param>
        /// <returns></returns>
        public static string AddDays(string Begindate, int days)
        {
            DateTime d = GetDateByStr(Begindate);
            d = d.AddDays(days);
            return GetStrByDate(d);
        }

        /// <summary>
        /// 计算两个日期的毫秒差
        /// </summary>
        /// <param name="DateTime1"></param>
        /// <param name="DateTime2"></param>
        /// <returns></returns>
        public static int DateTickDiff(DateTime DateTime1, DateTime DateTime2)
        {
            int DateTickDiff = 0;
            try
            {
                TimeSpan TimeSpan1 = new TimeSpan(DateTime1.Ticks);
                TimeSpan TimeSpan2 = new TimeSpan(DateTime2.Ticks);
                // Ticks are 100 ns, so dividing by 10,000 gives milliseconds, with the sign of
                // DateTime2 minus DateTime1. A gap beyond the int range, about 24.8 days, makes
                // Convert.ToInt32 throw, and the catch then returns 0.
                DateTickDiff = Convert.ToInt32((TimeSpan2.Subtract(TimeSpan1)).Ticks / 10000);
            }
            catch { return 0; }
            return DateTickDiff;
        }

        /// <summary>
        /// 使用指定分隔符链接数组
        /// </summary>
        /// <param name="Array"></param>
        /// <param name="Separation"></param>
        /// <returns></returns>
        public static string Join(string[] Array, string Separation)
        {
            StringBuilder str = new StringBuilder();
            // An empty separator returns "" whatever the array holds.
            if (Separation.Length < 1) { return ""; }
            for (int i = 0; i < Array.Length; i++)
            {
                // Every element gets a trailing separator, and the last one is cut off below:
                // ["a","b"] with "," builds "a,b," and returns "a,b".
                str.Append(Array[i] + Separation);
            }
            // An empty array leaves nothing to trim.
            if (str.Length == 0) { return ""; }
            return str.Remove(str.Length - Separation.Length, Separation.Length).ToString();
        }

        /// <summary>
        /// 使用指定分隔符链接数组
        /// </summary>
        /// <param name="Array"></param>
        /// <param name="Separation"></param>
        /// <returns></returns>
        public static string Join(double[] Array, string Separation, string floatType)
        {
            StringBuilder str = new StringBuilder();
            if (Separation.Length < 1) { return ""; }
            for (int i = 0; i < Array.Length; i++)
            {
                // floatType is a numeric format string passed to double.ToString, such as "0.00".
                str.Append(Array[i].ToString(floatType) + Separation);
            }
            if (str.Length == 0) { return ""; }
            return str.Remove(str.Length - Separation.Length, Separation.Length).ToString();
        }

        /// <summary>
        /// 求每个数占总数的百分比
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public static double[] Average(double[] datas)
        {
            double countnum = 0;
            for (int i = 0; i < datas.Length; i++)
            {
                countnum += datas[i];
            }
            double[] result = new double[datas.Length];
            // A zero total returns all zeros instead of dividing by zero.
            if (countnum == 0)
                return result;
            for (int i = 0; i < datas.Length; i++)
            {
                // Each entry becomes its share of the total as a fraction, not a percentage, so
                // [1, 3] gives [0.25, 0.75].
                result[i] += (datas[i]) / countnum;
            }
            return result;
        }

        /// <summary>
        /// 计算指定XPath表达式的值
        /// </summary>
        /// <param name="Dom"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static double Sum(XmlDocument Dom, string path)
        {
            XPathNavigator xn = Dom.CreateNavigator();
            // The expression should return a number, such as sum(//item/@w). The result is
            // converted through its string form, and a node-set result's string form is not a
            // number.
            string result = xn.Evaluate(path).ToString();
            return Convert.ToDouble(result);
        }

        /// <summary>
        /// 计算指定XPath表达式的值
        /// </summary>
        /// <param name="Dom"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static double Sum(XmlNode Dom, string path)
        {
            XPathNavigator xn = Dom.CreateNavigator();
            // Works like the XmlDocument overload, but evaluates with the given node as the
            // context.
            string result = xn.Evaluate(path).ToString();
            return Convert.ToDouble(result);
        }

        /// <summary>
        /// 根据整岁年龄获取生日(yyyyMMdd)
        /// </summary>
        /// <param name="age"></param>
        /// <returns></returns>
        public static string GetBirthday(string age, string strday)
        {
            // An empty strday uses today as the reference date; any other value is parsed with
            // Convert.ToDateTime.
            DateTime d = strday == "" ? DateTime.Today : Convert.ToDateTime(strday);

            int ly = d.Year;
            // Only whole years are subtracted, and the month and day of the reference are kept and
            // zero-padded. So age "5" gives the reference year minus 5, followed by its MMdd.
            int year = ly - Int32.Parse(age);
            int month = d.Month;
            int day = d.Day;
            string strMonth;
            if (month <= 9)
                strMonth = "0" + month.ToString();
            else
                strMonth = month.ToString();
            string strDay;
            if (day <= 9)
                strDay = "0" + day.ToString();
            else
                strDay = day.ToString();

            return year.ToString() + strMonth + strDay;
        }

        /// <summary>
        /// 根据生日获取年龄（xx.xx岁）
        /// </summary>
        /// <param name="Birthday"></param>
        /// <returns></returns>
        public static string GetAge(string Birthday)
        {
            DateTime Birth;
            if (DateTime.TryParse(Birthday, out Birth))
            {
                // The month and day checks index the '-' separated parts, so the birthday is
                // expected as year-month-day with dashes. A February 29 birthday is counted as
                // February 28.
                string[] arr = Birthday.Split('-');
                if (arr[1] == "02" || arr[1] == "2")
                {
                    if (arr[2] == "29")
                    {
                        Birth = DateTime.Parse(arr[0] + "-" + arr[1] + "-28");
                    }
                }

                if (arr[1] == "04" || arr[1] == "4")
                {
                    if (arr[2] == "31")
                    {
                        Birth = DateTime.Parse(arr[0] + "-" + arr[1] + "-30");
                    }
                }
            }
            else
                return "";

            int ly = DateTime.Now.Year;
            int lm = DateTime.Now.Month;
            int ld = DateTime.Now.Day;

            int nY = Birth.Year;
            int nM =Birth.Month;
            int nD =Birth.Day;

            int rM = 0;
            int rY = 0;

            // If the birth month is later than the current month, the last birthday fell in the
            // previous year, so a year is dropped and the months wrap. For example, born 8/20 and
            // today 3/10 gives rM = 12 - 8 + 3 = 7.
            if (nM > lm)
            {
                ly--;
                rM = 12 - nM + lm;
            }
            else
            {
                rM = lm - nM;
            }

            rY = ly - nY;
            //年龄月最终计算 天数小于出生天数 就是年龄月减一
            if (ld < nD)
                rM--;
            // Before the birth day of the month, one month is taken off. If that drops below zero
            // (same month, earlier day), the age falls back a year with 11 months. Continuing the
            // example, 10 < 20 gives rM = 6, and a birth year six years back yields "5.06".
            if (rM < 0)
            {
                rY--;
                rM = 11;
            }
            string rmm = "";
            // Months are always two digits, so "5.06" means five years and six months, not 5.06
            // years; getAgeMonth reverses this.
            if (rM < 10)
            {
                rmm = "0" + rM.ToString();
            }
            else
                rmm = rM.ToString();
            if (rM == 0)
                return rY.ToString() + ".00";
            return rY.ToString() + "." + rmm;
        }

        /// <summary>
        /// 根据生日获取年龄（xx.xx岁）
        /// </summary>
        /// <param name="Birthday"></param>
        /// <returns></returns>
        public static string GetAgeFromDate(string Birthday, string SelectDay)
        {
            DateTime Birth;
            DateTime selectday;
            // Uses the same computation as GetAge, but measured to SelectDay and without the
            // February 29 adjustment. Returns "" if either string fails to parse. A SelectDay
            // before the birthday gives a negative year such as "-1.00".
            if (DateTime.TryParse(Birthday, out Birth) && DateTime.TryParse(SelectDay, out selectday))
            {
                int ly = selectday.Year;
                int lm = selectday.Month;
                int ld = selectday.Day;

                int nY = Birth.Year;
                int nM = Birth.Month;
                int nD = Birth.Day;

                int rM = 0;//记录 年龄里的月份数
                int rY = 0;//记录 年龄 数

                if (nM > lm)//对比月份数
                {
                    ly--;
                    rM = 12 - nM + lm;
                }
                else
                {
                    rM = lm - nM;
                }

                rY = ly - nY;
                //年龄判断 年龄月计算---
                if (ld < nD)
                    rM--;
                if (rM < 0)
                {
                    rY--;
                    rM = 11;
                }

                string rmm = "";
                if (rM < 10)
                {
                    rmm = "0" + rM.ToString();
                }
                else
                    rmm = rM.ToString();
                if (rM == 0)
                    return rY.ToString() + ".00";
                return rY.ToString() + "." + rmm;
            }
            return "";
        }

        /// <summary>
        /// 根据多位数获取实际月数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int getAgeMonth(string str)
        {
            // Reads the "years.months" form: "5.06" gives 66 and "5" gives 60. "5.6" also gives
            // 66, and a non-numeric part throws.
            string[] Array = str.Split('.');
            if (Array.Length == 2)
            {
                return int.Parse(Array[0]) * 12 + int.Parse(Array[1]);
            }
            return int.Parse(Array[0]) * 12;
        }

        /// <summary>
        /// 获取比值
        /// </summary>
        /// <param name="a1"></param>
        /// <param name="a2"></param>
        /// <returns></returns>
        public static string getBili(double a1, double a2, bool flag)
        {
            int num1 = (int)a1;
            int num2 = (int)a2;
            // The zero checks use the truncated integers. Both zero gives "1:1"; a single zero
            // returns the pair unreduced.
            if (num1 == 0 && num2 == 0)
            {
                return "1:1";
            }
            if (num1 == 0 || num2 == 0)
            {
                if (!flag)
                    return num1.ToString() + ":" + num2.ToString();
                else
                    return num2.ToString() + ":" + num1.ToString();
            }

            // Each i that divides both values replaces num1 and num2 with the quotients of the
            // original values, so the last such i, the greatest common divisor, wins. For 12 and
            // 18: i = 2 gives 6:9, i = 3 gives 4:6, and i = 6 gives 2:3.
            for (int i = 2; i <= a1; i++)
            {
                double t1 = a1 / i;
                double t2 = a2 / i;
                if (t1 == Math.Floor(t1) && t2 == Math.Floor(t2))
                {
                    num1 = (int)t1;
                    num2 = (int)t2;
                }
            }
            // flag swaps the order of the two numbers in the output.
            if (!flag)
                return num1.ToString() + ":" + num2.ToString();
            else
                return num2.ToString() + ":" + num1.ToString();
        }

        /// <summary>
        /// 根据年月获得当月工作日天数 不包括周六日
        /// </summary>
        /// <param name="y"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static int getDayNumByMonth(string y, string m)
        {
            int count = 0;
            DateTime dt = new DateTime(int.Parse(y), int.Parse(m), 1);
            // Steps day by day until the month changes, counting every day other than Saturday and
            // Sunday. Holidays are not considered, so any 28-day February gives 20.
            while (dt.Month == int.Parse(m))
            {
                string result = dt.DayOfWeek.ToString();
                if (result != System.DayOfWeek.Saturday.ToString() && result != System.DayOfWeek.Sunday.ToString())
                {
                    count++;
                }
                dt = dt.AddDays(1);
            }
            return count;
        }

        /// <summary>
        /// double解析
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double DoubleParse(string value)
        {
            double rtn;
            // Unparsable or null input returns 0, which cannot be told apart from a real zero.
            if (double.TryParse(value, out rtn))
            {
                return rtn;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// int解析
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int IntParse(string value)
        {
            int rtn;
            // Also returns 0 for text outside the int range.
            if (int.TryParse(value, out rtn))
            {
                return rtn;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 判断字符串是否是日期
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsDate(string s)
        {
            // The pattern is unanchored, so it matches if any part of s has a 19xx or 20xx year, a
            // month from 1 to 12 and a day from 1 to 31, separated by '-', ',' or '/'. Days are
            // not checked against the month, so a February 30 matches.
            Regex m = new Regex(@"(((19)|(20))[0-9][0-9])[-,/](1[0-2]|0?[1-9])[-,/](3[0,1]|[1,2][0-9]|0?[1-9])");
            try
            {
                // A null s makes IsMatch throw; the exception is caught and false is returned.
                return m.IsMatch(s);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 内容转码
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string EnCode(string content)
        {
            // < and > are escaped before newlines become <br>, so the inserted tags are not
            // escaped themselves; & is left unchanged.
            string lt = content.Replace("<", "&lt;");
            string gt = lt.Replace(">", "&gt;");
            string qt = gt.Replace("\"", "&quot;");
            // CRLF is replaced before a bare LF so that each Windows line break becomes one <br>
            // with no stray CR.
            string reValue = qt.Replace("\r\n", "<br>").Replace("\n", "<br>");
            return reValue;
        }

        /// <summary>
        /// 内容转码
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string DeCode(string content)
        {
            // Reverses the <, > and <br> steps of EnCode; &quot; is not turned back into a double
            // quote.
            string lt = content.Replace("&lt;", "<");
            string gt = lt.Replace("&gt;", ">");
            string qt = gt.Replace("&nbsp;", "   ");
            // Every <br> becomes CRLF, and &nbsp; becomes three spaces.
            string reValue = qt.Replace("<br>", "\r\n");
            return reValue;
        }

        /// <summary>
        /// 获取字符串的长度 字符按1算 汉字等全角按2算
        /// </summary>
        /// <param name="stringToSub"></param>
        /// <returns></returns>
        public static int GetStringLength(string stringToSub)
        {
            // Only characters in the CJK Unified Ideographs range U+4E00 to U+9FA5 count as 2.
            // Other full-width characters, such as full-width punctuation, count as 1, so "ab中"
            // gives 4.
            Regex regex = new Regex("[\u4e00-\u9fa5]+", RegexOptions.Compiled);
            char[] stringChar = stringToSub.ToCharArray();
            int nLength = 0;
            for (int i = 0; i < stringChar.Length; i++)
            {
                if (regex.IsMatch((stringChar[i]).ToString()))
                {
                    nLength += 2;
                }
                else
                {
                    nLength = nLength + 1;
                }
            }
            return nLength;
        }

        /// <summary>
        /// 返回指定长度的字符串 字符按1算 汉字等全角按2算
        /// </summary>
        /// <param name="stringToSub"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetFirstString(string stringToSub, int length)
        {
            Regex regex = new Regex("[\u4e00-\u9fa5]+", RegexOptions.Compiled);
            char[] stringChar = stringToSub.ToCharArray();
            StringBuilder sb = new StringBuilder();
            int nLength = 0;
            bool isCut = false;
            for (int i = 0; i < stringChar.Length; i++)
            {
                if (regex.IsMatch((stringChar[i]).ToString()))
                {
                    sb.Append(stringChar[i]);
                    nLength += 2;
                }
                else
                {
                    sb.Append(stringChar[i]);
                    nLength = nLength + 1;
                }

                // The character that crosses the limit is appended before the check, so the kept
                // text can go one or two units past length before ".." is added. For example,
                // "中文ab" with length 3 returns "中文..".
                if (nLength > length)
                {
                    isCut = true;
                    break;
                }
            }
            if (isCut)
                return sb.ToString() + "..";
            else
                return sb.ToString();
        }

        /// <summary>
        /// 将  错误信息 - 前台() - 后台()信息 保存到文件
        /// </summary>
        public static void writeLog(string rule, string msg, string ty)
        {
            string path = "/ekanglog/";
            DateTime dt = System.DateTime.Now;
            // Logs go under the application's startup folder in ekanglog, with one folder per year
            // and month and one file per day and ty.
            string dirname = Application.StartupPath + path + dt.ToString("yyyyMM");
            if (!Directory.Exists(dirname))
                Directory.CreateDirectory(dirname);
            string filename = dt.ToString("yyyy-MM-dd_") + ty + ".log";
            // The literal "\\\"" writes a backslash and a quote, so each entry appears in the file
            // as {\"function\":\"...\"}. rule and msg are inserted as given.
            string logStr = "{\\\"function\\\":\\\"" + rule + "\\\",\\\"msg\\\":\\\"" + msg + "\\\",\\\"date\\\":\\\"" + (dt.ToString("yyyy-MM-dd HH:mm:ss:ffff")) + "\\\"}";
            // Entries are appended with a blank line between them, and the file is created if it
            // does not exist.
            File.AppendAllText(dirname + "/" + filename, logStr + "\r\n\r\n");
        }

        /// <summary>
        /// 统计指定节点儿童年龄分布
        /// </summary>
        /// <param name="xnlPerson"></param>
        /// <returns></returns>
        public static int[][] GetAgeArray(XmlNodeList xnlPerson, string date)
        {
            // Indexes 0 to 5 count ages 0 to 5, index 6 counts age 6 and over, and index 7 is the
            // array's total.
            int[] all = new int[8];
            int[] boy = new int[8];
            int[] girl = new int[8];
            string age;
            int tempage;
            foreach (XmlNode xnnode in xnlPerson)
            {
                // Every node needs BDAY and SEX attributes, and the age is computed as of the
                // given date.
                age = GetAgeFromDate(xnnode.Attributes["BDAY"].Value, date);
                // An unparsable birthday gives "", and a date before birth gives a negative age
                // containing '-'; both are skipped.
                if (age.Length > 0 && age.IndexOf("-") < 0)
                {
                    // Only the whole-year part is used, so "4.03" goes to index 4.
                    if (int.TryParse(age.Split('.')[0], out tempage))
                    {
                        if (tempage >= 7)
                        {
                            if (xnnode.Attributes["SEX"].Value == "男") { boy[6]++; boy[7] += 1; } else { girl[6]++; girl[7] += 1; }
                            all[6]++; all[7] += 1;
                        }
                        else
                        {
                            // Any SEX value other than "男" is counted in girl.
                            if (xnnode.Attributes["SEX"].Value == "男") { boy[tempage]++; boy[7] += 1; } else { girl[tempage]++; girl[7] += 1; };
                            all[tempage]++; all[7] += 1;
                        }
                    }
                }
            }
            // The rows are returned in the order all, boy, girl.
            return new int[][] { all, boy, girl };
        }
    
        /// <summary>
        /// 按 key 排序取文档 DomName 中 xpath 选出的节点
        /// </summary>
        public static XPathNodeIterator GetOrderData(string DomName, string xpath, string key, XmlSortOrder order, XmlDataType dataType)
        {
            // DomName must name an XmlDocument held in DomDataBase.instance().domDB.
            XPathNavigator nav = ((XmlDocument)DomDataBase.instance().domDB[DomName]).CreateNavigator();
            XPathExpression expr = nav.Compile(xpath);
            // key is an XPath evaluated for each selected node. The sort ignores case order and
            // uses dataType to compare as text or as numbers.
            expr.AddSort(key, order, XmlCaseOrder.None, "", dataType);
            return nav.Select(expr);
        }
    }
}

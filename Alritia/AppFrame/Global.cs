/*
 * Rewrites date-formatting calls inside a SQL-like string to suit the database dialect reported by
 * an AlritiaSQL helper, and also holds a permission check on the current upload user.
 * convertfielddate is the public entry for the rewrite. It looks for convert(, format(,
 * date_format(, to_char( or strftime(, returns the text untouched when none is present, and
 * otherwise dispatches on CurDatatype to one private converter per dialect. Each converter leaves
 * its own dialect's function alone, picks the first foreign family in a fixed order, finds the
 * calls of that family by regex, splits each call's text on commas and rebuilds it with the target
 * function and a format literal. Only one family is rewritten per pass, so in mixed input the
 * other families stay as they were.
 */
using Alritia.WebFramework;
using System;
using System.Configuration;
using System.Text.RegularExpressions;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 共用函数库
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 是否允许执行规则（非超级管理员及管理员的保存及修改只有制定操作方可维护）
        /// </summary>
        /// <param name="p">规则数组[查询，增加，更新，删除]</param>
        /// <returns>是否允许执行规则</returns>
        public static bool isEnableExecRule(String[] p)
        {
            // The user name and admin class are both read from uploadInfo.instance(). The result
            // is true only when neither equals the empty string and the admin class is anything
            // other than "0".
            string userid = uploadInfo.instance().Username;
            if (userid == "")
                return false;
            // An empty admin class ends the check with false before the class value is compared.
            if (uploadInfo.instance().Adminclass == "")
                return false;
            string adminclass = Alritia.AppFrame.uploadInfo.instance().Adminclass;
            //非超级管理员
            if (adminclass != "0")
                return true;

            // For admin class "0" the superioradmin app setting is read, but the method returns
            // false whether that setting is present or blank, so this class never passes the
            // check.
            string superioradmin = System.Configuration.ConfigurationManager.AppSettings["superioradmin"];
            if (superioradmin != null && superioradmin != "")
                return false;

            return false;
        }
        /// <summary>
        /// 将输入语句中相关数据库方法进行处理
        /// </summary>
        /// <param name="strin">需处理的语句</param>
        /// <param name="acsSql">帮助类</param>
        /// <returns></returns>
        public static string convertfielddate(string strin, AlritiaSQL acsSql)
        {
            // The indexes are taken on a lower-cased copy, so detection ignores case. Because
            // format( is also found inside date_format(, the converters test dfmat alongside fmat.
            int conv = strin.ToLower().IndexOf("convert(");
            int fmat = strin.ToLower().IndexOf("format(");
            int dfmat = strin.ToLower().IndexOf("date_format(");
            int tochar = strin.ToLower().IndexOf("to_char(");
            int strftime = strin.ToLower().IndexOf("strftime(");

            // When none of the five function names is present, the input is returned as is and
            // CurDatatype is never read.
            if (conv < 0 && fmat < 0 && dfmat < 0  && tochar < 0 && strftime < 0 )
                return strin;

            // CurDatatype is a string code. Following the branch comments, 0 is Access, 1 is SQL
            // Server, 2 is MySQL, 3 and 5 take the to_char route, and 4 is SQLite. Any other code
            // returns the input unchanged.
            string type=acsSql.CurDatatype;
            if (type == "0")
            {//Access    convert(datatype,'valueformat',Format) => Format(valueformat,Format) ;format(value,'format') =>value
                // The code is passed on as datatype. Each converter checks it again and returns
                // the input untouched if it is not its own dialect.
                return convertToAccessDateTime(type, strin);
            }
            else if (type == "1")
            {//Mssql  CONVERT(varchar(10),getdate(),20) => Format(getdate(),'yyyy-MM-dd')  ;  Format(value,'format') => CONVERT(varchar(40),value,20)
                return convertToSqlserverDateTime(type, strin);
            }
            else if (type == "2")
            {//Mysql DATE_FORMAT(CURDATE(),'%Y-%m-%d')=> Format(CURDATE(),yyyy-MM-dd) ;Format(CURDATE(),yyyy-MM-dd) => DATE_FORMAT(CURDATE(),'%Y-%m-%d')
                return convertToMySqlDateTime(type, strin);
            }
            else if (type == "3" || type == "5")
            {// to_char(sysdate,'yy-mm-dd')=> Format(sysdate,yy-MM-dd) ;Format(CURDATE(),yyyy-MM-dd) =>to_char(sysdate,'yy-mm-dd')
                // Code "5" is routed here and rewritten the same way as code "3".
                return convertToOracleDateTime(type, strin);
            }
            else if (type == "4")
            {//strftime('%Y-%m-%d','now')=>Format('now','yyyy-MM-dd'); Format('now','yy-MM-dd')=>strftime('%Y-%m-%d','now')
                return convertToSQLiteDateTime(type, strin);
            }
            return strin;
        }
        /// <summary>
        /// 将类sql注入语句转换为Access所使用的日期转换格式
        /// </summary>
        /// <param name="datatype">当前数据库类型</param>
        /// <param name="strin">处理的字符串</param>
        /// <returns>转换后的字符串</returns>
        private static string convertToAccessDateTime(string datatype, string strin)
        {
            // The five indexes are recomputed here. The order of the branches below decides which
            // family is rewritten when several are present: DATE_FORMAT, then CONVERT, then
            // TO_CHAR, then STRFTIME.
            int conv = strin.ToLower().IndexOf("convert(");
            int fmat = strin.ToLower().IndexOf("format(");
            int dfmat = strin.ToLower().IndexOf("date_format(");
            int tochar = strin.ToLower().IndexOf("to_char(");
            int strftime = strin.ToLower().IndexOf("strftime(");
            if (datatype == "0")
            {
                // Format( without DATE_FORMAT( is already the Access form. The second test is
                // needed because every DATE_FORMAT( also contains format(.
                if (fmat >= 0 && dfmat < 0)//格式使用Access 格式
                    return strin;
                else if (dfmat >= 0)
                {//DATE_FORMAT(CURDATE(),'%Y-%m-%d')  
                    // The pattern allows one level of nested brackets, so for
                    // DATE_FORMAT(CURDATE(),'%Y-%m-%d') the match is the whole call.
                    MatchCollection mcs = Regex.Matches(strin, @"DATE_FORMAT\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    // Renaming every DATE_FORMAT( to Format( up front does not disturb the loop,
                    // because the matches were taken from the original text and the loop edits
                    // only the format argument. Example: DATE_FORMAT(CURDATE(),'%Y-%m-%d') becomes
                    // Format(CURDATE(),'%Y-%m-%d') here, then Format(CURDATE(),'yyyy-mm-dd') after
                    // the loop.
                    String lastvalue = Regex.Replace(strin, @"DATE_FORMAT\(", "Format(", RegexOptions.IgnoreCase);
                    foreach (Match mc in mcs)
                    {
                        // sz[1] must exist, so each match needs at least one comma; otherwise this
                        // throws IndexOutOfRangeException.
                        string[] sz = mc.Value.Split(',');
                        // For the example call, the split gives DATE_FORMAT(CURDATE() and
                        // '%Y-%m-%d'). Trimming the closing bracket leaves the quoted MySQL
                        // pattern '%Y-%m-%d' as the text to replace.
                        string datetype = sz[1].TrimEnd(')');
                        // A four-digit %Y selects a yyyy literal and anything else a yy literal.
                        // %T anywhere in the pattern adds the time part hh:mm:ss.
                        if (datetype.IndexOf("%Y") >= 0)//yyyy-MM-dd
                        {
                            if (datetype.IndexOf("%T") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd hh:mm:ss'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd'");
                        }
                        else//yy-MM-dd
                        {
                            if (datetype.IndexOf("%T") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'yy-mm-dd hh:mm:ss'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'yy-mm-dd'");
                        }
                    }
                    return lastvalue;
                }
                else if (conv >= 0)
                {//CONVERT(varchar(100),getdate(),20)
                    // A CONVERT call is split on commas into type, value and style, so sz[2] needs
                    // two commas in the match.
                    MatchCollection mcs = Regex.Matches(strin, @"convert\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    // Unlike the DATE_FORMAT branch, there is no blanket rename here. Each call's
                    // first argument, together with its comma, is swapped for Format( inside the
                    // loop.
                    string lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        // The style code is the text of the third argument with trailing brackets
                        // removed. For CONVERT(varchar(10),getdate(),20) it is 20.
                        string datetype = sz[2].TrimEnd(')');
                        // Example: CONVERT(varchar(10),getdate(),20) splits into
                        // CONVERT(varchar(10), getdate() and 20). Replacing CONVERT(varchar(10),
                        // with Format( gives Format(getdate(),20), and the style branch then turns
                        // 20 into 'yyyy-mm-dd'.
                        lastvalue=lastvalue.Replace(sz[0] + ",", "Format(");
                        //如果只有yyyy-MM-dd,那么只使用convert(varchar(10),getdate(),20)样式
                        if (datetype == "2")
                        {//(8) 回旧的方式	2
                            // Only the style argument of this call is swapped for the format literal.
                            lastvalue = lastvalue.Replace("Format(" + sz[1] + "," + sz[2], "Format(" + sz[1] + ",'yy-mm-dd')");
                        }
                        else if (datetype == "20")
                        {//(112)	ISO	yyyymmdd  20
                            // Style 20 gives a four-digit date with no time part.
                            lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd'");
                        }
                        else if (datetype == "120")
                        {//(113)	欧洲默认值 + 毫秒	dd mon yyyy hh:mi:ss:mmm(24h)	120
                            // Style 120 gives the four-digit date followed by hh:mm:ss.
                            lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd hh:mm:ss'");
                        }
                        else
                        {//如果只有yyyy-mm-dd说明是日期格式
                            lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd'");
                        }
                    }
                    return lastvalue;
                }
                else if (tochar >= 0)
                {//TO_CHAR(sysdate,'yy-MM-dd') 
                    // This pattern runs from to_char( up to the first closing bracket. A call is
                    // therefore matched whole only when its arguments hold no inner brackets, and
                    // the span must contain a comma for sz[1] to exist.
                    MatchCollection mcs = Regex.Matches(strin, @"to_char\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    // This branch renames first and then rewrites the pattern, as the DATE_FORMAT
                    // branch does. Both tests ignore case: yyyy picks the four-digit year and hh
                    // adds HH:mm:ss. Example: TO_CHAR(sysdate,'yy-MM-dd') becomes
                    // Format(sysdate,'yy-MM-dd').
                    string lastvalue = Regex.Replace(strin, @"to_char\(", "Format(", RegexOptions.IgnoreCase);
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        if (datetype.ToLower().IndexOf("yyyy") >= 0)
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'yyyy-MM-dd HH:mm:ss'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'yyyy-MM-dd'");
                        }
                        else
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'yy-MM-dd HH:mm:ss'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'yy-MM-dd'");
                        }
                    }
                    return lastvalue;
                }
                else if (strftime >= 0)
                {
                    //SELECT  strftime('%Y-%m-%d','now') => select Format(CURDATE(),'yyyy-mm-dd'); select  Format(getdate(),Format)  
                    //strftime('%Y-%m-%d','now'),strftime('%H-%M-%S','now')  
                    MatchCollection mcs = Regex.Matches(strin, @"strftime\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    // In strftime the format comes first and the value second, so the format is
                    // taken from sz[0] and the value from sz[1]. The whole matched call is
                    // replaced, which swaps the argument order. Example:
                    // strftime('%Y-%m-%d','now') becomes Format('now','yyyy-MM-dd').
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[0].Replace("strftime(","");
                        string datestr = sz[1].TrimEnd(')');
                        // Only %H decides the result. With it the literal includes HH:mm:ss,
                        // without it only the date, and the year is always four digits.
                        if (datetype.IndexOf("%H") >= 0)
                            datetype = "'yyyy-MM-dd HH:mm:ss'";
                        else
                            datetype = "'yyyy-MM-dd'";
                        lastvalue = lastvalue.Replace(mc.Value, "Format(" + datestr + "," + datetype + ")");
                    }
                    return lastvalue;
                }
            }
            // Reached when datatype is not "0", or when none of the branches above applies.
            return strin;
        }
        /// <summary>
        /// 将类sql注入语句转换为MySql所使用的日期转换格式
        /// </summary>
        /// <param name="datatype">当前数据库类型</param>
        /// <param name="strin">处理的字符串</param>
        /// <returns>转换后的字符串</returns>
        private static string convertToMySqlDateTime(string datatype, string strin)
        {
            // The branch order here is DATE_FORMAT (already native, so returned as is), then
            // Format, CONVERT, TO_CHAR and STRFTIME.
            int conv = strin.ToLower().IndexOf("convert(");
            int fmat = strin.ToLower().IndexOf("format(");
            int dfmat = strin.ToLower().IndexOf("date_format(");
            int tochar = strin.ToLower().IndexOf("to_char(");
            int strftime = strin.ToLower().IndexOf("strftime(");
            if (datatype == "2")
            {
                // DATE_FORMAT( must be checked first because format( is found inside it. Otherwise
                // the Format rename below would turn DATE_FORMAT( into DATE_DATE_FORMAT(.
                if (dfmat >= 0)
                    return strin;
                else if (fmat >= 0)//Format转换 DATE_FORMAT(CURDATE(),'%Y-%m-%d')  
                {
                    MatchCollection mcs = Regex.Matches(strin, @"Format\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    // Every Format( is renamed first. The loop then maps the pattern in the second
                    // argument: yyyy gives %Y, otherwise %y, and hh appends %T. Example:
                    // Format(addtime,'yyyy-MM-dd HH:mm:ss') becomes DATE_FORMAT(addtime,'%Y-%m-%d
                    // %T').
                    String lastvalue = Regex.Replace(strin, @"Format\(", "DATE_FORMAT(", RegexOptions.IgnoreCase);
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        if (datetype.ToLower().IndexOf("yyyy") >= 0)
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d %T'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d'");
                        }
                        else
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'%y-%m-%d %T'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'%y-%m-%d'");
                        }
                    }
                    return lastvalue;
                }
                else if (conv >= 0)
                {//CONVERT(varchar(100),getdate(),20)
                    MatchCollection mcs = Regex.Matches(strin, @"convert\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    string lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[2].TrimEnd(')');
                        // CONVERT is handled as in the Access converter, with DATE_FORMAT( as the
                        // new head. Example: CONVERT(varchar(19),getdate(),120) becomes
                        // DATE_FORMAT(getdate(),120) and then DATE_FORMAT(getdate(),'%Y-%m-%d
                        // %T').
                        lastvalue = lastvalue.Replace(sz[0] + ",", "DATE_FORMAT(");
                        //如果只有yyyy-MM-dd,那么只使用convert(varchar(10),getdate(),20)样式
                        if (datetype == "2")
                        {//(8) 回旧的方式	2
                            // For style 2, the value and the style are matched together, so only
                            // this call's style argument becomes the two-digit-year pattern
                            // '%y-%m-%d'.
                            lastvalue = lastvalue.Replace("DATE_FORMAT(" + sz[1] + "," + sz[2], "DATE_FORMAT(" + sz[1] + ",'%y-%m-%d')");
                        }
                        else if (datetype == "20")
                        {//(112)	ISO	yyyymmdd  20
                            lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d'");
                        }
                        else if (datetype == "120")
                        {//(113)	欧洲默认值 + 毫秒	dd mon yyyy hh:mi:ss:mmm(24h)	120
                            lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d %T'");
                        }
                        else
                        {
                            lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d'");
                        }
                    }
                    return lastvalue;
                }
                else if (tochar >= 0)
                {//TO_CHAR(sysdate,'yy-MM-dd') 
                    MatchCollection mcs = Regex.Matches(strin, @"to_char\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    // TO_CHAR( is renamed to DATE_FORMAT(, and its Oracle pattern is mapped by the
                    // same yyyy and hh rules as the Format branch. Example:
                    // TO_CHAR(sysdate,'yyyy-mm-dd') becomes DATE_FORMAT(sysdate,'%Y-%m-%d').
                    string lastvalue = Regex.Replace(strin, @"to_char\(", "DATE_FORMAT(", RegexOptions.IgnoreCase);
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        if (datetype.ToLower().IndexOf("yyyy") >= 0)
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d %T'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'%Y-%m-%d'");
                        }
                        else
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'%y-%m-%d %T'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'%y-%m-%d'");
                        }
                    }
                    return lastvalue;
                }
                else if (strftime >= 0)
                {
                    //SELECT  strftime('%Y-%m-%d','now') => select Format(CURDATE(),'yyyy-mm-dd'); select  Format(getdate(),Format)  
                    //strftime('%Y-%m-%d','now'),strftime('%H-%M-%S','now') 
                    MatchCollection mcs = Regex.Matches(strin, @"strftime\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    // The whole strftime call is rebuilt as DATE_FORMAT(value,pattern), which
                    // moves the value to the front. Example: strftime('%Y-%m-%d %H:%M:%S',addtime)
                    // becomes DATE_FORMAT(addtime,'%Y-%m-%d %T').
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[0].Replace("strftime(", "");
                        string datestr = sz[1].TrimEnd(')');
                        // Only %H is tested, and the year is always %Y.
                        if (datetype.IndexOf("%H") >= 0)
                            datetype = "'%Y-%m-%d %T'";
                        else
                            datetype = "'%Y-%m-%d'";
                        lastvalue = lastvalue.Replace(mc.Value, "DATE_FORMAT(" + datestr + "," + datetype + ")");
                    }
                    return lastvalue;
                }
            }
            // Returned unchanged when datatype is not "2" or when no branch above applies.
            return strin;
        }
        /// <summary>
        /// 兼容sqlserver convert函数
        /// </summary>
        /// <param name="datatype">当前数据库类型</param>
        /// <param name="strin">处理的字符串</param>
        /// <returns>转换后的字符串</returns>
        private static string convertToSqlserverDateTime(string datatype, string strin)
        {
            // An existing CONVERT( marks the text as already in SQL Server form, so it comes back
            // untouched. Each other family is rebuilt into CONVERT(varchar(n),value,style), and
            // the whole matched call is replaced.
            int conv = strin.ToLower().IndexOf("convert(");
            int fmat = strin.ToLower().IndexOf("format(");
            int dfmat = strin.ToLower().IndexOf("date_format(");
            int tochar = strin.ToLower().IndexOf("to_char(");
            int strftime = strin.ToLower().IndexOf("strftime(");
            if (datatype == "1")
            {
                if (conv >= 0)
                    return strin;
                else if (dfmat >= 0)//DATE_FORMAT(CURDATE(),'%Y-%m-%d')  
                {
                    MatchCollection mcs = Regex.Matches(strin, @"DATE_FORMAT\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // The value is the first piece with the DATE_FORMAT( prefix removed.
                        // Example: DATE_FORMAT(CURDATE(),'%Y-%m-%d') splits into
                        // DATE_FORMAT(CURDATE() and '%Y-%m-%d'), giving columnname CURDATE() and
                        // the result CONVERT(varchar(10),CURDATE(),20).
                        string columnname = sz[0].Replace("DATE_FORMAT(","");
                        // %Y together with %T gives varchar(19) with style 120. %Y alone gives
                        // varchar(10) with style 20. %T without %Y also gives style 120, and the
                        // rest falls to plain varchar with style 2.
                        if (datetype.IndexOf("%Y") >= 0)//yyyy-MM-dd
                        {
                            if (datetype.IndexOf("%T") >= 0)
                                lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + columnname + ",120)");
                            else
                                lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(10)," + columnname + ",20)");
                        }
                        else if (datetype.IndexOf("%T") >= 0)//yyyy-MM-dd
                        {
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + columnname + ",120)");
                        }
                        else//yy-MM-dd
                        {
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar," + columnname + ",2)");
                        }
                    }
                    return lastvalue;
                }
                else if (fmat >= 0)//Format(getdate(),'yyyy-MM-dd')  
                {
                    MatchCollection mcs = Regex.Matches(strin, @"Format\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // Example: Format(addtime,'yyyy-MM-dd HH:mm:ss') splits into
                        // Format(addtime and the quoted pattern, so columnname is addtime and the
                        // result is CONVERT(varchar(19),addtime,120).
                        string columnname = sz[0].Replace("Format(", "");
                        // This uses the same mapping as the DATE_FORMAT branch, with yyyy and hh
                        // tested case-insensitively in place of %Y and %T.
                        if (datetype.ToLower().IndexOf("yyyy") >= 0)//yyyy-MM-dd
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + columnname + ",120)");
                            else
                                lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(10)," + columnname + ",20)");
                        }
                        else if (datetype.ToLower().IndexOf("hh") >= 0)//yyyy-MM-dd
                        {
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + columnname + ",120)");
                        }
                        else
                        {
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar," + columnname + ",2)");
                        }
                    }
                    return lastvalue;
                }
                else if (tochar >= 0)
                {//TO_CHAR(sysdate,'yy-MM-dd') 
                    MatchCollection mcs = Regex.Matches(strin, @"to_char\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // The prefix is stripped with a case-insensitive regex, so TO_CHAR( and
                        // to_char( both yield the bare value. Example: TO_CHAR(sysdate,'yyyy-mm-dd
                        // hh24:mi:ss') becomes CONVERT(varchar(19),sysdate,120).
                        string columnname = Regex.Replace(sz[0], @"to_char\(", "", RegexOptions.IgnoreCase);
                        if (datetype.ToLower().IndexOf("yyyy") >= 0)
                        {
                            if (datetype.ToLower().IndexOf("hh") >= 0)
                                lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + columnname + ",120)");
                            else
                                lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(10)," + columnname + ",20)");
                        }
                        else if (datetype.ToLower().IndexOf("hh") >= 0)//yyyy-MM-dd
                        {
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + columnname + ",120)");
                        }
                        else
                        {
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar," + columnname + ",2)");
                        }
                    }
                    return lastvalue;
                }
                else if (strftime >= 0)
                {
                    //SELECT  strftime('%Y-%m-%d','now') => select Format(CURDATE(),'yyyy-mm-dd'); select  Format(getdate(),Format)  
                    //strftime('%Y-%m-%d','now'),strftime('%H-%M-%S','now') 
                    MatchCollection mcs = Regex.Matches(strin, @"strftime\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[0].Replace("strftime(", "");
                        string datestr = sz[1].TrimEnd(')');
                        // %H in the strftime pattern selects style 120 with varchar(19), and
                        // anything else selects style 20 with varchar(10). Example:
                        // strftime('%Y-%m-%d','now') becomes CONVERT(varchar(10),'now',20).
                        if (datetype.IndexOf("%H") >= 0)
                        {
                            datetype = "120";
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(19)," + datestr + "," + datetype + ")");
                        }
                        else
                        {
                            datetype = "20";
                            lastvalue = lastvalue.Replace(mc.Value, "CONVERT(varchar(10)," + datestr + "," + datetype + ")");
                        }
                    }
                    return lastvalue;
                }
            }
            // Returned unchanged when datatype is not "1" or when no branch above applies.
            return strin;
        }
        /// <summary>
        /// 将类sql注入语句转换为Oracle所使用的日期转换格式
        /// </summary>
        /// <param name="datatype">当前数据库类型</param>
        /// <param name="strin">处理的字符串</param>
        /// <returns>转换后的字符串</returns>
        private static string convertToOracleDateTime(string datatype, string strin)
        {
            // Code "3" and code "5" are handled alike. The branch order is TO_CHAR (already
            // native), then Format without DATE_FORMAT, then DATE_FORMAT, CONVERT and STRFTIME.
            int conv = strin.ToLower().IndexOf("convert(");
            int fmat = strin.ToLower().IndexOf("format(");
            int dfmat = strin.ToLower().IndexOf("date_format(");
            int tochar = strin.ToLower().IndexOf("to_char(");
            int strftime = strin.ToLower().IndexOf("strftime(");
            if (datatype == "3" || datatype == "5")
            {
                if (tochar >= 0)//TO_CHAR(sysdate,'yy-MM-dd') 
                    return strin;
                else if (fmat >= 0 && dfmat < 0)
                {//Format
                    MatchCollection mcs = Regex.Matches(strin, @"Format\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    // Every Format( becomes to_char(. After that, only the time part of the
                    // pattern is adjusted, and the date part is kept as written.
                    String lastvalue = Regex.Replace(strin, @"Format\(", "to_char(", RegexOptions.IgnoreCase);
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // The substring runs from HH: up to, but not including, the last
                        // character, which is the closing quote. Example: for 'yyyy-MM-dd
                        // HH:mm:ss' (length 21, HH: at 12), the length is 21-1-12=8, which gives
                        // HH:mm:ss. That text is replaced by hh24:mi:ss, while lower-case hh: maps
                        // to hh:mi:ss instead.
                        if (datetype.IndexOf("HH:") >= 0)
                            lastvalue = lastvalue.Replace(datetype.Substring(datetype.IndexOf("HH:"), datetype.Length - 1 - datetype.IndexOf("HH:")), "hh24:mi:ss");
                        else if (datetype.IndexOf("hh:") >= 0)
                            lastvalue = lastvalue.Replace(datetype.Substring(datetype.IndexOf("hh:"), datetype.Length - 1 - datetype.IndexOf("hh:")), "hh:mi:ss");
                    }
                    return lastvalue;
                }
                else if (dfmat >= 0)
                {//DATE_FORMAT使用Format转换 DATE_FORMAT(CURDATE(),'%Y-%m-%d')   
                    MatchCollection mcs = Regex.Matches(strin, @"DATE_FORMAT\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    // %Y picks yyyy, otherwise yy, and %T adds hh24:mi:ss. Example:
                    // DATE_FORMAT(CURDATE(),'%Y-%m-%d %T') becomes to_char(CURDATE(),'yyyy-mm-dd
                    // hh24:mi:ss').
                    String lastvalue = Regex.Replace(strin, @"DATE_FORMAT\(", "to_char(", RegexOptions.IgnoreCase);
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        if (datetype.IndexOf("%Y") >= 0)
                        {
                            if (datetype.IndexOf("%T") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd hh24:mi:ss'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd'");
                        }
                        else
                        {
                            if (datetype.IndexOf("%T") >= 0)
                                lastvalue = lastvalue.Replace(datetype, "'yy-mm-dd hh24:mi:ss'");
                            else
                                lastvalue = lastvalue.Replace(datetype, "'yy-mm-dd'");
                        }
                    }
                    return lastvalue;
                }
                else if (conv >= 0)
                {//convert(varchar(100),getdate(),20)
                    MatchCollection mcs = Regex.Matches(strin, @"convert\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    string lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[2].TrimEnd(')');
                        // Styles are handled as in the Access converter, with to_char( as the head
                        // and style 120 giving hh24:mi:ss. Example:
                        // CONVERT(varchar(10),sysdate,20) becomes to_char(sysdate,'yyyy-mm-dd').
                        lastvalue = lastvalue.Replace(sz[0] + ",", "to_char(");
                        //如果只有yyyy-MM-dd,那么只使用convert(varchar(10),getdate(),20)样式
                        if (datetype == "2")
                        {
                            lastvalue = lastvalue.Replace("to_char(" + sz[1] + "," + sz[2], "to_char(" + sz[1] + ",'yy-mm-dd')");
                        }
                        else if (datetype == "20")
                        {
                            lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd'");
                        }
                        else if (datetype == "120")
                        {
                            lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd hh24:mi:ss'");
                        }
                        else
                        {
                            lastvalue = lastvalue.Replace(datetype, "'yyyy-mm-dd'");
                        }
                    }
                    return lastvalue;
                }
                else if (strftime >= 0)
                {
                    //SELECT  strftime('%Y-%m-%d','now') => select to_char('now','yyyy-mm-dd')  
                    MatchCollection mcs = Regex.Matches(strin, @"strftime\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[0].Replace("strftime(", "");
                        string datestr = sz[1].TrimEnd(')');
                        // %H selects the date-and-time literal with hh24. Otherwise the result is
                        // the four-digit date only.
                        if (datetype.IndexOf("%H") >= 0)
                            datetype = "'yyyy-mm-dd hh24:mi:ss'";
                        else
                            datetype = "'yyyy-mm-dd'";
                        lastvalue = lastvalue.Replace(mc.Value, "to_char(" + datestr + "," + datetype + ")");
                    }
                    return lastvalue;
                }
            }
            // Returned unchanged when datatype is neither "3" nor "5", or when no branch above
            // applies.
            return strin;
        }
        /// <summary>
        /// 将类sql注入语句转换为sqlite所使用的日期转换格式
        /// </summary>
        /// <param name="datatype">当前数据库类型</param>
        /// <param name="strin">处理的字符串</param>
        /// <returns>转换后的字符串</returns>
        private static string convertToSQLiteDateTime(string datatype, string strin)
        {
            // strftime is native here. Format, CONVERT, TO_CHAR and DATE_FORMAT are rewritten in
            // that order, each by replacing the whole matched call with strftime(pattern,value),
            // which puts the pattern first.
            int conv = strin.ToLower().IndexOf("convert(");
            int fmat = strin.ToLower().IndexOf("format(");
            int dfmat = strin.ToLower().IndexOf("date_format(");
            int tochar = strin.ToLower().IndexOf("to_char(");
            int strftime = strin.ToLower().IndexOf("strftime(");
            if (datatype == "4")
            {
                if (strftime >= 0)//strftime('%Y-%m-%d','now') 
                    return strin;
                else if (fmat >= 0 && dfmat < 0)
                {//Format('now','yyyy-mm-dd') => strftime('%Y-%m-%d','now')  
                    MatchCollection mcs = Regex.Matches(strin, @"Format\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    String lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // The value is the first piece with its Format( prefix removed regardless
                        // of case. Example: Format(addtime,'yy-MM-dd HH:mm') becomes
                        // strftime('%Y-%m-%d %H:%M:%S',addtime), because only hh is tested and the
                        // year is always %Y.
                        string datestr = Regex.Replace(sz[0], @"Format\(", "", RegexOptions.IgnoreCase);
                        if (datetype.ToLower().IndexOf("hh") >= 0)
                            datetype = "'%Y-%m-%d %H:%M:%S'";
                        else
                            datetype = "'%Y-%m-%d'";
                        lastvalue = lastvalue.Replace(mc.Value, "strftime(" + datetype + "," + datestr + ")");
                    }
                    return lastvalue;
                }
                else if (conv >= 0)
                {//convert(varchar(10),'now',20) => strftime('%Y-%m-%d','now')
                    MatchCollection mcs = Regex.Matches(strin, @"convert\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    string lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[2].TrimEnd(')');
                        // The value is the second piece taken as is. Styles 2 and 20 both give the
                        // date-only pattern, 120 gives date and time, and any other style gives
                        // date only. Example: CONVERT(varchar(19),addtime,120) becomes
                        // strftime('%Y-%m-%d %H:%M:%S',addtime).
                        string datestr = sz[1];
                        if (datetype == "2" || datetype == "20")
                            datetype = "'%Y-%m-%d'";
                        else if (datetype == "120")
                            datetype = "'%Y-%m-%d %H:%M:%S'";
                        else
                            datetype = "'%Y-%m-%d'";
                        lastvalue = lastvalue.Replace(mc.Value, "strftime(" + datetype + "," + datestr + ")");
                    }
                    return lastvalue;
                }
                else if (tochar >= 0)
                {//demo:TO_CHAR(sysdate,'yy-MM-dd')  =>strftime('%Y-%m-%d','now') 
                    MatchCollection mcs = Regex.Matches(strin, @"to_char\(.[^\)]*\)", RegexOptions.IgnoreCase);
                    string lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // Only hh decides between the date-and-time pattern and the date-only
                        // pattern. Example: TO_CHAR(sysdate,'yyyy-mm-dd hh24:mi:ss') becomes
                        // strftime('%Y-%m-%d %H:%M:%S',sysdate).
                        string datestr = Regex.Replace(sz[0], @"to_char\(", "", RegexOptions.IgnoreCase);
                        if (datetype.ToLower().IndexOf("hh") >= 0)
                            datetype = "'%Y-%m-%d %H:%M:%S'";
                        else
                            datetype = "'%Y-%m-%d'";
                        lastvalue = lastvalue.Replace(mc.Value, "strftime(" + datetype + "," + datestr + ")");
                    }
                    return lastvalue;
                }
                else if (dfmat >= 0)
                {//DATE_FORMAT('sysdate','%Y-%m-%d')  =>strftime('%Y-%m-%d','now') 
                    MatchCollection mcs = Regex.Matches(strin, @"DATE_FORMAT\((?:[^()]|\([^()]*\))*\)", RegexOptions.IgnoreCase);
                    string lastvalue = strin;
                    foreach (Match mc in mcs)
                    {
                        string[] sz = mc.Value.Split(',');
                        string datetype = sz[1].TrimEnd(')');
                        // Only %T is tested, so a two-digit %y pattern still yields %Y. Example:
                        // DATE_FORMAT(addtime,'%y-%m-%d') becomes strftime('%Y-%m-%d',addtime).
                        string datestr = Regex.Replace(sz[0], @"DATE_FORMAT\(", "", RegexOptions.IgnoreCase);
                        if (datetype.IndexOf("%T") >= 0)
                            datetype = "'%Y-%m-%d %H:%M:%S'";
                        else
                            datetype = "'%Y-%m-%d'";
                        lastvalue = lastvalue.Replace(mc.Value, "strftime(" + datetype + "," + datestr + ")");
                    }
                    return lastvalue;
                }
            }
            // Returned unchanged when datatype is not "4" or when no branch above applies.
            return strin;
        }
    }
}

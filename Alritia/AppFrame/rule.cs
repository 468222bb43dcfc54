/*
 * Holds the framework's server-side request rules as static methods. Most rules take a parameter
 * array p, use p[1] as the log key and read table names, column lists, SQL fragments or file paths
 * from later slots. They return JSON text, and their catch blocks return the fragment
 * "","error":"..." instead. Query rules build SQL by string concatenation, translate it for the
 * connection's backend type (CurDatatype) and run it through AlritiaSQL, either alone or inside
 * the transaction that TransCommit opens and commits. Write rules add the audit columns altertime,
 * creator and alteruser when the cached schema in hssystemField shows the table has them. Other
 * rules import and export Excel sheets, list, zip and delete files under the application folder,
 * send mail, log users in with a process-wide lockout and hand out numbered codes from the DicNO
 * cache, and all requests in the process share this static state.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Syncfusion.XlsIO;
using Alritia.WebFramework;
using Alritia.AppFrame.Windows;

namespace Alritia.AppFrame
{
    /// <summary>
    /// rule 的摘要说明
    /// </summary>
    public static class Rule
    {
        /// <summary>
        /// Read from appSettings once, when the type is first touched; a missing bakPath key leaves
        /// the field null rather than throwing.
        /// </summary>
        public static string zipFilePath = ConfigurationManager.AppSettings["bakPath"];
        /// <summary>
        /// Root folder for the relative paths the file rules accept (Excel import and export,
        /// ExcelRead, GetHtml, Compress, Recover). It ends with a backslash, so callers append a
        /// relative path directly. Static field initializers run in textual order, which is why
        /// this line has to stay above jsFilePath and LangXMLPath, which are built from it.
        /// </summary>
        public static string ProjectPath = AppFramework.AppPath + "\\Html\\";
        public static string jsFilePath = ProjectPath + "System\\AlritiaSecFW.js";
        /// <summary>
        /// Mixes '/' and '\' separators, which Windows path APIs accept. A missing datapath setting
        /// concatenates as an empty string, leaving AppPath followed by "/" and "\Replace.config".
        /// </summary>
        public static string cfgFilePath = AppFramework.AppPath + "/" + ConfigurationManager.AppSettings["datapath"] + "\\Replace.config";
        public static string LangXMLPath = ProjectPath + "System/RunInfo.xml";

        /// <summary>
        /// 保存表的系统字段信息
        /// </summary>
        public static Dictionary<string, Object> hssystemField = new Dictionary<string, Object>();

        /// <summary>
        /// Name of the table whose next key is being computed. InsertKeyRule sets it, and so does
        /// InsertSelect when its select uses max(. Any later call for the same table sleeps in
        /// one-second steps until the field is reset to empty. Every exit path of a method that
        /// sets it must clear it again, or later calls for that table wait forever.
        /// </summary>
        public static string InsertKeyTableing = "";
        /// <summary>
        /// Holds "table,loginfield,passwordfield" from the most recent successful LoginRule or
        /// SetLoginInfo in this process. When it is non-empty, alterPwd uses it in place of the
        /// table and column names sent by the client.
        /// </summary>
        private static string usertableconfig = "";

        /// <summary>
        /// Audit column names. Each is added to an insert or update only when checkField finds it
        /// in the table's cached schema and the statement does not already mention it.
        /// </summary>
        public static string straltertime = "altertime";
        /// <summary>
        /// delflag=0 不存在，不显示，不越前台操作,不能删除
        /// delflag>0 存在，显示，可进行越前台操作
        /// delflag<0 彻底删除,清除此条Creator 默认为0 
        /// 被删除的记录 delflag===0
        /// 可以越级操作的记录 delflag>0
        /// 被逻辑删除的记录 delflag<0
        /// </summary>
        public static string delflag = "delflag";
        /// <summary>
        /// Name of the creator column. addcreator appends it to inserts, dbInsertKeyChild appends
        /// it to key-based inserts, and DeleteRule uses it to limit deletes to rows the caller
        /// created.
        /// </summary>
        private static string strcreator = "creator";

        /// <summary>
        /// Column stamped with the session user name on updates. DeleteRule also accepts rows whose
        /// alteruser is the caller.
        /// </summary>
        private static string stralteruser = "alteruser";
        private static string strcreatip = "creatip";
        private static string stralterip = "alterip";
        private static string strloginip = "loginip";
        private static string strlogintime = "logintime";
        /// <summary>
        /// 登陆错误次数，超过10次锁定
        /// </summary>
        private static int WrongPasswordTimes = 0;
        /// <summary>
        /// 最后一次登陆错误的时间，锁定10分钟后重新计数
        /// </summary>
        private static DateTime WrongPasswordTime = DateTime.MinValue;
        /// <summary>
        /// 缓存编号
        /// </summary>
        public static Dictionary<string, string[]> DicNO = new Dictionary<string, string[]>();

        #region public function
        /// <summary>
        /// 转换access数据库日期格式
        /// </summary>
        /// <param name="strin">sql语句</param>
        /// <returns></returns>
        public static string convertdate(string strin)
        {
            //如果不是access数据库直接返回
            if (AccessSQL.datatype != "0")
            {
                // AccessSQL.datatype "0" marks the Access (Jet) backend. Every other backend gets
                // the statement back unchanged.
                return strin;
            }
            //匹配日期格式'2012-1-1'
            string pattern = "\\('(((19)|(20))?[0-9][0-9])[-,./ ]*(1[0-2]|0?[1-9])[-,./ ]*(3[0,1]|[1,2][0-9]|0?[1-9])(([-./ ]*)(2[0-3]|1[0-9]|0?[0-9])([-./: ])(60|[1-5][0-9]|0?[0-9])([-./: ]?)(60|[1-5][0-9]|0?[0-9])?)?'\\)";
            // The pattern matches a parenthesised, quoted date such as ('yyyy-mm-dd') or
            // ('yy/mm/dd hh:mm:ss'). The year may have two or four digits, the separators vary,
            // and the time part is optional. Only the first match decides whether the rewrite
            // below runs.
            Match m = Regex.Match(strin, pattern, RegexOptions.IgnoreCase);
            // When a match exists, Regex.Replace rewrites every match in the statement, not just
            // the first. $0 is the whole match including its parentheses, so ('yyyy-mm-dd')
            // becomes CDate('yyyy-mm-dd'), which Jet reads as a date rather than as text.
            if (m.Success)
            {
                // Reads the five characters just before the match to see whether it is already
                // wrapped in CDate. This needs at least five characters ahead of the match;
                // otherwise Substring throws ArgumentOutOfRangeException. The text is lower-cased
                // first, so CDATE or cdate are recognised too.
                string temstr = strin.Substring(m.Index - 5, 5).ToLower();
                if (temstr == "cdate")
                {
                    // Already converted, so the statement is returned as it is, including any
                    // later date literals in it.
                    return strin;
                }
                //替换为CDate('2012-1-1')
                strin = Regex.Replace(strin, pattern, "CDate$0", RegexOptions.IgnoreCase);
            }

            return strin;

        }

        /// <summary>
        /// 替换%25'
        /// like '%25
        /// </summary>
        /// <param name="s">like '%abc' like '%a#_b%' ESCAPE'#'</param>
        /// <returns></returns>
        public static string Replacelike(string s)
        {

            // Group 1 is the opening quote with an optional encoded %25, group 2 the lazily
            // matched search text, and group 3 the encoded %25 with the closing quote. This first
            // form requires a space after like.
            Regex reg = new Regex(@"like ('%25|')(.*?)(%25')", RegexOptions.None);
            if (!reg.IsMatch(s))
            {
                // Fallback for text written as like'...' with no space. The replacement always
                // emits "like " with the space.
                reg = new Regex(@"like('%25|')(.*?)(%25')", RegexOptions.None);
            }
            // If neither form matches, the text is returned untouched. A like pattern that does
            // not end in %25' therefore passes through without escaping.
            if (!reg.IsMatch(s))
            {
                return s;
            }
            return reg.Replace(s, new MatchEvaluator(replacelikechild));

        }
        /// <summary>
        /// MatchEvaluator for Replacelike that builds the replacement for one like pattern.
        /// </summary>
        private static string replacelikechild(Match m)
        {
            // Decodes the search text with Urldehtml first and only then escapes %, _, [ and ]
            // with a backslash and doubles single quotes. A %25 that was inside the search text
            // therefore ends up as a literal \% rather than a wildcard; only the %25 markers in
            // groups 1 and 3 become wildcards. Example: name like '%25ab_c%25' becomes name like
            // '%ab\_c%'ESCAPE'\', with no space before ESCAPE, and matches values that contain
            // ab_c literally.
            return "like " + m.Groups[1].Value.Replace("%25", "%") + Urldehtml(m.Groups[2].Value).Replace("%", "\\%").Replace("_", "\\_").Replace("'", "''").Replace("[", "\\[").Replace("]", "\\]") + m.Groups[3].Value.Replace("%25", "%") + "ESCAPE'\\'";
        }
        /// <summary>
        /// 替换url传输中双字节汉字的处理
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string Urldehtml(string str)
        {
            // Decodes only these five percent escapes, in a fixed order. %27 becomes two single
            // quotes, the escaped form of a quote inside a SQL string literal. %25 is decoded
            // last, so one pass removes one level of encoding: %252C becomes %2C, not a comma.
            return str.Replace("%2C", ",").Replace("%27", "''").Replace("%22", "\"").Replace("%2B", "+").Replace("%25", "%");
        }

        #endregion
        #region "datetime"
        /// <summary>
        /// p[1] is the key of the single-property JSON result. p[2], when present and non-empty, is
        /// a .NET format string applied to the server's current local time; otherwise the value is
        /// date, time and weekday.
        /// </summary>
        public static string DateRule(string[] p, string language)
        {
            DateTime vDate = DateTime.Now;
            string strresult = "";
            if (p.Length > 2 && p[2] != "")
            {
                // A custom format takes precedence over the language switch; for example, p[2] =
                // HH:mm yields only the hour and minute.
                strresult = vDate.ToString(p[2]);
            }
            else if (language == "zh")
            {
                // Indexed by the numeric value of DayOfWeek, which runs from 0 for Sunday to 6 for
                // Saturday, so index 0 must stay the Sunday character.
                string[] strindex = new string[] { "日", "一", "二", "三", "四", "五", "六" };
                string curweek = "星期" + strindex[Convert.ToInt16(vDate.DayOfWeek)];
                // The slashes are escaped so they print literally. An unescaped / in a .NET format
                // string is replaced by the current culture's date separator.
                strresult = vDate.ToString("yyyy\\/MM\\/dd HH:mm") + " " + curweek;
            }
            else
            {
                // Appends the DayOfWeek enum name, such as Monday, which is English whatever the
                // culture.
                strresult = vDate.ToString("yyyy\\/MM\\/dd HH:mm") + " " + vDate.DayOfWeek;
            }
            // The formatted value is inserted without JSON escaping; the built-in formats above
            // produce no quote or backslash.
            return "{\"" + p[1] + "\":\"" + strresult + "\"}";
        }
        #endregion

        #region excelrule
        /// <summary>
        /// excel批量处理规则
        /// </summary>
        /// <param name="p"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        public static string ExcelToAccess(string[] p, Hashtable reqContent)
        {
            // Slots read below: p[2] workbook path under ProjectPath, p[3] target tables, p[4]
            // sheet name, p[5] key column positions, p[6] column lists per table, p[7] to p[11]
            // related-table lookups for handleElseTable, p[12] value checks, p[13] extra where
            // text. At least seven slots are needed. Any failure, including a missing slot, ends
            // in the catch and is returned as the error fragment.
            try
            {

                // strbw collects failed p[12] checks, and strbwrong collects per-line database
                // errors as quoted, URL-encoded strings. The reply prefers strbw, then strbwrong,
                // then success.
                StringBuilder strbw = new StringBuilder();  //错误备注
                StringBuilder strbwrong = new StringBuilder();  //无法导入的数据 callback格式
                // An empty workbook path or table spec throws a bare Exception, which the catch
                // turns into the error reply.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                //默认路径
                string strpath = ProjectPath + p[2];
                string strsql = "";
                AlritiaSQL ehaisql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                ExcelEngine excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;
                // Opens the workbook with Syncfusion XlsIO. The first worksheet is used unless
                // p[4] names another one.
                IWorkbook workbook = application.Workbooks.Open(strpath);
                IWorksheet sheet = workbook.Worksheets[0];
                if (p[4].Trim() != "")
                {
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        // Sheet names are compared exactly after every $ is removed, so an OLE DB
                        // style name such as Sheet2$ finds the sheet Sheet2.
                        if (workbook.Worksheets[i].Name == p[4].Replace("$", ""))
                        {
                            sheet = workbook.Worksheets[i];
                            break;
                        }

                    }
                }

                // With ColumnNames, the first used row supplies the column headers, so data starts
                // at sheet row 2. curlineno below starts at 2 for the same reason.
                DataTable dttemp = sheet.ExportDataTable(sheet.UsedRange, ExcelExportDataTableOptions.ColumnNames);
                bool isexisttable = false;
                string strempty = p[3];
                string strtablename = "";
                string[] arrsempty = new string[0];
                string[] arrsemptyexcel = new string[0];
                //关键字输入方式8:aa,9:bb
                //关键字输入方式8,9
                if (p[3].IndexOf(',') >= 0)
                {
                    string[] arrs = p[3].Split(',');
                    arrsempty = new string[arrs.Length];
                    arrsemptyexcel = new string[arrs.Length];
                    for (int i = 0; i < arrs.Length; i++)
                    {
                        string strtemp = arrs[i];
                        if (i == 0)
                        {
                            // strempty starts as the whole first entry; inside the per-table loop
                            // it is reassigned to the table name for each pass.
                            strempty = strtemp;
                        }
                        if (strtemp.IndexOf(":") >= 0)
                        {
                            arrsempty[i] = strtemp.Split(':')[0];
                            arrsemptyexcel[i] = strtemp.Split(':')[1];
                        }
                        else
                        {
                            arrsempty[i] = strtemp;
                            arrsemptyexcel[i] = "";
                        }

                    }

                }
                else
                {

                    // Single table: arrsemptyexcel stays empty, so no parent lookup happens.
                    arrsempty = new string[] { p[3] };
                }

                // p[6] holds the target column names in sheet column order, with tables separated
                // by ';' and columns by ','. A name written as (col) is hashed when the ishash
                // setting is "1". A name written as <col> is written as null when its cell is
                // empty.
                string strresult = p[6].Trim();
                string[] strarrupdate = new String[1];
                string[] strarrupdatedate = new String[0];
                if (strresult != string.Empty)
                {
                    //匹配关键字
                    string s = strresult.Replace(";", ",");
                    // strarrupdatedate is the flat list of every column name, markers included,
                    // indexed by sheet column position. The n-th sheet column feeds the n-th name,
                    // whichever table that name belongs to.
                    strarrupdatedate = s.Split(',');
                    if (strresult.IndexOf(";") >= 0)
                    {
                        // strarrupdate keeps one marker-free column list per table. It decides
                        // where one table's columns end and also serves as the insert column list.
                        strarrupdate = strresult.Replace("(", "").Replace(")", "").Replace("<", "").Replace(">", "").Split(';');
                    }
                    else
                    {
                        strresult = strresult.Replace("(", "").Replace(")", "").Replace("<", "").Replace(">", "");
                        strarrupdate[0] = strresult;
                    }
                }

                string[] overItem = new string[0];
                string[] overItemExcel = new string[0];
                // p[5] lists, per table and separated by ';', the 1-based positions of the columns
                // that identify an existing record. getkeyexcel resolves them for each table pass.
                string strkeyindex = p[5].Trim();

                if (p.Length > 9)
                {
                    string[] strovers = p[9].Split(',');
                }

                string sbcols = "";
                foreach (DataColumn dc in dttemp.Columns)
                {
                    sbcols += dc.ColumnName + ",";
                }
                // Sheet header names in column order. getkeyexcel maps key positions onto them, so
                // the key cells can be read from each row by header name.
                string[] keycolumns = sbcols.TrimEnd(',').Split(',');

                // A missing isautoaddfield setting counts as "1", so audit columns are added
                // unless the setting turns them off.
                string isaddfield = ConfigurationManager.AppSettings["isautoaddfield"];
                isaddfield = (isaddfield == null) ? "1" : isaddfield;
                string[] keyarr = new string[strarrupdate.Length];
                string ishash = ConfigurationManager.AppSettings["ishash"];
                //加载数据库中对应的列和列类型 
                int curlineno = 2;
                // Each sheet row becomes one value list per target table (kept in keyarr) and is
                // then written table by table.
                foreach (DataRow dr in dttemp.Rows)
                {
                    string insertstr = "";
                    int keyindex = 0;
                    int keyindexTemp = 0;
                    bool isnulldata = true;
                    // curMatch names the table whose cached schema getFieldType consults for a
                    // cell's type.
                    string curMatch = arrsempty[keyindexTemp];
                    foreach (DataColumn dc in dttemp.Columns)
                    {

                        // Every cell, empty or not, uses up the next name in strarrupdatedate.
                        // p[6] must therefore name at least as many columns as the sheet uses;
                        // otherwise the indexer throws and the whole import returns the error
                        // fragment.
                        string strv = dr[dc].ToString();
                        if (strv.Trim() != "")
                        {
                            isnulldata = false;
                        }
                        bool isKeyHash = false;
                        // Hashing applies only when ishash is "1" and the column name is wrapped
                        // in parentheses. The hash is quoted, and no type lookup is done for it.
                        if (strarrupdatedate.Length > 0 && ishash == "1")
                        {
                            string txtRe = @"\(\w+\)";
                            Match m = Regex.Match(strarrupdatedate[keyindex], txtRe, RegexOptions.IgnoreCase);
                            if (m.Success)
                            {
                                strv = "'" + shaimd5.getUTF8Hash(strv) + "',";
                                isKeyHash = true;
                            }
                        }
                        if (!isKeyHash)
                        {
                            string txtReNum = @"<\w+>";
                            Match m = Regex.Match(strarrupdatedate[keyindex], txtReNum, RegexOptions.IgnoreCase);
                            // A <col> column with an empty cell becomes SQL null. A <col> column
                            // with a value falls through to the type-based formatting below.
                            if (m.Success && strv.Trim() == "")
                            {
                                strv = "null,";
                            }
                            else
                            {
                                // Columns typed Int32 or Boolean in the schema cache are written
                                // unquoted, with an empty cell becoming null. Everything else is
                                // quoted, including unknown columns, which getFieldType reports as
                                // "string". Quotes and commas inside text are written as %27 and
                                // %2C, so the later splits on ',' keep each value whole.
                                string typestr = getFieldType(curMatch, strarrupdatedate[keyindex], reqContent);
                                //类型是int32或者bool数据库中即使是字符型的，最好也加上括号不然upate时会出错而且数据类型不匹配会出错
                                if (typestr.ToLower() == "int32" || typestr.ToLower() == "boolean")
                                {
                                    strv = strv.Trim() == "" ? "null," : strv + ",";
                                }
                                else
                                {
                                    strv = "'" + strv.Replace("'", "%27").Replace(",", "%2C") + "',";
                                }

                            }
                        }
                        // Segment switch: a column stays with the current table while its
                        // marker-free name occurs, as a substring, in that table's column list.
                        // The first column that does not closes the current table's values into
                        // keyarr and starts the next table's list. Example: p[6] "a,b;c" with
                        // numeric cells 1, 2, 3 ends the row with keyarr ["1,2", "3"].
                        if (strarrupdate[keyindexTemp].IndexOf(strarrupdatedate[keyindex].Replace("(", "").Replace(")", "").Replace("<", "").Replace(">", "")) >= 0)
                        {
                            insertstr += strv;
                        }
                        else
                        {
                            curMatch = arrsempty[keyindexTemp];
                            keyarr[keyindexTemp] = insertstr.Remove(insertstr.Length - 1);
                            //开始下一个字符串匹配
                            keyindexTemp += 1;
                            insertstr = strv;
                        }

                        keyindex += 1;
                    }
                    // A row whose cells are all blank is skipped entirely: it gets no write, no
                    // check and no change to curlineno.
                    if (!isnulldata)
                    {
                        // Closes the last table's value list by dropping its trailing comma.
                        keyarr[keyindexTemp] = insertstr.Remove(insertstr.Length - 1);

                        string strwhere = " 1=1 ";
                        string strwhereall = "";
                        //校验
                        if (p.Length > 12 && p[12] != "")
                        {

                            // p[12] holds comma-separated checks of the form "position=expected".
                            // Each check splits the last table's formatted values and compares one
                            // of them, so text values must be given with their quotes: "0='A'"
                            // reports the first column when its value is 'B'. Null values are not
                            // checked. A failed check only adds a message: the row is still
                            // written, but the reply becomes the message array instead of success.
                            string[] strrules = p[12].Split(',');
                            foreach (string s in strrules)
                            {
                                string[] strtemp = s.Split('=');

                                string[] strvals = insertstr.Split(',');
                                string[] strvalskey = strresult.Split(',');
                                int valindex = int.Parse(strtemp[0]);
                                if (strvals[valindex].ToString() != "null" && strvals[valindex].ToString() != strtemp[1])
                                {
                                    strbw.Append(strvalskey[valindex] + "对应记录" + strvals[valindex] + "不等于" + strtemp[1] + ";");

                                }
                            }

                        }

                        // One pass per target table, in the order of p[3] and p[6]. The first pass
                        // stores its where clause and table name in strwhereall and strtablename
                        // for the parent lookups of later tables.
                        for (int i = 0; i < strarrupdate.Length; i++)
                        {
                            strresult = strarrupdate[i];
                            insertstr = keyarr.Length > i ? keyarr[i] : "";
                            string arrsempty1 = arrsemptyexcel.Length > i ? arrsemptyexcel[i] : "";
                            //获得非空表的关键字做where
                            if (arrsempty1.Trim() != "" && strempty.Trim() != "")
                            {

                                // For an entry "column-parentcolumn", parentcolumn is read from
                                // the first table's record matched by strwhereall. Its value is
                                // prepended as column to this table's columns and values and
                                // becomes this table's where clause. Example: "orderid-id" with
                                // parent id 42 gives orderid=42, unquoted when id is Int32,
                                // Decimal, Numeric or Boolean. If no parent value is found, this
                                // table is skipped for the row. An entry without '-' makes
                                // Split(...)[1] throw.
                                string strkey = arrsempty1.Split('-')[1];
                                string strsqlexitdata = "select " + strkey + " from " + strtablename + " where " + strwhereall;
                                ehaisql.Sql = strsqlexitdata;
                                object objval = ehaisql.ExecuteScalar();

                                if (objval != null && objval.ToString() != "")
                                {
                                    //获得字段类型
                                    string typestr = getFieldType(strtablename, strkey, reqContent);
                                    string boundstr = (typestr.ToLower() == "int32" || typestr.ToLower() == "decimal" || typestr.ToLower() == "numeric" || typestr.ToLower() == "boolean") ? "" : "'";
                                    strwhere = arrsempty1.Split('-')[0] + "=" + boundstr + objval.ToString() + boundstr;
                                    strresult = arrsempty1.Split('-')[0] + "," + strresult;
                                    insertstr = boundstr + objval.ToString() + boundstr + "," + insertstr;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                strwhere = " 1=1 ";
                            }
                            // Picks this pass's table name; an empty name skips the pass.
                            strempty = arrsempty.Length > i ? arrsempty[i] : i == 0 ? strempty : "";
                            if (strempty.Trim() == "")
                            {
                                continue;
                            }
                            // With key positions in p[5], the row is matched against existing
                            // records. Without them, every row is inserted (the final else
                            // branch).
                            if (p[5].Trim() != string.Empty)
                            {
                                //获得关键字数组
                                getkeyexcel(strkeyindex, i, strarrupdatedate, keycolumns, ref overItem, ref overItemExcel);
                                string whereallstrkey = " ";
                                for (int j = 0; j < overItem.Length; j++)
                                {
                                    // Blank key cells are left out of the where clause. A row
                                    // whose key cells are all blank keeps the bare 1=1 (unless
                                    // p[13] adds text) and is neither inserted nor updated for
                                    // this table.
                                    if (dr[overItemExcel[j]].ToString() != String.Empty)
                                    {
                                        string strcon = "'" + dr[overItemExcel[j]].ToString().Trim() + "'";
                                        string[] strkeycol = overItem[j].Split(':');
                                        // Key type 1 leaves the cell unquoted, and type 2 wraps it
                                        // in CDate on the Access backend. Every other case keeps a
                                        // quoted string.
                                        if (overItem[j].IndexOf(":") >= 0)
                                        {
                                            int keytype = int.Parse(overItem[j].Split(':')[1]);
                                            if (keytype == 1)
                                            {
                                                strcon = dr[overItemExcel[j]].ToString().Trim();
                                            }
                                            else if (keytype == 2)
                                            {
                                                if (AlritiaSQL.datatype == "0")
                                                {
                                                    strcon = "CDate('" + dr[overItemExcel[j]].ToString().Trim() + "')";
                                                }

                                            }

                                        }

                                        whereallstrkey += " and " + overItem[j] + "=" + strcon;
                                    }
                                }
                                // The first table's where clause (its keys plus p[13]) is saved
                                // for later parent lookups. Later tables append their own keys to
                                // the where clause they already have.
                                if (i == 0)
                                {
                                    strwhere = " 1=1 " + whereallstrkey;
                                    if (p.Length > 13 && p[13] != "")
                                    {
                                        strwhere += " " + p[13];
                                    }
                                    strwhereall = strwhere;
                                    strtablename = strempty;
                                }
                                else
                                {
                                    strwhere += whereallstrkey;
                                    if (p.Length > 13 && p[13] != "")
                                    {
                                        strwhere += " " + p[13];
                                    }
                                }


                                // Only a real condition leads to a write, since a bare 1=1 would
                                // count or update every row of the table.
                                if (strwhere.Trim() != "1=1" && strwhere.Trim() != "")
                                {
                                    if (strresult.Trim() != string.Empty && isaddfield == "1")
                                    {
                                        // Audit columns are appended to both lists before the
                                        // existence check, so an update also sets altertime and
                                        // creator when the table has them.
                                        string[] temparr = addcreator(strempty, strresult, insertstr, out isexisttable, ehaisql, reqContent);
                                        strresult = temparr[0];
                                        insertstr = temparr[1];
                                    }
                                    //where
                                    strsql = "select count(*) from " + strempty + " where " + strwhere;
                                    ehaisql.Sql = strsql;
                                    object objcount = ehaisql.ExecuteScalar();

                                    // A count above zero means a record with these keys exists, so
                                    // the update path runs.
                                    if (objcount != null && objcount.ToString() != "" && objcount.ToString() != "0")//判断是否存在，delflag
                                    {
                                        //删除标记存在才删除，否则会执行全部语句去触发插入
                                        int delcount = -1;
                                        // When the table has a delflag column, matching rows whose
                                        // delflag is not 0 are physically removed first. delcount
                                        // and the update's row count then decide below whether a
                                        // fresh row is inserted.
                                        if (checkField(strempty, delflag, reqContent))
                                        {
                                            ehaisql.Sql = "delete from " + strempty + " where " + strwhere + " and delflag<>0;";
                                            delcount = ehaisql.ExecuteNonQuery();
                                        }
                                        string upstr = "";
                                        string[] strcolkeys = strresult.Split(',');
                                        string[] strvaskeys = insertstr.Split(',');

                                        int ret = -1;

                                        //先修改此条数据
                                        #region 先修改
                                        //不能直接用insetstr更新，因为问号情况有排除
                                        if (strcolkeys.Length == strvaskeys.Length)
                                        {
                                            // Pairs column j with value j to build the SET list.
                                            // This runs only when both lists split to the same
                                            // length, which the %2C encoding of text values keeps
                                            // true; otherwise nothing is updated and ret stays -1.
                                            for (int j = 0; j < strcolkeys.Length; j++)
                                            {
                                                upstr += strcolkeys[j] + "=" + strvaskeys[j] + ",";
                                            }
                                            // When the table has alteruser and audit fields are
                                            // enabled, the user name goes after the existing
                                            // trailing comma, which then acts as its separator.
                                            // Otherwise the trailing comma is removed.
                                            if (checkField(strempty, stralteruser, reqContent) && isaddfield == "1")
                                            {
                                                upstr += stralteruser + "='" + (uploadInfo.instance().Username != "" ? uploadInfo.instance().Username : "") + "'";
                                            }
                                            else
                                            {
                                                upstr = upstr.Remove(upstr.Length - 1);
                                            }
                                            strsql = "update " + strempty + " set " + upstr + " where " + strwhere;
                                            ehaisql.Sql = strsql;
                                            ret = ehaisql.ExecuteNonQuery();
                                            //出错的用户操作
                                            if (ehaisql.Error != "")
                                            {
                                                // Errors are recorded per sheet line with the driver
                                                // message URL-encoded, and Error is reset so the
                                                // next statement's failure can be told apart.
                                                strbwrong.Append("\"第" + curlineno + "行错误：" + HttpUtility.UrlEncode(ehaisql.Error) + "\",");
                                                ehaisql.Error = "";
                                            }
                                        }

                                        #endregion
                                        //执行插入操作
                                        #region

                                        if (delcount > 0 && ret < 1 && ehaisql.Error == "")
                                        {
                                            // Inserts only when the delflag delete removed rows
                                            // and the update then matched none, meaning the only
                                            // records with these keys were flagged ones; the row
                                            // is then re-created from the sheet. Without a column
                                            // list, the values must follow the table's column
                                            // order.
                                            if (strresult.Trim() == string.Empty)
                                            {
                                                strsql = "insert into " + strempty + " values(" + insertstr + ")";
                                            }
                                            else
                                            {
                                                strsql = "insert into " + strempty + "(" + strresult + ") values(" + insertstr + ")";
                                            }
                                            ehaisql.Sql = strsql;
                                            ehaisql.ExecuteNonQuery();
                                            //出错的用户操作,如果删除了这边不要操作了
                                            if (ehaisql.Error != "")
                                            {
                                                strbwrong.Append("\"第" + curlineno + "行错误：" + HttpUtility.UrlEncode(ehaisql.Error) + "\",");
                                                ehaisql.Error = "";
                                            }
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        //插入数据
                                        //判断策略库是否设有添加创建者等字段。

                                        if (strresult.Trim() == string.Empty)
                                        {
                                            // No existing record: the sheet values are inserted,
                                            // with the audit columns already added above.
                                            strsql = "insert into " + strempty + " values(" + insertstr + ")";
                                        }
                                        else
                                        {
                                            strsql = "insert into " + strempty + "(" + strresult + ") values(" + insertstr + ")";
                                        }
                                        ehaisql.Sql = strsql;
                                        ehaisql.ExecuteNonQuery();
                                        //出错的用户操作,如果删除了这边不要操作了
                                        if (ehaisql.Error != "")
                                        {
                                            strbwrong.Append("\"第" + curlineno + "行错误：" + HttpUtility.UrlEncode(ehaisql.Error) + "\",");
                                            ehaisql.Error = "";
                                        }
                                    }
                                    // Logs only the last statement built for this table pass.
                                    Ehailog.writeLog(p[1], strsql, "1");
                                    // Related-table lookups run for the first table only, when p
                                    // has a p[8]. handleElseTable then also reads p[9] and p[10],
                                    // so those slots must exist too.
                                    if (p.Length > 8 && i == 0 && strwhere.Trim() != "1=1")
                                    {
                                        handleElseTable(p, dr, strwhere, strempty, ehaisql);
                                    }

                                }
                            }
                            else//主键不存在的情况
                            {
                                // Without key positions every row is inserted; audit columns are
                                // added only when a column list is given.
                                if (strresult.Trim() == string.Empty)
                                {
                                    strsql = "insert into " + strempty + " values(" + insertstr + ")";
                                }
                                else
                                {
                                    if (isaddfield == "1")
                                    {
                                        string[] stradd = addcreator(strempty, strresult, insertstr, out isexisttable, ehaisql, reqContent);
                                        strsql = "insert into " + strempty + "(" + stradd[0] + ") values(" + stradd[1] + ")";
                                    }
                                    else
                                    {
                                        strsql = "insert into " + strempty + "(" + strresult + ") values(" + insertstr + ")";
                                    }

                                }
                                ehaisql.Sql = strsql;
                                ehaisql.ExecuteNonQuery();
                                //出错的用户操作,如果删除了这边不要操作了
                                if (ehaisql.Error != "")
                                {
                                    strbwrong.Append("\"第" + curlineno + "行错误：" + HttpUtility.UrlEncode(ehaisql.Error) + "\",");
                                    ehaisql.Error = "";
                                }
                            }
                            // Advanced once per table pass that reaches this point, not once per
                            // sheet row.
                            curlineno++;
                        }
                    }
                }

                dttemp.Clear();
                dttemp.Dispose();
                // Messages from the p[12] checks take precedence over database errors. Both come
                // back as arrays, and database errors appear under the key wrong.
                if (strbw.ToString() != "")
                {

                    return "[\"" + strbw.ToString().TrimEnd(';') + "\"]";
                }
                else if (strbwrong.ToString() != "")
                {
                    return "{\"wrong\":[" + strbwrong.ToString().TrimEnd(';') + "]}";
                }
                else
                {
                    return "\"success\"";
                }

            }
            catch (Exception e)
            {
                // The error fragment starts with an empty string and then an error property, so it
                // is not a JSON object on its own. The rule methods' catch blocks in this class
                // use the same shape.
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }

        }
        /// <summary>
        /// 执行与次表主键关联其他表 从属表更改
        /// </summary>
        /// <param name="p"></param>
        /// <param name="row"></param>
        /// <param name="strmast"></param>
        /// <param name="tablename"></param>
        /// <param name="acsSql"></param>
        private static void handleElseTable(string[] p, DataRow row, string strmast, string tablename, AlritiaSQL acsSql)
        {
            // There is nothing to update without a table name, or when the where clause would
            // match every row.
            if (tablename.Trim() == "" || strmast.Trim() == "1=1")
            {
                return;
            }
            string strsql = "";
            // p[7] lists related tables separated by ','. p[8], p[9], p[10] and p[11] give, per
            // table and separated by ';', four things: the 1-based sheet column holding the lookup
            // value, the lookup column (optionally :1 numeric or :2 date), the columns to read,
            // and the main-table columns to write. p[11] defaults to p[10] when both sides use the
            // same names.
            string[] tablenames = p[7].Split(',');
            string[] cfgExcels = p[8].Split(';');
            string[] cfgTables = p[9].Split(';');
            string[] cfgTableCols = p[10].Split(';');
            string[] cfgTableColsExcels = (p.Length > 11) ? p[11].Split(';') : p[10].Split(';');
            string strmasterWhere = " 1=1 ";
            for (int i = 0; i < tablenames.Length; i++)
            {
                string strtbm = tablenames[i];
                if (strtbm.Trim() != "")
                {
                    strmasterWhere = " 1=1 ";
                    // Converts the 1-based sheet column number to a DataRow index; for example,
                    // p[8] "3" reads row[2].
                    int keyindex = int.Parse(cfgExcels[i]) - 1;
                    string strcon = "'" + row[keyindex].ToString().Trim() + "'";
                    string wherecol = cfgTables[i];
                    if (wherecol.IndexOf(":") >= 0)
                    {
                        // Type 1 drops the quotes, and type 2 wraps the value in CDate on the
                        // Access backend. Other types and backends keep a quoted string.
                        string[] typearr = wherecol.Split(':');
                        wherecol = typearr[0];
                        int keytype = int.Parse(typearr[1]);
                        if (keytype == 1)
                        {
                            strcon = row[keyindex].ToString().Trim();
                        }
                        else if (keytype == 2)
                        {
                            if (AlritiaSQL.datatype == "0")
                            {
                                strcon = "CDate('" + row[keyindex].ToString().Trim() + "')";
                            }
                        }

                    }

                    strmasterWhere += " and " + wherecol + "=" + strcon;
                    strsql = "select " + cfgTableCols[i] + " from " + strtbm + " where " + strmasterWhere;
                    // Runs on a new AlritiaSQL built from the SQL text alone, which replaces the
                    // acsSql argument for the rest of this call.
                    acsSql = new AlritiaSQL(strsql);
                    IDataReader reader = acsSql.ExecuteReader();
                    // Only the first related row is used; no match leaves the main table
                    // unchanged.
                    if (reader != null && reader.Read())
                    {
                        string[] stabcv = cfgTableCols[i].Split(',');
                        string[] stabev = cfgTableColsExcels[i].Split(',');

                        string upstr = "";
                        for (int j = 0; j < stabcv.Length; j++)
                        {
                            // Quoting follows the .NET type that the reader's schema table reports
                            // for column j: Int32 and Boolean are written bare, everything else
                            // quoted. Example: p[10] "id,name" reading 7 and x, with p[11]
                            // "deptid,deptname", gives deptid=7,deptname='x'.
                            string typestr = ((Type)(reader.GetSchemaTable().Rows[j]["DataType"])).Name;
                            string boundstr = (typestr.ToLower() == "int32" || typestr.ToLower() == "boolean") ? "" : "'";
                            upstr += stabev[j] + "=" + boundstr + reader[j].ToString() + boundstr + ",";
                        }
                        reader.Close();
                        // Updates the main-table rows matched by strmast, the same where clause
                        // the import used for that row.
                        strsql = "update " + tablename + " set " + upstr.Trim(',') + " where " + strmast;
                        acsSql = new AlritiaSQL(strsql);
                        acsSql.ExecuteNonQuery();

                    }

                }

            }

        }
        /// <summary>
        /// 得到此键在excel中的位置 与英文名称
        /// </summary>
        /// <param name="strkeyindex5"></param>
        /// <param name="k5"></param>
        /// <param name="arrcols"></param>
        /// <param name="arrexcelnames"></param>
        /// <param name="arrkey"></param>
        /// <param name="arrkeyexcel"></param>
        private static void getkeyexcel(string strkeyindex5, int k5, string[] arrcols, string[] arrexcelnames, ref string[] arrkey, ref string[] arrkeyexcel)
        {
            // strkeyindex5 is p[5]: per-table groups separated by ';', each a comma list of
            // 1-based column positions with an optional :type. k5 selects the group for the
            // current table; a missing group makes the indexer throw.
            if (strkeyindex5 != string.Empty)
            {
                string[] strkeyindexs = strkeyindex5.Split(';');

                string stkey = strkeyindexs[k5];
                // An empty group means the table has no key columns. Only arrkey is reset, but the
                // caller loops over arrkey's length, so arrkeyexcel's old content is never read.
                if (string.IsNullOrEmpty(stkey))
                {
                    //p1 p2没有等于的操作方式
                    arrkey = new string[0];
                    return;
                }
                string[] keys = stkey.Split(',');
                string strkeyname = "";
                string strarrexcelname = "";
                for (int m = 0; m < keys.Length; m++)
                {
                    int keyindex = 0;
                    string keytypestr = "";
                    //是否有转换类型
                    if (keys[m].IndexOf(":") >= 0)
                    {
                        // The type suffix is carried into the key name; for example, "5:1" gives
                        // the fifth column name followed by ":1".
                        keyindex = int.Parse(keys[m].Split(':')[0]);
                        keytypestr += ":" + keys[m].Split(':')[1];
                    }
                    else
                    {
                        keyindex = int.Parse(keys[m]);
                    }

                    // Positions beyond the column list are dropped silently. Position 0 yields
                    // index -1 and throws.
                    if (arrcols.Length >= keyindex)
                    {
                        // arrcols is the flat name list from p[6] and arrexcelnames is the list of
                        // sheet headers, both in column order. Example: group "1,3:2" gives arrkey
                        // [name1, name3:2] and arrkeyexcel [header1, header3].
                        strkeyname += arrcols[keyindex - 1] + keytypestr + ",";
                        strarrexcelname += arrexcelnames[keyindex - 1] + ",";
                    }
                }

                arrkey = strkeyname.Trim(',').Split(',');
                arrkeyexcel = strarrexcelname.Trim(',').Split(',');
            }

        }

        #endregion
        /// <summary>
        /// 获得字段类型
        /// </summary>
        /// <returns></returns>
        private static string getFieldType(string tablename, string field, Hashtable reqContent)
        {
            // Schema types are loaded once per table name through AlritiaSQL.getFieldType and kept
            // in hssystemField for the life of the process, so later schema changes go unseen
            // until a restart. The cache is keyed by the exact table string, so "[t]" and "t" are
            // cached separately.
            if (!hssystemField.ContainsKey(tablename))
            {
                AlritiaSQL ehaisql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                Hashtable hstemp = ehaisql.getFieldType(tablename);
                // Checked again because another request may have added the table while the schema
                // query ran, and Dictionary.Add throws on a duplicate key.
                if (!hssystemField.ContainsKey(tablename))
                {
                    hssystemField.Add(tablename, hstemp);
                }
            }
            Hashtable hsfield = hssystemField[tablename] as Hashtable;
            // The lookup lower-cases the field name, so it finds only keys stored in lower case.
            // Unknown fields report "string", which makes callers quote the value.
            if (hsfield.ContainsKey(field.ToLower()))
            {
                return hsfield[field.ToLower()].ToString();
            }
            else
            {
                //没有类型的返回string类型处理

                return "string";
            }

        }


        /// <summary>
        /// SQL执行结果转Excel
        /// </summary>
        /// <param name="p"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        public static string SqlToExcel(string[] p, Hashtable reqContent)
        {
            try
            {
                // Slots: p[2] output folder under ProjectPath, p[3] table or from clause, p[4]
                // select list, p[5] where clause, p[6] sheet name, p[7] header names (empty means
                // use p[4]). The first four must be non-empty, so an export always has a where
                // clause, and p[6] and p[7] must exist; otherwise the catch returns the error
                // fragment.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[4].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[5].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                AlritiaSQL ehaisql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);

                // Bracket-quoted names are stripped for backend types 2, 3 and 5, which the select
                // builders below treat as MySQL, Oracle and PostgreSQL.
                if (ehaisql.CurDatatype == "2" || ehaisql.CurDatatype == "3" || ehaisql.CurDatatype == "5")
                {
                    //mysql处理
                    p[3] = p[3].Replace("[", "").Replace("]", "");
                    p[4] = p[4].Replace("[", "").Replace("]", "");
                }

                //转换日期格式
                if (p[3].Trim() != string.Empty)
                {
                    // The table or from clause goes through Global.convertfielddate with this
                    // connection.
                    p[3] = Global.convertfielddate(p[3], ehaisql);
                }
                //解决%25' like转换%问题
                if (p[5].Trim() != string.Empty && p[5].IndexOf("%25") > 0)
                {
                    // Encoded like patterns in the where clause are rewritten with ESCAPE clauses;
                    // the check requires %25 to appear after the first character.
                    p[5] = Rule.Replacelike(p[5]);
                }
                string strsql = "";
                string[] topTableArr = new string[0];
                string[] tableArr = new string[0];
                string[] condition = new string[0];
                string[] orderby = new string[0];
                string[] excelIndex = new string[0];
                //多个表的时候用;
                if (p[4].IndexOf(";") >= 0)
                {
                    // A ';' in the select list switches to several sheets. Every slot from p[3] to
                    // p[7] is then split on ';' and the i-th parts build sheet i, so each slot
                    // needs as many parts as p[4] has.
                    tableArr = p[3].Split(';');
                    topTableArr = p[4].Split(';');
                    condition = p[5].Split(';');
                    orderby = p[6].Split(';');
                    excelIndex = p[7].Split(';');
                }
                else
                {
                    tableArr = new string[] { p[3] };
                    topTableArr = new string[] { p[4] };
                    condition = new string[] { p[5] };
                    orderby = new string[] { p[6] };
                    excelIndex = new string[] { p[7] };

                }
                DateTime vDate = DateTime.Now;
                Random randA = new Random();
                // The file name joins the time to the second, the current millisecond and a random
                // number from 0 to 999, in the shape yyyyMMddHHmmss_<ms><rand>.xls.
                int randnum = randA.Next(0, 1000);

                string filename = vDate.ToString("yyyyMMddHHmmss") + "_" + DateTime.Now.Millisecond.ToString() + randnum + ".xls";
                if (!System.IO.Directory.Exists(ProjectPath + p[2]))
                {
                    System.IO.Directory.CreateDirectory(ProjectPath + p[2]);
                }
                ExcelEngine excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;
                // Excel2003Legacy writes the binary .xls format, which matches the .xls extension
                // chosen above.
                application.DefaultVersion = Syncfusion.XlsIO.ExcelVersion.Excel2003Legacy;
                IWorkbook workbook = application.Workbooks.Create(1);
                IWorksheet sheet = workbook.Worksheets[0];
                for (int i = 0; i < tableArr.Length; i++)
                {
                    if (i > 0)
                    {
                        sheet = workbook.Worksheets.Create();
                    }
                    // p[6], held in orderby, supplies the sheet name rather than a sort order; the
                    // SQL has no order by.
                    sheet.Name = orderby[i];
                    // Each sheet gets "select <p[4] part> from <p[3] part>", plus "where <p[5]
                    // part>" when that part is non-empty, and the statement is logged under p[1].
                    strsql = "select " + topTableArr[i] + " from " + tableArr[i];
                    if (condition[i].Trim() != string.Empty)
                    {
                        strsql += " where " + condition[i];
                    }
                    ehaisql.Sql = strsql;
                    Ehailog.writeLog(p[1], strsql, "1");
                    DataSet ds = ehaisql.getDataSet();
                    DataTable dt = ds.Tables[0];
                    string[] excelarr;
                    // Header names come from p[7], or from the select list when p[7] is empty.
                    // There must be at least as many names as result columns and they must be
                    // distinct, or renaming the DataColumn throws.
                    if (excelIndex[i].Trim() == string.Empty)
                    {
                        excelarr = topTableArr[i].Split(',');

                    }
                    else
                    {
                        excelarr = excelIndex[i].Split(',');

                    }
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        dt.Columns[j].ColumnName = excelarr[j];
                    }
                    // Writes the table with a header row, starting at row 1, column 1.
                    sheet.ImportDataTable(dt, true, 1, 1, -1, -1);
                }
                workbook.SaveAs(ProjectPath + p[2] + "\\" + filename);
                workbook.Close();
                excelEngine.Dispose();

                // Returns the path relative to ProjectPath, with the file name URL-encoded, inside
                // a one-element array.
                return "[\"" + p[2] + "/" + HttpUtility.UrlEncode(filename) + "\"]";

            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }
        /// <summary>
        /// Excel转成Json
        /// </summary>
        /// <returns></returns>
        public static string ExcelRead(string[] p)
        {
            IDataReader reader = null;
            try
            {
                // p[2] is a workbook path under ProjectPath. p[3] is the sheet as an OLE DB table
                // name, defaulting to Sheet1$; the trailing $ is how the Jet driver addresses a
                // whole sheet. p[4] is the first sheet row to return.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                string strpath = ProjectPath + p[2];
                string strsheet = p[3].Trim() == String.Empty ? "Sheet1$" : p[3].Trim();
                int skipNum = p[4].Trim() == String.Empty ? 0 : int.Parse(p[4]);
                string strres = "[";
                // The Jet 4.0 provider with Excel 8.0 reads the .xls format and treats the first
                // row as headers by default, so the reader's first record is sheet row 2.
                string strCon = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strpath + ";extended Properties=Excel 8.0;";
                OleDbConnection conn = new OleDbConnection(strCon);
                conn.Open();
                string str = "select * from [" + strsheet + "]";
                OleDbCommand odc = new OleDbCommand(str, conn);
                // CloseConnection ties the connection to the reader: closing the reader also
                // closes conn.
                reader = odc.ExecuteReader(CommandBehavior.CloseConnection);
                int num = 0;
                if (reader != null)
                {

                    while (reader.Read())
                    {
                        // num counts records from 0, and record num sits on sheet row num + 2, so
                        // the test keeps rows from sheet row skipNum onward. Example: skipNum 5
                        // keeps num 3 and later (sheet rows 5, 6, ...), while 0, 1 or 2 keep
                        // everything.
                        if (num > skipNum - 3)
                        {
                            strres += "[";
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string strcon = reader[i].ToString();
                                if (strcon != "null" || strcon != "")
                                {
                                    // Values are URL-encoded, and the + that UrlEncode produces
                                    // for a space becomes %20, so a client decoding with
                                    // decodeURIComponent gets the spaces back.
                                    strres += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(strcon), "\\+", "%20") + "\"";
                                }
                                else
                                {
                                    strres += "\"" + strcon + "\"";
                                }
                                if (i != reader.FieldCount - 1)
                                {
                                    strres += ",";
                                }
                            }
                            strres += "],";
                        }
                        num++;
                    }
                }
                else
                {
                    strres += "[]";
                }
                // Drops the comma after the last row. With no rows there is no comma, so the
                // result is [].
                if (strres.LastIndexOf(",") != -1)
                {
                    strres = strres.Remove(strres.LastIndexOf(","));
                }
                if (reader != null)
                {
                    reader.Close();
                }
                strres += "]";
                return strres;

            }
            catch (Exception e)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }


        #region "sql or store procedure" 
        //A、查询
        /// <summary>
        /// 查询处理处理
        /// </summary>
        /// <param name="p"></param>
        /// <param name="language"></param>
        /// <param name="acsSql"></param>
        /// <param name="isTrans">是不是事务</param>
        /// <returns></returns>
        public static string SelectRule(string[] p, string language, AlritiaSQL acsSql, bool isTrans, Hashtable reqContent)
        {
            IDataReader reader = null;
            // Outside a transaction the caller may pass null, and a connection is then built from
            // reqContent's constring, datatype and spath.
            if (acsSql == null)
            {
                acsSql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
            }

            try
            {
                string resultstr = "[";
                string sqlstr = string.Empty;
                // p layout shared with the select builders: p[2] from clause, p[3] key column for
                // paging, p[4] select list, p[5] group by, p[6] having, p[7] order by, p[8] "1"
                // for the language filter, p[9] and p[10] where text. p[11] and p[12] give the
                // rows to skip and take, or p[13] and p[14] when p[11] contains #. p[2] and p[3]
                // are required.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[4].Trim() != string.Empty)
                {
                    p[4] = Global.convertfielddate(p[4], acsSql);
                }
                // CurDatatype picks the dialect: 3 uses Oracle ROWNUM paging, 2 the MySQL limit, 4
                // the SQLite limit and 5 the PostgreSQL limit and offset. Any other type, Access
                // included, uses selectSql's top and not in form.
                if (acsSql.CurDatatype == "3")
                {
                    //Oracle分页查询
                    sqlstr = Rule.selectOracleSql(p, language);
                }
                else if (acsSql.CurDatatype == "2")
                {
                    //Mysql分页查询
                    sqlstr = Rule.selectMySql(p, language);
                }
                else if (acsSql.CurDatatype == "4")
                {
                    sqlstr = Rule.selectSqlite(p, language);
                }
                else if (acsSql.CurDatatype == "5")
                {
                    sqlstr = Rule.selectPostgreSQL(p, language);
                }
                else
                {
                    sqlstr = Rule.selectSql(p, language, acsSql);
                }
                Ehailog.writeLog(p[1], sqlstr, "1");
                // Inside TransCommit the statement runs on the transaction's command, so it sees
                // uncommitted writes from earlier steps.
                if (isTrans && acsSql != null)
                {
                    acsSql.TranCommand.CommandText = sqlstr;
                    reader = acsSql.TranCommand.ExecuteReader();
                }
                else
                {
                    acsSql.Sql = sqlstr;
                    reader = acsSql.ExecuteReader();
                }


                int recordcount = 0;
                if (reader != null)
                {

                    while (reader.Read())
                    {

                        resultstr += "[";
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // GetReaderValue turns each value into text; a database null becomes
                            // an empty string.
                            string strcon = Rule.GetReaderValue(reader, i, acsSql);
                            if (strcon != "null" || strcon != "")
                            {
                                // Every cell becomes a quoted, URL-encoded string with %20 for
                                // spaces. The result is an array of row arrays without column
                                // names.
                                resultstr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(strcon), "\\+", "%20") + "\"";
                            }
                            else
                            {
                                resultstr += "\"" + strcon + "\"";
                            }
                            if (i != reader.FieldCount - 1)
                            {
                                resultstr += ",";
                            }
                        }


                        resultstr += "],";
                        recordcount++;

                    }
                }
                else
                {
                    // A null reader means the query failed: the driver error and the SQL are
                    // logged, and the reply is [[]].
                    Ehailog.writeLog(p[1], acsSql.Error + sqlstr, "Error");
                    resultstr += "[]";
                }
                // Removes the comma after the last row.
                resultstr = resultstr.TrimEnd(',');
                if (reader != null)
                {
                    reader.Close();
                }
                resultstr += "]";
                return resultstr;

            }
            catch (Exception e)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
            finally
            {
                // Repeats the close so the reader is released on every path, including the error
                // return.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }
        /// <summary>
        /// Builds the statement for Access and any backend type without its own builder, using the
        /// top / not in form. es supplies the backend type.
        /// </summary>
        private static string selectSql(string[] p, string language, AlritiaSQL es)
        {

            string strsql = "";
            //初始化数字参数
            int paramNum = 0;
            int paramTwo = 0;
            // A # in p[11] moves the paging numbers to p[13] and p[14]. Empty slots count as 0,
            // and non-numeric ones make Convert.ToInt32 throw FormatException, which the caller's
            // try catches.
            if (p.Length > 11 && p[11].IndexOf("#") >= 0)
            {
                paramNum = p.Length > 13 ? (p[13].Trim() == string.Empty ? 0 : Convert.ToInt32(p[13])) : 0;
                paramTwo = p.Length > 14 ? (p[14].Trim() == string.Empty ? 0 : Convert.ToInt32(p[14])) : 0;
            }
            else
            {
                paramNum = p.Length > 11 ? (p[11].Trim() == string.Empty ? 0 : Convert.ToInt32(p[11])) : 0;
                paramTwo = p.Length > 12 ? (p[12].Trim() == string.Empty ? 0 : Convert.ToInt32(p[12])) : 0;
            }
            //合并条件
            string wherestr = convertdate(p[9]) + convertdate(p[10]);
            // The two where parts are date-converted for Access and joined with no separator
            // between them.
            if (es.CurDatatype == "0")
            {
                if (wherestr.IndexOf("substring") >= 0)
                {
                    // Access calls the function mid. The IndexOf test is case-sensitive, but the
                    // replacement ignores case, so once a lower-case "substring" appears, every
                    // spelling of it is replaced.
                    wherestr = Regex.Replace(wherestr, "substring", "mid", RegexOptions.IgnoreCase);

                }

            }
            else
            {
                //大小写问题
                if (wherestr.IndexOf("mid(") >= 0)
                {
                    // Other backends turn any mid( back into substring(.
                    wherestr = Regex.Replace(wherestr, "mid\\(", "substring(", RegexOptions.IgnoreCase);
                }

            }
            //解决语音播放反斜杠问题
            wherestr = wherestr.Replace("\\", "");
            //解决动态传值安全问题,已加入mysql处理
            if (wherestr.IndexOf("%25") > 0)
            {
                //如何不是字符串。不要替换

                wherestr = Rule.Replacelike(wherestr);
            }
            else
            {
                // Without an encoded like pattern, the five escapes that Urldehtml knows are
                // decoded instead. The two branches are exclusive: when a %25 pattern is present,
                // Replacelike rewrites only the like text, and escapes elsewhere stay as they are.
                wherestr = Rule.Urldehtml(wherestr);
            }

            string sqlwhere = (wherestr.Trim() != String.Empty ? wherestr.Trim() : "") + " ";


            // The language filter uses bracket quoting, so the from clause must include a table
            // named language that has a name column.
            sqlwhere += (p[8].Trim() == "1" ? " and [language].[name]='" + language + "'" : "") + " ";

            // group by, having and order by are added only when their slots are non-empty, and
            // this same tail is repeated inside the paging subquery.
            string groupOrderSql = (p[5].Trim() == String.Empty ? "" : "group by " + p[5]) + " " + (p[6].Trim() == String.Empty ? "" : "having " + p[6]) + " " + (p[7].Trim() == String.Empty ? "" : "order by " + p[7]);

            bool likensql = sqlwhere.Trim() != String.Empty;

            // Paging by exclusion. With skip 20 and take 10 on table news and key id, the
            // statement is select top 10 * from news where (id not in ( select top 20 id from news
            // where ... order by ...)) and ..., which returns rows 21 to 30 of the ordering. With
            // skip 0, only top limits the rows. With take 0, top is left out, so all rows after
            // the skipped ones come back.
            strsql = "select " + (paramTwo > 0 ? "top " + paramTwo.ToString() : "") + " " + (p[4].Trim() == String.Empty ? "*" : p[4]) + " from " + p[2].Trim() + (paramNum <= 0 && likensql == false ? " " : " where ") + (paramNum <= 0 ? "" : "(" + p[3] + " not in ( select top " + paramNum.ToString() + " " + p[3] + " from " + p[2].Trim() + (likensql == true ? " where " + sqlwhere : "") + " " + groupOrderSql + ")) " + (likensql == true ? "and " : " ")) + " " + sqlwhere + " " + groupOrderSql;
            return strsql;

        }
        /// <summary>
        /// MySQL builder: strips brackets, renames functions MySQL spells differently and pages
        /// with limit.
        /// </summary>
        private static string selectMySql(string[] p, string language)
        {
            //初始化数字参数
            int paramNum = 0;
            int paramTwo = 0;
            if (p.Length > 11 && p[11].IndexOf("#") >= 0)
            {
                paramNum = p.Length > 13 ? (p[13].Trim() == string.Empty ? 0 : Convert.ToInt32(p[13])) : 0;
                paramTwo = p.Length > 14 ? (p[14].Trim() == string.Empty ? 0 : Convert.ToInt32(p[14])) : 0;
            }
            else
            {
                paramNum = p.Length > 11 ? (p[11].Trim() == string.Empty ? 0 : Convert.ToInt32(p[11])) : 0;
                paramTwo = p.Length > 12 ? (p[12].Trim() == string.Empty ? 0 : Convert.ToInt32(p[12])) : 0;
            }
            //Mysql支持中括号[] 去掉
            //这种方式不好，因为where条件有可能会有[]这种字符
            p[2] = p[2].Replace("[", "").Replace("]", "");
            // Brackets are removed from every slot except p[6] (having) and p[8]. p is changed in
            // place, so a caller that builds a second query from the same array, as SelectRuleGrid
            // does, sees the stripped values.
            p[3] = p[3].Replace("[", "").Replace("]", "");
            p[4] = p[4].Replace("[", "").Replace("]", "");
            p[5] = p[5].Replace("[", "").Replace("]", "");
            p[7] = p[7].Replace("[", "").Replace("]", "");
            p[9] = p[9].Replace("[", "").Replace("]", "");
            p[10] = p[10].Replace("[", "").Replace("]", "");

            string strsql = string.Empty;
            //合并条件
            string wherestr = p[9] + p[10];
            //len替换成length
            if (wherestr.IndexOf("len(") >= 0)
            {
                // MySQL calls the length function length; Patindex( is renamed to INSTR( just
                // below.
                wherestr = Regex.Replace(wherestr, "len\\(", "length(", RegexOptions.IgnoreCase);
            }
            if (wherestr.IndexOf("Patindex(") >= 0)
            {
                wherestr = Regex.Replace(wherestr, "Patindex\\(", "INSTR(", RegexOptions.IgnoreCase);
            }
            //解决语音播放反斜杠问题
            wherestr = wherestr.Replace("\\", "");
            //解决动态传值安全问题,已加入mysql处理
            if (wherestr.IndexOf("%25") > 0)
            {
                //如何不是字符串。不要替换
                wherestr = Rule.Replacelike(wherestr);
            }
            else
            {
                wherestr = Rule.Urldehtml(wherestr);
            }
            string sqlwhere = (wherestr.Trim() != String.Empty ? wherestr.Trim() : "") + " ";


            // Unlike selectSql, the language filter here is unbracketed: language.name.
            sqlwhere += (p[8].Trim() == "1" ? " and language.name='" + language + "'" : "") + " ";

            string groupOrderSql = (p[5].Trim() == String.Empty ? "" : "group by " + p[5]) + " " + (p[6].Trim() == String.Empty ? "" : "having " + p[6]) + " " + (p[7].Trim() == String.Empty ? "" : "order by " + p[7]);

            bool likensql = sqlwhere.Trim() != String.Empty;

            // MySQL paging adds limit skip,take only when take is positive; skip 20 and take 10
            // give limit 20,10, rows 21 to 30. A skip with take 0 is ignored.
            strsql = "select " + (p[4].Trim() == String.Empty ? "*" : p[4]) + " from " + p[2].Trim() + (likensql == false ? " " : " where ") + sqlwhere + " " + groupOrderSql + (paramTwo <= 0 ? "" : " limit " + paramNum + "," + paramTwo);


            return strsql;
        }
        /// <summary>
        /// Oracle builder, also called directly by SelectRuleGrid: strips brackets, renames
        /// functions and pages with ROWNUM.
        /// </summary>
        public static string selectOracleSql(string[] p, string language)
        {

            string strsql = "";
            //初始化数字参数
            int paramNum = 0;
            int paramTwo = 0;
            if (p.Length > 11 && p[11].IndexOf("#") >= 0)
            {
                paramNum = p.Length > 13 ? (p[13].Trim() == string.Empty ? 0 : Convert.ToInt32(p[13])) : 0;
                paramTwo = p.Length > 14 ? (p[14].Trim() == string.Empty ? 0 : Convert.ToInt32(p[14])) : 0;
            }
            else
            {
                paramNum = p.Length > 11 ? (p[11].Trim() == string.Empty ? 0 : Convert.ToInt32(p[11])) : 0;
                paramTwo = p.Length > 12 ? (p[12].Trim() == string.Empty ? 0 : Convert.ToInt32(p[12])) : 0;
            }
            //Mysql支持中括号[] 去掉
            //这种方式不好，因为where条件有可能会有[]这种字符
            p[2] = p[2].Replace("[", "").Replace("]", "");
            // Same in-place bracket stripping as selectMySql, since Oracle quotes identifiers with
            // double quotes, not brackets.
            p[3] = p[3].Replace("[", "").Replace("]", "");
            p[4] = p[4].Replace("[", "").Replace("]", "");
            p[5] = p[5].Replace("[", "").Replace("]", "");
            p[7] = p[7].Replace("[", "").Replace("]", "");
            p[9] = p[9].Replace("[", "").Replace("]", "");
            p[10] = p[10].Replace("[", "").Replace("]", "");
            //合并条件
            string wherestr = p[9] + p[10];
            ///oracle substring===>substr(alter,5,2)
            if (wherestr.IndexOf("substring(") >= 0)
            {
                // Oracle's functions are substr and LENGTH. When both substring( and mid( appear,
                // only substring( is rewritten.
                wherestr = Regex.Replace(wherestr, "substring\\(", "substr(", RegexOptions.IgnoreCase);
            }
            else if (wherestr.IndexOf("mid(") >= 0)
            {
                wherestr = Regex.Replace(wherestr, "mid\\(", "substr(", RegexOptions.IgnoreCase);
            }
            ////oracle len ==> LENGTH
            if (wherestr.IndexOf("len(") >= 0)
            {
                wherestr = Regex.Replace(wherestr, "len\\(", "LENGTH(", RegexOptions.IgnoreCase);
            }
            // The select list is rewritten too, so substring calls in the projected columns also
            // run.
            if (p[4].IndexOf("substring(") >= 0)
            {
                p[4] = Regex.Replace(p[4], "substring\\(", "substr(", RegexOptions.IgnoreCase);
            }
            //解决语音播放反斜杠问题
            wherestr = wherestr.Replace("\\", "");
            //解决动态传值安全问题,已加入mysql处理
            if (wherestr.IndexOf("%25") > 0)
            {
                //如何不是字符串。不要替换
                wherestr = Rule.Replacelike(wherestr);
            }
            else
            {
                wherestr = Rule.Urldehtml(wherestr);
            }
            string sqlwhere = (wherestr.Trim() != String.Empty ? wherestr.Trim() : "") + " ";


            sqlwhere += (p[8].Trim() == "1" ? " and language.name='" + language + "'" : "") + " ";

            string groupOrderSql = (p[5].Trim() == String.Empty ? "" : "group by " + p[5]) + " " + (p[6].Trim() == String.Empty ? "" : "having " + p[6]) + " " + (p[7].Trim() == String.Empty ? "" : "order by " + p[7]);

            bool likensql = sqlwhere.Trim() != String.Empty;

            string strselect = p[4].Trim() == String.Empty ? "*" : p[4].Trim();
            // Without take, the where clause stays plain. With take, rownum <= skip + take caps
            // the rows before the outer filter.
            if (paramTwo == 0)
            {
                strsql = (likensql == true ? " where " + sqlwhere : "") + groupOrderSql;
            }
            else
            {
                strsql = " where rownum <= " + (paramNum + paramTwo).ToString() + (likensql == true ? " and " + sqlwhere : "") + groupOrderSql;
            }

            // Without skip, the query is used directly. With skip, an inner query numbers the rows
            // and the outer one keeps numbers above skip. Example: skip 20 and take 10 give select
            // * from (select news.*,ROWNUM ROWNUMBER from news where rownum <= 30 ...) tttt where
            // tttt.ROWNUMBER > 20, rows 21 to 30, with ROWNUMBER as an extra last column.
            if (paramNum == 0)
            {


                strsql = "select " + strselect + " from " + p[2].Trim() + strsql;
            }
            else
            {
                // Oracle does not allow a bare * next to another select item, hence table.* when
                // the select list is empty.
                strsql = "select " + (strselect == "*" ? p[2].Trim() + ".*" : strselect) + ",ROWNUM ROWNUMBER from " + p[2].Trim() + strsql;
                strsql = "select * from (" + strsql + ") tttt where tttt.ROWNUMBER > " + paramNum.ToString();
            }

            return strsql;
        }

        /// <summary>
        /// SQLite builder: keeps brackets, renames functions, trims midnight times and pages with
        /// limit.
        /// </summary>
        private static string selectSqlite(string[] p, string language)
        {
            //初始化数字参数
            int paramNum = 0;
            int paramTwo = 0;
            if (p.Length > 11 && p[11].IndexOf("#") >= 0)
            {
                paramNum = p.Length > 13 ? (p[13].Trim() == string.Empty ? 0 : Convert.ToInt32(p[13])) : 0;
                paramTwo = p.Length > 14 ? (p[14].Trim() == string.Empty ? 0 : Convert.ToInt32(p[14])) : 0;
            }
            else
            {
                paramNum = p.Length > 11 ? (p[11].Trim() == string.Empty ? 0 : Convert.ToInt32(p[11])) : 0;
                paramTwo = p.Length > 12 ? (p[12].Trim() == string.Empty ? 0 : Convert.ToInt32(p[12])) : 0;
            }

            // SQLite accepts [bracketed] identifiers, so nothing is stripped here, unlike the
            // MySQL and Oracle builders.
            string strsql = string.Empty;
            //合并条件
            string wherestr = p[9] + p[10];
            //len替换成length
            if (wherestr.IndexOf("len(") >= 0)
            {
                wherestr = Regex.Replace(wherestr, "len\\(", "length(", RegexOptions.IgnoreCase);
            }
            if (wherestr.IndexOf("substring(") >= 0)
            {
                wherestr = Regex.Replace(wherestr, "substring\\(", "substr(", RegexOptions.IgnoreCase);
            }
            // substring( becomes substr( in the from clause and the select list as well as in the
            // where text.
            if (p[2].IndexOf("substring(") >= 0)
            {
                p[2] = Regex.Replace(p[2], "substring\\(", "substr(", RegexOptions.IgnoreCase);
            }
            if (p[4].IndexOf("substring(") >= 0)
            {
                p[4] = Regex.Replace(p[4], "substring\\(", "substr(", RegexOptions.IgnoreCase);
            }
            if (wherestr.IndexOf("Patindex(") >= 0)
            {
                // Patindex( is renamed to SQLite's like() function.
                wherestr = Regex.Replace(wherestr, "Patindex\\(", "like(", RegexOptions.IgnoreCase);
            }
            //解决语音播放反斜杠问题
            wherestr = wherestr.Replace("\\", "");
            //解决动态传值安全问题,已加入mysql处理
            if (wherestr.IndexOf("%25") > 0)
            {
                //如何不是字符串。不要替换
                wherestr = Rule.Replacelike(wherestr);
            }
            else
            {
                wherestr = Rule.Urldehtml(wherestr);
            }
            //转换日期格式
            wherestr = wherestr.Replace(" 00:00:00", "").Replace(" 0:00:00", "");
            // By this point, midnight time parts (" 00:00:00" and " 0:00:00") have been cut from
            // the where text, so a date literal with a midnight time compares as a plain date
            // string; other times are kept.
            string sqlwhere = (wherestr.Trim() != String.Empty ? wherestr.Trim() : "") + " ";


            sqlwhere += (p[8].Trim() == "1" ? " and language.name='" + language + "'" : "") + " ";

            string groupOrderSql = (p[5].Trim() == String.Empty ? "" : "group by " + p[5]) + " " + (p[6].Trim() == String.Empty ? "" : "having " + p[6]) + " " + (p[7].Trim() == String.Empty ? "" : "order by " + p[7]);

            bool likensql = sqlwhere.Trim() != String.Empty;

            // Same limit skip,take form as MySQL; for example, limit 20,10.
            strsql = "select " + (p[4].Trim() == String.Empty ? "*" : p[4]) + " from " + p[2].Trim() + (likensql == false ? " " : " where ") + sqlwhere + " " + groupOrderSql + (paramTwo <= 0 ? "" : " limit " + paramNum + "," + paramTwo);


            return strsql;
        }
        /// <summary>
        /// PostgreSQL builder: strips brackets, renames functions, pages with limit and offset, and
        /// turns double quotes into single quotes.
        /// </summary>
        private static string selectPostgreSQL(string[] p, string language)
        {

            //初始化数字参数
            int paramNum = 0;
            int paramTwo = 0;
            if (p.Length > 11 && p[11].IndexOf("#") >= 0)
            {
                paramNum = p.Length > 13 ? (p[13].Trim() == string.Empty ? 0 : Convert.ToInt32(p[13])) : 0;
                paramTwo = p.Length > 14 ? (p[14].Trim() == string.Empty ? 0 : Convert.ToInt32(p[14])) : 0;
            }
            else
            {
                paramNum = p.Length > 11 ? (p[11].Trim() == string.Empty ? 0 : Convert.ToInt32(p[11])) : 0;
                paramTwo = p.Length > 12 ? (p[12].Trim() == string.Empty ? 0 : Convert.ToInt32(p[12])) : 0;
            }
            //PostgreSQL支持中括号[] 去掉
            //这种方式不好，因为where条件有可能会有[]这种字符
            p[2] = p[2].Replace("[", "").Replace("]", "");
            // PostgreSQL quotes identifiers with double quotes, so brackets are stripped in place,
            // as in selectMySql.
            p[3] = p[3].Replace("[", "").Replace("]", "");
            p[4] = p[4].Replace("[", "").Replace("]", "");
            p[5] = p[5].Replace("[", "").Replace("]", "");
            p[7] = p[7].Replace("[", "").Replace("]", "");
            p[9] = p[9].Replace("[", "").Replace("]", "");
            p[10] = p[10].Replace("[", "").Replace("]", "");

            string strsql = string.Empty;
            //合并条件
            string wherestr = p[9] + p[10];
            //len替换成length
            if (wherestr.IndexOf("len(") >= 0)
            {
                // len( becomes length(, and Patindex( becomes strpos( just below.
                wherestr = Regex.Replace(wherestr, "len\\(", "length(", RegexOptions.IgnoreCase);
            }

            if (wherestr.IndexOf("Patindex(") >= 0)
            {
                //匹配参数要颠倒位置
                wherestr = Regex.Replace(wherestr, "Patindex\\(", "strpos(", RegexOptions.IgnoreCase);
            }
            //解决动态传值安全问题,已加入mysql处理
            if (wherestr.IndexOf("%25") > 0)
            {
                //如何不是字符串。不要替换
                wherestr = Rule.Replacelike(wherestr);
            }
            else
            {
                wherestr = Rule.Urldehtml(wherestr);
            }
            string sqlwhere = (wherestr.Trim() != String.Empty ? wherestr.Trim() : "") + " ";


            sqlwhere += (p[8].Trim() == "1" ? " and language.name='" + language + "'" : "") + " ";

            string groupOrderSql = (p[5].Trim() == String.Empty ? "" : "group by " + p[5]) + " " + (p[6].Trim() == String.Empty ? "" : "having " + p[6]) + " " + (p[7].Trim() == String.Empty ? "" : "order by " + p[7]);

            bool likensql = sqlwhere.Trim() != String.Empty;



            // PostgreSQL paging: limit take OFFSET skip, e.g. limit 10 OFFSET 20 for rows 21 to
            // 30. A skip is ignored when take is 0.
            strsql = "select " + (p[4].Trim() == String.Empty ? "*" : p[4]) + " from " + p[2].Trim() + (likensql == false ? " " : " where ") + sqlwhere + " " + groupOrderSql + (paramTwo <= 0 ? "" : " limit " + paramTwo + " OFFSET " + paramNum);
            strsql = strsql.Replace("\\", "");
            // Every double quote in the finished statement becomes a single quote, because
            // PostgreSQL reads double-quoted text as an identifier; quoted identifiers therefore
            // cannot pass through this builder. Backslashes are removed from the whole statement
            // just before this.
            strsql = strsql.Replace("\"", "'");
            return strsql;
        }
        /// <summary>
        /// Reads column i as text for the JSON writers. A database null comes back as an empty
        /// string, because DBNull.ToString returns empty.
        /// </summary>
        public static string GetReaderValue(IDataReader reader, int i, AlritiaSQL acsSql)
        {
            string strcon = "";
            // For SQLite (type 4), GetValue is tried first and GetString only if it throws. Other
            // backends use the record indexer.
            if (acsSql.CurDatatype == "4")
            {
                try
                {
                    strcon = reader.GetValue(i).ToString();
                }
                catch
                {
                    strcon = reader.GetString(i);
                }

            }
            else
            {
                strcon = ((IDataRecord)reader)[i].ToString();
            }

            return strcon;
        }

        #endregion

        #region apk查询规则扩展
        /// <summary>
        /// 手机扩展查询程序,SelectRule不能兼容所以屏蔽
        /// 1)扩展语句,跟一般查询语句增加了一个语言版本选择,如果版本和req_languageID版本一样就可以查到数据
        /// 2)多一个判断
        /// </summary>
        /// <returns></returns>
        public static string SelectRuleGrid(string[] p, string language, Hashtable reqContent)
        {
            IDataReader reader = null;

            try
            {

                // Returns one page of rows plus the total count as
                // {"records":[...],"totalRecords":"n"}. It uses the same p layout as SelectRule
                // and always opens its own connection from reqContent.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                string sqlstr = string.Empty;
                string resultstr = "[";
                sqlstr = string.Empty;
                AlritiaSQL ehaisql = new AlritiaSQL(sqlstr, reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                if (p[4].Trim() != string.Empty)
                {
                    p[4] = Global.convertfielddate(p[4], ehaisql);
                }
                if (ehaisql.CurDatatype == "3")
                {
                    //Oracle分页查询
                    sqlstr = Rule.selectOracleSql(p, language);
                }
                else if (ehaisql.CurDatatype == "2")
                {
                    //Mysql分页查询
                    sqlstr = Rule.selectMySql(p, language);
                }
                else if (ehaisql.CurDatatype == "4")
                {
                    sqlstr = Rule.selectSqlite(p, language);
                }
                else if (ehaisql.CurDatatype == "5")
                {
                    sqlstr = Rule.selectPostgreSQL(p, language);
                }
                else
                {
                    sqlstr = Rule.selectSql(p, language, ehaisql);
                }
                Ehailog.writeLog(p[1], sqlstr, "1");
                ehaisql.Sql = sqlstr;
                reader = ehaisql.ExecuteReader();
                // sqlspace separates both cells and rows; the trailing one is trimmed below.
                string sqlspace = ",";
                int recordcount = 0;
                if (reader != null)
                {

                    while (reader.Read())
                    {

                        resultstr += "[";
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string strcon = Rule.GetReaderValue(reader, i, ehaisql);
                            if (strcon != "null" || strcon != "")
                            {
                                resultstr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(strcon), "\\+", "%20") + "\"";
                            }
                            else
                            {
                                resultstr += "\"" + strcon + "\"";
                            }
                            if (i != reader.FieldCount - 1)
                            {
                                resultstr += sqlspace;
                            }
                        }


                        resultstr += "]" + sqlspace;
                        recordcount++;

                    }
                }
                else
                {
                    Ehailog.writeLog(p[1], ehaisql.Error + sqlstr, "Error");
                    resultstr += "[]";
                }
                resultstr = resultstr.TrimEnd(',');
                if (reader != null)
                {
                    reader.Close();
                }
                resultstr += "]";
                // The count query is derived by changing p in place. Without group by, the select
                // list becomes count(1). Order by is dropped, the having text is also and-ed into
                // the where part p[9], and paging is reset to zero.
                if (string.IsNullOrEmpty(p[5]))
                {
                    p[4] = "count(1)";
                }
                p[7] = "";
                if (p[6].Trim() != "")
                {
                    if (p[9].Trim() != "")
                    {
                        p[9] = p[9] + " and " + p[6];
                    }
                    else
                    {
                        p[9] = p[6];
                    }
                }
                if (p.Length > 11)
                {
                    // Setting p[11] to "0" also removes any # marker. The builders then read skip
                    // from p[11] and take from p[12], or 0 when p[12] is absent, and emit no
                    // paging.
                    p[11] = "0";
                    if (p.Length > 12)
                    {
                        p[12] = "0";
                    }
                }
                if (ehaisql.CurDatatype == "3")
                {
                    //Oracle分页查询
                    sqlstr = Rule.selectOracleSql(p, language);
                }
                else if (ehaisql.CurDatatype == "2")
                {
                    //Mysql分页查询
                    sqlstr = Rule.selectMySql(p, language);
                }
                else if (ehaisql.CurDatatype == "4")
                {

                    sqlstr = Rule.selectSqlite(p, language);
                }
                else if (ehaisql.CurDatatype == "5")
                {
                    sqlstr = Rule.selectPostgreSQL(p, language);
                }
                else
                {
                    sqlstr = Rule.selectSql(p, language, ehaisql);
                }
                // With group by, the grouped query is wrapped, so the count is the number of
                // groups rather than rows.
                if (!string.IsNullOrEmpty(p[5]))
                {
                    sqlstr = "select count(1) from (" + sqlstr + ") as ca";
                }
                Ehailog.writeLog(p[1], sqlstr, "1");
                ehaisql.Sql = sqlstr;
                object count = ehaisql.ExecuteScalar();
                // A null scalar counts as 0, and the total is sent as a string.
                return "{\"records\":" + resultstr + ",\"totalRecords\":\"" + (count == null ? "0" : count.ToString()) + "\"}";

            }
            catch (Exception e)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// 菜单查询view_note权限
        /// </summary>
        /// <param name="p"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string MenuSelectRule(string[] p, string language)
        {

            IDataReader reader = null;

            try
            {
                // Needs the logged-in user's right list. The right value is looked up in Hseright
                // under Eright without its trailing comma, and a missing key makes ToString throw
                // inside the try.
                if (uploadInfo.instance().Eright == string.Empty)
                {
                    throw new Exception();
                }
                Hashtable hstemp = uploadInfo.instance().Hseright;
                string strright = hstemp[uploadInfo.instance().Eright.TrimEnd(',')].ToString();
                string resultstr = "[";
                int paramNum = 0;
                int paramTwo = 0;
                string sqlstr = string.Empty;
                // The where text is date-converted for Access, and substring becomes mid only when
                // the global backend type is Access.
                string wherestr = convertdate(p[9]) + convertdate(p[10]);
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                //转换access substring
                if (AlritiaSQL.datatype == "0")
                {
                    wherestr = Regex.Replace(wherestr, "substring", "mid", RegexOptions.IgnoreCase);
                }
                string sqlwhere = (wherestr.Trim() != String.Empty ? wherestr.Trim() : "") + " ";

                // rightValue & right <> 0 keeps menu rows that share at least one bit with the
                // user's right value, and -1 turns the filter off. Example: right 6 keeps rows
                // whose rightValue is 2, 4 or 7 and drops 1 or 8.
                sqlwhere += (strright == "-1" ? "" : "and rightValue&" + strright + "<>0 ") + (p[8].Trim() == "1" ? " and [language].[name]='" + language + "'" : "") + " ";

                string groupOrderSql = (p[5].Trim() == String.Empty ? "" : "group by " + p[5]) + " " + (p[6].Trim() == String.Empty ? "" : "having " + p[6]) + " " + (p[7].Trim() == String.Empty ? "" : "order by " + p[7]);
                bool likensql = sqlwhere.Trim() != String.Empty;
                // paramNum and paramTwo stay at 0, so this is always an unpaged select in the top
                // and bracket form, whatever the backend.
                sqlstr = "select " + (paramTwo > 0 ? "top " + paramTwo.ToString() : "") + " " + (p[4].Trim() == String.Empty ? "*" : p[4]) + " from " + p[2].Trim() + (paramNum <= 0 && likensql == false ? " " : " where ") + (paramNum <= 0 ? "" : "(" + p[3] + " not in ( select top " + paramNum.ToString() + " " + p[3] + " from " + p[2].Trim() + (likensql == true ? " where " + sqlwhere : "") + " " + groupOrderSql + ")) " + (likensql == true ? "and " : " ")) + " " + sqlwhere + " " + groupOrderSql;

                sqlstr = sqlstr.Replace("\\", "");
                // Uses the single-argument AlritiaSQL constructor, not reqContent's connection
                // settings.
                AlritiaSQL ehaisql = new AlritiaSQL(sqlstr);
                reader = ehaisql.ExecuteReader();
                int recordcount = 0;
                if (reader != null)
                {

                    while (reader.Read())
                    {

                        resultstr += "[";
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string strcon = Rule.GetReaderValue(reader, i, ehaisql);
                            if (strcon != "null" || strcon != "")
                            {
                                resultstr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(strcon), "\\+", "%20") + "\"";
                            }
                            else
                            {
                                resultstr += "\"" + strcon + "\"";
                            }
                            if (i != reader.FieldCount - 1)
                            {
                                resultstr += ",";
                            }
                        }


                        resultstr += "],";
                        recordcount++;

                    }
                }
                else
                {
                    resultstr += "[]";
                }
                if (resultstr.LastIndexOf(",") != -1)
                {
                    resultstr = resultstr.Remove(resultstr.LastIndexOf(","));
                }
                if (reader != null)
                {
                    reader.Close();
                }
                resultstr += "]";
                return resultstr;

            }
            catch (Exception e)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }

        }

        #endregion

        /// <summary>
        /// 获取html文件内容
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string GetHtml(string[] p)
        {

            string htmlpath = string.Empty;
            string result = string.Empty;
            int k = 1;
            // After p[1], p is read in pairs: p[i] is the result key and p[i+1] an HTML path under
            // ProjectPath. Example: [x, log, "head", "a.html", "foot", "b.html"] gives
            // {"head":"...","foot":"..."}, with each file's content URL-encoded and %20 for
            // spaces. An empty key becomes "#1".
            for (int i = 2; i < p.Length; i += 2)
            {
                htmlpath = ProjectPath + p[i + 1];
                p[i - 1 + 1] = p[i - 1 + 1].Trim();
                result += "\"" + (p[i - 1 + 1] == string.Empty ? "#" + k.ToString() : p[i - 1 + 1]) + "\":\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(ReplaceFW.readFile(htmlpath)), "\\+", "%20") + "\",";

            }
            // Removes the comma after the last pair. p needs at least one complete pair: an odd
            // length makes p[i+1] throw, and an empty result makes Remove(-1) throw, both outside
            // any catch.
            result = result.Remove(result.Length - 1);

            return "{" + result + "}";
        }

        /// <summary>
        /// 为添加了创建者字段的数据库插入创建人
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="fields"></param>
        /// <param name="values"></param>
        public static string[] addcreator(string tablename, string fields, string values, out bool isaddcreator, AlritiaSQL acsSql, Hashtable reqContent)
        {
            // Appends audit columns to a comma-separated column list and to its matching value
            // list. altertime gets the current local time, wrapped in to_date for Oracle, and
            // creator gets the session user name. Each is added only when the table has the column
            // and the list does not already mention it. Example: fields "title", values "'t'" and
            // user u1, on a table with both columns, give "title,altertime,creator" and
            // "'t','<now>','u1'".
            isaddcreator = false;
            // The mention check is a substring search on the lower-cased list, so any column whose
            // name contains altertime also counts.
            if (fields.ToLower().IndexOf(straltertime.ToLower()) < 0 && checkField(tablename, straltertime, reqContent))
            {
                fields = fields + "," + straltertime;

                if (acsSql.CurDatatype == "3")
                {
                    values = values + ",to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')";
                }
                else
                {
                    values = values + ",'" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }

            }
            // creator is never added twice and is skipped when no user is logged in; isaddcreator
            // reports whether it was added.
            if (fields.ToLower().IndexOf(strcreator.ToLower()) >= 0)
            {
                return new string[] { fields, values };
            }
            if (uploadInfo.instance().Username == "")
            {
                return new string[] { fields, values };
            }
            if (checkField(tablename, strcreator, reqContent))
            {
                fields = fields + "," + strcreator;
                values = values + ",'" + uploadInfo.instance().Username + "'";
                isaddcreator = true;
            }
            return new string[] { fields, values };
        }
        /// <summary>
        /// 检查表是否有 strcreator 或 stralteruser 栏位
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="field"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        private static bool checkField(string tablename, string field, Hashtable reqContent)
        {
            // Uses the same lazy schema cache as getFieldType. Returns true when the lower-cased
            // field name is a key of the table's cached type map.
            if (!hssystemField.ContainsKey(tablename))
            {
                AlritiaSQL ehaisql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                Hashtable hstemp = ehaisql.getFieldType(tablename);
                if (!hssystemField.ContainsKey(tablename))
                {
                    hssystemField.Add(tablename, hstemp);
                }
            }
            Hashtable hsfield = hssystemField[tablename] as Hashtable;
            if (hsfield.ContainsKey(field.ToLower()))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 处理hash字段
        /// </summary>
        /// <param name="cols"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private static string[] hashHandle(string cols, string values)
        {
            // cols and values are the raw comma lists from p[3] and p[4]. A column written as
            // (name) has its value unquoted, hashed with getUTF8Hash when ishash is "1", quoted
            // again, and the parentheses dropped from the name. Other values pass through
            // handlesinglequote, which may consume several comma-split pieces, so i walks value
            // pieces while k walks columns.
            string[] keys = cols.Split(',');
            string[] vals = values.Split(',');
            string colresult = "";
            string valresult = "";
            string ishash = ConfigurationManager.AppSettings["ishash"];
            int k = 0;
            for (int i = 0; i < vals.Length; i++)
            {
                string txtRe = @"\(\w+\)";
                Match m = Regex.Match(keys[k], txtRe, RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    string strcon = vals[i].Trim('\'');
                    colresult = colresult + keys[k].Replace("(", "").Replace(")", "") + ",";
                    valresult = valresult + "'" + (ishash == "1" ? shaimd5.getUTF8Hash(strcon) : strcon) + "',";
                    k++;
                    continue;
                }
                colresult = colresult + keys[k] + ",";
                // Example: cols "(pwd),name" with values "'abc','x,y'" split into three pieces:
                // 'abc', 'x and y'. The pwd value is hashed. For name, handlesinglequote joins 'x
                // and y' back into 'x,y' and leaves i on the third piece.
                string s = handlesinglequote(vals[i], vals, ref i);
                valresult = valresult + s + ",";
                k++;
            }
            return new string[] { colresult.TrimEnd(','), valresult.TrimEnd(',') };
        }
        //3.1 添加与修改++++++++++++++++++++++++++++++
        public static string InsertOrUpdateRule(string[] p, bool isreturnid, AlritiaSQL acsSql, bool isTrans, Hashtable reqContent)
        {
            if (acsSql == null)
            {
                acsSql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
            }
            try
            {
                int result = -1;
                string strsql = "";
                // Slots: p[2] table, p[3] columns, p[4] values, p[5] key columns, p[6] key values,
                // p[7] optional verification code. An empty p[5] means a plain insert; otherwise
                // the key decides between update and insert.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }

                if (p.Length > 7)
                {
                    // When p has an eighth slot, it must equal the stored vallidat.valationNo, or
                    // the call stops before touching the database.
                    if (vallidat.valationNo == null || p[7].Trim() != vallidat.valationNo)
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                    }
                }
                // Backend types 2 to 5 get brackets stripped from the table, columns and key
                // columns. len( becomes length(, and substring( becomes substr( except for
                // PostgreSQL (5), which keeps substring.
                if (acsSql.CurDatatype == "2" || acsSql.CurDatatype == "3" || acsSql.CurDatatype == "4" || acsSql.CurDatatype == "5")
                {
                    //mysql处理
                    p[2] = p[2].Replace("[", "").Replace("]", "");
                    p[3] = p[3].Replace("[", "").Replace("]", "");
                    if (p.Length > 5 && p[5].Trim() != string.Empty)
                    {
                        p[5] = p[5].Replace("[", "").Replace("]", "");
                        if (p[5].IndexOf("len(") >= 0)
                        {
                            p[5] = Regex.Replace(p[5], "len\\(", "length(", RegexOptions.IgnoreCase);
                        }
                        if (p[5].IndexOf("substring(") >= 0 && acsSql.CurDatatype != "5")
                        {
                            p[5] = Regex.Replace(p[5], "substring\\(", "substr(", RegexOptions.IgnoreCase);
                        }
                    }

                }
                string isaddfield = ConfigurationManager.AppSettings["isautoaddfield"];
                isaddfield = (isaddfield == null) ? "1" : isaddfield;
                // Any ( in the column list is taken as a hash marker, and both lists are rebuilt
                // by hashHandle.
                if (p[3].IndexOf("(") >= 0)
                {
                    string[] arrs = hashHandle(p[3], p[4]);
                    p[3] = arrs[0];
                    p[4] = arrs[1];
                }
                if (p[5].Trim() == string.Empty)
                {
                    //无条件插入数据库操作
                    return insertChild(p, isaddfield, isreturnid, acsSql, isTrans, reqContent);
                }
                else
                {
                    if (p[6].Trim() == string.Empty)
                    {
                        throw (new Exception());
                    }
                    //解决%25' like转换%问题
                    if (p[6].IndexOf("%25") > 0)
                    {
                        p[6] = Rule.Replacelike(p[6]);
                    }
                    string whereall = "";
                    // When p[6] contains "in ", the key list and p[6] are joined as they are; p[5]
                    // "id" with p[6] "in (1,2,3)" gives "id in (1,2,3)".
                    if (p[6].IndexOf("in ") > -1)
                    {
                        whereall = p[5] + " " + p[6];
                    }
                    else
                    {
                        //匹配关键字
                        MatchCollection mc = Regex.Matches(p[5], @"\(+?(\w+|\S+,)[^\(]+?\)+?");
                        // The regex finds parenthesised parts of the key list, such as
                        // substring(code,1,2). Their commas become ';', so the split on ',' keeps
                        // each call as one key, and the ';' turns back into ',' when the key is
                        // written.
                        foreach (Match m in mc)
                        {
                            string strval = m.Value.Replace(",", ";");
                            p[5] = p[5].Replace(m.Value, strval);

                        }

                        string[] strarrupdate = p[5].Split(',');
                        p[6] = convertdate(p[6]);
                        string[] strarrwhere = p[6].Split(',');
                        // Pairs key n1 with value j, where handlesinglequote may move j past
                        // commas inside a quoted value. Example: p[5] "id,lang" with p[6] "5,'zh'"
                        // gives "id=5 and lang='zh' ".
                        int n1 = 0;
                        for (int j = 0; j < strarrwhere.Length; j++)
                        {
                            string ischeckcon = strarrwhere[j];
                            ischeckcon = handlesinglequote(ischeckcon, strarrwhere, ref j);
                            whereall = whereall + strarrupdate[n1].Replace(";", ",") + "=" + ischeckcon + " and ";
                            n1 += 1;
                        }
                        whereall = whereall.Remove(whereall.Length - 4);
                    }

                    strsql = "select * from " + p[2] + " where " + whereall;
                    Ehailog.writeLog(p[1], strsql, "1");
                    // ExecuteScalar returns the first column of the first match. A null result, or
                    // a database null in that column, which prints as empty, counts as no record
                    // and leads to an insert.
                    object objec = null;
                    if (isTrans && acsSql != null)
                    {
                        acsSql.TranCommand.CommandText = strsql;
                        objec = acsSql.TranCommand.ExecuteScalar();
                    }
                    else
                    {
                        acsSql.Sql = strsql;
                        objec = acsSql.ExecuteScalar();
                    }
                    if (objec != null && objec.ToString() != "") //更新操作
                    {

                        int delcount = -1;
                        // When the table has the column named by uploadInfo.delflag, records with
                        // the same key and a delflag other than 0 are physically deleted before
                        // the update.
                        if (checkField(p[2], uploadInfo.delflag, reqContent))
                        {
                            if (isTrans && acsSql != null)
                            {
                                acsSql.TranCommand.CommandText = "delete from " + p[2] + " where " + whereall + " and delflag<>0;";
                                delcount = acsSql.TranCommand.ExecuteNonQuery();
                            }
                            else
                            {
                                acsSql.Sql = "delete from " + p[2] + " where " + whereall + " and delflag<>0;";
                                delcount = acsSql.ExecuteNonQuery();
                            }
                        }

                        string upstr = "";
                        string[] strupdates = p[3].Split(',');
                        string[] strupdatesval = p[4].Split(',');
                        //不能直接用insetstr更新，因为问号情况有排除
                        int j0 = 0;
                        // Builds column=value pairs the same way as the where clause, decoding
                        // each value with Urldehtml. Values keep the quotes the client sent.
                        for (int j = 0; j < strupdatesval.Length; j++)
                        {
                            string ischeckcon = strupdatesval[j];
                            ischeckcon = handlesinglequote(ischeckcon, strupdatesval, ref j);
                            upstr = upstr + (strupdates[j0] + "=" + Urldehtml(ischeckcon)) + ",";
                            j0 += 1;
                        }
                        upstr = upstr.Remove(upstr.Length - 1);
                        if (isaddfield == "1")
                        {
                            // altertime is set to now and alteruser to the session user when the
                            // table has these columns and p[3] does not already set them.
                            if (p[3].ToLower().IndexOf(straltertime.ToLower()) < 0 && checkField(p[2], straltertime, reqContent))
                            {

                                if (acsSql.CurDatatype == "3")
                                {
                                    upstr += "," + straltertime + "=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')";
                                }
                                else
                                {
                                    upstr += "," + straltertime + "='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                                }
                            }

                            if (uploadInfo.instance().Username != "" && p[3].ToLower().IndexOf(stralteruser.ToLower()) < 0 && checkField(p[2], stralteruser, reqContent))
                            {
                                upstr += "," + stralteruser + "='" + uploadInfo.instance().Username + "'";
                            }
                        }
                        strsql = "update " + p[2] + " set " + upstr + " where " + whereall;
                        Ehailog.writeLog(p[1], strsql, "1");
                        if (isTrans && acsSql != null)
                        {
                            acsSql.TranCommand.CommandText = strsql;
                            result = acsSql.TranCommand.ExecuteNonQuery();
                        }
                        else
                        {
                            acsSql.Sql = strsql;
                            result = acsSql.ExecuteNonQuery();
                        }
                        //执行插入操作
                        if (delcount > 0 && result < 1)
                        {
                            return insertChild(p, isaddfield, isreturnid, acsSql, isTrans, reqContent);
                        }
                        if (isreturnid)
                        {
                            if (acsSql.Error != "")
                            {
                                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(acsSql.Error) + "\"";
                            }
                            // With isreturnid, the key values from p[6] are returned as the id,
                            // because the update created no new one.
                            return "\"" + p[6] + "\"";
                        }
                    }
                    else
                    {
                        //无数据插入操作
                        return insertChild(p, isaddfield, isreturnid, acsSql, isTrans, reqContent);
                    }
                    // A result of 0 (no row matched) still counts as success; only -1 produces the
                    // error reply.
                    if (result > -1)
                    {
                        return "\"success\"";
                    }
                    else
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode("操作数据库失败！") + "\"";
                    }
                }



            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                // Inside a transaction the exception is rethrown so TransCommit can roll back;
                // outside one it becomes the error fragment.
                if (isTrans && acsSql != null)
                {
                    throw e;
                }
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }

        }
        /// <summary>
        /// 新增方法
        /// </summary>
        /// <param name="p"></param>
        /// <param name="isaddfield"></param>
        /// <param name="isreturnid"></param>
        /// <param name="acsSql"></param>
        /// <param name="isTrans"></param>
        /// <returns></returns>
        private static string insertChild(string[] p, string isaddfield, bool isreturnid, AlritiaSQL acsSql, bool isTrans, Hashtable reqContent)
        {
            bool isaddcreator = false;
            // Audit columns are added unless isautoaddfield is off, and the joined value list is
            // decoded with Urldehtml.
            string[] addarr = isaddfield != "1" ? new string[] { p[3], p[4] } : addcreator(p[2], p[3], p[4], out isaddcreator, acsSql, reqContent);
            string strsql = "insert into " + p[2] + "(" + addarr[0] + ") values(" + Urldehtml(addarr[1]) + ")";
            Ehailog.writeLog(p[1], strsql, "1");
            int result = -1;
            if (isTrans && acsSql != null)
            {
                // With isreturnid, the new id comes from TransExecuteScalar inside a transaction
                // or ExecuteInsertScalar outside one. A non-empty Error text is returned instead
                // of the id.
                if (isreturnid)
                {
                    string ret = acsSql.TransExecuteScalar(p[2], strsql);
                    if (acsSql.Error != "")
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode(acsSql.Error) + "\"";
                    }
                    return "\"" + ret + "\"";
                }
                acsSql.TranCommand.CommandText = strsql;
                result = acsSql.TranCommand.ExecuteNonQuery();
            }
            else
            {
                acsSql.Sql = strsql;
                //插入数据返回SCOPE_IDENTITY值，ExecuteInsertScalar
                if (isreturnid)
                {
                    string ret = acsSql.ExecuteInsertScalar(p[2]).ToString();
                    if (acsSql.Error != "")
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode(acsSql.Error) + "\"";
                    }
                    return "\"" + ret + "\"";
                }
                result = acsSql.ExecuteNonQuery();
            }

            // Only -1 counts as failure; any other count, including 0, is success.
            if (result > -1)
            {
                return "\"success\"";
            }
            else
            {
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode("操作数据库失败！") + "\"";
            }
        }

        /// <summary>
        /// 处理字符串单引号
        /// </summary>
        /// <param name="curv"></param>
        /// <param name="values"></param>
        /// <param name="i"></param>
        /// <returns></returns>
        public static string handlesinglequote(string curv, string[] values, ref int i)
        {
            // Re-joins a quoted value that the caller's Split(',') broke at its inner commas.
            // Starting at piece i, pieces are appended with the comma restored until one ends with
            // a quote, and i is left on that piece so the caller's loop continues after it. A lone
            // ' piece both starts and ends with a quote, hence the separate test. Example: 'a,b,c'
            // split into the pieces 'a, b and c' is joined back and i advances by two. An
            // unterminated quote runs past the array and throws.
            if ((curv.StartsWith("'") && !curv.EndsWith("'")) || curv == "'")
            {
                if (curv == "'")
                {
                    i = i + 1;
                    curv = curv + "," + values[i];
                }
                while (!values[i].EndsWith("'") || values[i] == "")
                {
                    i = i + 1;
                    curv = curv + "," + values[i];
                }
            }
            return curv;
        }

        //3.1.2 自增长ID与随序ID处理++++++++++++++++++++++++++++
        public static string InsertKeyRule(string[] p, Hashtable reqContent)
        {
            // isdeltable records whether this call claimed InsertKeyTableing, so only the claiming
            // call clears it.
            bool isdeltable = false;
            try
            {
                // Slots: p[2] table, p[3] columns, p[4] values, p[5] comma list of 0-based
                // positions in those lists, and p[6] optional "htmlposition,pageposition" for
                // storing an HTML value split into pages. The first entry of p[5] is the id
                // column; the others are further key columns.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[4].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[5].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                // Waits, with no timeout, while another call computes a key for the same table.
                while (Rule.InsertKeyTableing == p[2])
                {
                    System.Threading.Thread.Sleep(1000);
                }
                AlritiaSQL ehaisql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);

                if (ehaisql.CurDatatype == "2" || ehaisql.CurDatatype == "3" || ehaisql.CurDatatype == "5")
                {
                    //mysql处理
                    p[2] = p[2].Replace("[", "").Replace("]", "");
                    p[3] = p[3].Replace("[", "").Replace("]", "");
                }

                string[] istable = p[5].Split(',');
                string[] istablecol = p[3].Split(',');
                string[] valarr = p[4].Split(',');
                // The id is the value at the first key position. When it is empty, a new id of
                // max(id)+1 is computed while the table is claimed.
                string intkey = valarr[int.Parse(istable[0])].ToString().Trim();
                //生成关键字
                if (intkey == "")
                {
                    InsertKeyTableing = p[2];
                    isdeltable = true;
                    ehaisql.Sql = "select max(" + istablecol[int.Parse(istable[0])] + ")+1 as id from " + p[2];
                    // max() over an empty table yields a database null, which prints as empty and
                    // is turned into 1.
                    intkey = ehaisql.ExecuteScalar().ToString();
                    if (intkey == "")
                    {
                        intkey = "1";
                    }
                }
                // The id is written unquoted, so the id column is expected to be numeric.
                string strwhere = istablecol[int.Parse(istable[0])].ToString() + "=" + intkey;
                if (p[6].Trim() != string.Empty)
                {

                    string[] ishtml = p[6].Split(',');
                    //+++++++++++++分页处理+++++++++++++
                    string pageText = @"&lt;div style=%22page-break-after: always%22&gt;&lt;span style=%22display: none%22&gt;&amp;nbsp;&lt;/span&gt;&lt;/div&gt;";
                    string ishtmlstr = valarr[int.Parse(ishtml[0])].ToString();

                    //不是主键的子句
                    for (int i = 1; i < istable.Length; i++)
                    {
                        // Further key columns are and-ed into the where clause, except the page
                        // column, which is added per page below.
                        if (istable[i] == "" || istable[i] == ishtml[1])
                        {
                            continue;
                        }
                        strwhere = strwhere + " and " + istablecol[int.Parse(istable[i])].ToString() + "=" + valarr[int.Parse(istable[i])].ToString() + "";
                    }

                    if (ishtmlstr.IndexOf(pageText) >= 0)
                    {
                        // The value's outer quotes are trimmed before splitting. Empty pieces are
                        // skipped but still count, so a page's number is its position in the
                        // split: three pieces with an empty middle one store pages 1 and 3.
                        string[] arrpages = ishtmlstr.Trim('\'').Split(new string[] { pageText }, StringSplitOptions.None);
                        string curpage = "1";
                        for (int postnum = 0; postnum < arrpages.Length; postnum++)
                        {
                            if (arrpages[postnum].Trim() == "")
                            {
                                continue;
                            }
                            curpage = (postnum + 1).ToString();
                            string sqlwhere = strwhere + " and " + istablecol[int.Parse(ishtml[1])].ToString() + "=" + curpage;
                            dbInsertKeyChild(p, ehaisql, reqContent, istable, istablecol, valarr, intkey, sqlwhere, ishtml, arrpages[postnum], curpage);
                            // The claim is released after the first page is written, since the id
                            // row then exists and a later max() already counts it.
                            if (isdeltable)
                            {
                                Rule.InsertKeyTableing = "";
                                isdeltable = false;
                            }
                        }

                        //delete剩下的page
                        string sqlwherepage = strwhere + " and " + istablecol[int.Parse(ishtml[1])].ToString() + ">" + curpage;
                        // Deletes pages numbered above the last page written, so a shortened text
                        // leaves no stale pages. The reply carries the id and that last page
                        // number.
                        ehaisql.Sql = "delete from " + p[2] + " where " + sqlwherepage;
                        ehaisql.ExecuteNonQuery();
                        return "{\"id\":\"" + intkey + "\",\"page\":\"" + curpage + "\"}";

                    }
                    else
                    {
                        // Without page breaks, the value is one page: pages above 1 are removed,
                        // and page 1 is written with the value as given.
                        string pagewherestr = strwhere + " and " + istablecol[int.Parse(ishtml[1])].ToString() + ">1";
                        ehaisql.Sql = "delete from " + p[2] + " where " + pagewherestr;
                        ehaisql.ExecuteNonQuery();
                        //一页的时候也要补
                        strwhere += " and " + istablecol[int.Parse(ishtml[1])].ToString() + "=1";
                    }

                }
                else
                {
                    //不是主键的子句
                    for (int i = 1; i < istable.Length; i++)
                    {
                        if (istable[i] == "")
                        {
                            continue;
                        }
                        strwhere = strwhere + " and " + istablecol[int.Parse(istable[i])].ToString() + "=" + valarr[int.Parse(istable[i])].ToString() + "";
                    }
                }
                // pindex is passed empty here, so dbInsertKeyChild writes the values as given, the
                // page column included.
                dbInsertKeyChild(p, ehaisql, reqContent, istable, istablecol, valarr, intkey, strwhere, new string[] { }, "", "1");
                if (isdeltable)
                {
                    Rule.InsertKeyTableing = "";
                }
                return "\"" + intkey + "\"";


            }
            catch (Exception e)
            {
                // The claim must also be released on failure, or calls for this table would wait
                // forever.
                if (isdeltable)
                {
                    Rule.InsertKeyTableing = "";
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }


        }

        /// <summary>
        /// insert 关键字子表处理
        /// </summary>
        /// <param name="p"></param>
        /// <param name="acsSql"></param>
        /// <param name="arrkeyindex"></param>
        /// <param name="arrkey"></param>
        /// <param name="arrkeyvalue"></param>
        /// <param name="objid"></param>
        /// <param name="strWhere"></param>
        /// <param name="pindex">p[1] pindex==1 page,p[0] pindex==0 是romteHTML</param>
        /// <param name="strhtml"></param>
        private static void dbInsertKeyChild(string[] p, AlritiaSQL acsSql, Hashtable reqContent, string[] arrkeyindex, string[] arrkey, string[] arrkeyvalue, string objid, string strWhere, string[] pindex, string strhtml, string strpage)
        {
            string strsql = "";
          // isaddfield holds the column list p[3] here, not the configuration flag; it is used to
          // check whether creator is already listed.
          string  isaddfield = p[3];
           string  tablename =p[2];
            acsSql.Sql = "select " + arrkey[int.Parse(arrkeyindex[0])] + " from " + tablename + " where " + strWhere;
            // The existence test selects the id column under strWhere; a null result means no row,
            // so an insert follows.
            object obj = acsSql.ExecuteScalar();
            //插入
            if (obj == null)
            {
                // The insert lists p[3], plus creator when it is not already there, and fills
                // values by position. The page position gets strpage, an empty id position gets
                // objid, the HTML position gets the page text in quotes, and everything else its
                // raw value. Example: p[3] "id,title,page" with values "", 't', 1, key position 0,
                // id 7 and user u1 gives insert into t(id,title,page,creator)
                // values(7,'t',1,'u1').
                strsql = "insert into " + tablename + "(" + (isaddfield.IndexOf(strcreator) >= 0 ? isaddfield : isaddfield + "," + strcreator) + ") values(";
                for (int i = 0; i < arrkeyvalue.Length; i++)
                {
                    if (pindex.Length > 0 && pindex[1] == i.ToString())
                    {
                        strsql = strsql + strpage + ",";
                    }
                    else if (arrkeyindex[0] == i.ToString() && arrkeyvalue[i].ToString().Trim() == "")
                    {
                        strsql = strsql + objid + ",";
                    }
                    else if (strhtml != "" && pindex[0] == i.ToString())
                    {
                        strsql = strsql + "'" + strhtml + "',";
                    }
                    else
                    {
                        strsql = strsql + arrkeyvalue[i] + ",";
                    }
                }
                // The creator value is the session user name, or empty when that is null. When
                // creator is already listed, the trailing comma is trimmed instead.
                acsSql.Sql = (isaddfield.IndexOf(strcreator) < 0 ? strsql + "'" + (uploadInfo.instance().Username != null ? uploadInfo.instance().Username.ToString() : "") + "'" : strsql.TrimEnd(',')) + ")";
            }
            //更新
            else
            {
                strsql = "update " + tablename + " set ";
                // The SET list starts at the number of key positions, so that many leading columns
                // are not updated. The key columns must be the first columns of p[3] for them to
                // be the ones skipped.
                for (int i = arrkeyindex.Length; i < arrkeyvalue.Length; i++)
                {
                    if (strhtml != "" && pindex[0] == i.ToString())
                    {
                        strsql = strsql + arrkey[i] + "='" + strhtml + "',";
                    }
                    else
                    {
                        strsql = strsql + arrkey[i] + "=" + arrkeyvalue[i] + ",";
                    }
                }
                // Adds altertime and alteruser unless p[3] already names them.
                strsql = addalterField(strsql.TrimEnd(','), isaddfield, tablename, reqContent, acsSql);
                acsSql.Sql = strsql.TrimEnd(',') + " where " + strWhere;
            }
            Ehailog.writeLog(p[1], acsSql.Sql, "1");
            acsSql.ExecuteNonQuery();

        }




        /// <summary>
        /// 处理系统关键字string uploadInfo.instance().Username,string stralteruser
        /// </summary>
        /// <param name="p3"></param>
        /// <param name="key"></param>
        /// <param name="tablename"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        private static string addalterField(string p3, string key, string tablename, Hashtable reqContent, AlritiaSQL es)
        {
            // p3 is a SET clause, and key is the text searched for audit columns that are already
            // present. When enabled, present in the table and not yet mentioned, ,altertime=now
            // and ,alteruser='user' are appended. Example: "title='t'" becomes
            // "title='t',altertime='yyyy-MM-dd HH:mm:ss',alteruser='u1'".
            string isaddfield = ConfigurationManager.AppSettings["isautoaddfield"];
            isaddfield = (isaddfield == null) ? "1" : isaddfield;
            if (isaddfield != "1")
            {
                return p3;
            }
            if (checkField(tablename, straltertime, reqContent) && key.ToLower().IndexOf(straltertime.ToLower()) < 0)
            {
                // Oracle gets to_date with an explicit mask, so the text does not depend on the
                // session's date format; other backends take quoted text.
                if (es.CurDatatype == "3")
                {
                    p3 += "," + straltertime + "=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')";
                }
                else
                {
                    p3 += "," + straltertime + "='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
            }
            if (checkField(tablename, stralteruser, reqContent) && uploadInfo.instance().Username != null && key.ToLower().IndexOf(stralteruser.ToLower()) < 0)
            {
                p3 += "," + stralteruser + "='" + uploadInfo.instance().Username.ToString() + "'";
            }
            return p3;
        }
        //3.2 更新单条数据+++++++++++++++++++++++++++++++
        public static string UpdateRule(string[] p, AlritiaSQL acsSql, bool isTrans, Hashtable reqContent)
        {

            try
            {
                int result = -1;
                // Slots: p[2] table, p[3] SET clause, p[4] where clause, p[5] optional
                // verification code. An empty where clause runs nothing and returns the failure
                // message.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                // The code check happens before any connection is created.
                if (p.Length > 5)
                {
                    if (vallidat.valationNo == null || p[5].Trim() != vallidat.valationNo)
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                    }
                }
                if (acsSql == null)
                {
                    acsSql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                }
                if (acsSql.CurDatatype == "2" || acsSql.CurDatatype == "3" || acsSql.CurDatatype == "4" || acsSql.CurDatatype == "5")
                {
                    //mysql处理
                    p[2] = p[2].Replace("[", "").Replace("]", "");
                    if (p[3].IndexOf("len(") >= 0)
                    {
                        p[3] = Regex.Replace(p[3], "len\\(", "length(", RegexOptions.IgnoreCase);
                    }
                }
                string strsql = "";
                // Audit columns are added to the SET clause itself, which also serves as the text
                // checked for columns already being set.
                p[3] = addalterField(p[3], p[3], p[2], reqContent, acsSql);
                // The SET clause is decoded with Urldehtml. The where clause is not, apart from
                // encoded like patterns.
                strsql = "update " + p[2] + " set " + Urldehtml(p[3]);
                if (p[4].Trim() != string.Empty)
                {
                    //转换access substring
                    if (p[4].IndexOf("substring(") >= 0)
                    {
                        // Access calls the function mid, while Oracle and SQLite call it substr.
                        // Other backends keep substring.
                        if (acsSql.CurDatatype == "0")
                        {
                            p[4] = Regex.Replace(p[4], "substring", "mid", RegexOptions.IgnoreCase);
                        }
                        else if (acsSql.CurDatatype == "3" || acsSql.CurDatatype == "4")
                        {
                            p[4] = Regex.Replace(p[4], "substring\\(", "substr(", RegexOptions.IgnoreCase);
                        }

                    }
                    //解决动态传值安全问题,已加入mysql处理
                    if (p[4].IndexOf("%25") > 0)
                    {

                        p[4] = Rule.Replacelike(p[4]);
                    }
                    strsql = strsql + " where " + p[4];
                    Ehailog.writeLog(p[1], strsql, "1");
                    if (isTrans && acsSql != null)
                    {
                        acsSql.TranCommand.CommandText = strsql;
                        result = acsSql.TranCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        acsSql.Sql = strsql;
                        result = acsSql.ExecuteNonQuery();
                    }

                }
                if (result > -1)
                {
                    return "\"success\"";
                }
                else
                {
                    return "\"\",\"error\":\"" + HttpUtility.UrlEncode("操作数据库失败！") + "\"";
                }
            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                if (isTrans && acsSql != null)
                {
                    throw e;
                }
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }

        }

        //3.3 插入数据+++++
        public static string InsertSelect(string[] p, AlritiaSQL acsSql, bool isTrans, Hashtable reqContent)
        {
            int result = -1;
            string strsql = "";
            try
            {
                // Slots: p[2] table, p[3] column list, p[4] the select (or values) text that
                // follows the column list. A select containing max( claims the table as
                // InsertKeyRule does, so key computations on the same table run one after another.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                // Waits before claiming, so a call for a table that is already being keyed blocks
                // in one-second steps.
                while (Rule.InsertKeyTableing == p[2])
                {
                    System.Threading.Thread.Sleep(1000);
                }
                if (p[4].ToLower().IndexOf("max(") >= 0)
                {
                    Rule.InsertKeyTableing = p[2];
                }
                if (acsSql == null)
                {
                    acsSql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                }
                if (acsSql.CurDatatype == "2" || acsSql.CurDatatype == "3" || acsSql.CurDatatype == "5")
                {
                    //mysql处理
                    p[2] = p[2].Replace("[", "").Replace("]", "");
                    p[3] = p[3].Replace("[", "").Replace("]", "");
                    p[4] = p[4].Replace("[", "").Replace("]", "");
                }

                strsql = "";
                // Only the select part is decoded with Urldehtml.
                strsql = "insert into " + p[2] + "(" + p[3] + ") " + Urldehtml(p[4]) + "";
                Ehailog.writeLog(p[1], strsql, "1");

                if (isTrans && acsSql != null)
                {
                    acsSql.TranCommand.CommandText = strsql;
                    result = acsSql.TranCommand.ExecuteNonQuery();
                }
                else
                {
                    acsSql.Sql = strsql;
                    result = acsSql.ExecuteNonQuery();
                }
                if (p[4].ToLower().IndexOf("max(") >= 0)
                {
                    Rule.InsertKeyTableing = "";
                }
                // The statement is logged a second time here, after the log before execution.
                if (result >= 0)
                {
                    Ehailog.writeLog(p[1], strsql, "1");
                    return "\"success\"";
                }
                else
                {
                    return "\"\",\"error\":\"" + HttpUtility.UrlEncode("操作数据库失败！") + "\"";
                }
            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                if (isTrans && acsSql != null)
                {
                    throw e;
                }
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
            finally
            {
                // The claim is released on every path: success, error return or rethrow.
                if (p[4].ToLower().IndexOf("max(") >= 0)
                {
                    Rule.InsertKeyTableing = "";
                }
            }
        }


        //3.5 原删除规则+++++++++++++++++++++++++++++++++
        public static string DeleteRule(string[] p, AlritiaSQL acsSql, bool isTrans, Hashtable reqContent)
        {
            int result = -1;
            string strsql = "";
            try
            {
                // Slots: p[2] table, p[3] where clause; an empty where deletes every row the user
                // may delete. A logged-in user is required.
                if (p[2].Trim() == String.Empty)
                {

                    throw (new Exception());
                }
                if (uploadInfo.instance().Username == "")
                {

                    throw (new Exception());
                }
                strsql = "";
                if (acsSql == null)
                {
                    acsSql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                }
                string username = uploadInfo.instance().Username;
                bool iscreator = checkField(p[2], strcreator, reqContent);
                bool isalteruser = checkField(p[2], stralteruser, reqContent);
                if (acsSql.CurDatatype == "2" || acsSql.CurDatatype == "3" || acsSql.CurDatatype == "5")
                {
                    //mysql处理
                    p[2] = p[2].Replace("[", "").Replace("]", "");
                }
                // When the table has creator and alteruser columns, the delete is limited to rows
                // the user created or last altered. Example: table doc, where id=3 and user u1
                // give delete from doc where id=3 and (creator='u1' or alteruser='u1'). Without
                // those columns, the where clause is used alone.
                string isselfsql = iscreator ? strcreator + "='" + username + "' " + (isalteruser ? " or " + stralteruser + "='" + username + "'" : "") : "";
                if (username == "")
                {
                    isselfsql = iscreator ? strcreator + " is null " + (isalteruser ? " or " + stralteruser + " is null" : "") : "";
                }
                if (p[3].Trim() == String.Empty)
                {
                    strsql = "delete from " + p[2] + (isselfsql == "" ? "" : " where " + isselfsql);
                }
                else
                {
                    strsql = "delete from " + p[2] + " where " + p[3] + (isselfsql == "" ? "" : " and  (" + isselfsql + ")");

                }
                //有创建者检测有数据为逻辑删除(0开发库判断是否没数据没数据可能是非开发库)
                if (isTrans && acsSql != null)
                {
                    acsSql.TranCommand.CommandText = strsql;
                    result = acsSql.TranCommand.ExecuteNonQuery();
                }
                else
                {
                    acsSql.Sql = strsql;
                    result = acsSql.ExecuteNonQuery();
                }
                // Only a -1 result leads to the retry, and only when Global.isEnableExecRule(p)
                // allows it; the retry drops the creator and alteruser limit.
                if (result == -1 && Global.isEnableExecRule(p))
                {


                    strsql = "delete from " + p[2] + (p[3].Trim() == string.Empty ? "" : " where " + p[3]);
                    if (isTrans && acsSql != null)
                    {
                        acsSql.TranCommand.CommandText = strsql;
                        result = acsSql.TranCommand.ExecuteNonQuery();
                    }
                    else
                    {
                        acsSql.Sql = strsql;
                        result = acsSql.ExecuteNonQuery();
                    }

                }
                // A delete that matches no rows returns 0 and still reports success. Inside a
                // transaction, a -1 result comes back as a plain message rather than the error
                // fragment, so TransCommit does not roll back for it.
                if (result != -1)
                {
                    Ehailog.writeLog(p[1], strsql, "1");
                    return "\"success\"";
                }
                else
                {
                    if (isTrans && acsSql != null)
                    {
                        return "\"没有对应的记录！\"";
                    }
                    else
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode("没有对应的记录,操作数据库失败！") + "\"";
                    }

                }

            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                if (isTrans && acsSql != null)
                {
                    throw e;
                }
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }


        //六、压缩

        /// <summary>
        /// 压缩解压文件
        /// </summary>
        /// <param name="p">SourceName|ZipPath</param>
        /// <returns></returns>
        static public string Compress(string[] p)
        {

            try
            {
                // p[2] lists files under ProjectPath separated by |, and p[3] optionally names the
                // output folder under ProjectPath (default /released/). A single file is returned
                // as it is, with del False. Several files are copied into a temporary GUID folder,
                // zipped, and the folder removed; the zip path is returned with del True.
                Guid guid = Guid.NewGuid();
                string strGuid = guid.ToString("n");
                string katpath = p.Length > 3 && p[3] != "" ? "/" + p[3].Replace("\\", "/") + "/" : "/released/";
                Random randA = new Random();
                // Zip name: yyMMddHHmmssfff plus a random number from 1000 to 9999.
                string strzip = DateTime.Now.ToString("yyMMddHHmmssfff") + randA.Next(1000, 9999).ToString();
                string result = string.Empty;
                bool isdel = false;
                string[] strarrfile = p[2].Split('|');

                int strfilelen = strarrfile.Length;
                if (strfilelen > 0)
                {
                    HandleFile hfile = new HandleFile();
                    if (strfilelen == 1)
                    {
                        result = strarrfile[0];
                        isdel = false;
                    }
                    else
                    {
                        DirectoryInfo dirinfo = FoldHandle.CreateDirectory(ProjectPath + katpath + strGuid);
                        for (int j = 0; j < strfilelen; j++)
                        {
                            // Each file must lie inside ProjectPath according to
                            // Ehailog.isInFolder; the first failure returns at once.
                            if (!Ehailog.isInFolder(ProjectPath, ProjectPath + "/" + strarrfile[j]))
                            {
                                return "\"\",\"error\":\"path error!\"";
                            }
                            // Files are flattened into the folder by file name, so two files with
                            // the same name overwrite each other because of the true flag.
                            File.Copy(ProjectPath + "/" + strarrfile[j], dirinfo.FullName + "\\" + Path.GetFileName(strarrfile[j]), true);

                        }
                        Zip.ZipFile(dirinfo.FullName, ProjectPath + katpath + strzip + ".zip");
                        Directory.Delete(dirinfo.FullName, true);

                        result = katpath + strzip + ".zip";
                        isdel = true;
                    }
                }

                // bool.ToString gives True or False, capitalised.
                return "{\"zip\":\"" + HttpUtility.UrlEncode(result) + "\",\"del\":\"" + isdel.ToString() + "\"}";
            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }

        }
        /// <summary>
        /// 查询目录中所有文件和目录的属性---返回数组
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        static public string Dir(string[] p)
        {
            try
            {
                // Slots: p[2] name filter (* for all, otherwise a substring of the name), p[3]
                // attribute names per entry, p[5] folder relative to AppPath, p[6] "start,end"
                // time window, p[7] start index, p[8] maximum entries (0 means no limit), p[9]
                // sort order (default time desc).
                string astr = string.Empty;
                //p[2]此目录的名称，需加'*',p:是否查询【目录|*——文件和目录】，
                //p[3]审查字段名(,分隔)目录属性为：name,filetype,size,linkname;【目录和文件以\分隔】
                //p[5]相对程序目录,p[7]记录开始数start(num),p[8]最大记录数max(num)，
                //p[6]开始时间,结束时间
                //p[9].排序，time desc,time asc,name desc,name asc,size desc,size asc
                string strresult = string.Empty;
                string strpath = AppFramework.AppPath + p[5];
                if (strpath == string.Empty)
                {
                    return "\"\",\"filelist\":[" + astr + "]";
                }
                string[] strinfos = p[3].Split(',');
                string starttime = "";
                string endtime = "";
                if (p.Length > 6)
                {
                    string[] strstr = p[6].Split(',');
                    if (strstr.Length > 0)
                    {
                        starttime = strstr[0];
                    }
                    if (strstr.Length > 1)
                    {

                        endtime = strstr[1];
                    }

                }
                StringBuilder strbd = new StringBuilder();
                StringBuilder strbf = new StringBuilder();
                int arrlength = 0;
                if (Directory.Exists(strpath))
                {

                    // p[7] and p[8] must be numeric when present; otherwise int.Parse throws and
                    // the catch returns the error.
                    int n2 = p.Length > 7 ? int.Parse(p[7]) : 0;
                    int num = p.Length > 8 ? int.Parse(p[8]) : 0;
                    string order = p.Length > 9 ? p[9].ToLower().Trim() : "time desc";
                    string[] filesys = Directory.GetFileSystemEntries(strpath);
                    arrlength = filesys.Length;
                    FileInfo[] arrFileInfo = new FileInfo[arrlength];
                    for (int j = 0; j < filesys.Length; j++)
                    {
                        arrFileInfo[j] = new FileInfo(filesys[j]);
                    }
                    // An unrecognised order string leaves the entries in the order
                    // Directory.GetFileSystemEntries returned them.
                    if (order == "time desc")
                    {
                        Array.Sort(arrFileInfo, new FIleLastTimeDescComparer());
                    }
                    else if (order == "time asc")
                    {
                        Array.Sort(arrFileInfo, new FIleLastTimeAscComparer());
                    }
                    else if (order == "name desc")
                    {
                        Array.Sort(arrFileInfo, new FIleNameDescComparer());
                    }
                    else if (order == "name asc")
                    {
                        Array.Sort(arrFileInfo, new FIleNameAscComparer());
                    }
                    else if (order == "size desc")
                    {
                        Array.Sort(arrFileInfo, new FIleSizeDescComparer());
                    }
                    else if (order == "size asc")
                    {
                        Array.Sort(arrFileInfo, new FIleSizeAscComparer());
                    }

                    int h = 1;
                    // Starts at index n2 of the sorted list. h counts entries that pass the time
                    // window, whether or not they match the name filter, and ends the loop after
                    // num of them.
                    for (int i = n2; i < arrlength; i++)
                    {
                        if (num > 0 && h > num)
                        {
                            break;
                        }
                        string fileitem = arrFileInfo[i].FullName;
                        if (Directory.Exists(fileitem))
                        {
                            DirectoryInfo dirItem = new DirectoryInfo(fileitem);
                            // A directory is outside the window only when both its creation and
                            // last write times are before start, or both after end. A file is
                            // judged by its last write time alone.
                            if (starttime != "" && Convert.ToDateTime(starttime).CompareTo(dirItem.CreationTime) > 0 && Convert.ToDateTime(starttime).CompareTo(dirItem.LastWriteTime) > 0)
                            {
                                continue;
                            }
                            if (endtime != "" && Convert.ToDateTime(endtime).CompareTo(dirItem.CreationTime) < 0 && Convert.ToDateTime(endtime).CompareTo(dirItem.LastWriteTime) < 0)
                            {
                                continue;
                            }
                            if (p[2] == "*")
                            {
                                astr += "[";
                                for (int k = 0; k < strinfos.Length; k++)
                                {
                                    astr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(HandleFile.directoryAttribute(dirItem, strinfos[k])), "\\+", "%20") + "\",";
                                }
                                if (astr.LastIndexOf(",") != -1)
                                {
                                    astr = astr.Remove(astr.LastIndexOf(","));
                                }
                                astr += "],";
                            }
                            else if (dirItem.Name.IndexOf(p[2]) > -1)
                            {
                                astr += "[";
                                for (int k = 0; k < strinfos.Length; k++)
                                {
                                    astr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(HandleFile.directoryAttribute(dirItem, strinfos[k])), "\\+", "%20") + "\",";
                                }
                                if (astr.LastIndexOf(",") != -1)
                                {
                                    astr = astr.Remove(astr.LastIndexOf(","));
                                }
                                astr += "],";
                            }
                            // Directories collect in strbd and files in strbf, and the result
                            // lists all directories before all files, so the sort order applies
                            // within each group.
                            strbd.Append(astr);
                            astr = "";
                        }

                        else if (File.Exists(fileitem))
                        {
                            FileInfo fileInfo = new FileInfo(fileitem);
                            if (starttime != "" && Convert.ToDateTime(starttime).CompareTo(fileInfo.LastWriteTime) > 0)
                            {
                                continue;
                            }
                            if (endtime != "" && Convert.ToDateTime(endtime).CompareTo(fileInfo.LastWriteTime) < 0)
                            {
                                continue;
                            }
                            if (p[2] == "*")
                            {
                                astr += "[";
                                for (int k = 0; k < strinfos.Length; k++)
                                {
                                    astr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(HandleFile.fileAttribute(fileInfo, strinfos[k])), "\\+", "%20") + "\",";
                                }
                                if (astr.LastIndexOf(",") != -1)
                                {
                                    astr = astr.Remove(astr.LastIndexOf(","));
                                }
                                astr += "],";
                            }
                            else if (fileInfo.Name.IndexOf(p[2]) > -1)
                            {
                                astr += "[";
                                for (int k = 0; k < strinfos.Length; k++)
                                {
                                    astr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(HandleFile.fileAttribute(fileInfo, strinfos[k])), "\\+", "%20") + "\",";
                                }
                                if (astr.LastIndexOf(",") != -1)
                                {
                                    astr = astr.Remove(astr.LastIndexOf(","));
                                }
                                astr += "],";
                            }
                            strbf.Append(astr);
                            astr = "";
                        }
                        h++;
                    }


                    strresult = strbd.ToString() + strbf.ToString();
                }
                // count is the number of entries in the folder before paging and filtering.
                return "{\"filelist\":[" + strresult.TrimEnd(',') + "],\"count\":\"" + arrlength + "\"}";

            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }


        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        static public string Recover(string[] p)
        {

            try
            {
                // Unzips the archive named by p[2] from System\bak under ProjectPath into
                // ProjectPath itself.
                Zip.UnzipFiles(ProjectPath + "System\\bak\\" + p[2], ProjectPath, true);

                return "\"\",\"recover\":\"success \"";

            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }


        }

        /// <summary>
        /// 删除指定文件或者目录
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string Delete(string[] p)
        {

            try
            {

                // p[3] is a folder under AppPath and p[4] a |-separated list of names inside it.
                // Each name may be a file or a folder, and folders are removed with their
                // contents.
                string kepath = AppFramework.AppPath + "/" + p[3];
                if (kepath == string.Empty)
                {
                    return "\"\",\"error\":\"path error!\"";
                }
                // Ensures a trailing separator, so the names in p[4] can be appended directly.
                if (kepath[kepath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    kepath += Path.DirectorySeparatorChar;
                }
                string[] strfole = p[4].Split('|');
                foreach (string strfnow in strfole)
                {
                    // Each target is checked against AppPath just before its deletion, so a
                    // failing entry returns an error after earlier entries are already gone. Names
                    // that exist neither as a file nor as a folder are skipped without error.
                    if (!Ehailog.isInFolder(AppFramework.AppPath, kepath + strfnow))
                    {
                        return "\"\",\"error\":\"path error!\"";
                    }
                    if (File.Exists(kepath + strfnow))
                    {
                        File.Delete(kepath + strfnow);
                    }
                    else if (Directory.Exists(kepath + strfnow))
                    {
                        Directory.Delete(kepath + strfnow, true);
                    }
                }
                return "\"success \"";

            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        static public string StoreProcedure(string[] p, Hashtable reqContent)
        {

            // Backend type 0 (Access) runs the request through RuleExtendProcess; every other
            // backend goes to AlritiaSP with false as the second argument.
            if (AccessSQL.datatype == "0")
            {
                return RuleExtendProcess.instance().ruleExtend(p);
            }
            else
            {
                return AlritiaSP.StoreProcedure(p, false);
            }
        }

        /// <summary>
        /// 登陆模块
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string LoginRule(string[] p, bool isVal, Hashtable reqContent)
        {
            // The counter and its time are static, so the lockout covers every login attempt in
            // the process, not one user. After the tenth failure, attempts are refused until ten
            // minutes after the last failure, and the first attempt after that resets the count.
            // Refused attempts do not extend the wait.
            if (WrongPasswordTimes >= 10 && DateTime.Now >= WrongPasswordTime.AddMinutes(10))
            {
                WrongPasswordTimes = 0;
            }
            if (WrongPasswordTimes >= 10)
            {

                vallidat vd = new vallidat();
                return "{\"wrong\":\"" + HttpUtility.UrlEncode("您已超出密码错误尝试次数，请稍候再试！") + "\"}";
            }
            IDataReader reader = null;
            string result = string.Empty;
            try
            {
                string retresult = "";
                string sqlstr = string.Empty;
                // Slots: p[2] user table text (its first word is the table name), p[3] login
                // column or a comma list of alternatives, p[4] password column, p[5] columns
                // returned on success, p[6] login name, p[7] password, p[8] verification code,
                // which is required when isval is "1".
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[3].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[4].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[5].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[6].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                if (p[7].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                string isval = ConfigurationManager.AppSettings["isval"];
                if (p[8].Trim() == String.Empty && isval == "1")
                {
                    throw (new Exception());
                }

                // A wrong code also counts as a failed attempt toward the lockout.
                if (isVal && isval == "1")
                {
                    if (vallidat.valationNo == null || p[8].Trim() != vallidat.valationNo)
                    {

                        WrongPasswordTimes++;
                        WrongPasswordTime = DateTime.Now;
                        vallidat vd = new vallidat();
                        retresult = "{\"wrong\":\"" + HttpUtility.UrlEncode("验证码输入错误！") + "\"}";
                        return retresult;

                    }
                }
                string ishash = ConfigurationManager.AppSettings["ishash"];
                // With hashing on, the stored password is compared against two hashes of the
                // input, getHash and getUTF8Hash, so rows saved in either form are accepted.
                string md5pwd = ishash == "1" ? shaimd5.getHash(p[7]) : p[7];
                string s1md5pwd = ishash == "1" ? shaimd5.getUTF8Hash(p[7]) : p[7];
                string tablename = p[2].Split(' ')[0];
                string[] strstr = p[3].Split(',');
                // Single quotes in the login name are doubled for the string literal. The name is
                // matched against each column in p[3], joined with or; for example, "name,email"
                // gives (name='x' or email='x').
                string loginname = p[6].Replace("'", "''");
                string tipnvalue = "";
                if (p[3].IndexOf(",") >= 0)
                {
                    foreach (string s in strstr)
                    {
                        tipnvalue += (tipnvalue == "" ? "(" : " or ");
                        tipnvalue = tipnvalue + s + "='" + loginname + "'";
                    }
                    tipnvalue += ")";
                }
                else
                {
                    tipnvalue = p[3] + "='" + loginname + "'";
                }
                // Only rows with delflag 0 can log in, and backslashes are removed from the
                // statement.
                sqlstr = "select * from " + p[2] + " where " + tipnvalue + " and " + tablename + ".delflag=0 ";
                sqlstr = sqlstr.Replace("\\", "");
                Ehailog.writeLog(p[1], sqlstr, "1");
                AlritiaSQL ehaisql = new AlritiaSQL(sqlstr, reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                reader = ehaisql.ExecuteReader();
                if (reader != null)
                {
                    int num = 0;
                    string pwd = "";
                    while (reader.Read())
                    {
                        // Brackets around the password column name are trimmed, because the reader
                        // indexes by the plain column name.
                        pwd = ((IDataRecord)reader)[p[4].TrimStart('[').TrimEnd(']')].ToString();

                        if (md5pwd == pwd || s1md5pwd == pwd)
                        {
                            p[5] = p[5].Replace("[", "").Replace("]", "");
                            result = p[5];

                            string[] arrmess = p[5].Split(',');
                            string mess = "";
                            Hashtable hsvalues = new Hashtable();
                            // The p[5] values are stored for the session and also returned, each
                            // as a one-element array, followed by the login name:
                            // [["v1"],["v2"],["name"]].
                            for (int i = 0; i < arrmess.Length; i++)
                            {
                                hsvalues.Add(arrmess[i], ((IDataRecord)reader)[arrmess[i]].ToString());
                                mess += "[\"" + ((IDataRecord)reader)[arrmess[i]].ToString() + "\"],";
                            }
                            string isadminfield = ConfigurationManager.AppSettings["adminfield"];
                            DataTable dt = reader.GetSchemaTable();
                            int max = dt.Rows.Count;
                            string isadmin = "0";
                            // The user is admin when the table has the column named by the
                            // adminfield setting and its value reads true. The schema scan
                            // confirms the column exists before reading it.
                            for (int i = max - 1; i >= 0; i--)
                            {

                                string s = dt.Rows[i]["ColumnName"].ToString();
                                if (isadminfield != null && s.ToLower() == isadminfield.ToLower() && ((IDataRecord)reader)[isadminfield].ToString().ToLower() == "true")
                                {
                                    isadmin = "1";

                                    break;
                                }

                            }
                            // Stores the session and records the user table and columns in
                            // usertableconfig for alterPwd. If several rows match, each match
                            // repeats this and the last one wins.
                            loginstate.setLogin(p[6], p[7], result, hsvalues, isadmin, "2");
                            usertableconfig = tablename + "," + p[3] + "," + p[4];
                            loginstate.setUserTableConfig(tablename, p[3], p[4]);

                            retresult = "[" + mess + "[\"" + p[6] + "\"]]";
                            num++;
                            WrongPasswordTimes = 0;

                        }
                    }

                    // No matching password: the message says the user does not exist when no row
                    // supplied a password (pwd still empty), and otherwise that the password is
                    // wrong.
                    if (num == 0)
                    {
                        WrongPasswordTimes++;
                        WrongPasswordTime = DateTime.Now;
                        retresult = "{\"wrong\":\"" + HttpUtility.UrlEncode(pwd == "" ? "用户名不存在！" : "密码错误！") + "\"}";
                        vallidat vd = new vallidat();
                    }
                    reader.Close();
                }
                else
                {
                    WrongPasswordTimes++;
                    WrongPasswordTime = DateTime.Now;
                    vallidat vd = new vallidat();
                    retresult = "{\"wrong\":\"" + HttpUtility.UrlEncode("读取数据库错误！") + "\"}";

                }
                return retresult;

            }
            catch (Exception e)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                vallidat vd = new vallidat();
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";

            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// 设置用户登录信息
        /// </summary>
        /// <param name="p"></param>
        /// <param name="redata"></param>
        public static void SetLoginInfo(string[] p, string redata)
        {
            // Rebuilds a login from an earlier LoginRule reply instead of the database. redata is
            // that reply, URL-encoded; its i-th inner array holds the value of the i-th p[5]
            // column.
            p[5] = p[5].Replace("[", "").Replace("]", "");
            string result = p[5];
            string tablename = p[2].Split(' ')[0];
            string[] arrmess = p[5].Split(',');
            string mess = "";
            Hashtable hsvalues = new Hashtable();
            try
            {
                redata = HttpUtility.UrlDecode(redata);
            }
            catch (Exception ex)
            {

            }
            // Example: the decoded text [["7"],["n"]] is trimmed to "7"],["n" and split on ],[;
            // trimming the remaining brackets, backslashes and quotes leaves 7 and n. There must
            // be at least as many values as p[5] columns.
            string[] strvalues = redata.Trim('[').Trim(']').Split(new string[] { "],[" }, StringSplitOptions.None);
            for (int i = 0; i < arrmess.Length; i++)
            {
                string v = strvalues[i].Trim('[').Trim(']').Trim('\\').Trim('"');
                hsvalues.Add(arrmess[i], v);
                mess += "[\"" + v + "\"],";
            }

            // The rebuilt session is always marked admin.
            string isadmin = "1";

            loginstate.setLogin(p[6], p[7], result, hsvalues, isadmin, "2");
            usertableconfig = tablename + "," + p[3] + "," + p[4];
            loginstate.setUserTableConfig(tablename, p[3], p[4]);
        }
        /// <summary>
        /// Access转码处理urltohtml+++++++++++
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string UrlToHtml(string[] p)
        {
            // The BASE element placed before the fetched page makes its relative links resolve
            // against p[2] when the HTML is shown elsewhere.
            string result = "<BASE HREF=\"" + p[2] + "\"/>";
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create(p[2]);
                System.Net.WebResponse result1 = req.GetResponse();
                Stream stream = result1.GetResponseStream();//获取响应的字符串流  
                // Decodes with Encoding.Default, the system's ANSI code page on .NET Framework,
                // whatever charset the response declares.
                StreamReader sr = new StreamReader(stream, System.Text.Encoding.Default);//创建StreamReader对象  

                result += sr.ReadToEnd();
                sr.Close();
            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
            return "\"" + HttpUtility.UrlEncode(result) + "\"";
        }
        /// <summary>
        /// Poll发送邮件
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string Emails(string[] p)
        {
            return AlritiaEmail.SendMail(p[2], p[3], p[4]);
        }
        /// <summary>
        /// 邮件发送处理 发送单个
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string Email(string[] p)
        {
            try
            {
                // Slots: p[2] body, p[3] subject, p[4] SMTP host, p[5] sender address, p[6]
                // password, p[7] recipients separated by ;, p[8] display name, p[9] port (default
                // 25), p[10] "true" for SSL.
                System.Net.Mail.SmtpClient smtpClient = new System.Net.Mail.SmtpClient(p[4]);
                System.Net.Mail.MailAddress fromAddress = new System.Net.Mail.MailAddress(p[5], p.Length > 8 ? p[8] : "Example Sender");

                System.Net.Mail.MailMessage newMail;
                newMail = new System.Net.Mail.MailMessage();
                newMail.From = fromAddress;
                // An empty entry, such as one after a trailing ;, makes To.Add throw, and the send
                // returns the error reply.
                string[] toAddress = p[7].Split(';');
                for (int i = 0; i < toAddress.Length; i++)
                {
                    newMail.To.Add(toAddress[i]);

                }
                // The login name is the part of the sender address before @ (MailAddress.User).
                smtpClient.Credentials = new System.Net.NetworkCredential(fromAddress.User, p[6]);
                newMail.Subject = p[3];
                newMail.Body = p[2];
                // The timeout is in milliseconds, so this is 60 seconds.
                smtpClient.Timeout = 60000;
                string isssl = p.Length > 10 ? p[10] : "false";
                smtpClient.EnableSsl = isssl == "true" ? true : false;
                smtpClient.Port = int.Parse(p.Length > 9 ? p[9] : "25");
                smtpClient.Send(newMail);
                return "\"success\"";
            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }

        /// <summary>
        /// 保存邮件帐户
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string getEmail(string[] p)
        {
            string resultstr = "";
            // p[2] selects the action: 1 lists accounts, 2 saves one and 3 deletes one. Anything
            // else sends a test mail and saves the account only if the send succeeds.
            switch (p[2])
            {
                //jion 获得邮箱帐户列表
                case "1":
                    resultstr = AlritiaEmail.ListEmail();
                    break;
                //保存或更新邮箱
                case "2":
                    resultstr = AlritiaEmail.getEmails(p);
                    break;
                 //删除
                case "3":
                    resultstr = AlritiaEmail.delEmail(p);
                    break;
                default:
                    // Maps the account fields onto Email's slots: host from p[5], sender and
                    // recipient from p[3] (the test goes to the account itself), password from
                    // p[4], display name from p[7], port from p[6], SSL from p[8]. Subject and
                    // body are both testEmail.
                    string[] strarr = new string[]
                              {
                                   "", "Email","testEmail", "testEmail",
                                   p[5], p[3], p[4],
                                  p[3], p[7], p[6],
                                  p[8]
                               };
                    resultstr = Email(strarr);
                    if (resultstr == "\"success\"")
                    {

                        resultstr = AlritiaEmail.testSaveEmail(p);

                    }
                    break;
            }
            return resultstr;
        }
        #region session规则
        /// <summary>
        /// 获得用户拥有的权限
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string Session(string[] p)
        {
            if (uploadInfo.instance().Eright == String.Empty)
            {
                return "[]";
            }
            // Returns [["user"],["right1"],...]: the user name, then the Hseright value for each
            // comma-separated key in Eright. A key missing from Hseright, an empty one included,
            // makes ToString throw.
            string[] strdirton = uploadInfo.instance().Eright.Split(',');
            string moreinfo = "";
            Hashtable hstemp = uploadInfo.instance().Hseright;
            for (int i = 0; i < strdirton.Length; i++)
            {
                moreinfo += ",[\"" + hstemp[strdirton[i]].ToString() + "\"]";
            }
            string resultstr = "[[\"" + uploadInfo.instance().Username + "\"]" + moreinfo + "]";
            return resultstr;
        }
        /// <summary>
        /// logout规则
        /// </summary>
        /// <returns></returns>
        public static string LoginOut(string[] p)
        {
            // Clears the session's user name, right list and right map.
            uploadInfo.instance().Username = "";
            uploadInfo.instance().Eright = String.Empty;
            uploadInfo.instance().Hseright.Clear();
            return "\"success\"";
        }
        /// <summary>
        /// 获得原串的utf-8的md5加密
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string getPwd(string[] p)
        {
            // Hashes p[3] with getUTF8Hash whatever the ishash setting says.
            return "\"" + shaimd5.getUTF8Hash(p[3]) + "\"";
        }

        /// <summary>
        /// session修改密码
        /// </summary>
        /// <param name="p"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        public static string alterPwd(string[] p, Hashtable reqContent)
        {
            // p[5] is the current password, p[6] the new one, and p[7], when present, an extra
            // where condition. A logged-in user is required.
            if (uploadInfo.instance().Username == "")
            {
                return "\"error\"";
            }
            //直接写被修改密码的表
            if (usertableconfig != "")
            {
                // Table and column names from the last login replace p[2] to p[4].
                string[] arrusertableconfig = usertableconfig.Split(',');
                p[2] = arrusertableconfig[0];
                p[3] = arrusertableconfig[1];
                p[4] = arrusertableconfig[2];
            }
            string ishash = ConfigurationManager.AppSettings["ishash"];
            // oldpwd holds the hash of p[6], the value that gets written. The current password is
            // matched in both hash forms, as in LoginRule.
            string oldpwd = ishash == "1" ? shaimd5.getUTF8Hash(p[6]) : p[6];
            string oldmd5 = ishash == "1" ? shaimd5.getHash(p[5]) : p[5];
            string olds1md5 = ishash == "1" ? shaimd5.getUTF8Hash(p[5]) : p[5];
            string sqlstr = "update " + p[2] + " set " + p[4] + "='" + oldpwd + "'";

            string wherestr = p[3] + "='" + uploadInfo.instance().Username + "' and (" + p[4] + "='" + oldmd5 + "' or " + p[4] + "='" + olds1md5 + "')" + (p.Length > 7 ? " and " + p[7] : "");
            string existdata = "";
            AlritiaSQL ehaisql = new AlritiaSQL(existdata, reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
            // The check reads the altertime column of at most one matching row, using each
            // backend's row-limit syntax. The table therefore needs an altertime column, and
            // finding no row is reported as a wrong current password.
            if (ehaisql.CurDatatype == "3")
            {
                existdata = "select " + straltertime + " from " + p[2] + "  where rownum <=1 and " + wherestr;
            }
            else if (ehaisql.CurDatatype == "2" || ehaisql.CurDatatype == "4")
            {
                existdata = "select " + straltertime + " from " + p[2] + " where " + wherestr + " limit 0,1";
            }
            else if (ehaisql.CurDatatype == "5")
            {
                existdata = "select " + straltertime + " from " + p[2] + " where " + wherestr + " limit 1 OFFSET 0";
            }
            else
            {
                existdata = "select top 1 " + straltertime + " from " + p[2] + " where " + wherestr;
            }
            ehaisql.Sql = existdata;
            object result = ehaisql.ExecuteScalar();
            if (result != null)
            {
                if (ehaisql.CurDatatype == "3")
                {
                    sqlstr += "," + straltertime + "=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd hh24:mi:ss')";
                }
                else
                {
                    sqlstr += "," + straltertime + "='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                }
            }
            else
            {
                return "\"\",\"error\":\"旧密码不正确\"";
            }
            // The update repeats the user and password match but not the p[7] condition.
            sqlstr = sqlstr + "  where  " + p[3] + "='" + uploadInfo.instance().Username + "' and (" + p[4] + "='" + oldmd5 + "' or " + p[4] + "='" + olds1md5 + "')";
            ehaisql = new AlritiaSQL(sqlstr, reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
            int retresult = ehaisql.ExecuteNonQuery();
            // Success requires at least one changed row.
            if (retresult > 0)
            {
                return "\"success\"";
            }
            else
            {
                return "\"error\"";
            }
        }
        /// <summary>
        /// 用户自定义存储过程---存储过程初始化默认参数不用sql文件,存储过程类中参数不在互联网节点加载
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string ruleExtend(string[] p)
        {
            return RuleExtendProcess.instance().ruleExtend(p);
        }

        /// <summary>
        /// 用户自定义存储过程---存储过程初始化默认参数不用sql文件,存储过程类中参数在互联网节点加载(大数据量生成报表)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string ruleExtend(string[] p, Hashtable reqContent)
        {
            return RuleExtendProcess.instance().ruleExtendreqContent(p, reqContent);
        }
        /// <summary>
        /// 执行sql脚本
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string executeSql(string[] p)
        {
            IDataReader reader = null;
            try
            {
                // Runs p[2] on an AlritiaSQL built from the text alone. When the first word is
                // insert, update or alter, in any case, it runs as a non-query; everything else,
                // delete included, goes through ExecuteReader.
                if (p[2].Trim() == String.Empty)
                {
                    throw (new Exception());
                }
                string exe = p[2].Trim();
                string[] strexe = exe.Split(' ');
                Ehailog.writeLog(p[1], exe, "1");
                AlritiaSQL ehaisql = new AlritiaSQL(exe);
                if (strexe[0].ToLower().Trim() == "insert" || strexe[0].ToLower().Trim() == "update" || strexe[0].ToLower().Trim() == "alter")
                {
                    ehaisql.ExecuteNonQuery();
                    if (ehaisql.Error != "")
                    {
                        return "\"\",\"error\":\"" + HttpUtility.UrlEncode(ehaisql.Error) + "\"";
                    }
                    return "\"success\"";
                }
                string resultstr = "[";
                reader = ehaisql.ExecuteReader();
                int recordcount = 0;
                if (reader != null)
                {
                    // The first inner array holds the column names from the schema table,
                    // unencoded, and the URL-encoded data rows follow.
                    DataTable dt = reader.GetSchemaTable();
                    int collen = dt.Rows.Count;
                    resultstr += "[";
                    for (int i = 0; i < collen; i++)
                    {
                        resultstr += "\"" + dt.Rows[i]["ColumnName"].ToString() + "\",";
                    }
                    resultstr = resultstr.TrimEnd(',');
                    resultstr += "],";
                    while (reader.Read())
                    {
                        resultstr += "[";
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (((IDataRecord)reader)[i].ToString() != "null" || ((IDataRecord)reader)[i].ToString() != "")
                            {
                                resultstr += "\"" + System.Text.RegularExpressions.Regex.Replace(HttpUtility.UrlEncode(((IDataRecord)reader)[i].ToString()), "\\+", "%20") + "\"";
                            }
                            else
                            {
                                resultstr += "\"" + ((IDataRecord)reader)[i] + "\"";
                            }
                            if (i != reader.FieldCount - 1)
                            {
                                resultstr += ",";
                            }
                        }
                        resultstr += "],";
                        recordcount++;
                    }
                    reader.Close();
                    resultstr = resultstr.TrimEnd(',');
                    resultstr += "]";
                    return resultstr;
                }
                // A null reader returns an empty array with no header row.
                return "[]";
            }
            catch (Exception e)
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }
        }

        /// <summary>
        /// 事务Commit
        /// </summary>
        /// <param name="p"></param>
        /// <param name="strRequest"></param>
        /// <param name="language"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        public static string TransCommit(string[] p, string strRequest, string language, Hashtable reqContent)
        {
            // strRequest holds several rule requests separated by SplitInChar, each with fields
            // separated by SplitChar. The first request still carries the outer p[0] and p[1]
            // prefix.
            string[] strArrList = strRequest.Split(AlritiaGlobal.SplitInChar);
            //校验
            if (strArrList.Length < 1)
            {
                return "";
            }
            string curexe = "";
            string lastresult = "";
            StringBuilder sbexe = new StringBuilder();
            sbexe.Append("[");
            AlritiaSQL acsSql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);

            try
            {
                // Every step shares acsSql's transaction: each rule gets isTrans true and runs on
                // TranCommand, and the batch commits only after all steps have run.
                acsSql.InitTransaction();

                for (int i = 0; i < strArrList.Length; i++)
                {
                    curexe = strArrList[i];
                    if (i == 0)
                    {
                        string tempstr = p[0] + AlritiaGlobal.SplitChar + p[1] + AlritiaGlobal.SplitChar;
                        // Cuts the p[0] and p[1] prefix from the first request, so every request
                        // can be rebuilt below as p[0] + SplitChar + rest. For example,
                        // p0<s>p1<s>DBInsert<s>... becomes p0<s>DBInsert<s>....
                        curexe = curexe.Substring(tempstr.Length);
                    }
                    curexe = p[0] + AlritiaGlobal.SplitChar + curexe;
                    string[] strarrt = curexe.Split(AlritiaGlobal.SplitChar);
                    // When the second field is all digits, it is dropped, so strarrt[1] becomes
                    // the rule name.
                    if (Regex.IsMatch(strarrt[1], @"^\d+$"))
                    {
                        //处理第一个是时间的处理
                        StringBuilder sbnew = new StringBuilder(strarrt[0]);
                        for (int j = 2; j < strarrt.Length; j++)
                        {
                            sbnew.Append(AlritiaGlobal.SplitChar + strarrt[j]);
                        }
                        strarrt = sbnew.ToString().Split(AlritiaGlobal.SplitChar);
                    }
                    // Rule names map to the rules above running in the transaction. Names without
                    // Val check the code only when its slot is present, while names ending in Val
                    // require it. A failed check rolls back and returns at once.
                    switch (strarrt[1])
                    {
                        case "DBInsert":
                            if (strarrt.Length > 7)
                            {
                                if (vallidat.valationNo == null || strarrt[7].Trim() != vallidat.valationNo.ToString())
                                {
                                    acsSql.TranTrans.Rollback();
                                    lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                                    return lastresult;
                                }
                            }
                            lastresult = InsertOrUpdateRule(strarrt, false, acsSql, true, reqContent);
                            break;
                        case "DBInsertVal":
                            if (strarrt.Length > 7 && strarrt[7].Trim() != "" && vallidat.valationNo != null && strarrt[7].Trim() == vallidat.valationNo.ToString())
                            {
                                lastresult = InsertOrUpdateRule(strarrt, false, acsSql, true, reqContent);
                            }
                            else
                            {
                                acsSql.TranTrans.Rollback();
                                lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                                return lastresult;

                            }
                            break;
                        case "DBInsertReId":
                            if (strarrt.Length > 7)
                            {
                                if (vallidat.valationNo == null || strarrt[7].Trim() != vallidat.valationNo.ToString())
                                {
                                    acsSql.TranTrans.Rollback();
                                    lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                                    return lastresult;
                                }
                            }
                            lastresult = InsertOrUpdateRule(strarrt, true, acsSql, true, reqContent);
                            break;
                        case "DBInsertReIdVal":
                            if (strarrt.Length > 7 && strarrt[7].Trim() != "" && vallidat.valationNo != null && strarrt[7].Trim() == vallidat.valationNo.ToString())
                            {
                                lastresult = InsertOrUpdateRule(strarrt, true, acsSql, true, reqContent);
                            }
                            else
                            {
                                acsSql.TranTrans.Rollback();
                                lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                                return lastresult;

                            }
                            break;
                        case "DBSelect":
                            lastresult = SelectRule(strarrt, language, acsSql, true, reqContent);
                            break;
                        case "DBDelete":
                            lastresult = DeleteRule(strarrt, acsSql, true, reqContent);
                            break;
                        case "InsertSelect":
                            lastresult = InsertSelect(strarrt, acsSql, true, reqContent);
                            break;
                        case "Update":
                            if (strarrt.Length > 5)
                            {
                                if (vallidat.valationNo == null || strarrt[5].Trim() != vallidat.valationNo.ToString())
                                {
                                    acsSql.TranTrans.Rollback();
                                    lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                                    return lastresult;
                                }
                            }
                            lastresult = UpdateRule(strarrt, acsSql, true, reqContent);
                            break;
                        case "UpdateVal":
                            if (strarrt.Length > 5 && strarrt[5].Trim() != "" && vallidat.valationNo != null && strarrt[5].Trim() == vallidat.valationNo.ToString())
                            {
                                lastresult = UpdateRule(strarrt, acsSql, true, reqContent);
                            }
                            else
                            {
                                acsSql.TranTrans.Rollback();
                                lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode("验证码验证失败！") + "\"";
                                return lastresult;

                            }
                            break;
                        // An unknown rule name runs nothing, and the previous lastresult (empty on
                        // the first request) is appended again.
                        default:
                            break;
                    }
                    // Results collect into one array in request order. A rule that reports an
                    // error in its text without throwing neither stops nor rolls back the batch.
                    sbexe.Append(lastresult);
                    if (i < strArrList.Length - 1)
                    {
                        sbexe.Append(",");
                    }
                }
                // CommitTransaction returns "1" on success; any other text is returned as the
                // error.
                string result = acsSql.CommitTransaction();
                if (result != "1")
                {
                    lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode(result) + "\"";
                    return lastresult;
                }
            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                // Exceptions rethrown by the rules land here and undo every step.
                acsSql.TranTrans.Rollback();
                lastresult = "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
                return lastresult;
            }
            finally
            {
                // The connection is closed on every path, including the early returns after a
                // rollback.
                if (acsSql.TranConnection.State != ConnectionState.Closed)
                {
                    acsSql.TranConnection.Close();
                }
            }
            sbexe.Append("]");
            return sbexe.ToString();
        }

        /// <summary>
        /// nextno --系统单据编号生成/key区分不同程序中同一编号不重复/2010-03月日葵48天/encode=true4810/03 取36u+P.5m
        /// </summary>
        /// <param name="p"></param>
        /// <param name="strRequest"></param>
        /// <param name="reqContent"></param>
        /// <returns></returns>
        public static string GetNo(string[] p, string strRequest, Hashtable reqContent)
        {
            try
            {
                // Numbers have the form prefix + period + counter. p[2] is the prefix and cache
                // key. p[3] "1" uses the current time formatted by p[4] as the period; otherwise
                // p[4] itself is the period. p[5] is a zero template that fixes the counter width,
                // and p[6] and p[7] are the table and column searched when the prefix is not
                // cached. Example: prefix SO, format yyyyMM and template 0000 give SO + month +
                // 0043 when the highest stored counter for the month is 0042.
                string result = "";
                string curbillNo;
                // Cached prefix: the database is not read again. A changed period restarts the
                // counter at the template's first value; otherwise the counter is incremented.
                // Rows written by other processes are not seen once the prefix is cached.
                if (DicNO.ContainsKey(p[2]))
                {
                    //handle1
                    if (p[3] == "1")
                    {
                        curbillNo = DateTime.Now.ToString(p[4]);
                        result =  curbillNo;//按月
                    }
                    else if (p[4] != "")
                    {
                        result = p[4];
                    }
                    //因为通过计划任务导致string类型可能不匹配，需要回置。
                    lock (DicNO)
                    {
                        if (DicNO[p[2]][0] != result)
                        {
                            // Example: template 0000 gives 10000 + 1 = 10001, and dropping the
                            // leading 1 leaves 0001 as the first counter.
                            DicNO[p[2]] = new string[] { result, (Convert.ToInt64("1" + p[5]) + 1).ToString().Substring(1) };
                        }
                        else
                        {
                            getnochild(p[2]);
                        }
                        result = p[2] + DicNO[p[2]][0] + DicNO[p[2]][1];
                        //返回字符串 多个类型处理为string
                        return "\"" + result + "\"";

                    }
                }
                AlritiaSQL ehaisql = new AlritiaSQL("", reqContent["constring"], reqContent["datatype"], reqContent["spath"]);
                // Reads the highest counter as the last len(p[5]) characters of the column,
                // compared as text. Template 0000 on column no gives substring(no, len(no)+1-4,
                // len(no)).
                string sqlstr = "select max(substring(" + p[7] + ",len(" + p[7] + ")+1-" + p[5].Length + ",len(" + p[7] + "))) from " + p[6];
                if (p[3] == "1")
                {
                    curbillNo = DateTime.Now.ToString(p[4]);
                    result = curbillNo;
                    // Restricts to numbers of the current period: the characters right after the
                    // prefix, as many as the format string p[4] has. The format must therefore
                    // produce text of its own length; yyyyMM, for example, produces six digits.
                    sqlstr += " where substring(" + p[7] + "," + (p[2].Length + 1) + "," + p[4].Length + ")='" + curbillNo + "'";
                }
                else if (p[4] != "")
                {
                    result = p[4];
                    sqlstr += " where substring(" + p[7] + "," + (p[2].Length + 1) + "," + p[4].Length + ")='" + p[4] + "'";
                }
                // Translates function names per backend: length for 2 and 5, substr and LENGTH for
                // Oracle, substr and length for SQLite.
                if (ehaisql.CurDatatype == "2" || ehaisql.CurDatatype == "5")
                {
                    sqlstr = Regex.Replace(sqlstr, "len\\(", "length(", RegexOptions.IgnoreCase);
                }
                else if (ehaisql.CurDatatype == "3")
                {
                    ///oracle substring===>substr(alter,5,2)
                    sqlstr = Regex.Replace(sqlstr, "substring\\(", "substr(", RegexOptions.IgnoreCase);
                    ////oracle len ==> LENGTH
                    sqlstr = Regex.Replace(sqlstr, "len\\(", "LENGTH(", RegexOptions.IgnoreCase);
                }
                else if (ehaisql.CurDatatype == "4")
                {
                    sqlstr = Regex.Replace(sqlstr, "substring\\(", "substr(", RegexOptions.IgnoreCase);
                    sqlstr = Regex.Replace(sqlstr, "len\\(", "length(", RegexOptions.IgnoreCase);
                }
                ehaisql.Sql = sqlstr;
                object obj = ehaisql.ExecuteScalar();
                Ehailog.writeLog(p[1], sqlstr, "1");
                if (obj != null && obj.ToString() != "")
                {
                    lock (DicNO)
                    {
                        if (!DicNO.ContainsKey(p[2]))
                        {
                            // If another request cached the prefix meanwhile, its counter is
                            // incremented instead of the stored maximum.
                            DicNO.Add(p[2], new string[] { result, obj.ToString().Substring(obj.ToString().Length - p[5].Length) });
                        }
                        getnochild(p[2]);
                        result = p[2] + DicNO[p[2]][0] + DicNO[p[2]][1];
                        return "\"" + result + "\"";
                    }
                }
                else
                {
                    lock (DicNO)
                    {
                        if (!DicNO.ContainsKey(p[2]))
                        {
                            // Nothing stored for this period yet: the counter starts at the
                            // template's first value, such as 0001.
                            DicNO.Add(p[2], new string[] { result, (Convert.ToInt64("1" + p[5]) + 1).ToString().Substring(1) });
                        }
                        else if (DicNO[p[2]][0] != result)
                        {
                            DicNO[p[2]] = new string[] { result, (Convert.ToInt64("1" + p[5]) + 1).ToString().Substring(1) };
                        }
                        else
                        {
                            getnochild(p[2]);
                        }
                        result = p[2] + DicNO[p[2]][0] + DicNO[p[2]][1];
                    }
                }
                //返回字符串 多个类型处理为string
                return "\"" + result + "\"";

            }
            catch (Exception e)
            {
                Ehailog.writeLog(p[1], e.ToString(), "Exception");
                return "\"\",\"error\":\"" + HttpUtility.UrlEncode(e.ToString()) + "\"";
            }

        }
        /// <summary>
        /// 自增加
        /// </summary>
        /// <param name="p2"></param>
        private static void getnochild(string p2)
        {
            // Increments while keeping the width, by putting 1 in front before adding and dropping
            // it after. Example: 0099 gives 10099 + 1 = 10100, returned as 0100; 9999 gives 20000
            // and wraps to 0000.
            string maxno = (Convert.ToInt64("1" + DicNO[p2][1]) + 1).ToString().Substring(1);
            DicNO[p2] = new string[] { DicNO[p2][0], maxno };
        }
        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static string GetUserInfo(string[] p)
        {
            // Joins p[2] and p[3] with a comma and returns destring's Base64 text in quotes.
            return "\"" + destring(p[2] + "," + p[3]) + "\"";
        }

        #region 一些方法
        internal static string destring(string str1)
        {
            //截取帐号和密码
            byte[] s = Encoding.UTF8.GetBytes(str1);
            // Turns the text's UTF-8 bytes into Base64 after adding 1 to bytes at even positions
            // and subtracting 1 at odd ones; enstring reverses this. Example: "ab" (bytes 97, 98)
            // becomes bytes 98, 97, which is Base64 "YmE=". A byte 255 at an even position, or 0
            // at an odd one, leaves the byte range. Convert.ToByte then throws OverflowException,
            // and the exception message is returned in place of the result.
            try
            {
                //转换
                for (int i = 0; i < s.Length; i++)
                {
                    int temp = -1;
                    if (i % 2 == 0)
                        temp = int.Parse(s[i].ToString()) + 1;
                    else
                        temp = int.Parse(s[i].ToString()) - 1;

                    s[i] = Convert.ToByte(temp);
                }
                return Convert.ToBase64String(s);
            }
            catch (Exception e)
            {
                Ehailog.writeLog("destring", e.ToString(), "else");
                return e.Message;
            }
        }
        internal static string enstring(string str1)
        {
            //截取帐号和密码
            try
            {
                // Reverses destring: decodes the Base64, subtracts 1 at even positions, adds 1 at
                // odd ones, and decodes the bytes as UTF-8. Text that is not valid Base64, or a
                // byte leaving the range, returns the exception message instead.
                byte[] s = Convert.FromBase64String(str1);
                //转换
                for (int i = 0; i < s.Length; i++)
                {
                    int temp = -1;
                    if (i % 2 == 0)
                        temp = int.Parse(s[i].ToString()) - 1;
                    else
                        temp = int.Parse(s[i].ToString()) + 1;
                    s[i] = Convert.ToByte(temp);
                }
                return Encoding.UTF8.GetString(s);
            }
            catch (Exception e)
            {
                Ehailog.writeLog("enstring", e.ToString(), "else");
                return e.Message;
            }
        }
        #endregion
        #endregion
    }


}

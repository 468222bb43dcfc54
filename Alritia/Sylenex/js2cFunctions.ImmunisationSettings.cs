/*
 * Produces the strings the immunisation pages consume: vaccine header and code lists read from the
 * BacterinChild, Zhenci and Bacterin tables, the column grouping kept under IMMHEAD in the cached
 * "System" XML document, a printable per-class vaccination register, recommended dates for single
 * doses, and a monthly day count for a pantry plan. XML documents are shared through
 * DomDataBase.instance().domDB, keyed by name and filled through LoadXmlDom when a key is empty,
 * so a change to a cached document is seen by every later call until it is saved or reloaded.
 * Database work goes through AccessSQL, and every reader opened here is also closed in a finally
 * block. The dose-date methods treat codes sharing their first six characters as doses of one
 * vaccine, and read a Hashtable of recorded values in which "", 0, 2, 3 and 4 are state codes and
 * anything else is a date.
 */
namespace Alritia.Sylenex
{
    using System;
    using System.Collections;
    using System.Data.OleDb;
    using System.Text;

    public static partial class js2cFunctions
    {
        /// <summary>
        /// Returns the fixed column titles and one title per dose, each ending in "@", then "#" and
        /// the dose codes joined by "@". A row with bname A, name B and Bccode C adds the title
        /// "AB[C]" and the code "C"; the query's order by sort and BcCode sets the column order.
        /// </summary>
        public static string ImmHead()
        {
            string descrip;
            OleDbDataReader dr = null;
            // The trailing "@" means the Remove below always drops a separator, never part of a
            // title.
            StringBuilder sb = new StringBuilder("班级@编号@姓名@档案号@性别@出生日期@民族@入学日期@入托类型@");
            StringBuilder sbCode = new StringBuilder();
            try
            {
                dr = AccessSQL.ExecuteReader("select Bccode, name, bname from BacterinChild, Zhenci,Bacterin where BacterinChild.Zhenci = Zhenci.id and BacterinChild.bcode = Bacterin.bcode order by sort,BacterinChild.BcCode", out descrip);
                while ((dr != null) && dr.Read())
                {
                    sb.Append(dr[2].ToString() + dr[1].ToString() + "[" + dr[0].ToString() + "]@");
                    sbCode.Append(dr[0].ToString() + "@");
                }
                sb.Remove(sb.Length - 1, 1).Append("#" + sbCode.Remove(sbCode.Length - 1, 1).ToString());
                return sb.ToString();
            }
            finally
            {
                if ((dr != null) && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }

        }

        /// <summary>
        /// Returns a JavaScript array literal with one entry per IMMHEAD ITEM: its NAME's ID and
        /// text, and an items list from the ITEM's IMMS/IMM children, each with PID, ID and a text
        /// that puts the NAME text before the IMM text. Keys are unquoted, so the result is
        /// JavaScript object syntax rather than strict JSON.
        /// </summary>
        public static string initImmConfig()
        {
            // The System document is loaded only when the cache has no entry for it.
            if (DomDataBase.instance().domDB["System"] == null)
            {
                LoadXmlDom("System");
            }
            System.Xml.XmlNodeList nodelist = ((System.Xml.XmlDocument)DomDataBase.instance().domDB["System"]).SelectNodes("Systems/IMMHEAD/ITEM");
            if (nodelist.Count == 0)
                return "[]";
            StringBuilder sb = new StringBuilder("[");
            foreach (System.Xml.XmlNode node in nodelist)
            {
                System.Xml.XmlNode namenode = node.SelectSingleNode("NAME");
                System.Xml.XmlNodeList cnodelist = node.SelectNodes("IMMS/IMM");
                sb.Append("{id : '" + namenode.Attributes["ID"].Value + "',text:'" + namenode.InnerText + "',items:[");
                foreach (System.Xml.XmlNode cnode in cnodelist)
                    sb.Append("{pid : '" + cnode.Attributes["PID"].Value + "',id:'" + cnode.Attributes["ID"].Value + "',text:'" + namenode.InnerText + cnode.InnerText + "'},");
                // The last comma of each items list, and after the loop the last comma of the
                // outer list, are dropped before the bracket is closed.
                sb.Remove(sb.Length - 1, 1).Append("]},");
            }
            sb.Remove(sb.Length - 1, 1).Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a JavaScript object keyed by bcode; each value holds id, text (the bname), items
        /// as [name, bccode] pairs, and keys mapping each bccode to its name.
        /// </summary>
        public static string getImmArray()
        {
            string descrip;
            // Ordering by a.bcode keeps each code's rows together; the loop closes a group
            // whenever the code changes, so unordered rows would emit the same key more than once.
            string strsql = "SELECT a.bcode, b.bname,a.bccode, c.name from bacterinchild as a,bacterin as b, zhenci as c where a.bcode = b.bcode and a.Zhenci = c.id order by a.bcode";
            OleDbDataReader dr = null;
            string tmpcode = "";
            StringBuilder sb = new StringBuilder();
            string strvalues = "";
            string strkeys = "";
            try
            {
                dr = AccessSQL.ExecuteReader(strsql, out descrip);
                while (dr != null && dr.Read())
                {
                    // A new code closes the previous group, if there is one, by dropping the
                    // trailing commas of strvalues and strkeys, then opens the next group.
                    if (tmpcode != dr[0].ToString())
                    {
                        if (sb.Length != 0)
                            sb.Append(strvalues.Substring(0, strvalues.Length - 1) + "], keys : {" + strkeys.Substring(0, strkeys.Length - 1) + "}},");
                        sb.Append("'" + dr[0].ToString() + "' : {id:'" + dr[0].ToString() + "',text:'" + dr[1].ToString() + "',items:[");
                        tmpcode = dr[0].ToString();
                        strvalues = "";
                        strkeys = "";
                    }
                    strvalues += "['" + dr[3].ToString() + "','" + dr[2].ToString() + "'],";
                    strkeys += "'" + dr[2].ToString() + "' : '" + dr[3].ToString() + "',";
                }
                // The last group is closed with three braces: keys, the group, and the outer
                // object whose opening brace is added on return.
                if (sb.Length != 0)
                    sb.Append(strvalues.Substring(0, strvalues.Length - 1) + "], keys : {" + strkeys.Substring(0, strkeys.Length - 1) + "}}}");
                return "{" + sb.ToString();
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
            }
        }

        /// <summary>
        /// Builds the printable vaccination register as HTML. Each selected person, an FO node in
        /// the Class document, becomes one row whose dose cells come from a pivot query over
        /// CurBacterin; with radcls "1" everyone goes into a single table with a class column,
        /// otherwise one table is emitted per class.
        /// </summary>
        public static string ImmStaticReport(string Zhenci, string selclass, string begintime, string endtime, string reporter, string reportDate, string localtion, string radcls)
        {
            OleDbConnection pconn = new OleDbConnection(AccessSQL.GetConnection());
            OleDbCommand pcmd = pconn.CreateCommand();
            // The incoming Zhenci value is replaced by this fixed list, split on Sp.s3; its order
            // is the order of the dose cells and has to match the column heads of the template.
            Zhenci = "KaJieM1ωYiGanM1ωYiGanM2ωYiGanM3ω-1ωJiHuiM1ωJiHuiM2ωJiHuiM3ωJiHuiM4ωBaiBPo1ωBaiBPo2ωBaiBPo3ωBaiBPo4ωBaiBPo5ωMaFeng1ωMaZhen1ωMaZhen2ωMaFens2ωMaFens3ωLiuNao1ωLiuNao2ωLiuNao3ω-1ωYiNaoM1ωYiNaoM2ωJiaGan1ωJiaGan2ωShuiDo1ωShuiDo2";
            string[] strzhenci = Zhenci.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            StringBuilder strsql = new StringBuilder("select ");

            for (int i = 0; i < strzhenci.Length; i++)
            {
                // One column per code: max over the person's rows picks the single non-empty
                // value, which is a check mark when state is 2 and the BTime otherwise.
                strsql.Append("max(IIF(bccode = '" + strzhenci[i] + "' ,IIF(state=2,'√',btime),'')),");
            }
            // The query is prepared once and run again for each person with only @pid changed.
            strsql.Remove(strsql.Length - 1, 1).Append(" from curbacterin where pid=@pid group by pid");
            pcmd.CommandText = strsql.ToString();
            OleDbParameter pas = new OleDbParameter("@pid", OleDbType.Char);
            pcmd.Parameters.Add(pas);
            System.Xml.XmlNodeList nodelist = null;
            // The range filters are XPath text: a yyyy-MM-dd bound loses its dashes and is
            // compared as an eight-digit number with JDAY stripped of dashes; an empty bound adds
            // no condition.
            string strtime = string.IsNullOrEmpty(begintime) ? "" : " and translate(@JDAY,'-','')>=" + begintime.Replace("-", string.Empty);
            strtime += string.IsNullOrEmpty(endtime) ? "" : " and translate(@JDAY,'-','')<=" + endtime.Replace("-", string.Empty);
            // With selclass "-1" or radcls "1" people under every KI are taken, otherwise only
            // those under the KI whose ID equals selclass, quoted by ImmXPathLiteral.
            // LocationXPath's result continues the FO predicate right after @ID.
            if (selclass == "-1" || radcls == "1")
                nodelist = ((System.Xml.XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI/FO[@ID " + AlritiaOldEkang.LocationXPath(localtion) + strtime + "]");
            else
                nodelist = ((System.Xml.XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[@ID=" + ImmXPathLiteral(selclass) + "]/FO[@ID " + AlritiaOldEkang.LocationXPath(localtion) + strtime + "]");
            OleDbDataReader dr = null;
            // Format slots: {0} body rows, {1} region, {2} school name, {3} class name, {4}
            // reporter, {5} report date. The radcls checks hide the class field in the subtitle
            // and add a class column to the table head instead.
            string tableModel = "<div style='width: 100%; font-size: 14pt; text-align: center'><div><div style='font-size: 22pt; width: 100%; font-weight : bold;'>儿童免疫规划疫苗接种情况登记表（托幼园所、学校用）</div><div style='text-align: left;'><table class='immreportsubtitle' border=0 cellspacing=0 cellpadding=0 ><tr><td colspan = 5 style='font-size: 22pt;padding : 0px 0px 3px 0px;'>附件6</td></tr><tr><td style='width: 25%;padding : 0px 0px 3px 0px;'>区（县）：<input type='text' style='width : 60px;' value='{1}' /></td><td style='width: 30%;padding : 0px 0px 3px 0px; '>学校名称：<input type='text' style='border: none; border-bottom: solid 1px black; width : 60%;' value='{2}' /></td><td style='width: 15%;padding : 0px 0px 3px 0px;" + ((radcls == "1") ? "display:none;" : "") + " '>班级：<input type='text' style='border: none; border-bottom: solid 1px black;width:60px;' value='{3}' /></td><td style='width: 15%;padding : 0px 0px 3px 0px; '>填表人：<input type='text' style='border: none; border-bottom: solid 1px black;width:60px; ' value='{4}' /></td><td style='width: 15%;padding : 0px 0px 3px 0px;'>填表日期：<input type='text' style='border: none; border-bottom: solid 1px black;width:80px; ' value='{5}' /></td></tr></table></div></div><table class='immreporttable' style='width:100%;height:100%;' cellspacing=0 cellpadding=0><thead><tr><th rowspan='2'>是否<br />需要<br />补种</th>" + ((radcls == "1") ? "<th rowspan='2'>班&nbsp;级</th>" : "") + "<th rowspan='2'>姓&nbsp;名</th><th rowspan='2'>建证<br />省份<br />①北<br />京②<br />外地</th><th rowspan='2'>出生<br />日期</th><th rowspan='2'>户<br /><br />籍</th><th rowspan='2'>性<br /><br />别</th><th rowspan='2'>是<br />否<br />有<br />证</th><th rowspan='2'>卡介<br />苗</th><th colspan='4'>乙肝</th><th colspan='4'>脊灰</th><th colspan='4'>百白破</th><th rowspan='2'>白<br /><br />破</th><th rowspan='2'>麻<br />疹<br />/<br />麻<br />风</th><th colspan='2'>麻风腮</th><th colspan='2'>A群<br />流脑</th><th colspan='2'>A+C<br />群流脑</th><th colspan='2'>乙脑</th><th colspan='2'>甲肝</th><th colspan='2'>水<br />痘</th></tr><tr><th>1</th><th>2</th><th>3</th><th>4</th><th>1</th><th>2</th><th>3</th><th>4</th><th>1</th><th>2</th><th>3</th><th>4</th><th>1</th><th>2</th><th>1</th><th>2</th><th>1</th><th>2</th><th>1</th><th>2</th><th>1</th><th>2</th><th>1</th><th>2</th></tr></thead><tbody>{0}</tbody><tfoot class='immfoot'><tr><td colspan=35 style='text-align: left;font-weight: bolder;'>填表说明：请根据预防接种证记录如实在疫苗每剂次处空格中填写接种日期。本次活动补种的疫苗应用红色笔写入接种日期。是否统计水痘全市不作统一要求，由区县疾控中心统一规定。</td></tr></tfoot></table></div>";
            // Both values are HTML-encoded because they go inside value attributes of the
            // template.
            reporter = System.Net.WebUtility.HtmlEncode(reporter);
            reportDate = System.Net.WebUtility.HtmlEncode(reportDate);
            StringBuilder sball = new StringBuilder();
            StringBuilder sb = new StringBuilder();
            try
            {
                pconn.Open();
                for (int i = 0; i < nodelist.Count; i++)
                {
                    // When the parent KI changes, the rows gathered so far become the previous
                    // class's table. SelectNodes returns nodes in document order, so each class's
                    // people are adjacent.
                    if (i > 0 && nodelist[i - 1].ParentNode != nodelist[i].ParentNode && radcls != "1")
                    {
                        sball.Append(string.Format(tableModel, sb.ToString(), GetSchoolRegion(), GetSchoolName(), nodelist[i - 1].ParentNode.Attributes["NA"].Value, reporter, reportDate,nodelist[i - 1].ParentNode.Attributes["ID"].Value));
                        sb = new StringBuilder();
                    }
                    pcmd.Parameters["@pid"].Value = nodelist[i].Attributes["ID"].Value;
                    dr = pcmd.ExecuteReader();
                    if (dr != null && dr.Read())
                    {
                        sb.Append("<tr><td style='height : 60px;'><input class='sgridinput' type='text' style='width : 30px; font-size : 14pt;' value='否' /></td>");
                        sb.Append((radcls == "1") ? "<td style='white-space : nowrap;height : 60px;'>" + nodelist[i].ParentNode.Attributes["NA"].Value + "</td>" : "");
                        string localname = nodelist[i].Attributes["LOCATION"].Value;
                        // The household cell shows LOCATION when AREA is missing or empty, AREA
                        // when LOCATION is "外埠", and LOCATION otherwise.
                        sb.Append("<td style='white-space : nowrap;height : 60px;'>" + nodelist[i].Attributes["NA"].Value + "</td><td><input class='sgridinput' type='text' style='width : 30px; font-size : 14pt;'  value='①' /></td><td>" + nodelist[i].Attributes["BDAY"].Value + "</td><td>" + (nodelist[i].Attributes["AREA"] == null || string.IsNullOrEmpty(nodelist[i].Attributes["AREA"].Value) ? localname : localname == "外埠" ? nodelist[i].Attributes["AREA"].Value : localname) + "</td><td>" + nodelist[i].Attributes["SEX"].Value + "</td><td><input type='text' style='width : 30px; font-size : 14pt;' value='是' /></td>");
                        for (int j = 0; j < dr.FieldCount; j++)
                        {
                            string printstring = dr[j].ToString().Trim();
                            // Fields 14, 15 and 16 share one cell: the first non-empty of the
                            // three is shown and j moves past the other two, so three query
                            // columns give one table cell.
                            if (j == 14)
                            {
                                j++;
                                if (printstring == "")
                                    printstring = dr[j].ToString().Trim();
                                j++;
                                if (printstring == "")
                                    printstring = dr[j].ToString().Trim();
                            }
                            // A value longer than four characters is taken as yyyy-MM-dd: its
                            // first two characters are dropped and each dash becomes a period and
                            // a line break, so it prints as yy, MM and dd on three lines. Shorter
                            // values such as the check mark print unchanged; an empty value prints
                            // two non-breaking spaces.
                            sb.Append("<td>" + (printstring.Length > 4 ? printstring.Substring(2, printstring.Length - 2).Replace("-", ".<br />") : (printstring != "" ? printstring : "&nbsp;&nbsp;")) + "</td>");
                        }
                        sb.Append("</tr>");
                        // The reader is closed before the command runs for the next person; the
                        // check below also closes one that returned no row.
                        dr.Close();
                        dr = null;
                    }
                    if (dr != null && !dr.IsClosed)
                    {
                        dr.Close();
                        dr = null;
                    }
                }
                // The last class's rows are flushed here; with no people at all one empty table
                // with a blank class is returned.
                if (nodelist.Count > 0)
                    sball.Append(string.Format(tableModel, sb.ToString(), GetSchoolRegion(), GetSchoolName(), nodelist[nodelist.Count - 1].ParentNode.Attributes["NA"].Value, reporter, reportDate, nodelist[nodelist.Count - 1].ParentNode.Attributes["ID"].Value));
                else
                    sball.Append(string.Format(tableModel, sb.ToString(), GetSchoolRegion(), GetSchoolName(), "", reporter, reportDate, ""));
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (dr != null && !dr.IsClosed)
                {
                    dr.Close();
                    dr = null;
                }
                if (pconn != null)
                    pconn.Close();
            }
            // An exception inside the try is discarded, so the result then holds only the tables
            // finished before it.
            return sball.ToString();
        }

        /// <summary>
        /// Wraps a value as an XPath 1.0 string literal: single quotes when it has no apostrophe,
        /// double quotes when it has no double quote, and concat() when it has both, so ab'c"d
        /// becomes concat('ab',"'",'c"d'). Null is treated as empty.
        /// </summary>
        private static string ImmXPathLiteral(string value)
        {
            value = value ?? "";
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Writes PID and ID values from immConfig into the IMM nodes under IMMHEAD and saves the
        /// System document, returning "1"; after an exception the document is loaded again and "0"
        /// is returned.
        /// </summary>
        public static string saveImmConfig(string immConfig)
        {
            System.Xml.XmlNode headnode = ((System.Xml.XmlDocument)DomDataBase.instance().domDB["System"]).SelectSingleNode("//IMMHEAD");
            string[] cs = immConfig.Split(new string[] { Sp.s3 }, StringSplitOptions.None);
            System.Xml.XmlNodeList immnodes = headnode.SelectNodes("ITEM/IMMS/IMM");
            try
            {
                // immConfig is read in groups of three: group k updates the k-th IMM node in
                // document order across all ITEMs, its second value becoming PID and its third ID;
                // the first value is not read.
                for (int i = 0; i < cs.Length; i += 3)
                {
                    // Groups beyond the node count are ignored, and nodes whose PID is empty or
                    // "-1" keep their values.
                    if (i / 3 < immnodes.Count && immnodes[i / 3].Attributes["PID"].Value.Length > 0 && immnodes[i / 3].Attributes["PID"].Value != "-1")
                    {
                        immnodes[i / 3].Attributes["PID"].Value = cs[i + 1];
                        immnodes[i / 3].Attributes["ID"].Value = cs[i + 2];
                    }
                }
                DomDataBase.instance().Save("System");
                return "1";
            }
            catch (Exception e)
            {
                LoadXmlDom("System");
                return "0";
            }
        }

        /// <summary>
        /// 获取各个针次的推荐接种日期
        /// </summary>
        /// <param name="curAge">当前年龄</param>
        /// <param name="hsbcTime">已经接种过的针次时间设置</param>
        /// <param name="bc">针次对象</param>
        /// <param name="b">针次下标</param>
        /// <param name="arrBcCode">所有的针次代码</param>
        /// <param name="preautoDate">按周计算时上次计算的时间，用于指示该用那个时间计算</param>
        /// <param name="curbcDays">当前针次之前的间隔</param>
        public static string getautoData(string curAge, DateTime dtme, Hashtable hsbcTime, BacterinChildInfo bc,
            string[] arrBcCode, int b, string preautoDate, ref int curbcDays)
        {
            // The base date starts at birth, and curbcDays is the running interval added to it.
            DateTime dtSchoolUpDate = dtme;
            // A change in the first six characters of the code starts a new vaccine, so the
            // interval restarts at this dose's DayNum and the base stays at birth.
            if (b > 0 && arrBcCode[b - 1].Substring(0, 6) != arrBcCode[b].Substring(0, 6))
            {
                curbcDays = bc.DayNum;
            }
            else
            {
                // Within one vaccine the DayNum values add up from the base. A previous dose
                // recorded with a date becomes the new base and only this DayNum counts; a
                // previous dose with no record uses the date computed for it, passed in as
                // preautoDate; one holding only a state code leaves base and sum unchanged.
                curbcDays += bc.DayNum;
                if ((b > 0))
                {
                    if (hsbcTime.ContainsKey(arrBcCode[b - 1]))
                    {
                        string preDate = hsbcTime[arrBcCode[b - 1]].ToString().Trim();
                        if (preDate != "" && preDate != "2" && preDate != "3" && preDate != "4" && preDate != "0")
                        {
                            dtSchoolUpDate = Convert.ToDateTime(preDate);
                            curbcDays = bc.DayNum;
                        }
                    }
                    else if (preautoDate != "")
                    {
                        dtSchoolUpDate = Convert.ToDateTime(preautoDate);
                        curbcDays = bc.DayNum;
                    }
                }
            }

            DateTime dt8m;
            // Age is read as whole years plus two digits of months, the same way
            // getPIHeadAndContent reads it.
            if (bc.Age.ToString().IndexOf('.') >= 0)
            {
                string[] s = bc.Age.ToString("F2").Split(new char[] { '.' });
                string mm = s[1];
                dt8m = dtme.AddYears(int.Parse(s[0]));
                if (int.Parse(mm) != 0)
                    dt8m = dt8m.AddMonths(int.Parse(mm));
            }
            else
                dt8m=dtme.AddYears(int.Parse(bc.Age.ToString()));
            DateTime tBcDate = dtSchoolUpDate.AddDays(curbcDays);
            // The later of the age date and base plus interval wins: a previous dose recorded on
            // date D with DayNum 28 gives D plus 28 days unless the age date falls later.
            dt8m = dt8m.CompareTo(tBcDate) < 0 ? tBcDate : dt8m;
            // No date is returned before curAge reaches the dose's Age, and that empty result
            // leaves the next dose without a preautoDate.
            string reval = double.Parse(curAge) >= bc.Age ? dt8m.ToString("yyyy-MM-dd") : "";
            return reval;
        }

        /// <summary>
        /// 获取各个针次的推荐接种日期
        /// </summary>
        /// <param name="strday">当前日期</param>
        /// <param name="strdtme">出生日期</param>
        /// <param name="hsbcTime">已经接种过的针次时间设置</param>
        /// <param name="curBcCode">当前针次代码</param>
        /// <param name="strImm">疫苗代码</param>
        public static string getautoDataByBcCode(string strday, string strdtme, Hashtable hsbcTime, string curBcCode, string strImm)
        {
            // An empty strImm means the vaccine is taken from the first six characters of
            // curBcCode.
            strImm = strImm == "" ? curBcCode.Substring(0, 6) : strImm;
            ArrayList alimmcode = new ArrayList();
            // The dose list comes from the hsImmBcChild cache when present; otherwise
            // sethsBcCodeInfo is called with the code in SQL quotes, apostrophes doubled.
            if (hsImmBcChild.Contains(strImm))
                alimmcode = (hsImmBcChild[strImm] as ArrayList);
            else
                alimmcode = sethsBcCodeInfo("'" + strImm.Replace("'", "''") + "'", "");
            DateTime dtSchoolUpDate = Convert.ToDateTime(strdtme);
            DateTime dtme = Convert.ToDateTime(strdtme);
            int curbcDays = 0;
            string reval = "";
            string currentAge = Function.GetAgeFromDate(strdtme, strday);
            string preDate = "";
            DateTime tempdtSchoolup = Convert.ToDateTime(strday);
            int tmpflag = 0;
            // Doses are walked in list order, summing DayNum from birth until a previous dose with
            // a recorded date resets the base to that date and the sum to this DayNum. tmpflag is
            // 1 only when the previous dose has an entry that is empty or a state code.
            for (int b = 0; b < alimmcode.Count; b++)
            {
                BacterinChildInfo bc = (BacterinChildInfo)alimmcode[b];
                curbcDays += bc.DayNum;
                if (b > 0 && hsbcTime.ContainsKey(((BacterinChildInfo)alimmcode[b - 1]).BcCode))
                {
                    preDate = hsbcTime[((BacterinChildInfo)alimmcode[b - 1]).BcCode].ToString().Trim();
                    if (preDate != "" && preDate != "0" && preDate != "2" && preDate != "3" && preDate != "4")
                    {
                        dtSchoolUpDate = Convert.ToDateTime(preDate);
                        curbcDays = bc.DayNum;
                        tmpflag = 0;
                    }
                    else
                    {
                        tmpflag = 1;
                    }
                }
                else
                {
                    preDate = "";
                    tmpflag = 0;
                }
                if (bc.BcCode == curBcCode)
                {
                    DateTime dt8m = dtSchoolUpDate.AddDays(curbcDays);
                    // A previous dose with no entry in hsbcTime blocks this one once strday
                    // reaches that dose's computed date, kept in tempdtSchoolup; an entry that is
                    // empty or a state code sets tmpflag and lets the date be computed.
                    if (b > 0 && preDate == "")
                    {
                        if (Convert.ToDateTime(strday).CompareTo(tempdtSchoolup) >= 0 && tmpflag != 1)
                        {
                            return "";
                        }
                    }
                    DateTime dtme8m = dtme;
                    if (bc.Age.ToString().IndexOf('.') >= 0)
                    {
                        string[] s = bc.Age.ToString("F2").Split(new char[] { '.' });
                        string mm = s[1];
                        dtme8m = dtme.AddYears(int.Parse(s[0]));
                        if (int.Parse(mm) != 0)
                            dtme8m = dtme8m.AddMonths(int.Parse(mm));
                    }
                    else
                        dtme8m = dtme.AddYears(int.Parse(bc.Age.ToString()));
                    // As in getautoData, the later of the interval date and the age date is used,
                    // and only once currentAge reaches Age.
                    dt8m = dt8m.CompareTo(dtme8m) < 0 ? dtme8m : dt8m;
                    reval = double.Parse(currentAge) >= bc.Age ? dt8m.ToString("yyyy-MM-dd") : "";
                    return reval;
                }
                tempdtSchoolup = dtSchoolUpDate.AddDays(curbcDays);
            }
            // Reached only when curBcCode is not in the list, giving "".
            return reval;
        }

        /// <summary>
        /// 计算药库药品每月的进出
        /// </summary>
        /// <param name="strID">当前药库id</param>
        /// <param name="strDate">要计划的月份</param>
        /// <returns></returns>
        public static string GetPantryMonthDays(string strID, string strDate)
        {
            // strDate is read as yyyy-MM: strDay is its six digits, tmpstr its month, and strDate
            // plus "-01" the first day of the month.
            string strDay = strDate.Replace("-", "");
            int i = 0;
            string tmpstr = strDate.Split(new char[] { '-' })[1];
            if (DomDataBase.instance().domDB[strID] == null)
                LoadXmlDom(strID);
            if (DomDataBase.instance().domDB["Pantryplan"] == null)
                LoadXmlDom("Pantryplan");
            // A stored plan for this month and pantry is returned as its Day value, Sp.s1, and its
            // Days value or an empty string.
            System.Xml.XmlNode nodeFO = ((System.Xml.XmlDocument)DomDataBase.instance().domDB["Pantryplan"]).SelectSingleNode("//FO[@ID='Pp" + strDate + "' and @CID='" + strID + "']");
            if (nodeFO != null)
            {
                return nodeFO.Attributes["Day"].Value.Trim() + Sp.s1 + (nodeFO.Attributes["Days"] == null ? "" : nodeFO.Attributes["Days"].Value.Trim());
            }
            else
            {
                // Otherwise the count is computed from FO nodes whose SD or ED, without dashes,
                // starts with the six month digits.
                System.Xml.XmlNodeList nodesFo = ((System.Xml.XmlDocument)DomDataBase.instance().domDB[strID]).SelectNodes("//FO[substring(translate(@SD,'-',''),1,6)='" + strDay + "' or substring(translate(@ED,'-',''),1,6)='" + strDay + "']");
                CreateNewNode("Pantryplan", "KI", "temp", null);
                try
                {
                    for (int j = 0; j < nodesFo.Count; j++)
                    {
                        string sd = nodesFo[j].Attributes["SD"].Value;
                        string ed = nodesFo[j].Attributes["ED"].Value;
                        string sday = sd.Split(new char[] { '-' })[1];
                        string eday = ed.Split(new char[] { '-' })[1];
                        System.Xml.XmlNode nodefourou = null;
                        // An FO with IS "1" is cloned without children; any other FO is replaced
                        // by the IS "1" FO with the same CNO and skipped when there is none.
                        // GetPantryNodeXml then supplies the clone's children.
                        if (nodesFo[j].Attributes["IS"].Value == "1")
                            nodefourou = nodesFo[j].CloneNode(false);
                        else
                        {
                            if (((System.Xml.XmlDocument)DomDataBase.instance().domDB[strID]).SelectSingleNode("//FO[@CNO='" + nodesFo[j].Attributes["CNO"].Value + "' and @IS='1']") == null)
                                continue;
                            nodefourou = ((System.Xml.XmlDocument)DomDataBase.instance().domDB[strID]).SelectSingleNode("//FO[@CNO='" + nodesFo[j].Attributes["CNO"].Value + "' and @IS='1']").CloneNode(false);
                        }
                        nodefourou.InnerXml = GetPantryNodeXml(nodefourou.Attributes["ID"].Value, strID);
                        // sday and eday hold only months. When they match, the whole CI counts,
                        // less one for each child node that has no children of its own.
                        if (sday == eday)
                        {
                            i = i + int.Parse(nodefourou.Attributes["CI"].Value);
                            int tempi = nodefourou.ChildNodes.Count;
                            for (int k = 0; k < tempi; k++)
                            {
                                if (!nodefourou.ChildNodes[k].HasChildNodes)
                                    i--;
                            }
                        }
                        else if (eday == tmpstr)
                        {
                            // For a span ending in this month, days is Function.DateDiff of SD and
                            // the first of the month, and DAY IDs from days+1 up to CI count when
                            // they contain ME/F.
                            int days = Function.DateDiff(DateTime.Parse(sd), DateTime.Parse(strDate + "-01"));
                            for (int k = 0; k < int.Parse(nodefourou.Attributes["CI"].Value) - days; k++)
                            {
                                if (nodefourou.SelectNodes("DAY[@ID='" + (k + days + 1) + "']/ME/F").Count > 0)
                                    i++;
                            }
                        }
                        else if (sday == tmpstr)
                        {
                            // For a span starting in this month, DAY IDs from 1 up to
                            // Function.DateDiff of SD and the first day of ED's month count when
                            // they contain ME/F.
                            string[] tmpEd = ed.Split(new char[] { '-' });
                            string tmped = tmpEd[0] + "-" + tmpEd[1] + "-01";
                            int days = Function.DateDiff(DateTime.Parse(sd), DateTime.Parse(tmped)) + 1;
                            for (int k = 1; k < days; k++)
                            {
                                if (nodefourou.SelectNodes("DAY[@ID='" + k + "']/ME/F").Count > 0)
                                    i++;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                }
                // The computed path returns the count and Sp.s1 with nothing after it; an
                // exception in the loop leaves the count reached so far.
                return i + Sp.s1;
            }
        }
    }
}

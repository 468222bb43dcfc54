/*
 * Builds two HTML growth reports from the MedicalRecord table through the Access helper AccessSQL,
 * taking the report date from the report's FO node in the MedicalHis XML document.
 * TizhifenxiReport covers every class of a report, with per-sex counts for each age band and a
 * page header repeated after page breaks. ShengaotizhongfenxiReport lists one class child by child
 * and adds a footer of counts and ratios. Both methods switch between a five-level and a six-level
 * grading scale on the shared isSixpj flag, and the header, condition lists and footer slots must
 * agree with that choice. Caller text goes into SQL through EscapeSqlText, and each method closes
 * its OleDbDataReader in a finally block.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Xml;
using System.Web;
using System.Xml.Xsl;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Web.Security;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil; null is returned as null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns the whole body-analysis sheet for one report as an HTML string, or an empty
        /// string when the report id has no FO node in MedicalHis.
        /// </summary>
        public static string TizhifenxiReport(string reportid)
        {
            // Each entry is one class: element 0 is the BID used in the query and element 1 is the
            // display name put in the first column.
            string[][] records = GetRecordClasses(reportid, EventArgs.RecordsClasses.AllClass);
            // Five query slots per class, one per age band, so slot i + k belongs to class i / 5
            // and band k.
            string[] sql = new string[records.Length * 5];

            #region 设置STAT
            // The DAY attribute of this node is printed as the detection date in every page
            // header.
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + reportid + "']");
            if (node == null) { return string.Empty; }

            StringBuilder tizhiList = new StringBuilder();
            string[] where = null;
            // Six-level mode splits the middle grade into 中+ and 中-, giving 25 conditions instead
            // of 22. Each condition yields one boy cell and one girl cell, so the header must have
            // 3 + 7×2 + 3×12 = 53 columns here, against 3 + 7×2 + 3×10 = 47 in five-level mode.
            if (isSixpj)
            {
                tizhiList = new StringBuilder(string.Concat("<div style='width:100%;text-align:center;font:bold 16pt 宋体;'>", GetSchoolName(), "体质分析表<br /><div style='float:right;'>监测日期：", node.Attributes["DAY"].Value, "</div></div><table class='sgridreporttable' style='width:100%' cellspacing='0' cellpadding='3'>",
"<thead><tr><th rowspan='3'>班级</th><th rowspan='3'>检测<br />总人数</th><th rowspan='3'>年龄<br />分组</th><th colspan='2'rowspan='2'>正常</th><th colspan='2'rowspan='2'>超重</th><th colspan='2'rowspan='2'>轻度<br/>肥胖</th><th colspan='2'rowspan='2'>中度<br/>肥胖</th><th colspan='2'rowspan='2'>重度<br/>肥胖</th><th colspan='2'rowspan='2'>营养<br/>不良</th><th colspan='2'rowspan='2'>消瘦</th><th colspan='12'>年龄别身高</th><th colspan='12'>年龄别体重</th><th colspan='12'>身高别体重</th></tr><tr><th colspan='2'>上</th><th colspan='2'>中上</th><th colspan='2'>中+</th><th colspan='2'>中-</th><th colspan='2'>中下</th><th colspan='2'>下</th><th colspan='2'>上</th><th colspan='2'>中上</th><th colspan='2'>中+</th><th colspan='2'>中-</th><th colspan='2'>中下</th><th colspan='2'>下</th><th colspan='2'>上</th><th colspan='2'>中上</th><th colspan='2'>中+</th><th colspan='2'>中-</th><th colspan='2'>中下</th><th colspan='2'>下</th></tr><tr><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th></tr></thead>"));
                where = new string[] {
            #region
                    "FAT='正常'"
                    , "FAT='超重'"
                    , "FAT='轻度'"
                    , "FAT='中度'"
                    , "FAT='重度'"
                    , "MALNU <> '正常' AND MALNU IS NOT NULL"
                    , "MALNU = '消瘦'"
                    , "AGEHE = '上'"
                    , "AGEHE = '中上'"
                    , "AGEHE = '中+'"
                    , "AGEHE = '中-'"
                    , "AGEHE = '中下'"
                    , "AGEHE = '下'"
                    , "AGEWE = '上'"
                    , "AGEWE = '中上'"
                    , "AGEWE = '中+'"
                    , "AGEWE = '中-'"
                    , "AGEWE = '中下'"
                    , "AGEWE = '下'"
                    , "HEWE = '上'"
                    , "HEWE = '中上'"
                    , "HEWE = '中+'"
                    , "HEWE = '中-'"
                    , "HEWE = '中下'"
                    , "HEWE = '下'"
            #endregion
                    };
            }
            else
            {
                tizhiList = new StringBuilder(string.Concat("<div style='width:100%;text-align:center;font:bold 16pt 宋体;'>", GetSchoolName(), "体质分析表<br /><div style='float:right;'>监测日期：", node.Attributes["DAY"].Value, "</div></div><table class='sgridreporttable' style='width:100%' cellspacing='0' cellpadding='3'>",
"<thead><tr><th rowspan='3'>班级</th><th rowspan='3'>检测<br />总人数</th><th rowspan='3'>年龄<br />分组</th><th colspan='2'rowspan='2'>正常</th><th colspan='2'rowspan='2'>超重</th><th colspan='2'rowspan='2'>轻度<br/>肥胖</th><th colspan='2'rowspan='2'>中度<br/>肥胖</th><th colspan='2'rowspan='2'>重度<br/>肥胖</th><th colspan='2'rowspan='2'>营养<br/>不良</th><th colspan='2'rowspan='2'>消瘦</th><th colspan='10'>年龄别身高</th><th colspan='10'>年龄别体重</th><th colspan='10'>身高别体重</th></tr><tr><th colspan='2'>上</th><th colspan='2'>中上</th><th colspan='2'>中</th><th colspan='2'>中下</th><th colspan='2'>下</th><th colspan='2'>上</th><th colspan='2'>中上</th><th colspan='2'>中</th><th colspan='2'>中下</th><th colspan='2'>下</th><th colspan='2'>上</th><th colspan='2'>中上</th><th colspan='2'>中</th><th colspan='2'>中下</th><th colspan='2'>下</th></tr><tr><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th><th>男</th><th>女</th></tr></thead>"));
                where = new string[] {
            #region
                    "FAT='正常'"
                    , "FAT='超重'"
                    , "FAT='轻度'"
                    , "FAT='中度'"
                    , "FAT='重度'"
                    , "MALNU <> '正常' AND MALNU IS NOT NULL"
                    , "MALNU = '消瘦'"
                    , "AGEHE = '上'"
                    , "AGEHE = '中上'"
                    , "AGEHE = '中'"
                    , "AGEHE = '中下'"
                    , "AGEHE = '下'"
                    , "AGEWE = '上'"
                    , "AGEWE = '中上'"
                    , "AGEWE = '中'"
                    , "AGEWE = '中下'"
                    , "AGEWE = '下'"
                    , "HEWE = '上'"
                    , "HEWE = '中上'"
                    , "HEWE = '中'"
                    , "HEWE = '中下'"
                    , "HEWE = '下'"
            #endregion
                    };
            }

            #endregion

            // tizhiList is kept as the page header and appended again after each page break, so it
            // must not change after this point.
            StringBuilder finalHtml = new StringBuilder(string.Concat("<div style='width:100%;'>", tizhiList.ToString()));

            // Declared outside the try so the finally block can close a reader left open by an
            // exception.
            OleDbDataReader reader = null;
            string message;
            try
            {
                // Age bands in years; the labels in restr line up with these by index, and each
                // band adds one more AND to the class query.
                string[] age = new string[] { "AGE<3", "AGE>=3 AND AGE<4", "AGE>=4 AND AGE<5", "AGE>=5 AND AGE<6", "AGE>=6" };
                string[] restr = new string[] { "≤3岁", "3-4岁", "4-5岁", "5-6岁", "≥6岁" };
                
                // cou counts body rows on the current page, and shu is the row count past which a
                // page break is inserted.
                int cou = 0;
                int shu = 25;
                // Steps one class at a time; i / 5 is the class index in records.
                for (int i = 0; i < sql.Length; i += 5)
                {
                    StringBuilder builder = new StringBuilder("select ");
                    for (int j = 0; j < where.Length; j++)
                    {
                        // Access evaluates a true comparison to -1, so SUM gives the negative
                        // count and ABS turns it into the number of matching boys or girls.
                        builder.Append("abs(sum(" + where[j] + " AND SEX='男')), abs(sum(" + where[j] + " and SEX='女')), ");
                    }
                    // count(1) AS total is the last column. Only records with both height and
                    // weight are counted, and the age band condition is added per query below.
                    builder.Append("count(1) AS total FROM MedicalRecord WHERE MEDICALID='" + EscapeSqlText(reportid) + "' AND BID='" + EscapeSqlText(records[i / 5][0]) + "' AND HEIGHT IS NOT NULL AND WEIGHT IS NOT NULL");

                    // total counts the age-band rows written for this class and totaltotal sums
                    // their children; both feed the rowspan and the 检测总人数 cell.
                    int total = 0;
                    int totaltotal = 0;

                    for (int k = 0; k < 5; k++)
                    {
                        sql[i + k] = builder.ToString() + " AND " + age[k];
                        reader = AccessSQL.ExecuteReader(sql[i + k], out message);
                        // Bands with no children produce no row, so a class shows only the bands
                        // that have data.
                        if (reader != null && reader.Read() && reader["total"].ToString() != "0")
                        {
                            totaltotal += int.Parse(reader["total"].ToString());
                            // The first band row of a class starts with the placeholder [class].
                            // It is replaced after all bands are known, because its rowspan
                            // depends on how many rows were written.
                            StringBuilder builder2 = new StringBuilder(total == 0 ? "[class]" : "<tr>");
                            builder2.Append(GetTD(restr[k]));
                            // FieldCount - 1 skips the trailing total column, leaving 2 ×
                            // where.Length count cells, e.g. 44 in five-level mode.
                            for (int l = 0; l < reader.FieldCount - 1; l++)
                            {
                                // Zero counts print as a blank cell.
                                builder2.Append(GetTD(reader[l].ToString() == "0" ? "&nbsp;" : reader[l].ToString()));
                            }
                            finalHtml.Append(builder2.ToString() + "</tr>");
                            total++;
                        }
                        // Each band's reader is closed before the next query, so only one reader
                        // is open at a time.
                        if (reader != null && !reader.IsClosed)
                        {
                            reader.Close();
                            reader = null;
                        }
                    }

                    cou = cou + total;
                    // Example: a class with data in bands 3-4岁 and 4-5岁 totalling 30 children gets
                    // one name cell and one 30 cell, both with rowspan='2'. If no band row was
                    // written, no placeholder exists and the replace changes nothing.
                    finalHtml.Replace("[class]", "<tr>" + GetTD(HttpUtility.HtmlEncode(records[i / 5][1]), "rowspan='" + total + "'") + GetTD(totaltotal.ToString(), "rowspan='" + total + "'"));

                    // A break follows the class that pushes the page past 25 rows. A class adds at
                    // most five rows, so a full page holds 26 to 30 rows. No break is added after
                    // the last class.
                    if (cou > shu && i + 5 < sql.Length)
                    {
                        finalHtml.Append("</table></div>");
                        // The new page repeats the full header after a page-break marker.
                        finalHtml.Append("<div style='width:100%;'><p style='page-break-before:always;'></p>" + tizhiList.ToString());
                        cou = 0;
                    }
                    else if (i + 5 >= sql.Length)
                    {
                        // The last class closes the table. With no classes the loop never runs,
                        // and the result is the opening div and header alone.
                        finalHtml.Append("</table></div>");
                    }

                }
            }
            finally
            {
                // Covers an exception thrown between ExecuteReader and the close inside the loop.
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return finalHtml.ToString();
        }

        /// <summary>
        /// Returns the tbody rows for one class of a report, one row per child, followed by a tfoot
        /// of summary counts and ratios, then Sp.s3 and the report's DAY value.
        /// </summary>
        public static string ShengaotizhongfenxiReport(string reportid, string classid)
        {
            // Loads the Class and MedicalStandard XML documents into DomDataBase when absent; the
            // standard range for each child is read from MedicalStandard.
            if (DomDataBase.instance().domDB["Class"] == null) { LoadXmlDom("Class"); }
            if (DomDataBase.instance().domDB["MedicalStandard"] == null) { ReloadXml("MedicalStandard"); }
            string tableFoot = string.Empty;
            StringBuilder htmlTbody = new StringBuilder();
            string frameno = GetFrameNO();
            // Every row carries this value in its cid attribute, combining the class id with the
            // result of GetFrameNO.
            string tablenoehader = "divgrid" + classid + frameno;
            // Counts rows written and gives the 1-based number in each row's first cell.
            int pageno = 0;
            #region 设置输出
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["MedicalHis"]).SelectSingleNode("//FO[@ID='" + reportid + "']");
            // An unknown report id yields an empty report.
            if (node == null) { return string.Empty; }
            DateTime day = DateTime.Parse(node.Attributes["DAY"].Value);
            // There are 22 fields, but WFAT absorbs the MALNU field after it. Each row therefore
            // has 21 data cells plus the number cell, matching the footer's colspan of 22.
            string[] field = new string[] { "PNAME", "SEX", "BDAY", "RDAY", "AGE", "HEIGHT", "RANGAGEHE", "AGEHE", "WEIGHT", "RANGAGEWE", "AGEWE", "RANGHEWE" 
                                            , "HEWE","WFAT","MALNU"
                                            , "INHEIGHT", "STINHEIGHT", "REINHEIGHT", "INWEIGHT", "STINWEIGHT", "REINWEIGHT", "INHEWE"}; 
            #endregion

            OleDbDataReader reader = null;
            string message;
            try
            {
                // SEX='男' evaluates to -1 for boys and 0 for girls, so ascending order lists boys
                // before girls within the same [no].
                string sql1 = "SELECT * FROM MEDICALRECORD WHERE MEDICALID='" + EscapeSqlText(reportid) + "' AND BID='" + EscapeSqlText(classid) + "' ORDER BY [no] asc, SEX='男' ASC,BDAY ASC ,AGE DESC";
                reader = AccessSQL.ExecuteReader(sql1, out message);
                while (reader != null && reader.Read())
                {
                    string age = reader["AGE"].ToString();
                    string sex = reader["SEX"].ToString();
                    string pid = reader["PID"].ToString();
                    htmlTbody.Append("<tr cid='" + tablenoehader + "' onmouseover='mouseOverOut(this,1)' onmouseout='mouseOverOut(this,0)' class='sgridlinewhite'><td align='center'><label>"
                        + (pageno + 1) + "</label></td>");
                    for (int j = 0; j < field.Length; j++)
                    {
                        string Value = string.Empty;
                        // Range columns are not stored. They are read from MedicalStandard as
                        // LEV1－LEV2 and stay blank when no matching node exists.
                        if (field[j] == "RANGAGEHE" || field[j] == "RANGAGEWE" || field[j] == "RANGHEWE")
                        {
                            XmlNode chilNode = null;
                            if (field[j] == "RANGHEWE")
                            {
                                // Weight-for-height ranges are keyed by posture: HEST '2' selects
                                // the STAND table and anything else selects LIE. An empty height
                                // becomes ID 0.
                                string hest = reader["HEST"].ToString() == "2" ? "STAND" : "LIE";
                                chilNode = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("FK/HEST/SEX[@ID='" + sex + "']/HE[@STYLE='" + hest + "' and @ID=" + (reader["HEIGHT"].ToString().Length == 0 ? "0" : reader["HEIGHT"].ToString()) + "]");
                            }
                            else
                            {
                                // Removing RANGAGE turns RANGAGEHE into HE and RANGAGEWE into WE,
                                // the child element under the age node.
                                chilNode = ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectSingleNode("FK/AGEST/SEX[@ID='" + sex + "']/AGE[@ID=" + age + "]/" + field[j].Replace("RANGAGE", string.Empty));
                            }
                            if (chilNode != null) { Value = chilNode.Attributes["LEV1"].Value + "－" + chilNode.Attributes["LEV2"].Value; }
                        }
                        else if (field[j] == "STINHEIGHT")
                        {
                            // Fixed standard shown next to the height increase; REINHEIGHT
                            // compares against the same 5.
                            Value = "5.0";
                       }
                        else if (field[j] == "REINHEIGHT")
                        {
                            // Blank unless both the increase and INHEWE are present. An increase
                            // of 5 or more is 合格, so 4.8 gives 不合格.
                            if (reader["INHEIGHT"].ToString().Length == 0 || reader["INHEWE"].ToString().Length == 0) { Value = "&nbsp;"; }
                            else if (double.Parse(reader["INHEIGHT"].ToString()) >= 5) { Value = "合格"; }
                            else { Value = "不合格"; }
                        }
                        else if (field[j] == "STINWEIGHT"){
                            Value = "1.6";
                        }
                        else if (field[j] == "REINWEIGHT")
                        {
                            // Same rule for weight, using the 1.6 threshold that STINWEIGHT shows.
                            if (reader["INWEIGHT"].ToString().Length == 0 || reader["INHEWE"].ToString().Length == 0) { Value = "&nbsp;"; }
                            else if (double.Parse(reader["INWEIGHT"].ToString()) >= 1.6) { Value = "合格"; }
                            else { Value = "不合格"; }
                        }
                        else if (field[j] == "WFAT")
                        {
                            string str2 = reader["MALNU"].ToString();
                            // Marks low weight-for-age, where AGEWE is '下'. AGEWE 下 with MALNU 消瘦
                            // gives 低、消瘦; AGEWE 下 with MALNU 低体重 gives 低体重; AGEWE 中 with MALNU 低体重
                            // gives 低体重.
                            str2 = (reader["AGEWE"].ToString() == "下" ? str2 != "低体重" ? "低、" : "低体重" : "") + (str2 != "低体重" ? str2 : reader["AGEWE"].ToString() == "下" ? "" : str2);
                            // The combined text is shown only when MALNU is set and not 正常.
                            // Otherwise the WFAT value is shown, even when AGEWE is 下.
                            Value = HttpUtility.HtmlEncode(reader["MALNU"].ToString().Length > 0 && reader["MALNU"].ToString() != "正常" ? str2 : reader["WFAT"].ToString());
                            // Skips MALNU, the next field, because its value is already in this
                            // cell.
                            j++;
                        }
                        else
                        {
                            Value = HttpUtility.HtmlEncode(reader[field[j]].ToString());
                        }
                        // Empty values become &nbsp; so the cell keeps its height.
                        htmlTbody.Append("<td style='" + ((j > 0 && field[j - 1] == "FAT") ? "" : "white-space :nowrap;" ) + " height : 14px;'>" + (Value.Length == 0 ? "&nbsp;" : Value) + "</td>");
                    }
                    htmlTbody.Append("</tr>");
                    pageno++;
                }
                reader.Close();

                #region
                // The index i of each condition also names its column [i]. The branches below turn
                // these 22 conditions into footer slots {0} to {34}, and the six counts appended
                // after the loop fill {35} to {40}.
                string[] notTmpWhere = new string[] {
                    "HEIGHT>0 AND WEIGHT>0"
                    , "AGEHE='上'"
                    , "AGEHE='中'"
                    , "AGEHE='下'"

                    , "AGEWE='上'"
                    , "AGEWE='中'"
                    , "AGEWE='下'"

                    , "HEWE='上'"
                    , "HEWE='中'"
                    , "HEWE='下'"

                    , " (MALNU='正常' or MALNU='') and (WFAT='正常' or WFAT='超重')"
                    , "(MALNU = '低体重' or AGEWE='下')"
                    , "MALNU = '发育迟缓'"
                    , "MALNU = '消瘦'"
                    , "MALNU = '严重慢性营养不良'"
                    , "WFAT='超重'"
                    , "WFAT='肥胖'"

                    , "INHEIGHT>0 AND INWEIGHT>0 and INHEWE is not null"
                    , "INHEWE='合格'"
                    , "INHEWE is not null"
                    , "inheight >= 5 AND INHEWE is not null"
                    , "inweight >= 1.6 AND INHEWE is not null"
                    };
                StringBuilder tmpBuilder = new StringBuilder("SELECT ");
                for (int i = 0; i < notTmpWhere.Length; i++)
                {
                    if (notTmpWhere[i] == "HEIGHT>0 AND WEIGHT>0")
                    {
                        // Fills slots {0} STTOTAL (children with height and weight), {1} ZTOTAL
                        // (all records) and {2} their ratio. The iif leaves the ratio blank when
                        // the divisor is below 1, which avoids division by zero.
                        tmpBuilder.Append("ABS(SUM(" + notTmpWhere[i] + ")) AS STTOTAL, COUNT(1) AS ZTOTAL, iif(ZTOTAL<1, '', format(STTOTAL / ZTOTAL, '0.00')), ");
                    }
                    else if (notTmpWhere[i].StartsWith("AGE") || notTmpWhere[i].StartsWith("HEWE"))
                    {
                        // Indexes 1 to 9 give plain counts in slots {3} to {11}: 上, 中 and 下 for
                        // AGEHE, then for AGEWE, then for HEWE.
                        tmpBuilder.Append("ABS(SUM(" + notTmpWhere[i] + ")), ");
                    }
                    else if (notTmpWhere[i] == "INHEIGHT>0 AND INWEIGHT>0 and INHEWE is not null")
                    {
                        // Consumes indexes 17 to 19. Slots {26} and {27} hold the growth count and
                        // its ratio, {28} and {29} the 合格 count and its ratio, and {30} holds
                        // STINWEHE, the count with INHEWE present, which both ratios divide by.
                        tmpBuilder.Append("ABS(SUM(" + notTmpWhere[i] + ")) AS [" + i + "], iif(STINWEHE<1, '', format([" + i + "] / STINWEHE, '0.00')), ABS(SUM(" + notTmpWhere[i + 1] + ")) AS [" + (i + 1) + "], iif(STINWEHE<1, '', format([" + (i + 1) + "] / STINWEHE, '0.00')), ABS(SUM(" + notTmpWhere[i + 2] + ")) AS STINWEHE,");
                        // Together with the loop's own increment, i moves from 17 to 20.
                        i += 2;
                    }
                    else if (notTmpWhere[i] == "inheight >= 5 AND INHEWE is not null")
                    {
                        // Fills slots {31} to {34}: height and weight increases at or over their
                        // thresholds, each with its ratio over STINWEHE. This branch ends without
                        // a comma, so the next append starts with one.
                        tmpBuilder.Append("ABS(SUM(" + notTmpWhere[i] + ")) AS [" + i + "], iif(STINWEHE<1, '', format([" + i + "] / STINWEHE, '0.00')), ABS(SUM(" + notTmpWhere[i + 1] + ")) AS [" + (i + 1) + "], iif(STINWEHE<1, '', format([" + (i + 1) + "] / STINWEHE, '0.00'))");
                        i += 1;
                    }
                    else
                    {
                        // Indexes 10 to 16 each give a count and its ratio over STTOTAL; for
                        // example, index 10 fills {12} and {13} for 营养正常率.
                        tmpBuilder.Append("ABS(SUM(" + notTmpWhere[i] + ")) AS [" + i + "], iif(STTOTAL<1, '', format([" + i + "] / STTOTAL, '0.00')), ");
                    }
                }
                // Fills slots {35} to {40}: 中上 and 中下 for AGEHE, then AGEWE, then HEWE.
                tmpBuilder.Append(",ABS(SUM(AGEHE='中上')),ABS(SUM(AGEHE='中下')),ABS(SUM(AGEWE='中上')),ABS(SUM(AGEWE='中下')),ABS(SUM(HEWE='中上')),ABS(SUM(HEWE='中下'))");
                object[] t3 = null;
                if (isSixpj)
                {
                    // Six-level mode adds 中+ and 中- counts in slots {41} to {46}, so t3 needs 47
                    // entries instead of 41.
                    tmpBuilder.Append(",ABS(SUM(AGEHE='中+')),ABS(SUM(AGEHE='中-')),ABS(SUM(AGEWE='中+')),ABS(SUM(AGEWE='中-')),ABS(SUM(HEWE='中+')),ABS(SUM(HEWE='中-'))");
                    t3 = new object[47];
                }
                else
                {
                    t3 = new object[41];
                }
                tmpBuilder.Append(" FROM MEDICALRECORD WHERE MEDICALID='" + EscapeSqlText(reportid) + "' AND BID='" + EscapeSqlText(classid) + "'");
                #endregion
                reader = AccessSQL.ExecuteReader(tmpBuilder.ToString(), out message);
                if (reader != null && reader.Read())
                {
                    for (int n = 0; n < t3.Length; n++)
                    {
                        // Values with a decimal point are reformatted to two places, so 0.5
                        // becomes 0.50; counts and blank ratios pass through as text. If no row is
                        // read, t3 keeps nulls, which string.Format prints as empty.
                        if (reader[n].ToString().Contains("."))
                        {
                            t3[n] = double.Parse(reader[n].ToString()).ToString("F2");
                        }
                        else
                        {
                            t3[n] = reader[n].ToString();
                        }
                    }
                }
                if (isSixpj)
                {
                    // Slot numbers in this template must match the column order of the summary
                    // query. The six-level version shows 中- and 中+ columns where the five-level
                    // one shows 中.
                    tableFoot = "<tfoot class='reportTF'><tr><td colspan = '22' style='text-align:right;padding:3 1 3 1;'><div style='height:100%;float:left;margin-left:5px;'>体检率：{0} / {1} = {2}<br />营养正常率：{12} / {0} = {13}<br/><br/></div><div style='height:100%;float:left;margin-left:5px;'><br/>&nbsp;&nbsp;年龄别身高&nbsp;&nbsp;<br/>&nbsp;&nbsp;年龄别体重&nbsp;&nbsp;<br/>&nbsp;&nbsp;身高别体重&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>下&nbsp;&nbsp;<br/>{5}&nbsp;&nbsp;<br/>{8}&nbsp;&nbsp;<br/>{11}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中下&nbsp;&nbsp;<br/>{36}&nbsp;&nbsp;<br/>{38}&nbsp;&nbsp;<br/>{40}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中-&nbsp;&nbsp;<br/>{42}&nbsp;&nbsp;<br/>{44}&nbsp;&nbsp;<br/>{46}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中+&nbsp;&nbsp;<br/>{41}&nbsp;&nbsp;<br/>{43}&nbsp;&nbsp;<br/>{45}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中上&nbsp;&nbsp;<br/>{35}&nbsp;&nbsp;<br/>{37}&nbsp;&nbsp;<br/>{39}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>上&nbsp;&nbsp;<br/>{3}&nbsp;&nbsp;<br/>{6}&nbsp;&nbsp;<br/>{9}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>&nbsp;&nbsp;低体重：<br/>&nbsp;&nbsp;发育迟缓：<br/>&nbsp;&nbsp;消瘦率：<br/>&nbsp;&nbsp;严重慢性营养不良：</div><div style='height:100%;float:left;margin-left:5px;'>{14} / {0} = {15}<br />{16} / {0} = {17}<br />{18} / {0} = {19}<br />{20} / {0} = {21}</div><div style='height:100%;float:left;margin-left:5px;'>&nbsp;&nbsp;超重率：<br/>&nbsp;&nbsp;肥胖率：<br/><br/></div><div style='height:100%; float:left; margin-left:5px;'>{22} / {0} = {23}<br />{24} / {0} = {25}<br /><br /></div><div style='height:100%;float:left;margin-left:5px;'>&nbsp;&nbsp;增长率：<br/>&nbsp;&nbsp;增长合格率：<br/>增高合格率：<br/>增重合格率：</div><div style='height:100%;float:left;margin-left:5px;'>{26} / {30} = {27}<br />{28} / {30} = {29}<br />{31} / {30} = {32}<br/>{33} / {30} = {34}</div></td></tr></tfoot>";
                }
                else
                {
                    tableFoot = "<tfoot class='reportTF'><tr><td colspan = '22' style='text-align:right;padding:3 1 3 1;'><div style='height:100%;float:left;margin-left:5px;'>体检率：{0} / {1} = {2}<br />营养正常率：{12} / {0} = {13}<br/><br/></div><div style='height:100%;float:left;margin-left:5px;'><br/>&nbsp;&nbsp;年龄别身高&nbsp;&nbsp;<br/>&nbsp;&nbsp;年龄别体重&nbsp;&nbsp;<br/>&nbsp;&nbsp;身高别体重&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>下&nbsp;&nbsp;<br/>{5}&nbsp;&nbsp;<br/>{8}&nbsp;&nbsp;<br/>{11}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中下&nbsp;&nbsp;<br/>{36}&nbsp;&nbsp;<br/>{38}&nbsp;&nbsp;<br/>{40}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中&nbsp;&nbsp;<br/>{4}&nbsp;&nbsp;<br/>{7}&nbsp;&nbsp;<br/>{10}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>中上&nbsp;&nbsp;<br/>{35}&nbsp;&nbsp;<br/>{37}&nbsp;&nbsp;<br/>{39}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>上&nbsp;&nbsp;<br/>{3}&nbsp;&nbsp;<br/>{6}&nbsp;&nbsp;<br/>{9}&nbsp;&nbsp;</div><div style='height:100%;float:left;margin-left:5px;'>&nbsp;&nbsp;低体重：<br/>&nbsp;&nbsp;发育迟缓：<br/>&nbsp;&nbsp;消瘦率：<br/>&nbsp;&nbsp;严重慢性营养不良：</div><div style='height:100%;float:left;margin-left:5px;'>{14} / {0} = {15}<br />{16} / {0} = {17}<br />{18} / {0} = {19}<br />{20} / {0} = {21}</div><div style='height:100%;float:left;margin-left:5px;'>&nbsp;&nbsp;超重率：<br/>&nbsp;&nbsp;肥胖率：<br/><br/></div><div style='height:100%; float:left; margin-left:5px;'>{22} / {0} = {23}<br />{24} / {0} = {25}<br /><br /></div><div style='height:100%;float:left;margin-left:5px;'>&nbsp;&nbsp;增长率：<br/>&nbsp;&nbsp;增长合格率：<br/>增高合格率：<br/>增重合格率：</div><div style='height:100%;float:left;margin-left:5px;'>{26} / {30} = {27}<br />{28} / {30} = {29}<br />{31} / {30} = {32}<br/>{33} / {30} = {34}</div></td></tr></tfoot>";
                }
                tableFoot = string.Format(tableFoot, t3);
                if (reader != null && !reader.IsClosed) { reader.Close(); }
            }
            catch (Exception)
            { }
            finally
            {
                if (reader != null && !reader.IsClosed) { reader.Close(); reader = null; }
            }
            // Exceptions are swallowed, so this still returns the rows built so far with whatever
            // footer text was set by then.
            return string.Concat("<tbody>", htmlTbody.ToString(), "</tbody>", tableFoot, Sp.s3, node.Attributes["DAY"].Value);
        }
    }
}

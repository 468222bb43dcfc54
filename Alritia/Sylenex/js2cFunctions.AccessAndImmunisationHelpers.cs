/*
 * Gathers the Access and in-memory XML work behind the immunisation and statistics screens. That
 * covers vaccine dose lists cached into the shared hsBcInfo and hsImmBcChild tables, a person's
 * vaccination states, grid headers, class statistics as HTML, and weight-for-height grading. It
 * also covers a CSV export of parent phone numbers and a zipped yearly report package.
 * Parameterized reads go through AccessTable and writes through AccessExecute; each opens its own
 * connection and disposes it before returning. XML documents come from the DomDataBase instance
 * and are loaded on demand where needed.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Xml;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 免疫接种的疫苗信息与接种记录，体检临时表，统计名单，上报数据包
    /// </summary>
    public static partial class js2cFunctions
    {
        //Access 语句，值作为参数（?）
        private static OleDbCommand AccessCommand(OleDbConnection conn, string sql, object[] values)
        {
            // OLE DB binds '?' markers by position, so values must come in the order their markers
            // appear in sql; the parameter name plays no part. A null value is sent as
            // DBNull.Value, which is stored as NULL.
            OleDbCommand cmd = new OleDbCommand(sql, conn);
            foreach (object v in values)
            {
                cmd.Parameters.Add(new OleDbParameter("?", v ?? DBNull.Value));
            }
            return cmd;
        }

        private static DataTable AccessTable(string sql, params object[] values)
        {
            using (OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection()))
            using (OleDbCommand cmd = AccessCommand(conn, sql, values))
            {
                DataTable dt = new DataTable();
                // Fill opens and closes the connection itself, so no explicit Open is needed here,
                // unlike in AccessExecute.
                new OleDbDataAdapter(cmd).Fill(dt);
                return dt;
            }
        }

        private static int AccessExecute(string sql, params object[] values)
        {
            using (OleDbConnection conn = new OleDbConnection(AccessSQL.GetConnection()))
            using (OleDbCommand cmd = AccessCommand(conn, sql, values))
            {
                // ExecuteNonQuery needs an open connection. The result is the number of rows
                // affected.
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        //全部疫苗针次：记入 hsBcInfo（针次代码 → 信息），按顺序返回
        public static ArrayList sethsBcCodeInfo()
        {
            return sethsBcCodeInfo("", "");
        }

        /// <summary>
        /// 疫苗针次（Bacterin、BacterinChild、ZhenCi）；strImm 为带引号、逗号分隔的疫苗代码，空为全部。
        /// 所取的记入 hsBcInfo，按疫苗代码记入 hsImmBcChild
        /// </summary>
        public static ArrayList sethsBcCodeInfo(string strImm, string strWhere)
        {
            ArrayList list = new ArrayList();
            string sql = "select a.BName, a.BCode, b.BcCode, c.Name, b.Age, b.DayNum from (Bacterin a inner join BacterinChild b on a.BCode = b.BCode) left join ZhenCi c on c.ID = b.Zhenci";
            ArrayList values = new ArrayList();
            // Each quoted code becomes its own parameter. For "'A01', 'B02'", the parts are
            // trimmed of spaces and single quotes, giving A01 and B02 and the clause in (?,?). A
            // doubled quote inside a code is turned back into one.
            if (strImm != "")
            {
                StringBuilder marks = new StringBuilder();
                foreach (string code in strImm.Split(','))
                {
                    marks.Append(marks.Length > 0 ? ",?" : "?");
                    values.Add(code.Trim().Trim('\'').Replace("''", "'"));
                }
                sql += " where b.BCode in (" + marks + ")";
            }
            sql += " order by a.sort, b.BcCode";
            foreach (DataRow r in AccessTable(sql, values.ToArray()).Rows)
            {
                BacterinChildInfo bc = new BacterinChildInfo();
                bc.BName = r["BName"].ToString();
                bc.BCode = r["BCode"].ToString();
                bc.BcCode = r["BcCode"].ToString();
                bc.Name = r["Name"].ToString();
                bc.Age = Function.DoubleParse(r["Age"].ToString());
                bc.DayNum = Function.IntParse(r["DayNum"].ToString());
                // Entries are keyed by dose code, so a code read again overwrites the earlier
                // entry. Every call adds to this shared table rather than replacing it.
                hsBcInfo[bc.BcCode] = bc;
                list.Add(bc);
            }
            if (strImm != "")
            {
                // The cache key is the code string with its outer quotes removed. "'A01'" is
                // stored under A01, while a list of several codes keeps its inner quotes and
                // commas.
                hsImmBcChild[strImm.Trim('\'')] = list;
            }
            return list;
        }

        //某人的接种：针次代码 → 接种日期（state 为 1 时）或状态
        public static Hashtable getHsbTime(string pid)
        {
            Hashtable hs = new Hashtable();
            foreach (DataRow r in AccessTable("select BTime, BcCode, state from CurBacterin where PID = ?", pid).Rows)
            {
                string state = r["state"].ToString();
                // For state "1", the value is the vaccination date as yyyy-MM-dd when BTime is a
                // date, or else its raw text. Any other state is stored as the state itself. A
                // second row for the same dose code replaces the first.
                hs[r["BcCode"].ToString()] = state != "1" ? state : (r["BTime"] is DateTime ? ((DateTime)r["BTime"]).ToString("yyyy-MM-dd") : r["BTime"].ToString());
            }
            return hs;
        }

        /// <summary>
        /// 接种表的表头：所选疫苗（arrImm 为疫苗代码）的各针次。head 为列名数组加 Sp.s1，
        /// strBcCode 为针次代码，以 Sp.s2 分隔；没有针次时返回 ""
        /// </summary>
        public static string getPIHead(string[] arrImm, bool isAll, out StringBuilder head, out StringBuilder strBcCode, string strchkBcs)
        {
            head = new StringBuilder();
            strBcCode = new StringBuilder();
            StringBuilder names = new StringBuilder();
            // Loads all doses, which also refreshes hsBcInfo. When isAll is false, a dose is kept
            // if either its vaccine code or its own dose code is listed in arrImm.
            foreach (BacterinChildInfo bc in sethsBcCodeInfo())
            {
                if (!isAll && Array.IndexOf(arrImm, bc.BCode) < 0 && Array.IndexOf(arrImm, bc.BcCode) < 0)
                {
                    continue;
                }
                strBcCode.Append((strBcCode.Length > 0 ? Sp.s2 : "") + bc.BcCode);
                // Each name is the vaccine name plus the dose name, escaped by JsText and
                // single-quoted. The head therefore becomes a bracketed list such as ['AB','CD']
                // followed by Sp.s1.
                names.Append((names.Length > 0 ? "," : "") + "'" + JsText(bc.BName + bc.Name) + "'");
            }
            if (strBcCode.Length == 0)
            {
                // With no matching dose, head is still empty and strBcCode is empty too.
                return "";
            }
            head.Append("[" + names + "]" + Sp.s1);
            return head.ToString();
        }

        /// <summary>
        /// 毕业或离园（WriteRedeploy 的类型 1、2，在儿童移出班级之前调用）：接种记录不再属于任何班级
        /// </summary>
        public static void setImmunityRedeploy(string pid, string type)
        {
            // Clears the class fields on every vaccination row of the person.
            AccessExecute("update CurBacterin set CID = '', CName = '' where PID = ?", pid);
        }

        //个人齿龄模式：本次体检的记录复制到临时表 tempmedical
        public static void CreateTempMedicalTable(string thisMedicalid, string lastMedicalid, string toothtype)
        {
            // Emptying the table first leaves it holding only the rows of thisMedicalid after the
            // copy.
            AccessExecute("delete from tempmedical");
            AccessExecute("insert into tempmedical select * from MedicalRecord where Medicalid = ?", thisMedicalid);
        }

        /// <summary>
        /// 统计名单：Config.DomName 中 Config.Path 选出的成员，列出班级、姓名和所统计的属性，
        /// 末尾补 BlankCount 个空行
        /// </summary>
        public static string GetStatisticsHtml(StatisticsConfig Config)
        {
            XmlNodeList nodes = ((XmlDocument)DomDataBase.instance().domDB[Config.DomName]).SelectNodes(Config.Path);
            StringBuilder sb = new StringBuilder("<table class='tableDraw3' style='width:100%' cellspacing='0' cellpadding='3'><tr><td>序号</td><td>班级</td><td>姓名</td><td>" + HtmlText(Config.AttributeName) + "</td></tr>");
            int no = 0;
            foreach (XmlNode n in nodes)
            {
                // For AGE, the value is computed from the BDAY attribute when present. Otherwise
                // the named attribute's text is used, or an empty string when it is absent.
                string value = Config.Attribute == "AGE" && n.Attributes["BDAY"] != null ? Function.GetAge(n.Attributes["BDAY"].Value)
                    : n.Attributes[Config.Attribute] == null ? "" : n.Attributes[Config.Attribute].Value;
                string className = n.ParentNode.Attributes == null || n.ParentNode.Attributes["NA"] == null ? "" : n.ParentNode.Attributes["NA"].Value;
                // A node without its own NA takes its parent's name, which also fills the class
                // column.
                string name = n.Attributes["NA"] != null ? n.Attributes["NA"].Value : n.ParentNode.Attributes != null && n.ParentNode.Attributes["NA"] != null ? n.ParentNode.Attributes["NA"].Value : "";
                sb.Append("<tr><td>" + (++no) + "</td><td>" + HtmlText(className) + "</td><td>" + HtmlText(name) + "</td><td>" + HtmlText(value) + "</td></tr>");
            }
            // Padding rows follow the data and do not count toward the total. With three nodes and
            // BlankCount 2, the table shows five rows and a total of 3.
            for (int i = 0; i < Function.IntParse(Config.BlankCount); i++)
            {
                sb.Append("<tr><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td><td>&nbsp;</td></tr>");
            }
            return sb.Append("<tr><td colspan='4'>合计：" + no + "</td></tr></table>").ToString();
        }

        /// <summary>
        /// 体能测试保存后，按身高别体重给各班记录评分（SHEWE：消瘦、偏下、5分、偏上、肥胖）
        /// </summary>
        public static string SavePhysicalClass(string thisYearid, string[] arrClass, string[] arrAttributes)
        {
            // Grading needs the standards document, so it is loaded first when missing.
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }
            string[] grades = { "下", "中下", "中", "中上", "上" };
            string[] shewe = { "消瘦", "偏下", "5分", "偏上", "肥胖" };
            foreach (string classId in arrClass)
            {
                if (classId == "Ubunknown")
                {
                    continue;
                }
                foreach (DataRow r in AccessTable("select pid, age, sex, height, weight from PhysicalRecord where Physicalid = ? and bid = ?", thisYearid, classId).Rows)
                {
                    // Records lacking height, weight or age are left unchanged.
                    if (r["height"].ToString() == "" || r["weight"].ToString() == "" || r["age"].ToString() == "")
                    {
                        continue;
                    }
                    string[] e = GetFatnessEvaluate(r["age"].ToString(), r["weight"].ToString(), r["height"].ToString(), r["sex"].ToString(), "");
                    // The fifth element of the evaluation is looked up in grades, and the entry at
                    // the same position in shewe is stored. For "中" the index is 2, so SHEWE gets
                    // "5分". An unlisted grade stores an empty string.
                    int g = Array.IndexOf(grades, e[4]);
                    AccessExecute("update PhysicalRecord set SHEWE = ? where Physicalid = ? and pid = ?", g < 0 ? "" : shewe[g], thisYearid, r["pid"].ToString());
                }
            }
            return "1";
        }

        //导出儿童及家长联系电话，返回备份目录下的文件名
        public static string ExportSMS()
        {
            if (DomDataBase.instance().domDB["Class"] == null)
            {
                LoadXmlDom("Class");
            }
            StringBuilder sb = new StringBuilder("班级,姓名,父亲,父亲电话,母亲,母亲电话" + Environment.NewLine);
            foreach (XmlNode c in ((XmlDocument)DomDataBase.instance().domDB["Class"]).SelectNodes("//KI[" + GetExcePath("0", 0) + "]/FO"))
            {
                // The class name is read straight from the parent's NA attribute. The other fields
                // pass through Attr0, so a missing one becomes empty.
                sb.Append(string.Join(",", new string[] { c.ParentNode.Attributes["NA"].Value, Attr0(c, "NA"), Attr0(c, "FA"), Attr0(c, "FAT"), Attr0(c, "MO"), Attr0(c, "MOT") }) + Environment.NewLine);
            }
            Directory.CreateDirectory(DomDataBase.backUpPath);
            // The timestamp runs to the second, so a second export within the same second
            // overwrites the first file.
            string filename = "SMS" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".csv";
            File.WriteAllText(DomDataBase.backUpPath + filename, sb.ToString(), Encoding.UTF8);
            return filename;
        }

        private static string Attr0(XmlNode node, string name)
        {
            // Commas become spaces so a value cannot split into extra CSV columns.
            return node.Attributes[name] == null ? "" : node.Attributes[name].Value.Replace(",", " ");
        }

        /// <summary>
        /// 某年度的上报数据包：SubmitReport 中该年的表与 ReportHtml 中该年的记录，压缩在备份目录。
        /// 没有数据时 msg 为说明
        /// </summary>
        public static string ReportData(string userName, string year, out string msg)
        {
            msg = "";
            if (DomDataBase.instance().domDB["SubmitReport"] == null)
            {
                LoadXmlDom("SubmitReport");
            }
            XmlNode yearNode = ((XmlDocument)DomDataBase.instance().domDB["SubmitReport"]).SelectSingleNode("//KI[@ID=" + XPathLiteral(year) + "]");
            if (yearNode == null)
            {
                msg = year + "年没有上报数据！";
                return "";
            }
            // The work folder is removed and recreated so that files from an earlier run for the
            // same year do not end up in the archive.
            string dir = DomDataBase.instance().temp + "report\\" + year;
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            Directory.CreateDirectory(dir);
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("Report"));
            ((XmlElement)doc.DocumentElement).SetAttribute("User", userName);
            ((XmlElement)doc.DocumentElement).SetAttribute("Year", year);
            // The year's KI node is copied with all its descendants under the Report root, which
            // carries the user and the year.
            doc.DocumentElement.AppendChild(doc.ImportNode(yearNode, true));
            XmlNode html = doc.DocumentElement.AppendChild(doc.CreateElement("ReportHtml"));
            // parnum is compared as an integer, so the year text is parsed first.
            foreach (DataRow r in AccessTable("select tableid, tablename, tablebody, parnum from ReportHtml where parnum = ?", Function.IntParse(year)).Rows)
            {
                XmlElement t = doc.CreateElement("Table");
                t.SetAttribute("ID", r["tableid"].ToString());
                t.SetAttribute("NA", r["tablename"].ToString());
                t.InnerText = r["tablebody"].ToString();
                html.AppendChild(t);
            }
            doc.Save(dir + "\\report.xml");
            Directory.CreateDirectory(DomDataBase.backUpPath);
            string path = DomDataBase.backUpPath + "report" + year + ".db";
            // After zipping, the work folder is deleted and only the .db archive in the backup
            // folder remains. Its full path is returned.
            Zip.ZipFile(dir, path);
            Directory.Delete(dir, true);
            return path;
        }
    }
}

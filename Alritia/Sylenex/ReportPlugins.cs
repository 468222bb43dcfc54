/*
 * Turns rows from an OLE DB reader into HTML fragments that report children flagged in a health
 * check. TestChecking subclasses render a whole result set in one of two ways. Some build a
 * numbered table whose body comes from the shared ListRows helper; others print one notice per
 * child. SpecificList subclasses also supply a filter condition and carry the check date for their
 * heading.
 */
using System.Data.OleDb;
using System.Text;
using System.Web;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 往来单、复查表等检查报表：按类型名（Alritia.Sylenex.类型Checking）创建，显示所选的记录
    /// </summary>
    public abstract class TestChecking
    {
        /// <summary>
        /// Holds the type name the instance was created for, and subclasses branch on its prefix.
        /// It must be set before ShowReport is called, or StartsWith throws on null.
        /// </summary>
        public string ctype;

        public abstract string ShowReport(OleDbDataReader reader);

        /// <summary>
        /// 名单的表体：每条记录一行，序号后依次是所给字段
        /// </summary>
        internal static string ListRows(OleDbDataReader reader, params string[] fields)
        {
            // Emits only the table body and the closing table tag, so the caller must write the
            // opening table and header first. A null reader gives "<tbody></tbody></table>". With
            // two rows, the first cells read 1 and 2.
            StringBuilder sb = new StringBuilder("<tbody>");
            for (int i = 1; reader != null && reader.Read(); i++)
            {
                sb.Append("<tr><td>" + i + "</td>");
                foreach (string f in fields)
                {
                    // Each named field must exist in the reader, or the indexer throws. Values are
                    // HTML-encoded.
                    sb.Append("<td>" + HttpUtility.HtmlEncode(reader[f].ToString()) + "</td>");
                }
                sb.Append("</tr>");
            }
            return sb.Append("</tbody></table>").ToString();
        }
    }

    /// <summary>
    /// 专项名单：按类型名（Alritia.Sylenex.类型）以体检日期创建，给出筛选条件并显示记录
    /// </summary>
    public abstract class SpecificList
    {
        protected string reportDate;

        protected SpecificList(string date)
        {
            reportDate = date;
        }

        /// <summary>
        /// Returns only a condition, not a full statement, as EyeList shows.
        /// </summary>
        public abstract string GetSqlString();

        public abstract string ShowReport(OleDbDataReader reader);
    }

    /// <summary>
    /// 营养不良（MALNUList）或肥胖（FatList）儿童的复查名单：每个孩子一行
    /// </summary>
    public class FatListChecking : TestChecking
    {
        public override string ShowReport(OleDbDataReader reader)
        {
            // A type starting with MALNU, such as MALNUList, reports the MALNU column. Any other
            // type, such as FatList, reports FAT, and the last header follows the same choice.
            string field = ctype.StartsWith("MALNU") ? "MALNU" : "FAT";
            StringBuilder sb = new StringBuilder("<table class='sgridreporttable' cellspacing=0 cellpadding=5 style='width:100%'><thead><tr><th>序号</th><th>班级</th><th>姓名</th><th>性别</th><th>年龄</th><th>身高</th><th>体重</th><th>"
                + (field == "MALNU" ? "营养不良" : "肥胖分度") + "</th></tr></thead>");
            return sb.Append(ListRows(reader, "BNAME", "PNAME", "SEX", "AGE", "HEIGHT", "WEIGHT", field)).ToString();
        }
    }

    /// <summary>
    /// 营养不良（MALNUMail）或肥胖（FatMail）儿童给家长的复查通知：每个孩子一张
    /// </summary>
    public class FatMailChecking : TestChecking
    {
        public override string ShowReport(OleDbDataReader reader)
        {
            string field = ctype.StartsWith("MALNU") ? "MALNU" : "FAT";
            StringBuilder sb = new StringBuilder();
            // Writes one block per child, each ending in a page break so every notice prints on
            // its own page. A null or empty reader gives an empty string.
            while (reader != null && reader.Read())
            {
                sb.Append("<div style='page-break-after:always;'><div style='font-size:16pt;font-weight:bold;text-align:center;'>" + HttpUtility.HtmlEncode(js2cFunctions.GetSchoolName()) + "复查通知</div><p>"
                    + HttpUtility.HtmlEncode(reader["BNAME"].ToString() + " " + reader["PNAME"].ToString()) + "小朋友家长：</p><p>您的孩子在本次体检中身高" + reader["HEIGHT"] + "cm，体重" + reader["WEIGHT"] + "kg，评价为"
                    + HttpUtility.HtmlEncode(reader[field].ToString()) + "，请带孩子到医院复查。</p></div>");
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// 视力不良（REEYE 低常）儿童的专项名单（EyeList），注明体检日期
    /// </summary>
    public class EyeList : SpecificList
    {
        public EyeList(string date) : base(date) { }

        public override string GetSqlString()
        {
            return "REEYE='低常'";
        }

        public override string ShowReport(OleDbDataReader reader)
        {
            // The check date is HTML-encoded into the title line above the table.
            StringBuilder sb = new StringBuilder("<div style='text-align:center;'>视力不良儿童名单（体检日期：" + HttpUtility.HtmlEncode(reportDate) + "）</div><table class='sgridreporttable' cellspacing=0 cellpadding=5 style='width:100%'><thead><tr><th>序号</th><th>班级</th><th>姓名</th><th>性别</th><th>年龄</th><th>左眼视力</th><th>右眼视力</th></tr></thead>");
            return sb.Append(TestChecking.ListRows(reader, "BNAME", "PNAME", "SEX", "AGE", "LEYE", "REYE")).ToString();
        }
    }
}

/*
 * Shared helpers for the partial js2cFunctions class. Short overloads fill in default arguments
 * and pass through to fuller overloads. School and standard lookups read XML documents cached in
 * DomDataBase, loading a document on first use when its cache entry is null and then querying it
 * with XPath. Small builders produce HTML table cells and JavaScript array text, and the print and
 * DPI calls pass straight through to windowReg.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Xml;

namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        //统计用的常量
        private static class EventArgs
        {
            public static class RecordsClasses
            {
                //GetRecordClasses 的 showUnknown：含未分班
                public const int AllClass = 1;
            }
        }

        public static void ReloadXml(string DomName)
        {
            ReloadXml(DomName, 0);
        }

        public static string GetRootDomID(string DomName)
        {
            return GetRootDomID(DomName, null, null, null, null, null);
        }

        public static string GetExcePath(string isExce)
        {
            return GetExcePath(isExce, 0);
        }

        public static void CaculateNutrition(XmlNode xnSelNode, XmlNode xnStandard)
        {
            CaculateNutrition(xnSelNode, xnStandard, 1);
        }

        //不要评价文字与等级时
        public static string BuildRecipeNutritions(XmlNode weekPantry2, string strCrowdId, string date, string strMeals)
        {
            StringBuilder strAppraise = new StringBuilder();
            string pj = "";
            // The appraisal text and grade filled through the ref arguments are local and are
            // dropped once the call returns.
            return BuildRecipeNutritions(weekPantry2, strCrowdId, date, strMeals, ref strAppraise, ref pj);
        }

        //学校名称（School 文档）
        public static string GetSchoolName()
        {
            return SchoolText("//Name");
        }

        //学校所在地区
        public static string GetSchoolRegion()
        {
            return SchoolText("//City");
        }

        /// <summary>
        /// SelectSingleNode takes the first match anywhere in the document, and a missing node
        /// gives "".
        /// </summary>
        private static string SchoolText(string xpath)
        {
            if (DomDataBase.instance().domDB["School"] == null)
            {
                LoadXmlDom("School");
            }
            XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["School"]).SelectSingleNode(xpath);
            return node == null ? "" : node.InnerText;
        }

        //当前页面框架号，生成的表格 id 以它为后缀
        public static string GetFrameNO()
        {
            // A null formName gives "", so the generated ids get no suffix.
            return Alritia.AppFrame.js2cFunctions.formName ?? "";
        }

        public static string GetTD(string value)
        {
            return GetTD(value, "");
        }

        public static string GetTD(string value, string attributes)
        {
            // Attributes and value are inserted as given. For example, GetTD("5", "colspan='2'")
            // gives <td class='sgridtd' colspan='2'>5</td>.
            return "<td class='sgridtd'" + (string.IsNullOrEmpty(attributes) ? "" : " " + attributes) + ">" + value + "</td>";
        }

        //参考标准名称
        public static string GetStandards(string type)
        {
            if (DomDataBase.instance().domDB["MedicalStandard"] == null)
            {
                ReloadXml("MedicalStandard", 0);
            }
            StringBuilder sb = new StringBuilder("Global.arrStandard=[");
            // Only FK nodes that have an NA attribute are listed, and each quote in a name is
            // backslash-escaped so the name can sit inside a JavaScript '...' literal.
            foreach (XmlNode fk in ((XmlDocument)DomDataBase.instance().domDB["MedicalStandard"]).SelectNodes("//FK[@NA]"))
            {
                sb.Append("'" + fk.Attributes["NA"].Value.Replace("'", "\\'") + "',");
            }
            // With no matches the last character is '[', so nothing is removed and the result is
            // Global.arrStandard=[]. With two names A and B it is Global.arrStandard=['A','B'].
            if (sb[sb.Length - 1] == ',')
            {
                sb.Remove(sb.Length - 1, 1);
            }
            return sb.Append("]").ToString();
        }

        //屏幕 DPI 与 IE 打印页边距（注册表）
        public static string getDpi()
        {
            return windowReg.getDpi();
        }

        public static string getPrintSet()
        {
            return windowReg.getPrintSet();
        }

        public static void reSetIEPrint(string left, string right, string top, string bottom)
        {
            windowReg.reSetIEPrint(left, right, top, bottom);
        }

        //备份前删除导出留下的文件
        public static void delElseFile()
        {
            ClearFiles();
            // The folder path is backUpPath with "export" appended directly, so no separator is
            // added between them. The recursive delete also removes everything inside the folder.
            if (Directory.Exists(DomDataBase.backUpPath + "export"))
            {
                Directory.Delete(DomDataBase.backUpPath + "export", true);
            }
        }

        private static string CreateSQLiteConnectionString(string sqlitePath)
        {
            SQLiteConnectionStringBuilder sb = new SQLiteConnectionStringBuilder();
            // Only the data source is set, and the builder handles any quoting the path needs.
            sb.DataSource = sqlitePath;
            return sb.ToString();
        }
    }

    /// <summary>
    /// 程序路径
    /// </summary>
    public static class Helper
    {
        //以 \ 结尾
        public static string appPathStr()
        {
            return AppFramework.AppPath + "\\";
        }
    }
}

/*
 * Copies local table data into a new SQLite file and asks the app server to process uploaded
 * files. setUpSql gets the table names for an index from uploadInfo.gettable, queries each table
 * with the same where clause, and writes the rows into a timestamped .db file under
 * Data/updata/<index>. It returns that path, "0" when no row was copied, or "" on error.
 * serverExecuteSql posts file names to c.aspx through requestClass. Sp holds the separator strings
 * shared by code that joins and splits values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Web;
using Alritia.WebFramework;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 上传数据：把本地表的数据写成 SQLite 文件，上传后请服务端导入
    /// </summary>
    public static class upDataClass
    {
        /// <summary>
        /// 按表关系配置 //up/table[@name=index] 导出各表（where 为条件），返回 .db 文件路径；
        /// 没有数据返回 "0"，出错返回 ""
        /// </summary>
        public static string setUpSql(string index, bool isexport, string where, string connkey, string spath)
        {
            try
            {
                Hashtable relations, attachments;
                string csTable;
                string[] tables = uploadInfo.gettable(uploadInfo.tablepath, "up", index, out relations, out csTable, out attachments);
                string dir = AppFramework.AppPath + "/Data/updata/" + index;
                Directory.CreateDirectory(dir);
                // The yyyyMMddHHmmssffff pattern gives an 18-digit name down to ten-thousandths of
                // a second, which keeps repeated exports from sharing a file.
                string file = dir + "/" + DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".db";
                // Counts rows across all tables; a total of zero means the file is deleted instead
                // of returned.
                int rows = 0;
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + file))
                {
                    conn.Open();
                    foreach (string table in tables)
                    {
                        // The same where text is applied to every table, so it must name only
                        // columns that each of them has. A null connkey or spath is passed as "".
                        AlritiaSQL sql = new AlritiaSQL("select * from " + table + (string.IsNullOrEmpty(where) ? "" : " where " + where), connkey ?? "", "", spath ?? "");
                        DataSet ds = sql.getDataSet();
                        // A null or empty result skips the table, so no SQLite table is created
                        // for it.
                        if (ds == null || ds.Tables.Count == 0)
                        {
                            continue;
                        }
                        DataTable dt = ds.Tables[0];
                        string cols = "", pars = "";
                        foreach (DataColumn c in dt.Columns)
                        {
                            // Columns are bracketed and bound by ordinal; for example, id and name
                            // give "[id],[name]" and "@p0,@p1".
                            cols += (cols == "" ? "" : ",") + "[" + c.ColumnName + "]";
                            pars += (pars == "" ? "" : ",") + "@p" + c.Ordinal;
                        }
                        // The table is created without column types, so each value keeps the type
                        // it was inserted with.
                        new SQLiteCommand("create table [" + table + "](" + cols + ")", conn).ExecuteNonQuery();
                        foreach (DataRow r in dt.Rows)
                        {
                            // Each row gets its own command and commits on its own, because no
                            // transaction is opened.
                            SQLiteCommand cmd = new SQLiteCommand("insert into [" + table + "](" + cols + ") values(" + pars + ")", conn);
                            foreach (DataColumn c in dt.Columns)
                            {
                                cmd.Parameters.AddWithValue("@p" + c.Ordinal, r[c]);
                            }
                            cmd.ExecuteNonQuery();
                            rows++;
                        }
                    }
                }
                // This runs after the using block has closed the connection. A table with zero
                // rows is still created, but if no table yields a row the file is deleted.
                if (rows == 0)
                {
                    File.Delete(file);
                    return "0";
                }
                return file;
            }
            catch (Exception ex)
            {
                // On any exception the partly written file stays on disk.
                Ehailog.writeLog("setUpSql", ex.ToString(), "Exception");
                return "";
            }
        }

        //请服务端导入已上传的文件
        public static string serverExecuteSql(string names, string dtype, string spath, string constring, string datatype)
        {
            requestClass rc = new requestClass();
            // Only names is URL-encoded. spath, constring, datatype and dtype are inserted as they
            // are, so they must not contain & or =.
            return rc.requestMethodPost("c.aspx?Modal=E&cs=1&spath=" + spath + "&constring=" + constring + "&datatype=" + datatype,
                "names=" + HttpUtility.UrlEncode(names) + "&dtype=" + dtype);
        }
    }

    /// <summary>
    /// 分隔符：互不包含，也不会出现在名称、日期、HTML 与 JSON 中。
    /// 代码里直接写出的列表用 φ（s1，如 readRestoreDate 的 "1φ"）和 ω（s3，如 ImmStaticReport 的针次表）
    /// </summary>
    public static class Sp
    {
        public static string s1 = "φ";
        /// <summary>
        /// Multi-character separators such as "|#|" let a value contain a single "|" without being
        /// split.
        /// </summary>
        public static string s2 = "|#|";
        public static string s3 = "ω";
        public static string s4 = "|&|";
        public static string s5 = "|^|";
        public static string s6 = "|~|";
        /// <summary>
        /// KongGe holds the HTML non-breaking-space entity rather than a separator.
        /// </summary>
        public static string KongGe = "&nbsp;";
        public static string line = "-";
        public static string at = "@";
    }
}

/*
 * Runs SQL against the program's two databases and fails the test on any reported error, and
 * returns the cells of the first report row that contains a given cell.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Alritia.WebFramework;
using Xunit;
using AccessSQL = Alritia.Sylenex.AccessSQL;

namespace Sylenex.Tests
{
    /// <summary>
    /// Rows put into and read from the program's databases, and cells read from its reports.
    /// </summary>
    internal static class TestData
    {
        //Access 数据库（SylenexData.db，经 Jet 的替身）
        public static void Access(params string[] sql)
        {
            // Statements run one at a time, and the first reported error ends the test through the
            // assert, which shows the error as its message.
            foreach (string s in sql)
            {
                string error;
                AccessSQL.ExecuteNonQuery(s, out error);
                Assert.True(error == "", error);
            }
        }

        public static string AccessValue(string sql)
        {
            string error;
            object o = AccessSQL.ExecuteScalar(sql, out error);
            Assert.True(error == "", error);
            // A null result stays null; any other value is returned as its ToString.
            return o == null ? null : o.ToString();
        }

        //采购数据库（Data/sbdata.db）
        public static void Sbdata(params string[] sql)
        {
            // One AlritiaSQL is reused, and only Sql changes for each statement.
            AlritiaSQL db = new AlritiaSQL("", "DataProvider", "4", "");
            foreach (string s in sql)
            {
                db.Sql = s;
                db.ExecuteNonQuery();
                Assert.True(db.Error == "", db.Error);
            }
        }

        public static string SbdataValue(string sql)
        {
            object o = new AlritiaSQL(sql, "DataProvider", "4", "").ExecuteScalar();
            return o == null ? null : o.ToString();
        }

        //报表里含 label 这一格的那一行的各格
        public static string[] Row(string html, string label)
        {
            // Without RegexOptions.Singleline the dot stops at line breaks, so a row and its cells
            // are found only when each sits on one line.
            foreach (Match tr in Regex.Matches(html, "<tr[^>]*>(.*?)</tr\\s*>"))
            {
                string[] cells = Regex.Matches(tr.Groups[1].Value, "<td[^>]*>(.*?)</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                // A cell must equal label exactly, markup included; the first matching row wins,
                // and null means no row matched.
                if (cells.Length > 0 && cells.Contains(label)) return cells;
            }
            return null;
        }
    }
}

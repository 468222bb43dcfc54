/*
 * Drives page-style requests through ProgramFixture.PassRuleParams against SQLite, MariaDB and
 * PostgreSQL (and an Access source in a few tests), then checks the JSON that the page would
 * receive and, where it matters, the rows left in the database. Ajax is the single path for most
 * requests: it joins the fields with SplitChar, wraps them in the page URL with a Db prefix naming
 * the connection and data type, and strips the script wrapper from the answer. Tests clear every
 * username starting with "sh" before writing, so rows from earlier runs do not change counts or
 * pages. Some tests sign in as other users, so Dispose restores the login captured when the class
 * was built.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Alritia.AppFrame;
using Alritia.WebFramework;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Page requests through ehaiajax → BSEntry.Entry → Rule, on SQLite (Data/sbdata.db) and on
    /// the MariaDB and PostgreSQL servers that .ci/run starts on this machine.
    /// </summary>
    [Collection("program")]
    public class ShellRequestTests : IDisposable
    {
        /// <summary>
        /// Shared program instance from the "program" collection; the tests in this collection do
        /// not run in parallel with each other.
        /// </summary>
        private readonly ProgramFixture program;
        /// <summary>
        /// Login of the running program, read once per test instance so Dispose can restore it
        /// after tests that sign in as "sh1" or sign out.
        /// </summary>
        private readonly string user = uploadInfo.instance().Username, right = uploadInfo.instance().Eright;
        private readonly Hashtable rights = uploadInfo.instance().Hseright;

        public ShellRequestTests(ProgramFixture program) { this.program = program; }

        //其他测试依赖程序启动时登录的用户
        public void Dispose()
        {
            // Logs the captured user back in with the saved right and rights table, undoing
            // LoginOut and Login calls made by the test.
            loginstate.setLogin(user, "", right, rights, "0", "2");
        }

        //按页面的方式发一条消息（字段以 SplitChar 分隔），返回页面收到的 JSON
        internal static string Ajax(string db, params string[] fields)
        {
            // The rule name and its arguments become one message, for example "<~~>q", "DBSelect",
            // ... joined by SplitChar; the message is URL-escaped before it goes into the query
            // string.
            string msg = string.Join(AlritiaGlobal.SplitChar.ToString(), fields);
            // The db prefix from Db comes before "msgs=", so the request carries constring and
            // datatype; Single fails the test if the request produced anything other than exactly
            // one script.
            string s = ProgramFixture.PassRuleParams("ehaiajax$#$main@#@Default.aspx?" + db + "msgs=" + Uri.EscapeDataString(msg) + "@#@@#@rf1").Single();
            const string head = "document.getElementById('main').contentWindow.jQuery.ThreadPool.dataAnalyze('";
            Assert.StartsWith(head, s);
            // Drops the wrapper head and the two closing characters "')" (see the EndsWith check
            // in the stored-procedure test), then unescapes the single quotes the script had
            // escaped.
            return s.Substring(head.Length, s.Length - head.Length - 2).Replace("\\'", "'");
        }

        //App.config 中各类数据库的连接名
        private static string Connection(string datatype)
        {
            // Maps the datatype argument of the theories to a connection name: "4" gives
            // DataProvider, "2" gives MariaDB, and any other value, "5" in these tests, gives
            // PostgreSQL.
            return datatype == "4" ? "DataProvider" : datatype == "2" ? "MariaDB" : "PostgreSQL";
        }

        private static string Db(string datatype)
        {
            // Yields for example "constring=MariaDB&datatype=2&", which Ajax places directly in
            // front of "msgs=", so the trailing "&" is required.
            return "constring=" + Connection(datatype) + "&datatype=" + datatype + "&";
        }

        private static void Clear(string datatype)
        {
            // Removes only test rows (usernames starting with "sh"), leaving the program's own
            // users in place.
            AlritiaSQL db = new AlritiaSQL("delete from ehaipf_user where username like 'sh%'", Connection(datatype), datatype, "");
            db.ExecuteNonQuery();
            // An empty Error means the delete ran; a failure here stops the test before stale rows
            // can skew the later checks.
            Assert.Equal("", db.Error);
        }

        private static string Login(string db, string name, string pwd)
        {
            // The login text is "<~userlogin~>" followed by name and password, each closed by
            // PmSplitChar, sent under the request id "l".
            return Ajax(db, "l", "<~userlogin~>" + AlritiaGlobal.PmSplitChar + name + AlritiaGlobal.PmSplitChar + pwd + AlritiaGlobal.PmSplitChar);
        }

        [Theory]
        [InlineData("4")]
        [InlineData("2")]
        [InlineData("5")]
        public void RowsAreInsertedAndReadBackPageByPage(string datatype)
        {
            // After this clear the "sh%" rows are exactly the ones the test writes: sh1, sh3, sh2
            // and, through the transaction, sh5.
            Clear(datatype);
            string db = Db(datatype);
            Assert.Equal("[{\"id\":\"i\",\"ct\":\"success\"}]", Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,pwd,truename", "'sh1','p1','Shell One'", "", ""));
            // DBInsertReId answers the new id; field 7 of the answer split on quotes is that id,
            // e.g. [{"id":"i","ct":"12"}] gives 0 "[{", 1 id, 2 ":", 3 i, 4 ",", 5 ct, 6 ":", 7
            // "12".
            string id = Ajax(db, "<~~>i", "DBInsertReId", "ehaipf_user", "username,pwd,truename", "'sh3','p3','Shell Three'", "", "");
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,pwd,truename", "'sh2','p2','Shell Two'", "", "");
            // in a transaction
            string trans = Ajax(db, "<~~>t", "Trans", "DBInsertReId", "ehaipf_user", "username,pwd,truename", "'sh5','p5','Shell Five'", "", "");
            // The id returned from inside the Trans request must equal the id the database holds
            // for sh5, which is read back directly through AlritiaSQL.
            Assert.Equal(new AlritiaSQL("select id from ehaipf_user where username='sh5'", Connection(datatype), datatype, "").ExecuteScalar().ToString(), trans.Split('"')[7]);
            // 第二页（每页一行），按用户名
            Assert.Equal("[{\"id\":\"q\",\"ct\":[[\"sh2\",\"Shell%20Two\"]]}]",
                Ajax(db, "<~~>q", "DBSelect", "ehaipf_user", "id", "username,truename", "", "", "username", "0", "username like 'sh%'", "", "1", "1"));
            // Reads sh3 back by the id answered for DBInsertReId, confirming that answer is the
            // real row id and not a count.
            Assert.Equal("[{\"id\":\"q\",\"ct\":[[\"sh3\"]]}]",
                Ajax(db, "<~~>q", "DBSelect", "ehaipf_user", "id", "username", "", "", "", "0", "id=" + id.Split('"')[7], "", "", ""));
        }

        [Theory]
        [InlineData("4")]
        [InlineData("2")]
        [InlineData("5")]
        public void GridPagesComeWithTheTotalOfRows(string datatype)
        {
            Clear(datatype);
            string db = Db(datatype);
            // Three rows, sh1 to sh3, so a grid page can be checked against a known total.
            foreach (string name in new[] { "sh1", "sh2", "sh3" }) Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username", "'" + name + "'", "", "");
            // The last two values act as rows skipped and rows returned: skipping 2 of sh1, sh2,
            // sh3 leaves only sh3, while totalRecords still counts all 3 matching rows.
            Assert.Equal("[{\"id\":\"g\",\"ct\":{\"records\":[[\"sh3\"]],\"totalRecords\":\"3\"}}]",
                Ajax(db, "<~~>g", "DBSelectGrid", "ehaipf_user", "id", "username", "", "", "username", "0", "username like 'sh%'", "", "2", "2"));
            // rows copied by a select
            Assert.Equal("[{\"id\":\"s\",\"ct\":\"success\"}]", Ajax(db, "<~~>s", "InsertSelect", "ehaipf_user", "username,truename", "select 'sh4', username from ehaipf_user where username='sh1'"));
            // InsertSelect has added sh4 with truename copied from sh1's username; skipping 3 of
            // sh1..sh4 in username order returns that single row, and the total rises to 4.
            Assert.Equal("[{\"id\":\"g\",\"ct\":{\"records\":[[\"sh4\",\"sh1\"]],\"totalRecords\":\"4\"}}]",
                Ajax(db, "<~~>g", "DBSelectGrid", "ehaipf_user", "id", "username,truename", "", "", "username", "0", "username like 'sh%'", "", "3", "1"));
        }

        [Theory]
        [InlineData("4", "strftime")]
        [InlineData("2", "DATE_FORMAT")]
        [InlineData("5", "to_char")]
        public void DateFormatInTheFieldsIsWrittenInTheDatabasesOwnFunction(string datatype, string function)
        {
            Clear(datatype);
            string db = Db(datatype);
            // The creation time is written as a plain text literal, so the select below has to
            // format it through each database's own date function.
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,creationtime", "'sh1','2026-03-04 10:20:30'", "", "");
            Assert.Equal("[{\"id\":\"q\",\"ct\":[[\"2026-03-04\"]]}]",
                Ajax(db, "<~~>q", "DBSelect", "ehaipf_user", "id", "Format(creationtime,'yyyy-MM-dd')", "", "", "", "0", "username='sh1'", "", "", ""));
            // Checks the rewritten field text directly, so each database must have its Format call
            // turned into the function named in the InlineData row.
            Assert.Contains(function + "(", Global.convertfielddate("Format(creationtime,'yyyy-MM-dd')", new AlritiaSQL("", "", datatype)));
        }

        [Theory]
        [InlineData("4")]
        [InlineData("2")]
        [InlineData("5")]
        public void SignedInUserOwnsWhatHeWritesAndDeletesOnlyThat(string datatype)
        {
            Clear(datatype);
            string db = Db(datatype);
            // Signs out first so the two inserts below run with no user and leave creator and
            // alteruser empty.
            Assert.Equal("[{\"id\":\"o\",\"ct\":\"success\"}]", Ajax(db, "<~~>o", "LoginOut"));
            // With no one signed in, Session answers an empty list.
            Assert.Equal("[{\"id\":\"s\",\"ct\":[]}]", Ajax(db, "<~~>s", "Session"));
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,pwd,truename", "'sh1','p1','Shell One'", "", "");
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,pwd", "'sh2','p2'", "", "");
            // A wrong password answers "wrong"; it also adds to the failed-login count that the
            // lock test resets.
            Assert.Contains("\"wrong\"", Login(db, "sh1", "bad"));
            // A good login answers the true name first and the username second; Session below
            // answers them in the opposite order.
            Assert.Equal("[{\"id\":\"l\",\"ct\":[[\"Shell One\"],[\"sh1\"]]}]", Login(db, "sh1", "p1"));
            Assert.Equal("[{\"id\":\"s\",\"ct\":[[\"sh1\"],[\"Shell One\"]]}]", Ajax(db, "<~~>s", "Session"));

            // Written while sh1 is signed in, so sh3 gets sh1 as creator.
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,truename", "'sh3','Three'", "", "");
            // 有条件的插入：已有的行被更新
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "truename", "'Two'", "username", "'sh2'");
            // Update also stamps the signed-in user as alteruser, which is why sh3 ends with both
            // creator and alteruser set to sh1 and company C.
            Ajax(db, "<~~>u", "Update", "ehaipf_user", "company='C'", "username='sh3'");
            // Null columns are turned into empty strings so the one expected text fits every
            // database.
            Assert.Equal("[{\"id\":\"q\",\"ct\":[[\"sh1\",\"\",\"\",\"\"],[\"sh2\",\"\",\"sh1\",\"\"],[\"sh3\",\"sh1\",\"sh1\",\"C\"]]}]",
                Ajax(db, "<~~>q", "DBSelect", "ehaipf_user", "id", "username,creator,alteruser,company", "", "", "username", "0", "username like 'sh%'", "", "", "").Replace("null", "\"\""));

            // The delete answers success although its condition matches all three rows.
            Assert.Equal("[{\"id\":\"d\",\"ct\":\"success\"}]", Ajax(db, "<~~>d", "DBDelete", "ehaipf_user", "username like 'sh%'"));
            // Only sh1 is left: sh2 and sh3, which name sh1 as creator or alteruser, are gone,
            // while sh1's own row, with neither field set, stays.
            Assert.Equal("[{\"id\":\"q\",\"ct\":[[\"sh1\"]]}]", Ajax(db, "<~~>q", "DBSelect", "ehaipf_user", "id", "username", "", "", "username", "0", "username like 'sh%'", "", "", ""));

            // AHash checks the old password before changing it; "bad" is rejected with an error
            // text and an empty ct.
            Assert.Equal("[{\"id\":\"a\",\"ct\":\"\",\"error\":\"旧密码不正确\"}]", Ajax(db, "<~~>a", "AHash", "", "", "", "bad", "p9"));
            // Changes sh1's password from p1 to p9; the login after signing out proves the new
            // password is stored.
            Assert.Equal("[{\"id\":\"a\",\"ct\":\"success\"}]", Ajax(db, "<~~>a", "AHash", "", "", "", "p1", "p9"));
            Ajax(db, "<~~>o", "LoginOut");
            Assert.Equal("[{\"id\":\"l\",\"ct\":[[\"Shell One\"],[\"sh1\"]]}]", Login(db, "sh1", "p9"));
        }

        [Fact]
        public void TenWrongPasswordsLockTheLoginAndTheCaptchaGuardsWrites()
        {
            string db = Db("4");
            Clear("4");
            Ajax(db, "<~~>i", "DBInsert", "ehaipf_user", "username,pwd", "'sh1','p1'", "", "");
            // The private static counter of failed logins on Rule, reached by reflection because
            // the lock only ends when the program restarts.
            FieldInfo wrong = typeof(Rule).GetField("WrongPasswordTimes", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                // Ten wrong passwords in a row, each answered "wrong".
                for (int i = 0; i < 10; i++) Assert.Contains("\"wrong\"", Login(db, "sh1", "bad"));
                // After ten failures even the right password is answered "wrong", showing the
                // login is locked.
                Assert.Contains("\"wrong\"", Login(db, "sh1", "p1"));
            }
            finally
            {
                // Runs even when an assertion above fails, so a lock left behind cannot break
                // logins in other tests.
                wrong.SetValue(null, 0); //锁定持续到程序重启
            }
            // With the counter back at 0 the right password signs in again.
            Assert.Contains("sh1", Login(db, "sh1", "p1"));

            // The captcha value the program currently expects.
            string code = vallidat.valationNo;
            // DBInsertVal takes the captcha as its last field; a wrong value, here the code with
            // "x" appended, answers an error.
            Assert.Contains("error", Ajax(db, "<~~>v", "DBInsertVal", "ehaipf_user", "username", "'sh2'", "", "", code + "x"));
            // With the right captcha the insert succeeds, and the count below confirms exactly one
            // sh2 row was written.
            Assert.Equal("[{\"id\":\"v\",\"ct\":\"success\"}]", Ajax(db, "<~~>v", "DBInsertVal", "ehaipf_user", "username", "'sh2'", "", "", code));
            Assert.Equal("1", TestData.SbdataValue("select count(*) from ehaipf_user where username='sh2'"));
        }

        [Fact]
        public void TransactionWritesAllOrNothing()
        {
            string db = Db("4");
            Clear("4");
            // SplitInChar separates the commands inside one Trans request; SplitChar separates the
            // fields of each command.
            string inside = AlritiaGlobal.SplitInChar.ToString(), sp = AlritiaGlobal.SplitChar.ToString();
            string first = string.Join(sp, "DBInsert", "ehaipf_user", "username", "'sh1'", "", "");
            // Both commands succeed, so Trans answers one "success" per command in order.
            Assert.Equal("[{\"id\":\"t\",\"ct\":[\"success\",\"success\"]}]",
                Ajax(db, "<~~>t", "Trans", first + inside + string.Join(sp, "Update", "ehaipf_user", "pwd='p1'", "username='sh1'")));
            // The update names a column that does not exist, so the whole transaction fails.
            Assert.Contains("error", Ajax(db, "<~~>t", "Trans", first.Replace("sh1", "sh2") + inside + string.Join(sp, "Update", "ehaipf_user", "nosuchcolumn=1", "username='sh2'")));
            // Only sh1 with p1 is found: the sh2 insert from the failed transaction was rolled
            // back along with the bad update.
            Assert.Equal("sh1 p1", TestData.SbdataValue("select group_concat(username || ' ' || pwd) from ehaipf_user where username like 'sh%'"));
        }

        [Fact]
        public void NewIdsOfTheAccessDataAreAnswered()
        {
            // Access data source, datatype "0", instead of the Db helper used for the other
            // connections.
            string db = "constring=AccessData&datatype=0&";
            // Removes rows from earlier runs so the ids read back below are exactly the three
            // inserted here.
            TestData.Access("delete from MedicalRecord where Medicalid = 'ShReId'");
            string insert = string.Join(AlritiaGlobal.SplitChar.ToString(), "DBInsertReId", "MedicalRecord", "Medicalid,pid", "'ShReId','p1'", "", "");
            string id = Ajax(db, "<~~>i", insert).Split('"')[7];
            // Two more inserts in one transaction with pid p2 and p3; in the answer
            // [{"id":"t","ct":["a","b"]}] split on quotes, fields 7 and 9 are the two new ids.
            string[] trans = Ajax(db, "<~~>t", "Trans", insert.Replace("p1", "p2") + AlritiaGlobal.SplitInChar + insert.Replace("p1", "p3")).Split('"');
            // The ids answered for p1, p2 and p3 must match the stored ids listed in pid order.
            Assert.Equal(TestData.AccessValue("select group_concat(id, ' ') from (select id from MedicalRecord where Medicalid = 'ShReId' order by pid)"),
                string.Join(" ", id, trans[7], trans[9]));
        }

        private static string Value(string datatype, string sql)
        {
            object o = new AlritiaSQL(sql, Connection(datatype), datatype, "").ExecuteScalar();
            // Null from ExecuteScalar stays null rather than becoming an empty string.
            return o == null ? null : o.ToString();
        }

        // PostgreSQL's serial ids do not follow ids written by hand, so the keyed insert is tried on SQLite and MariaDB
        [Theory]
        [InlineData("4")]
        [InlineData("2")]
        public void KeyedRowsAreNumberedOnInsertAndRewrittenUnderTheirKey(string datatype)
        {
            string db = Db(datatype);
            Clear(datatype);
            // Expected next id: highest stored id plus one, or 1 when the table is empty, through
            // coalesce.
            string max = Value(datatype, "select coalesce(max(id), 0) + 1 from ehaipf_user");
            // An empty id value before the first comma lets DBInsertKey number the row itself; the
            // answer is that new id.
            Assert.Equal("[{\"id\":\"k\",\"ct\":\"" + max + "\"}]", Ajax(db, "<~~>k", "DBInsertKey", "ehaipf_user", "id,username,truename", ",'sh1','One'", "0", ""));
            // Same row again with that id given and truename Uno: it is rewritten under its key,
            // so the count below stays 1.
            Ajax(db, "<~~>k", "DBInsertKey", "ehaipf_user", "id,username,truename", max + ",'sh1','Uno'", "0", "");
            Assert.Equal("1", Value(datatype, "select count(*) from ehaipf_user where username='sh1'"));
            // SQLite joins text with ||, while MariaDB needs concat.
            string row = datatype == "4" ? "id || ' ' || truename || ' ' || creator" : "concat(id, ' ', truename, ' ', creator)";
            // After the rewrite the row keeps the computed id, carries the new truename and lists
            // the signed-in user from the start of the run as creator.
            Assert.Equal(max + " Uno " + user, Value(datatype, "select " + row + " from ehaipf_user where username='sh1'"));
            // The Insert rule below is checked only on SQLite.
            if (datatype != "4") return;

            // Insert 在所给的值后补上当时的时间与本机地址
            Ajax(db, "<~~>i", "Insert", "ehaipf_user", "username,altertime,company", "'sh3'", "", "");
            // Only the date part is compared, so the check does not depend on the time at which
            // the row was written.
            Assert.Equal(DateTime.Today, DateTime.Parse(TestData.SbdataValue("select altertime from ehaipf_user where username='sh3'")).Date);
            // The expected address is the first one the local host name resolves to.
            Assert.Equal(System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName())[0].ToString(), TestData.SbdataValue("select company from ehaipf_user where username='sh3'"));
        }

        [Fact]
        public void PasswordHashAndClientLoginAreAnswered()
        {
            // PHash answers the same hash that shaimd5.getUTF8Hash gives for the password.
            Assert.Equal("[{\"id\":\"h\",\"ct\":\"" + shaimd5.getUTF8Hash("p1") + "\"}]", Ajax("", "<~~>h", "PHash", "", "p1"));
            // CsLogin answers an encoded form of name and password; field 7 of the quote-split
            // answer is that text.
            string client = Ajax("", "<~~>c", "CsLogin", "sh1", "p1").Split('"')[7];
            Assert.NotEqual("sh1,p1", client);
            // The private Rule.enstring turns the answer back into "sh1,p1", so the encoding can
            // be reversed.
            Assert.Equal("sh1,p1", typeof(Rule).GetMethod("enstring", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { client }));
        }

        [Fact]
        public void PagesAreReadFromFilesAndFromAnAddress()
        {
            // The page file is written under the program's Html folder, where the Html rule looks
            // for it.
            System.IO.File.WriteAllText(AppFramework.AppPath + "/Html/sh.htm", "<b>a page</b>");
            // The page contents come back URL-escaped under the requested key; the missing
            // none.htm is answered as an empty "#1" entry, not an error.
            Assert.Equal("[{\"id\":\"h\",\"ct\":{\"page\":\"%3cb%3ea%20page%3c%2fb%3e\",\"#1\":\"\"}}]", Ajax("", "<~~>h", "Html", "page", "sh.htm", "", "none.htm"));
            using (System.Net.HttpListener web = new System.Net.HttpListener())
            {
                // A local listener on port 8026 that UrlToHtml will fetch from.
                web.Prefixes.Add("http://127.0.0.1:8026/");
                web.Start();
                // Answers a single request with a fixed body; BeginGetContext is registered before
                // the Ajax call so the fetch is not refused.
                web.BeginGetContext(r =>
                {
                    System.Net.HttpListenerResponse answer = web.EndGetContext(r).Response;
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("<p>menu</p>");
                    answer.OutputStream.Write(body, 0, body.Length);
                    answer.Close();
                }, null);
                // The fetched body comes back with a BASE tag for the requested address; "+" is
                // turned into a space before unescaping because the answer encodes spaces that
                // way.
                Assert.Equal("<BASE HREF=\"http://127.0.0.1:8026/m.htm\"/><p>menu</p>", Uri.UnescapeDataString(Ajax("", "<~~>u", "UrlToHtml", "http://127.0.0.1:8026/m.htm").Split('"')[7].Replace("+", " ")));
            }
        }

        [Fact]
        public void BillNumbersGoOnFromTheHighestStored()
        {
            string db = Db("4");
            Clear("4");
            // Two stored bill numbers out of order; the higher one, ending 0007, is where
            // numbering continues.
            TestData.Sbdata("insert into ehaipf_user(username, company) values('sh1', 'SH260007'), ('sh2', 'SH260004')");
            // Prefix SH, then 26, then a four-digit sequence: the highest stored value 0007 plus
            // one gives SH260008.
            Assert.Equal("[{\"id\":\"n\",\"ct\":\"SH260008\"}]", Ajax(db, "<~~>n", "GetNo", "SH", "0", "26", "0000", "ehaipf_user", "company"));
            // The second call gets 0009 although the test stores nothing in between, so
            // consecutive calls never hand out the same number.
            Assert.Equal("[{\"id\":\"n\",\"ct\":\"SH260009\"}]", Ajax(db, "<~~>n", "GetNo", "SH", "0", "26", "0000", "ehaipf_user", "company"));
        }

        [Fact]
        public void SqlScriptsTheDateAndTheAddressAreAnswered()
        {
            Clear("4");
            // ExeSql runs on the default connection, since the db prefix is empty.
            Assert.Equal("[{\"id\":\"e\",\"ct\":\"success\"}]", Ajax("", "<~~>e", "ExeSql", "insert into ehaipf_user(username) values('sh1')"));
            // A select answers a header row with the column names first, then the data rows.
            Assert.Equal("[{\"id\":\"e\",\"ct\":[[\"username\"],[\"sh1\"]]}]", Ajax("", "<~~>e", "ExeSql", "select username from ehaipf_user where username like 'sh%'"));
            // Date formats the current time with the pattern given in the request.
            Assert.Equal("[{\"id\":\"d\",\"ct\":{\"Date\":\"" + DateTime.Now.ToString("yyyy-MM") + "\"}}]", Ajax("", "<~~>d", "Date", "yyyy-MM"));
            System.Net.IPAddress ip;
            // Field 9 of the quote-split answer is the value inside the ct object, which must
            // parse as an IP address.
            Assert.True(System.Net.IPAddress.TryParse(Ajax("", "<~~>p", "IP").Split('"')[9], out ip));
        }

        [Fact]
        public void StoredProceduresOnAccessGoToTheExtendedRules()
        {
            // AccessSQL.datatype is static and shared by the program, so the test saves it and
            // restores it in finally.
            string datatype = AccessSQL.datatype;
            AccessSQL.datatype = "0";
            try
            {
                // The raw scripts are read because this request produces two of them, which Ajax's
                // Single would reject.
                string[] scripts = ProgramFixture.PassRuleParams("ehaiajax$#$main@#@Default.aspx?msgs=" + Uri.EscapeDataString("<~~>p" + AlritiaGlobal.SplitChar + "Sp" + AlritiaGlobal.SplitChar + "1") + "@#@@#@rf1");
                // The first script is a loginback call, the second the usual dataAnalyze answer.
                Assert.Contains("loginback('aa')", scripts[0]);
                Assert.EndsWith("dataAnalyze('[{\"id\":\"p\",\"ct\":\"success\"}]')", scripts[1]);
            }
            finally
            {
                AccessSQL.datatype = datatype;
            }
        }

        [Fact]
        public void AccessDateLiteralsEachBecomeTheirOwnDate()
        {
            string datatype = AccessSQL.datatype;
            // With datatype "0" convertdate produces Access date syntax.
            AccessSQL.datatype = "0";
            try
            {
                // Each parenthesized literal gets its own CDate, so a condition with two dates
                // turns into two separate date values.
                Assert.Equal("day>=CDate('2026-1-1') and day<CDate('2026-2-1')", Rule.convertdate("day>=('2026-1-1') and day<('2026-2-1')"));
            }
            finally
            {
                AccessSQL.datatype = datatype;
            }
        }

        [Fact]
        public void RequestsAreLoggedAndTheLogIsListedReadAndDeleted()
        {
            // Log files are grouped by month folder and named by day plus "_Entry".
            string today = DateTime.Now.ToString("yyyy-MM-dd"), file = DateTime.Now.ToString("yyyyMM") + "/" + today + "_Entry";
            // Any request writes a log entry; this Date call is the one looked for below.
            Ajax("", "<~~>d", "Date", "yyyy");
            // GLogList over today's range lists today's file as its date and relative path.
            string list = Ajax("", "<~~>g", "GLogList", "Entry", "", today, today);
            // The list may hold other files, so Contains is used.
            Assert.Contains("[\"" + today + "\",\"" + file + "\"]", list);
            // RLog shows the logged rule name and the full message, with its fields still joined
            // by SplitChar.
            Assert.Contains("{\"rule\":\"Date\",\"msg\":\"d" + AlritiaGlobal.SplitChar + "Date" + AlritiaGlobal.SplitChar + "yyyy\"", Ajax("", "<~~>r", "RLog", file));
            Assert.Equal("[{\"id\":\"x\",\"ct\":\"success\"}]", Ajax("", "<~~>x", "DLog", file));
            // DLog removes the file from the sitelog folder.
            Assert.False(System.IO.File.Exists(AppFramework.AppPath + "/sitelog/" + file));
            // A path that climbs out of the sitelog folder is answered with an error.
            Assert.Equal("[{\"id\":\"x\",\"ct\":\"error\"}]", Ajax("", "<~~>x", "DLog", "../Data/sbdata.db"));
        }

        [Fact]
        public void FilesAreZippedListedRecoveredAndDeleted()
        {
            string html = AppFramework.AppPath + "/Html/";
            System.IO.Directory.CreateDirectory(html + "files");
            System.IO.File.WriteAllText(html + "files/a.txt", "a");
            // b.txt is made larger than a.txt so the size-descending listing below has a fixed
            // order.
            System.IO.File.WriteAllText(html + "files/b.txt", new string('b', 3000));
            // Both files are zipped under the name "out"; field 9 of the quote-split answer is the
            // escaped path of the archive, relative to the Html folder.
            string zip = Uri.UnescapeDataString(Ajax("", "<~~>z", "Zip", "files/a.txt|files/b.txt", "out").Split('"')[9]);
            Assert.True(Alritia.AppFrame.Zip.isZipfile(html + zip));

            // Sorted by size descending, b.txt with 3000 bytes comes before a.txt; count is the
            // number of files found.
            Assert.Equal("[{\"id\":\"l\",\"ct\":{\"filelist\":[[\"b.txt\"],[\"a.txt\"]],\"count\":\"2\"}}]",
                Ajax("", "<~~>l", "Dir", "*", "Name", "", "/Html/files", "", "0", "0", "size desc"));

            System.IO.Directory.CreateDirectory(html + "System/bak");
            // Recover reads archives from System/bak, so a copy of the new zip is placed there as
            // b.zip.
            System.IO.File.Copy(html + zip, html + "System/bak/b.zip", true);
            // Ensures the a.txt read below can only come from the recovery.
            System.IO.File.Delete(html + "a.txt");
            Assert.Contains("success", Ajax("", "<~~>r", "Recover", "b.zip"));
            // After recovery a.txt lies directly in the Html folder with its original content.
            Assert.Equal("a", System.IO.File.ReadAllText(html + "a.txt"));

            // Names are separated by "|"; one entry is a file and the other a whole folder.
            Assert.Contains("success", Ajax("", "<~~>x", "DeleteDirFile", "", "Html", "a.txt|files"));
            Assert.False(System.IO.File.Exists(html + "a.txt") || System.IO.Directory.Exists(html + "files"));
        }

        [Fact]
        public void UploadedFilesAreCopiedUnderTheUsersFolderAndRenamedWhenTaken()
        {
            // Uploads are copied into a folder named after the user captured at construction.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sh.txt"), folder = AppFramework.AppPath + "/HTML/upload/" + user + "/";
            System.IO.File.WriteAllText(file, "up");
            // The folder is removed first, so the first upload keeps its name and the second is
            // the one renamed.
            if (System.IO.Directory.Exists(folder)) System.IO.Directory.Delete(folder, true);
            // Sending a local file path through f.aspx with Modal=Other uploads it; the answer
            // reports completion and the stored name.
            Assert.Contains("Complete\",\"fileName\":\"sh.txt\"", ProgramFixture.PassRuleParams("ehaiajax$#$main@#@f.aspx?Modal=Other@#@" + file + "@#@rf1")[0]);
            // A second upload with the same name is stored as sh[0].txt instead of overwriting
            // sh.txt.
            Assert.Contains("\"fileName\":\"sh[0].txt\"", ProgramFixture.PassRuleParams("ehaiajax$#$main@#@f.aspx?Modal=Other@#@" + file + "@#@rf1")[0]);
            Assert.Equal("up", System.IO.File.ReadAllText(folder + "sh[0].txt"));
        }

        [Fact]
        public void RowsAreExportedToAWorkbookAndImportedFromIt()
        {
            Clear("4");
            TestData.Sbdata("insert into ehaipf_user(username, truename) values('sh1', 'One'), ('sh2', 'Two')");
            // SqlToExcel writes the matching rows to a workbook with sheet Users; field 7 of the
            // quote-split answer is the escaped workbook path.
            string book = Uri.UnescapeDataString(Ajax("", "<~~>e", "SqlToExcel", "xls", "ehaipf_user", "username,truename", "username like 'sh%'", "Users", "").Split('"')[7]);
            // ExcelRead takes the sheet as "Users$" and answers the data rows without a header
            // row.
            Assert.Equal("[{\"id\":\"r\",\"ct\":[[\"sh1\",\"One\"],[\"sh2\",\"Two\"]]}]", Ajax("", "<~~>r", "ExcelRead", book, "Users$", ""));
            // Emptied again so that the import is the only source of the rows checked below.
            Clear("4");
            Assert.Equal("[{\"id\":\"i\",\"ct\":\"success\"}]", Ajax("", "<~~>i", "Excel", book, "ehaipf_user", "", "", "username,truename", "", "", "", "", "", "", ""));
            // The import wrote both rows back with username and truename in place.
            Assert.Equal("sh1 One,sh2 Two", TestData.SbdataValue("select group_concat(username || ' ' || truename) from ehaipf_user where username like 'sh%'"));
            // keyed on the last column, truename: the rows are found again, not added
            Assert.Equal("[{\"id\":\"i\",\"ct\":\"success\"}]", Ajax("", "<~~>i", "Excel", book, "ehaipf_user", "", "2", "username,truename", "", "", "", "", "", "", ""));
            // Still two rows: the keyed import matched the existing rows rather than adding new
            // ones.
            Assert.Equal("2", TestData.SbdataValue("select count(*) from ehaipf_user where username like 'sh%'"));
        }

        [Fact]
        public void HtmlIsSavedAsAWordDocumentAndReadBackAsHtml()
        {
            string html = Uri.EscapeDataString("<p>Week <b>menu</b></p><p>Rice&nbsp;and fish</p>");
            // The escaped HTML is saved as userfiles/sh.doc; the answer pairs "1" with the saved
            // path.
            Assert.Equal("[\"1\",\"userfiles/sh.doc\"]", WordUtility.SaveHtmlToWord(new[] { "", "Word", "userfiles/sh.doc", html }));
            // 网站里有 HttpContext，Word 是否安装记在 Application 中
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // AppDomain data set before building an HttpContext outside a web host.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            // A minimal request context is installed, since OfficeToHtml reads Application data;
            // finally removes it again.
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/", ""), new System.Web.HttpResponse(new System.IO.StringWriter()));
            try
            {
                // Quote-split answer: field 3 is the html file written next to the document, field
                // 5 its escaped content.
                string[] answer = WordUtility.OfficeToHtml(new[] { "", "Word", "userfiles/sh.doc", "1" }).Split('"');
                Assert.Equal("userfiles/sh.html", answer[3]);
                // The non-breaking space entity comes back as the character U+00A0.
                Assert.Equal("<html><body><p>Week <b>menu</b></p><p>Rice\u00a0and fish</p></body></html>", Uri.UnescapeDataString(answer[5]));
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
        }

        [Theory]
        [InlineData("4")]
        [InlineData("2")]
        [InlineData("5")]
        public void TreeNodesAreInsertedCopiedAndDeletedWithTheFollowingCodesRenumbered(string datatype)
        {
            string db = Db(datatype);
            // Runs a statement on the connection under test and fails at once if it reports an
            // error.
            Action<string> sql = s => { AlritiaSQL q = new AlritiaSQL(s, Connection(datatype), datatype, ""); q.ExecuteNonQuery(); Assert.Equal("", q.Error); };
            sql("drop table if exists sh_tree");
            // The auto-numbered key is declared in each database's own syntax.
            sql("create table sh_tree (id " + (datatype == "4" ? "INTEGER PRIMARY KEY AUTOINCREMENT" : datatype == "2" ? "int auto_increment primary key" : "serial primary key") + ", regioncode varchar(20), name varchar(20))");
            // Two-digit codes are top-level nodes and four-digit codes their children, e.g. 0201
            // is a child of 02.
            sql("insert into sh_tree(regioncode, name) values('01', 'A'), ('02', 'B'), ('0201', 'B1'), ('03', 'C')");
            // Lists the tree as code plus name in code order, e.g. "01A 02New".
            Func<string> tree = () => string.Join(" ", new AlritiaSQL("select regioncode, name from sh_tree order by regioncode", Connection(datatype), datatype, "").getDataSet().Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "" + r[1]));
            // Inserts New at code 02 and answers its id; splitting [{"id":"t","ct":5}] on ':'
            // gives "5}]" in field 2, trimmed to 5.
            string id = Ajax(db, "<~~>t", "TreeRule", "updateadd1", "02", "sh_tree", "regioncode", "", "", "", "regioncode,name", "'02','New'").Split(':')[2].TrimEnd('}', ']');
            // Every node from 02 on moves up one code, children included: B to 03, B1 to 0301, C
            // to 04.
            Assert.Equal("01A 02New 03B 0301B1 04C", tree());
            Assert.Equal("02", new AlritiaSQL("select regioncode from sh_tree where id=" + id, Connection(datatype), datatype, "").ExecuteScalar());
            // Deleting 03 removes B and its child 0301.
            Assert.Equal("[{\"id\":\"t\",\"ct\":\"success\"}]", Ajax(db, "<~~>t", "TreeRule", "delete", "03", "sh_tree", "regioncode", "", "", "", "regioncode,name"));
            // The following node closes the gap: C moves from 04 to 03.
            Assert.Equal("01A 02New 03C", tree());
            // a copy of 02 and its children pasted after the last node
            sql("insert into sh_tree(regioncode, name) values('0201', 'N1')");
            // treepaste copies node 02 with its children after node 03; the answer is the new code
            // 04, given as a bare number.
            Assert.Equal("[{\"id\":\"t\",\"ct\":04}]", Ajax(db, "<~~>t", "TreeRule", "treepaste", "03", "sh_tree", "regioncode", "", "02", "", "regioncode,name", "regioncode,name", "copy", ""));
            // The copy gets code 04 and its child code 0401, with the names New and N1 carried
            // over.
            Assert.Equal("01A 02New 0201N1 03C 04New 0401N1", tree());
        }

        [Fact]
        public void MailIsSentThroughTheServerAndItsAccountIsKept()
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sylenex-mail");
            // Emptied so the message files counted below come only from this test.
            if (System.IO.Directory.Exists(folder)) System.IO.Directory.Delete(folder, true);
            // The stub SMTP server script sits four folders above the test binaries; it listens on
            // port 8025 and writes each message into the folder.
            string script = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/smtp.py"));
            using (System.Diagnostics.Process smtp = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3", script + " 8025 " + folder) { UseShellExecute = false }))
            {
                try
                {
                    // Gives the stub time to start listening before the first message is sent.
                    System.Threading.Thread.Sleep(1000);
                    // Arguments give the subject, body, server, sender account and password,
                    // recipient, display name, port and whether SSL is used.
                    Assert.Equal("[{\"id\":\"m\",\"ct\":\"success\"}]", Ajax("", "<~~>m", "Email", "Menu ready", "Week menu", "127.0.0.1", "nurse@example.org", "pw", "cook@example.org", "Nurse", "8025", "false"));
                    // The first message received is saved as 1.eml.
                    Assert.Contains("Subject: Week menu", System.IO.File.ReadAllText(folder + "/1.eml"));

                    // GEmail mode 2 stores the sender account, server, port, display name and SSL
                    // flag.
                    Ajax("", "<~~>a", "GEmail", "2", "nurse@example.org", "pw", "127.0.0.1", "8025", "Nurse", "false");
                    // Mode 1 lists the stored account, with the "@" of the address escaped.
                    Assert.Equal("[{\"id\":\"a\",\"ct\":[[\"nurse%40example.org\",\"127.0.0.1\",\"8025\",\"Nurse\",\"false\"]]}]", Ajax("", "<~~>a", "GEmail", "1"));
                    // Emails takes only subject, body and recipient, so it relies on the account
                    // stored above.
                    Assert.Equal("[{\"id\":\"m\",\"ct\":\"success\"}]", Ajax("", "<~~>m", "Emails", "Bills due", "Bills", "head@example.org"));
                    Assert.Contains("To: head@example.org", System.IO.File.ReadAllText(folder + "/2.eml"));
                    // Mode 3 removes the stored account, so mode 1 then answers an empty list.
                    Ajax("", "<~~>a", "GEmail", "3", "nurse@example.org");
                    Assert.Equal("[{\"id\":\"a\",\"ct\":[]}]", Ajax("", "<~~>a", "GEmail", "1"));
                }
                finally
                {
                    // The stub runs outside the test process and is killed even when an assertion
                    // fails.
                    smtp.Kill();
                }
            }
        }

        [Fact]
        public void MenusAndRequestsAreLimitedByTheUsersRight()
        {
            Clear("4");
            // sh1's company column holds 2 and is used as the login right; menus carry rights 1, 2
            // and 3.
            TestData.Sbdata("insert into ehaipf_user(username, pwd, company) values('sh1', 'p1', '2')",
                "create table if not exists sh_menu (name nvarchar(20), rightValue integer)", "delete from sh_menu",
                "insert into sh_menu values('A', 1), ('B', 2), ('C', 3)");
            // The Login rule names the table, user, password and right columns; it answers the
            // right value and then the username.
            Assert.Equal("[{\"id\":\"l\",\"ct\":[[\"2\"],[\"sh1\"]]}]", Ajax("", "<~~>l", "Login", "ehaipf_user", "username", "pwd", "company", "sh1", "p1", ""));
            // Only menus B (2) and C (3) appear; A (1) does not, which fits a bitwise AND with the
            // right 2.
            Assert.Equal("[{\"id\":\"m\",\"ct\":[[\"B\"],[\"C\"]]}]", Ajax("", "<~~>m", "MenuSelect", "sh_menu", "name", "name", "", "", "name", "0", "1=1", ""));
            // A request that requires company & 4 is refused because 2 AND 4 is 0; the answer is a
            // bare error text, not the usual list.
            Assert.Equal("\"没有权限执行此操作！\"", Ajax("rv=" + Uri.EscapeDataString("<~~>company,&,4") + "&", "<~~>d", "Date", "yyyy"));
            // With 6, 2 AND 6 is 2, so the same Date request runs and answers the year.
            Assert.Equal("[{\"id\":\"d\",\"ct\":{\"Date\":\"" + DateTime.Now.Year + "\"}}]", Ajax("rv=" + Uri.EscapeDataString("<~~>company,&,6") + "&", "<~~>d", "Date", "yyyy"));
        }
    }
}

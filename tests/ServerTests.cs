/*
 * Integration tests that run a Python stub server on the port of the configured server address.
 * They drive the running program through PassRuleParams commands, then check three things: what
 * the stub stored under the shared temp folder, which scripts reached the page window, and what
 * landed in the local databases. ServerFixture starts the stub once for the class and waits until
 * it answers. Tests write files the stub serves (x, z, g, Default.aspx) and read files it wrote
 * (upload, requests.log, t/sbData). Asynchronous commands report back through page scripts, which
 * WaitForScript polls. Setting changes go through SetAppSetting and are undone in finally blocks.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// The data server stand-in (stubs/server.py) on the port that the settings' Server names.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The constructor deletes and recreates this folder, so each run starts empty; it is left
        /// in place on Dispose and cleared on the next start.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "sylenex-server");
        private readonly Process server;

        public ServerFixture()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            // Resolved four directories above the test output folder, so this depends on the build
            // output staying at that depth below the repository root.
            string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/server.py"));
            // The stub gets two arguments, the port taken from the configured server URI and the
            // shared folder; UseShellExecute false makes Process.Start launch python3 directly.
            server = Process.Start(new ProcessStartInfo("python3", script + " " + new Uri(AppFramework.AppServer).Port + " " + Folder) { UseShellExecute = false });
            // Polls up to 50 times at 100 ms, about five seconds, until the server URL answers
            // "1"; if it never does, the constructor still returns and the tests fail later on
            // their own waits.
            for (int i = 0; i < 50 && js2cFunctions.CheckUrlIsExists(AppFramework.AppServer) != "1"; i++) Thread.Sleep(100);
        }

        public void Dispose()
        {
            // Only the process is stopped; the folder and its files stay until the next fixture
            // construction deletes them.
            server.Kill();
        }
    }

    /// <summary>
    /// Sharing the "program" collection gives these tests the running program from ProgramFixture
    /// and keeps them from running in parallel with the collection's other classes.
    /// </summary>
    [Collection("program")]
    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;
        /// <summary>
        /// The program fixture is taken only so xUnit creates it for this class; it is not stored.
        /// </summary>
        public ServerTests(ProgramFixture program, ServerFixture server) { this.server = server; }

        //网页收到的脚本：等待以 prefix 开头、含 rfindex 的一条
        private static string WaitForScript(string prefix, string rfindex, Func<string, bool> last)
        {
            // Scripts on this window class is what the helper searches for the scripts the program
            // has run in the page.
            mshtml.HTMLWindow2Class win = (mshtml.HTMLWindow2Class)AppFramework.jc.htmlWin;
            // 300 tries at 100 ms gives the program about thirty seconds to answer.
            for (int i = 0; i < 300; i++)
            {
                // The id is matched with its quotes, so waiting for 'up1' is not satisfied by a
                // script for 'up10'. LastOrDefault takes the newest match, and the last predicate
                // lets callers skip earlier calls for the same id, such as ones without true. The
                // read runs on the window's thread through OnWindow.
                string s = ProgramFixture.OnWindow(() => win.Scripts.LastOrDefault(x => x.StartsWith(prefix) && x.Contains("'" + rfindex + "'") && last(x)));
                if (s != null) return s;
                Thread.Sleep(100);
            }
            // Returns null on timeout, so the caller's Assert fails with a null actual value.
            return null;
        }

        //改程序的设置文件，再让程序读到新值（Mono 只在配置重新载入时读文件）
        private static void SetAppSetting(string key, string value)
        {
            Configuration c = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing first keeps Add from failing on an existing key; with a null value the key
            // is simply left out of the file.
            c.AppSettings.Settings.Remove(key);
            if (value != null) c.AppSettings.Settings.Add(key, value);
            c.Save();
            // Flags needed to reach the private static configSystem field of ConfigurationManager.
            const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance;
            // System.Web takes the configuration over when a page-side class reads its settings;
            // a fresh client configuration reads the program's settings file again
            System.Type client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            // Swaps in a new client configuration system, created through its non-public
            // constructor, so the next AppSettings read loads the saved file again.
            typeof(ConfigurationManager).GetField("configSystem", hidden).SetValue(null, System.Activator.CreateInstance(client, true));
            // Checks that the reload took effect; for a removed key AppSettings returns null,
            // which matches a null value.
            Assert.Equal(value, ConfigurationManager.AppSettings[key]);
        }

        //数据包：标记文件 name.txt、config/table.xml（name 对应的表）、每张表的 datas
        private static string DataPack(string dir, string name, string table, string datas)
        {
            // Lays out the pack folder: a config subfolder for table.xml beside the marker and
            // data files.
            Directory.CreateDirectory(Path.Combine(dir, "pack", "config"));
            File.WriteAllText(Path.Combine(dir, "pack", name + ".txt"), "");
            // The down/table element ties the pack name to its table, e.g. name diseases to tables
            // eb_diseases.
            File.WriteAllText(Path.Combine(dir, "pack", "config", "table.xml"), "<tables><down><table name='" + name + "' tables='" + table + "' /></down></tables>");
            // The rows go in a file named after the table, e.g. eb_diseases.xml, holding the datas
            // XML with its key attribute.
            File.WriteAllText(Path.Combine(dir, "pack", table + ".xml"), datas);
            string zip = Path.Combine(dir, name + ".db");
            // The archive is written beside the pack folder as name.db, e.g. diseases.db; the
            // folder is then deleted so only the archive remains.
            Zip.ZipFile(Path.Combine(dir, "pack"), zip);
            Directory.Delete(Path.Combine(dir, "pack"), true);
            return zip;
        }

        private static byte[] SomeBytes(int n)
        {
            byte[] b = new byte[n];
            // Seeding Random with n makes the bytes depend only on n, so a given length always
            // yields the same content.
            new Random(n).NextBytes(b);
            return b;
        }

        [Fact]
        public void FileIsUploadedWholeInOnePieceAndInChunks()
        {
            string file = Path.Combine(Path.GetTempPath(), "sylenex-upload.db");
            byte[] bytes = SomeBytes(200000);
            File.WriteAllBytes(file, bytes);

            // Arguments follow $#$ and are split by @#@: the table kids, the id up1 that the page
            // script echoes back, the file path, an empty field and 1.
            ProgramFixture.PassRuleParams("upData$#$kids@#@up1@#@" + file + "@#@@#@1");
            string done = WaitForScript("UploadShow(", "up1", s => s.Contains("true"));
            Assert.Contains("\"status\":\"success\",\"fileName\":\"sylenex-upload.db\"", done);
            // Single demands exactly one stored copy; the copy is deleted next so the chunked pass
            // can be checked with the same lookup.
            string stored = Directory.GetFiles(Path.Combine(server.Folder, "upload"), "sylenex-upload.db", SearchOption.AllDirectories).Single();
            Assert.Equal(bytes, File.ReadAllBytes(stored));
            File.Delete(stored);

            // SendChunked=1 sends the same file in pieces; the finally block removes the key again
            // even if the wait throws.
            SetAppSetting("SendChunked", "1");
            try
            {
                ProgramFixture.PassRuleParams("upData$#$kids@#@up2@#@" + file + "@#@@#@1");
                done = WaitForScript("UploadShow(", "up2", s => s.Contains("true"));
            }
            finally
            {
                SetAppSetting("SendChunked", null);
            }
            Assert.Contains("\"status\":\"success\"", done);
            // The chunked pass must store a file byte-for-byte equal to the 200000 generated
            // bytes, the same as the whole upload.
            stored = Directory.GetFiles(Path.Combine(server.Folder, "upload"), "sylenex-upload.db", SearchOption.AllDirectories).Single();
            Assert.Equal(bytes, File.ReadAllBytes(stored));
        }

        [Fact]
        public void TableRowsAreExportedUploadedAndImportedByTheServer()
        {
            TestData.Sbdata("delete from eb_childhurt; insert into eb_childhurt(hurttype, age) values('fall', 3)");
            // The filter age=3 picks the row just inserted; the final 2 appears again as the last
            // argument of the UploadShow call.
            ProgramFixture.PassRuleParams("upData$#$eb_childhurt@#@up3@#@x@#@age=3@#@2");
            string done = WaitForScript("UploadShow(", "up3", s => s.Contains("true"));
            Assert.Equal("UploadShow('1','up3',true,'2')", done);
            // Keeps only .db files one folder below upload (upload/<folder>/file.db) and takes the
            // newest by write time as this test's upload.
            string stored = Directory.GetFiles(Path.Combine(server.Folder, "upload"), "*.db", SearchOption.AllDirectories)
                .Where(f => Directory.GetParent(f).Parent.Name == "upload").OrderBy(File.GetLastWriteTime).Last();
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + stored))
            {
                c.Open();
                Assert.Equal("fall", new System.Data.SQLite.SQLiteCommand("select hurttype from eb_childhurt", c).ExecuteScalar());
            }
            // getHisExportData lists past exports separated by '|'; only file names are compared
            // because the stored and local paths differ.
            Assert.Contains(Path.GetFileName(stored), ProgramFixture.PassRuleParams("getHisExportData$#$eb_childhurt@#@f").Single().Split('|').Select(Path.GetFileName));

            // age=99 matches no row, so no file is sent and the page gets the Empty status
            // instead.
            ProgramFixture.PassRuleParams("upData$#$eb_childhurt@#@up4@#@x@#@age=99@#@2");
            Assert.Equal("UploadShow('{\"status\":\"Empty\"}','up4',true,'2')", WaitForScript("UploadShow(", "up4", s => true));
        }

        [Fact]
        public void DownloadedDataPackIsImportedIntoTheLocalDatabase()
        {
            TestData.Sbdata("delete from eb_diseases");
            string x = Path.Combine(server.Folder, "x");
            // The pack is built inside the stub's folder x, where the download request finds it.
            DataPack(x, "diseases", "eb_diseases", "<datas key='disname'><res><disflname>lung</disflname><disname>flu</disname></res><res><disflname>skin</disflname><disname>pox</disname></res></datas>");

            ProgramFixture.PassRuleParams("downData$#$diseases@#@dn1@#@1");
            Assert.Equal("ImportEvent('1','dn1')", WaitForScript("ImportEvent(", "dn1", s => true));
            // Both rows of the datas file arrive, keyed by disname, and the second keeps its own
            // disflname.
            Assert.Equal("2", TestData.SbdataValue("select count(*) from eb_diseases"));
            Assert.Equal("skin", TestData.SbdataValue("select disflname from eb_diseases where disname='pox'"));
            // After the import, the table list file records the pack's name.
            Assert.Contains("name='diseases'", File.ReadAllText(uploadInfo.tablepath));
        }

        [Fact]
        public void DownloadedDatabaseRowsAreMergedByTheExchangedTablesKey()
        {
            // The ehaipf_ctable row gives the key field, the time field and the last download time
            // that the merge compares against.
            TestData.Sbdata("delete from eb_diseases", "insert into eb_diseases(disflname, disname, diatime) values('old', 'flu', '2026-01-05')",
                "delete from ehaipf_ctable", "insert into ehaipf_ctable(tablename, keyfield, timefieldname, ehaipf_downtime) values('eb_diseases', 'disname', 'diatime', '2026-01-01 00:00:00')");
            // The table list maps the name 1 to eb_diseases, the table to pull from the downloaded
            // database.
            File.WriteAllText(uploadInfo.tablepath, "<tables><down><table name='1' tables='eb_diseases' /></down></tables>");
            // the server's database: flu changed, pox new, mumps older than the last download
            Directory.CreateDirectory(Path.Combine(server.Folder, "x"));
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(server.Folder, "x", "all.db")))
            {
                c.Open();
                new System.Data.SQLite.SQLiteCommand("create table eb_diseases (id integer, disflname text, disname text, diatime datetime, delflag smallint);"
                    + "insert into eb_diseases values(1, 'lung', 'flu', '2026-02-01', 0), (2, 'skin', 'pox', '2026-02-02', 0), (3, 'gland', 'mumps', '2025-12-01', 0)", c).ExecuteNonQuery();
            }
            // Releases pooled connections so the server database file is not held open while it is
            // served.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            ProgramFixture.PassRuleParams("downData$#$all@#@dn2");
            Assert.Equal("ImportEvent('1','dn2')", WaitForScript("ImportEvent(", "dn2", s => true));
            // flu takes the server's lung, pox is added, and mumps, whose time is before the
            // recorded download time, is left out; the local old value does not survive.
            Assert.Equal("flu lung,pox skin", TestData.SbdataValue("select group_concat(disname || ' ' || disflname) from (select * from eb_diseases order by disname)"));
        }

        [Fact]
        public void DownloadedDatabaseReplacesTheLocalOne()
        {
            // The local database is copied so the served file has exactly the program's schema.
            string db = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "sbdata.db");
            string dir = Path.Combine(server.Folder, "z");
            Directory.CreateDirectory(Path.Combine(dir, "pack"));
            File.Copy(db, Path.Combine(dir, "pack", "data.db"), true);
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(dir, "pack", "data.db")))
            {
                c.Open();
                // The burn row exists only in the copy, so finding it locally later shows the file
                // replaced the local one.
                new System.Data.SQLite.SQLiteCommand("delete from eb_childhurt1; insert into eb_childhurt1(ywsgtype, age) values('burn', 4)", c).ExecuteNonQuery();
            }
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            Zip.ZipFile(Path.Combine(dir, "pack"), Path.Combine(dir, "school1.zip"));

            ProgramFixture.PassRuleParams("downZipData$#$school1@#@dz1");
            Assert.Equal("ImportEvent('1','dz1')", WaitForScript("ImportEvent(", "dz1", s => true));
            Assert.Equal("burn", TestData.SbdataValue("select ywsgtype from eb_childhurt1"));
        }

        [Fact]
        public void ExportIsWrittenBeforeTheSaveDialog()
        {
            TestData.Sbdata("delete from eb_indiseases; insert into eb_indiseases(diseasename, age) values('mumps', 5)");
            // the save dialog is the user's part: cancel it when it opens
            ProgramFixture.CloseNextDialog();
            // The command returns "1" although the dialog was cancelled, because the export file
            // is written first.
            Assert.Equal("1", ProgramFixture.PassRuleParams("exportData$#$eb_indiseases@#@age=5@#@@#@").Single());
            // The first entry of the export history is taken as this export.
            string export = ProgramFixture.PassRuleParams("getHisExportData$#$eb_indiseases@#@f").Single().Split('|')[0];
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + export))
            {
                c.Open();
                Assert.Equal("mumps", new System.Data.SQLite.SQLiteCommand("select diseasename from eb_indiseases", c).ExecuteScalar());
            }
        }

        [Fact]
        public void ImportThreadUpdatesExistingRowsAndRaisesTheWindowEvent()
        {
            TestData.Sbdata("delete from eb_diseases; insert into eb_diseases(disflname, disname) values('old', 'flu')");
            string pack = DataPack(Path.Combine(Path.GetTempPath(), "sylenex-import"), "diseases", "eb_diseases", "<datas key='disname'><res><disflname>lung</disflname><disname>flu</disname></res></datas>");

            // The pack is imported from a local path rather than downloaded; im1 is the id echoed
            // by ImportEvent.
            ProgramFixture.PassRuleParams("importData$#$" + pack + "@#@im1");
            Assert.Equal("ImportEvent('1','im1')", WaitForScript("ImportEvent(", "im1", s => true));
            // A count of 1 shows the row with key flu was updated in place, not added a second
            // time.
            Assert.Equal("1", TestData.SbdataValue("select count(*) from eb_diseases"));
            Assert.Equal("lung", TestData.SbdataValue("select disflname from eb_diseases where disname='flu'"));
        }

        [Fact]
        public void UploadWithAChangedChecksumIsRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sylenex-md5");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "data.db");
            File.WriteAllBytes(file, SomeBytes(1000));
            // Turns the file in place into an archive which, as the unpacking below shows, holds
            // md5.txt.
            new Alritia.Util.MD5Verify().EncodeFiletoZip(file);
            string good = Path.Combine(dir, "good.db");
            // The untouched archive is copied before tampering, to serve as the upload that should
            // pass.
            File.Copy(file, good, true);
            // the same archive with another checksum
            string unpacked = Path.Combine(dir, "unpacked");
            Zip.UnzipFiles(file, unpacked, true);
            File.WriteAllText(Path.Combine(unpacked, "md5.txt"), "0123456789abcdef0123456789abcdef", Encoding.UTF8);
            // The archive is rebuilt over the original path with the replaced checksum file.
            Zip.ZipFile(unpacked, file);

            // ismd5file=1 makes the upload check the archive's checksum before sending.
            SetAppSetting("ismd5file", "1");
            try
            {
                ProgramFixture.PassRuleParams("upData$#$kids@#@md1@#@" + file + "@#@@#@1");
                Assert.Equal("UploadShow('{\"status\":\"Md5Error\"}','md1',true,'2')", WaitForScript("UploadShow(", "md1", s => true));
                ProgramFixture.PassRuleParams("upData$#$kids@#@md2@#@" + good + "@#@@#@1");
                Assert.Contains("\"status\":\"success\"", WaitForScript("UploadShow(", "md2", s => s.Contains("true")));
            }
            finally
            {
                SetAppSetting("ismd5file", null);
            }
            // The stored good.db is 1000 bytes, the size of the generated data rather than of the
            // archive that wrapped it.
            Assert.Equal(1000, File.ReadAllBytes(Directory.GetFiles(Path.Combine(server.Folder, "upload"), "good.db", SearchOption.AllDirectories).Single()).Length);
        }

        [Fact]
        public void RequestForAnotherServerIsSentOnAndItsAnswerReachesThePage()
        {
            // The stub answers a request for Default.aspx with this file's content.
            File.WriteAllText(Path.Combine(server.Folder, "Default.aspx"), "[{\"id\":\"7\"}]");
            // The target server goes in the serverurl query value, escaped so its own characters
            // do not break the query.
            string page = ProgramFixture.PassRuleParams("ehaiajax$#$main@#@Default.aspx?Modal=Kids&serverurl=" + Uri.EscapeDataString(AppFramework.AppServer) + "@#@@#@rf5").Single();
            // The answer comes back as a call into the main frame's window, passing the server's
            // JSON unchanged.
            Assert.Equal("document.getElementById('main').contentWindow.jQuery.ThreadPool.dataAnalyze('[{\"id\":\"7\"}]')", page);
            Assert.Contains("GET /Default.aspx?Modal=Kids&serverurl=", File.ReadAllText(Path.Combine(server.Folder, "requests.log")));
            // The forwarded request carries an added cs=1 parameter.
            Assert.Contains("&cs=1", File.ReadAllText(Path.Combine(server.Folder, "requests.log")));
        }

        [Fact]
        public void UpgradeCheckAndConnectivityAreAnsweredByTheServer()
        {
            Assert.Equal("1", ProgramFixture.PassRuleParams("isConnect").Single());
            Directory.CreateDirectory(Path.Combine(server.Folder, "g"));
            // upgrade.txt holds the version, the notes and the program file name joined by
            // SplitChar.
            File.WriteAllText(Path.Combine(server.Folder, "g", "upgrade.txt"), "2.0.0.0" + AlritiaGlobal.SplitChar + "new menus" + AlritiaGlobal.SplitChar + "sylenex2.exe");
            string ask = "RequestServer$#$g.asmx?uid=u&vn=" + System.Windows.Forms.Application.ProductVersion + "&type=@#@x=1";
            // The answer comes URL-encoded with + for spaces, so + is turned into a space before
            // unescaping.
            Assert.Equal("2.0.0.0" + AlritiaGlobal.SplitChar + "new menus" + AlritiaGlobal.SplitChar + "sylenex2.exe", Uri.UnescapeDataString(ProgramFixture.PassRuleParams(ask).Single().Replace("+", " ")));
            File.WriteAllText(Path.Combine(server.Folder, "g", "upgrade.txt"), "0.9");
            // A listed version below the program's own gives "-1".
            Assert.Equal("-1", ProgramFixture.PassRuleParams(ask).Single());
            // Nothing listens on port 1, so the check answers "0".
            Assert.Equal("0", js2cFunctions.CheckUrlIsExists("http://127.0.0.1:1/"));
        }

        [Fact]
        public void ChildrenAndCheckUpsAreReportedToThePlatformWithItsAccount()
        {
            Directory.CreateDirectory(Path.Combine(server.Folder, "t"));
            // The stub's accounts file holds one user and password per line.
            File.WriteAllText(Path.Combine(server.Folder, "t", "accounts.txt"), "nurse pw\n");
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='p1' NA='Tom' SEX='男' BDAY='2022-03-10' FAT='13912345678' ADD='Lane 5 &amp; 6' /></KI>";
            // The platform address, user and password are joined by Sp.s1.
            Assert.Equal("1", ProgramFixture.PassRuleParams("changeWxptURL$#$127.0.0.1:" + new Uri(AppFramework.AppServer).Port + Sp.s1 + "nurse" + Sp.s1 + "pw").Single());
            Assert.Equal("上传成功", ProgramFixture.PassRuleParams("exportbjcyDialog").Single());
            // The stub numbers report files in arrival order, so the first report of this test is
            // 1.xml.
            string sent = File.ReadAllText(Path.Combine(server.Folder, "t", "sbData", "1.xml"));
            Assert.Contains("<item babyno=\"p1\" stuname=\"Tom\" classno=\"Ub1\" classname=\"Suns\" sex=\"男\" birthday=\"2022-03-10\"", sent);
            Assert.Contains("fmobile=\"13912345678\"", sent);
            // The ampersand in the address arrives escaped as &amp; in the XML attribute.
            Assert.Contains("address=\"Lane 5 &amp; 6\"", sent);

            // Two check-ups for one child: the current one with a CAR value and an earlier one
            // without, which the car3 check below relies on.
            TestData.Access("delete from MedicalRecord where Medicalid in ('MhWx', 'MhWx0')", "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, rday, HEIGHT, WEIGHT, CAR) values('MhWx', 'p1', 'Tom', 'Ub1', 'Sun & Moon', '男', 4.1, '2026-03-02', 105, 17, '0110')",
                "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, age, rday, HEIGHT, WEIGHT) values('MhWx0', 'p1', 'Tom', 'Ub1', 'Suns', '男', 3.2, '2025-05-10', 100, 16)");
            DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhWx0' NA='Last check' DAY='2025-05-10' /><FO ID='MhWx' NA='Summer check' DAY='2026-07-31' />";
            // The first argument names the check-up and -1 stands for no fitness test; the fitness
            // call below swaps the two.
            Assert.Equal("上传成功", ProgramFixture.PassRuleParams("exporttjtcDialog$#$MhWx@#@-1").Single());
            // the last check-up has no teeth to compare with
            Assert.Contains("car3=\"0\"", File.ReadAllText(Path.Combine(server.Folder, "t", "sbData", "2.xml")));
            // The class name comes from the record's bname, not from the Class document's NA.
            Assert.Contains("calssesname=\"Sun &amp; Moon\"", File.ReadAllText(Path.Combine(server.Folder, "t", "sbData", "2.xml")));
            // a check-up up to the end of July is the first half-year's (type 2)
            Assert.Contains("<wx_bodychecks><item typename=\"Summer check\" checktime=\"2026-07-31\" mdicaltype=\"2\"", File.ReadAllText(Path.Combine(server.Folder, "t", "sbData", "2.xml")));
            // and a fitness test
            TestData.Access("delete from PhysicalRecord where Physicalid = 'PhWx'", "insert into PhysicalRecord(Physicalid, pid, pname, bid, bname, sex, age, rday, HEIGHT, WEIGHT, RUN, COMFAT) values('PhWx', 'p1', 'Tom', 'Ub1', 'Suns', '男', 4.1, '2026-04-02', 105, 17, 9.5, 19.7)");
            DomDataBase.instance().GetDom("PhysicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='PhWx' NA='Spring fitness' DAY='2026-04-02' />";
            Assert.Equal("上传成功", ProgramFixture.PassRuleParams("exporttjtcDialog$#$-1@#@PhWx").Single());
            Assert.Contains("stuname=\"Tom\"", File.ReadAllText(Path.Combine(server.Folder, "t", "sbData", "3.xml")));

            // a wrong account is refused; a phone number of the wrong length stops the report
            ProgramFixture.PassRuleParams("changeWxptURL$#$127.0.0.1:" + new Uri(AppFramework.AppServer).Port + Sp.s1 + "nurse" + Sp.s1 + "bad");
            // The wrong password from the line before makes the platform refuse the report.
            Assert.Equal("用户名或密码错误", ProgramFixture.PassRuleParams("exportbjcyDialog").Single());
            // A three-digit number for FAT is the wrong length, so the report stops and names the
            // child.
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FO").Attributes["FAT"].Value = "139";
            Assert.Equal("以下学员父亲或母亲或其他手机号错误：Tom", ProgramFixture.PassRuleParams("exportbjcyDialog").Single());

            // with the platform out of reach the report waits in a zip, which downZipdata drops or saves
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FO").Attributes["FAT"].Value = "13912345678";
            // Port 1 makes the platform unreachable, so the report is kept as wxpt.zip and the
            // command returns "0".
            ProgramFixture.PassRuleParams("changeWxptURL$#$127.0.0.1:1" + Sp.s1 + "nurse" + Sp.s1 + "pw");
            Assert.Equal("0", ProgramFixture.PassRuleParams("exportbjcyDialog").Single());
            string waiting = Path.Combine(AppFramework.AppPath, "Data", "temp", "wxpt.zip");
            Assert.True(Zip.isZipfile(waiting));
            // Argument 0 drops the waiting zip instead of saving it.
            ProgramFixture.PassRuleParams("downZipdata$#$0");
            Assert.False(File.Exists(waiting));
        }

        [Fact]
        public void DataIsSentToTheNewPlatformAsAZip()
        {
            Assert.Equal("1", ProgramFixture.PassRuleParams("setYeyUrl$#$" + AppFramework.AppServer + "@#@nurse@#@pw").Single());
            Assert.Equal("1", ProgramFixture.PassRuleParams("exportDataToNew").Single());
            // Single requires that exactly one zip arrived in dataToNew.
            string zip = Directory.GetFiles(Path.Combine(server.Folder, "t", "dataToNew")).Single();
            string unpacked = Path.Combine(server.Folder, "t", "unpacked");
            Zip.UnzipFiles(zip, unpacked, true);
            Assert.True(File.Exists(Path.Combine(unpacked, "Class.xml")));
            Assert.True(File.Exists(Path.Combine(unpacked, "SylenexData.db")));
        }

        [Fact]
        public void CheckUpsAndArchivesAreExportedForTheMaternalAndChildHealthSystem()
        {
            // NO, NATION and JDAY give the archive its identity, nation and entry-day fields.
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='p1' NA='Tom' SEX='男' BDAY='2022-03-10' JDAY='2025-09-01' NO='310101202203100011' NATION='汉族' ADD='Lane 5 &amp; 6' /></KI>";
            DomDataBase.instance().GetDom("MedicalHis").SelectSingleNode("//FK").InnerXml = "<FO ID='MhFy' NA='Spring check' DAY='2026-03-02' />";
            TestData.Access("delete from MedicalRecord where Medicalid = 'MhFy'", "insert into MedicalRecord(Medicalid, pid, pname, bid, bname, sex, bday, age, rday, HEIGHT, WEIGHT, AGEHE) values('MhFy', 'p1', 'Tom', 'Ub1', 'Suns', '男', '2022-03-10', 3.11, '2026-03-02', 105, 17, '中')");
            // the zip is written before the save dialog, which the user cancels here
            ProgramFixture.CloseNextDialog();
            // The command returns nothing; its output is the fyeq.zip written before the cancelled
            // dialog.
            Assert.Empty(ProgramFixture.PassRuleParams("exportfyeqDialog$#$1@#@org1@#@Sunny@#@MhFy@#@@#@Dr Lee"));
            string dir = Path.Combine(Path.GetTempPath(), "sylenex-fyeq");
            // Clears the unpack folder from earlier runs so Single finds only this run's files.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Zip.UnzipFiles(Path.Combine(AppFramework.AppPath, "Data", "temp", "fyeq.zip"), dir, true);
            // per child: the check-up (BMI in thousandths, height-for-age 中 as 3), the caries check and the archive
            string check = File.ReadAllText(Directory.GetFiles(dir, "p1.xml", SearchOption.AllDirectories).Single(f => f.Contains("childCheck")));
            // BMI is 17 / 1.05² ≈ 15.4195; in thousandths that is 15419.5, which the export rounds
            // to 15420.
            foreach (string item in new[] { "<name>Tom</name>", "<height_value>105</height_value>", "<weight_value>17</weight_value>", "<height_age_type>3</height_age_type>", "<bmi>15420</bmi>" })
                Assert.Contains(item, check);
            // The caries check is a separate p1.xml under a chPreventcavities folder, and exactly
            // one is expected.
            Assert.Single(Directory.GetFiles(dir, "p1.xml", SearchOption.AllDirectories), f => f.Contains("chPreventcavities"));
            string archive = File.ReadAllText(Directory.GetFiles(dir, "p1.xml", SearchOption.AllDirectories).Single(f => f.Contains("childArchive")));
            // manage_org takes the third command argument.
            Assert.Contains("<manage_org>Sunny</manage_org>", archive);
            Assert.Contains("<persent_address>Lane 5 &amp; 6</persent_address>", archive);
        }
    }
}

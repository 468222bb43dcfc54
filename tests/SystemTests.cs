/*
 * Drives the program's system functions the way the page does, through PassRuleParams call
 * strings, and checks both the replies and their effect on the XML documents, their saved files
 * and the window. Call builds the "method$#$arg@#@arg" form and returns the single reply; Dom and
 * Saved let a test compare a document in memory with its file on disk. Every class here shares one
 * fixture, so settings and documents left by one test are what the next one sees.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// The system jobs of js2cFunctions and 006 AppSystem: start-up settings, tree editing,
    /// benches, backup and restore, registration and servers, login, window chrome.
    /// </summary>
    [Collection("program")]
    public class SystemTests
    {
        private readonly ProgramFixture program;
        public SystemTests(ProgramFixture program) { this.program = program; }

        private static string Call(string method, params string[] args)
        {
            // With no arguments only the method name is sent, without $#$; SingleOrDefault gives
            // null when there is no reply and throws when there is more than one.
            return ProgramFixture.PassRuleParams(method + (args.Length > 0 ? "$#$" + string.Join("@#@", args) : "")).SingleOrDefault();
        }

        private static XmlDocument Dom(string name) { return DomDataBase.instance().GetDom(name); }

        private static string Saved(string name)
        {
            // Reading the file itself shows what was written to disk, apart from the document in
            // memory.
            return File.ReadAllText(DomDataBase.file2 + name + ".xml");
        }

        [Fact]
        public void StartUpSettingsAreSavedAndReadBack()
        {
            Call("setSortNum", "1");
            Assert.Equal("1", Call("getSortNum"));
            Call("setPrintAT", "2");
            Assert.Equal("2", Call("getPrintAT"));
            Call("setHelpTip", "0");
            Assert.Equal("0", Call("getHelpTip"));
            // changeRowNum replies "1" for both a new key and an existing one; the second value
            // replaces the first, so only 25 remains in initRowNums.
            Assert.Equal("1", Call("changeRowNum", "report1", "30"));
            Assert.Equal("1", Call("changeRowNum", "report1", "25"));
            Assert.Equal(";Global.printRowNum={'report1':'25'}", Call("initRowNums"));
            // Checked on disk, so setPrintAT has already saved the System document by this point.
            Assert.Contains("<PrintAT>2</PrintAT>", Saved("System"));

            // The two tip flags travel as one argument joined with Sp.s4 and come back as isLater
            // and isMonth in that order.
            Call("changeTip", "1" + Sp.s4 + "1");
            Assert.StartsWith("Global.Tip.isLater='1';Global.Tip.isMonth='1';", Call("getstrTip"));
            Call("changeSound", "0");
            Assert.StartsWith("Global.objbgSound.isSound='0'", Call("getSoundstr"));

            // The reply has two parts joined with Sp.s1: the name pairs, and a map from each paper
            // to its two sizes, for example A4 to 297 and 210.
            Assert.Equal("[['A4','A4'],['A5','A5'],['B5','B5']]" + Sp.s1 + "{'A4':[297,210],'A5':[210,148],'B5':[257,182]}", Call("getPapers"));
            // Four values passed as separate arguments come back in the same order, joined with
            // Sp.s1.
            Call("reSetIEPrint", "0.5", "0.4", "0.3", "0.2");
            Assert.Equal(string.Join(Sp.s1, "0.5", "0.4", "0.3", "0.2"), Call("getPrintSet"));

            Call("changeFont", "12", "Arial");
            // changeFont writes a stylesheet whose name is built from size and face, here
            // font12Arial.css under HTML/CSS.
            Assert.Contains(".tbody{font: 12pt Arial !important;}", File.ReadAllText(Path.Combine(AppFramework.AppPath, "HTML", "CSS", "font12Arial.css")));
        }

        [Fact]
        public void ClassTreeNodesAreCopiedRemovedAndSaved()
        {
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub1' NA='Suns'><FO ID='C1' NA='Amy' /></KI><KI ID='Ub2' NA='Moons' />";
            // Returns the ID of the root FK element, here Ubbanji, which the tree calls below use
            // as the parent.
            Assert.Equal("Ubbanji", Call("GetRootDomID", "Class", "FK", "KI", "FO", "ID", "NA"));

            // Puts C1 under Ub2 and saves Class; the file check strips line breaks and double
            // spaces, so indentation does not matter.
            Call("AppendNode", "Class", "C1", "Ub2", "", "0");
            Assert.NotNull(Dom("Class").SelectSingleNode("//KI[@ID='Ub2']/FO[@NA='Amy']"));
            Assert.Contains("Moons\"><FO ID=\"C1\"", Saved("Class").Replace("\r", "").Replace("\n", "").Replace("  ", ""));

            // With Ubbanji as the parent, the reply has one nodeattribute block and one
            // BuildTreeNode call for each KI, in document order; the string must match exactly as
            // produced.
            string tree = ProgramFixture.PassRuleParams("funcAgent$#$createSubTree@#@Class@#@Ubbanji@#@-1@#@false@#@ID@#@NA").Single();
            Assert.Equal("Class.nodeattribute=[]; Class.nodeattribute[0]='Suns'; Class.nodeattribute[1]='KI'; Class.nodeattribute[2]='true'; Class.nodeattribute[3]='false'; BuildTreeNode('Class','Ubbanji','Ub1',''); "
                + "Class.nodeattribute=[]; Class.nodeattribute[0]='Moons'; Class.nodeattribute[1]='KI'; Class.nodeattribute[2]='fales'; Class.nodeattribute[3]='true'; BuildTreeNode('Class','Ubbanji','Ub2',''); ", tree);

            // RemoveNode also saves, so Suns disappears from the file as well as from memory.
            Call("RemoveNode", "Class", "Ub1", "0");
            Assert.Null(Dom("Class").SelectSingleNode("//KI[@ID='Ub1']"));
            Assert.DoesNotContain("Suns", Saved("Class"));
            // Ub1 is gone from Dom("Class"), yet DeleteNode still ends with a BuildTreeNode for
            // it, and GetRootDomAttribute still returns its name as the first Sp.s5 field.
            string undo = ProgramFixture.PassRuleParams("funcAgent$#$DeleteNode@#@Class@#@Ubbanji@#@Ub1").Single();
            Assert.EndsWith("BuildTreeNode('Class','Ubbanji','Ub1',''); ", undo);
            Assert.Equal("Suns", Call("GetRootDomAttribute", "Class", "Ub1", "0").Split(new[] { Sp.s5 }, StringSplitOptions.None)[0]);
        }

        [Fact]
        public void BenchesArePlacedByTheirMarginsAndToggled()
        {
            // The 40 and 200 turn up later as the bench's top and left; the other arguments are
            // not checked here.
            Call("InitBench", "report", "1", "40", "0", "0", "200");
            MyWebBrowser bench = ProgramFixture.OnWindow(() => ProgramFixture.Window.GetBench("report"));
            // after the window has laid out its controls, read together with its size
            ProgramFixture.OnWindow(() => { ProgramFixture.Window.PerformLayout(); return 0; });
            // All six values come from one call on the window thread; the bench fills the client
            // area from left 200 and top 40, so a 1000×700 client gives an 800×660 bench.
            int[] both = ProgramFixture.OnWindow(() => new[] { ProgramFixture.Window.ClientSize.Width, ProgramFixture.Window.ClientSize.Height, bench.Left, bench.Top, bench.Width, bench.Height });
            Assert.Equal(new[] { 200, 40, both[0] - 200, both[1] - 40 }, both.Skip(2));
            // ToggleBench must reply "0" when the bench was visible before the call and "1" when
            // it was hidden.
            string shown = ProgramFixture.OnWindow(() => bench.Visible) ? "0" : "1";
            Assert.Equal(shown, Call("ToggleBench", "report"));
            // getrescontent returns the text of js/WbCSharp.js, which holds the call the page
            // makes into PassRuleParams.
            Assert.Contains("window.external.PassRuleParams(str)", ProgramFixture.OnWindow(() => Alritia.Sylenex.js2cFunctions.getrescontent("js/WbCSharp.js")));
        }

        [Fact]
        public void LocalBackupIsWrittenAndListedAndHistoryIsRestored()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sylenex-local-backup");
            // Clearing the folder first lets Single below find exactly this run's backup.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            // Writes a zipped .db file into dir, adds a Backup record named after that file, and
            // stores dir as the Path attribute, all checked below.
            Assert.Equal("1", Call("backUpDate", "1", dir));
            string file = Directory.GetFiles(dir, "*.db").Single();
            Assert.True(Zip.isZipfile(file));
            XmlNode record = Dom("Backup").SelectSingleNode("//Backups/Backup[last()]");
            Assert.Equal(Path.GetFileNameWithoutExtension(file), record.Attributes["File"].Value);
            Assert.Equal(dir, Dom("Backup").DocumentElement.GetAttribute("Path"));
            // getAppPath "1" returns that stored folder with forward slashes.
            Assert.Equal(dir.Replace("\\", "/"), Call("getAppPath", "1"));

            // restoring and listing backups wait for registration, which the licence stand-in refuses
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Equal("4", Call("readRestoreDate", today + Sp.s1 + today + Sp.s1 + "1"));
            Assert.Equal("4", Call("restoreDate", "1", file, dir));

            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub3' NA='Kept' />";
            // Class is saved before BackUpHistory, so the history copy holds Kept; the later save
            // makes the live data differ from it.
            DomDataBase.instance().Save("Class");
            Alritia.Sylenex.AppSystem.BackUpHistory();
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub4' NA='Later' />";
            DomDataBase.instance().Save("Class");

            // the list comes in the folder's order; the backups are named by their time
            string newest = Call("GetBackupList", today, today).Split(new[] { Sp.s3 }, StringSplitOptions.None).Where(b => char.IsDigit(b[0])).OrderBy(b => b).Last();
            // Split by Sp.s2, field 0 is the backup's name and field 2 is its date.
            string[] fields = newest.Split(new[] { Sp.s2 }, StringSplitOptions.None);
            Assert.Equal(today, fields[2]);
            // The path is the date folder and the name joined with a backslash, and restoring it
            // brings Kept back over Later.
            Assert.Equal("1", Call("RestoreHistoryData", today + "\\" + fields[0], "1"));
            Assert.NotNull(Dom("Class").SelectSingleNode("//KI[@NA='Kept']"));
            // A path that leads out to Data\User gets "0".
            Assert.Equal("0", Call("RestoreHistoryData", "..\\Data\\User", "1"));
        }

        [Fact]
        public void OldExitBackupsAreDeletedByMonth()
        {
            // Both folders are created now, so only the date in their names tells them apart; with
            // "2", the one from three months ago is deleted and today's is kept.
            string old = Path.Combine(AppFramework.AppPath, "History", DateTime.Now.AddMonths(-3).ToString("yyyy-MM-dd"));
            string recent = Path.Combine(AppFramework.AppPath, "History", DateTime.Now.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(old);
            Directory.CreateDirectory(recent);
            Assert.Equal("1", Call("DeleteBackupOfExit", "2"));
            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(recent));

            // The reply is the label of the new state, "关闭" for off and "开启" for on, and
            // AppSystem.backupOnExit is set to match.
            Assert.Equal("关闭", Call("OpenBackupOfExit", "0"));
            Assert.False(Alritia.Sylenex.AppSystem.backupOnExit);
            Assert.Equal("开启", Call("OpenBackupOfExit", "1"));
            Assert.True(Alritia.Sylenex.AppSystem.backupOnExit);
        }

        [Fact]
        public void SystemResetEmptiesTheUserDocuments()
        {
            Dom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub5' NA='Gone' />";
            Call("saveSchool", "Sunny" + Sp.s1 + "Town");
            // systemRestore empties the user documents: Class loses every KI, and School's Name is
            // empty even right after saveSchool.
            Assert.Equal("1", Call("systemRestore"));
            Assert.Null(Dom("Class").SelectSingleNode("//KI"));
            Assert.Equal("", Dom("School").SelectSingleNode("//Name").InnerText);
        }

        [Fact]
        public void ActivationIsRefusedAndServersAreSaved()
        {
            // The first field, 0 or 1, selects which three fields follow; both forms and
            // confirmActivate reply "-1", and isReg stays false.
            Assert.Equal("-1", Call("setActivateInfo", string.Join(Sp.s1, "0", "SN", "MNO", "CODE")));
            Assert.Equal("-1", Call("setActivateInfo", string.Join(Sp.s1, "1", "SN", "NAME", "TEL")));
            Assert.Equal("-1", Call("confirmActivate", "CODE"));
            Assert.False(Alritia.Sylenex.RegistrationInfo.isReg);

            Assert.Equal("1", Call("setWebServer", "1" + Sp.s1 + "localhost:8089"));
            Assert.Equal("localhost:8089", Call("getWebServer").Split(new[] { Sp.s1 }, StringSplitOptions.None)[0]);
            Assert.Equal("2", Call("setWebServer", "1" + Sp.s1 + "backup.example:80"));
            Assert.Equal("4", Call("setWebServer", "3" + Sp.s1 + "localhost:8089" + Sp.s1 + "u" + Sp.s1 + "p"));
            Assert.Equal("2", Call("setWebServer", "2" + Sp.s1 + "activate.example:80"));
            Assert.Equal("1", Call("setWebServer", "1" + Sp.s1 + "127.0.0.1:8089"));

            Assert.Equal("1", Call("setUpgradeServer", "http://127.0.0.1:8089/a" + Sp.s1 + "http://127.0.0.1:8089/b"));
            Assert.Equal("1", Call("saveSchool", "Sunny" + Sp.s1 + "Town"));
            Assert.Equal("Sunny" + Sp.s1 + "Town", Call("getSchool"));
            string global = Call("initGlobal");
            Assert.Contains("Global.Config.arrUpgradeUrl = ['http://127.0.0.1:8089/a','http://127.0.0.1:8089/b']", global);

            Assert.Equal("1", Call("ReportBug", "broken page"));
            // The reported text ends up in bugs.txt in the BackupServiceClient folder.
            Assert.Contains("broken page", File.ReadAllText(Path.Combine(new Alritia.Sylenex.BackupServiceClient().Folder, "bugs.txt")));
        }

        [Fact]
        public void LoginIsRememberedInTheSystemDocument()
        {
            // Name, password and a third field are joined with Sp.s1; after logining, getLogininfo
            // puts two "1" flags before them, and clearing the fields turns the first flag to "0".
            Call("setLogininfo", string.Join(Sp.s1, "nurse", "secret", "blue"));
            Call("logining");
            Assert.Equal(string.Join(Sp.s1, "1", "1", "nurse", "secret", "blue"), Call("getLogininfo"));
            Call("setLogininfo", string.Join(Sp.s1, "", "", ""));
            Assert.Equal("0", Call("getLogininfo").Split(new[] { Sp.s1 }, StringSplitOptions.None)[0]);
        }

        [Fact]
        public void WindowIsTitleLessAndItsPageAndScreenSettingsAreRead()
        {
            // Read on the window thread, like every access to the window in these tests.
            Assert.Equal(FormBorderStyle.None, ProgramFixture.OnWindow(() => ProgramFixture.Window.FormBorderStyle));
            Assert.Equal("../Html/index.html", Call("getIndexHtml"));
            Assert.Equal("0", Call("getMaxFullScreen"));
        }
    }
}

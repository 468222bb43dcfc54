/*
 * Runs a full shutdown through the systemExit rule and checks what it leaves behind. Before the
 * call it seeds a Class document entry and removes today's History folder and this month's
 * Data/backup folder. It then checks four things: the window closed, the unpacked documents folder
 * is gone, the zip still holds the seeded entry, and the history and backup databases were
 * written.
 */
using System;
using System.IO;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    [Collection("exit")]
    public class ExitTests
    {
        private readonly ProgramFixture program;
        public ExitTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void ExitSavesTheUserDataAndBacksUpTheHistory()
        {
            DomDataBase.instance().GetDom("Class").SelectSingleNode("//FK").InnerXml = "<KI ID='Ub8' NA='AtExit' />";
            string history = Path.Combine(AppFramework.AppPath, "History", DateTime.Now.ToString("yyyy-MM-dd"));
            // Both folders are removed first so that the counts asserted at the end see only files
            // written by this exit.
            if (Directory.Exists(history)) Directory.Delete(history, true);
            string backup = Path.Combine(AppFramework.AppPath, "Data", "backup", DateTime.Now.ToString("yyyyMM"));
            if (Directory.Exists(backup)) Directory.Delete(backup, true);

            AppFramework window = ProgramFixture.Window;
            ProgramFixture.PassRuleParams("systemExit$#$3");

            Assert.True(window.IsDisposed, "the window did not close");
            Assert.Same(window, AppFramework.instance()); // the page's answer is not given to a new window (its menu would need the closed one)
            Assert.False(Directory.Exists(DomDataBase.instance().temp), "the unpacked documents were left behind");
            string unpacked = Path.Combine(Path.GetTempPath(), "sylenex-exit-test");
            // The document is read from the zip because the unpacked copy has been deleted by
            // then.
            Zip.UnzipFiles(DomDataBase.instance().zip2Path, unpacked, true);
            Assert.Contains("AtExit", File.ReadAllText(Path.Combine(unpacked, "Class.xml")));
            Directory.Delete(unpacked, true);
            Assert.True(File.Exists(Path.Combine(history, "User.db")));
            // Besides User.db, exactly one .db file whose name starts with 2 is expected in
            // today's history folder.
            Assert.Single(Directory.GetFiles(history, "2*.db"));
            Assert.Single(Directory.GetFiles(backup, "*.db")); // the purchasing data, by the exit handler that Program attaches
        }
    }
}

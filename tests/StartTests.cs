using System;
using System.Collections;
using System.IO;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    [Collection("program")]
    public class StartTests
    {
        private readonly ProgramFixture program;
        public StartTests(ProgramFixture program) { this.program = program; }

        [Fact]
        public void MainWiresShowExtendRulesAndExit()
        {
            // reShow ran on show: a user is signed in.
            Assert.NotEqual("", uploadInfo.instance().Username);

            // An ExRule request reaches 004's CSRuleEx through the handler Main attached.
            string zip2 = AppDomain.CurrentDomain.BaseDirectory + "Data/temp/zip2/";
            Directory.CreateDirectory(zip2);
            File.WriteAllText(zip2 + "School.xml", "<School><Name>Sunny Kindergarten</Name></School>");
            string r = RuleExtendProcess.instance().ruleExtendreqContent(new[] { "", "ExRule", "getSession" }, new Hashtable());
            Assert.Equal("\"Sunny Kindergarten\"", r);

            // Closing the window raises DisposeProcess, whose handler backs up the SQLite data.
            string backup = AppDomain.CurrentDomain.BaseDirectory + "Data/backup/" + DateTime.Now.ToString("yyyyMM");
            int before = Directory.Exists(backup) ? Directory.GetFiles(backup).Length : 0;
            DisposeProcess.instance().OnDispose();
            Assert.True(Directory.GetFiles(backup).Length > before);
        }
    }
}

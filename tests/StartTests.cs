/*
 * Runs against the one started program shared through the "program" collection. The first test
 * checks what Main attached: a signed-in user on show, the ExRule request handler, and a data
 * backup when the window is disposed. The second builds a small waiting executable named
 * sylenex.exe into two folders and checks that cyrinor, started in one of them, stops only the
 * copy running from that folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// xUnit gives every class in this collection the same ProgramFixture and does not run them in
    /// parallel with each other, and all of them change the one program's documents.
    /// </summary>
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
            File.WriteAllText(zip2 + "School.xml", "<School><Yous><Name>Sunny Kindergarten</Name><City /></Yous></School>");
            // The request reads the School.xml written just above, and the result is its Name as a
            // quoted JSON string.
            string r = RuleExtendProcess.instance().ruleExtendreqContent(new[] { "", "ExRule", "getSession" }, new Hashtable());
            Assert.Equal("\"Sunny Kindergarten\"", r);

            // Closing the window raises DisposeProcess, whose handler backs up the SQLite data.
            string backup = AppDomain.CurrentDomain.BaseDirectory + "Data/backup/" + DateTime.Now.ToString("yyyyMM");
            // Counting files before and after keeps the check valid when earlier runs have already
            // left backups in this month's folder.
            int before = Directory.Exists(backup) ? Directory.GetFiles(backup).Length : 0;
            DisposeProcess.instance().OnDispose();
            Assert.True(Directory.GetFiles(backup).Length > before);
        }

        [Fact]
        public void CyrinorStopsTheProgramOfItsOwnFolderOnly()
        {
            // The fixed folder names are reused across runs, which is why the copies below
            // overwrite existing files.
            string root = Path.Combine(Path.GetTempPath(), "sylenex-cyrinor"), here = Path.Combine(root, "here"), there = Path.Combine(root, "there");
            Directory.CreateDirectory(here);
            Directory.CreateDirectory(there);
            // a program named sylenex that waits, in both folders
            var options = new System.CodeDom.Compiler.CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(here, "sylenex.exe") };
            Assert.Empty(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, "class Waits { static void Main() { System.Threading.Thread.Sleep(60000); } }").Errors);
            File.Copy(Path.Combine(here, "sylenex.exe"), Path.Combine(there, "sylenex.exe"), true);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../cyrinor/bin/Debug/net48/cyrinor.exe"), Path.Combine(here, "cyrinor.exe"), true);
            // mine runs from here by a relative name and other by its full path in there, so only
            // the folder tells them apart.
            Process mine = Process.Start(new ProcessStartInfo("mono", "sylenex.exe") { WorkingDirectory = here, UseShellExecute = false });
            Process other = Process.Start(new ProcessStartInfo("mono", Path.Combine(there, "sylenex.exe")) { UseShellExecute = false });
            try
            {
                // Gives both processes a second to start before cyrinor looks for them.
                System.Threading.Thread.Sleep(1000);
                using (Process cyrinor = Process.Start(new ProcessStartInfo("mono", "cyrinor.exe") { WorkingDirectory = here, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true }))
                {
                    cyrinor.StandardInput.Write("x\n\n"); // any key, then Enter to leave
                    // ReadToEnd returns only after cyrinor exits, and its output must name the
                    // program it stopped.
                    Assert.Contains("sylenex.exe", cyrinor.StandardOutput.ReadToEnd());
                }
                // mine must exit within five seconds, while other, started from the other folder,
                // must still be running.
                Assert.True(mine.WaitForExit(5000));
                Assert.False(other.HasExited);
            }
            finally
            {
                // Runs even when an assert fails, so no waiting process is left behind.
                foreach (Process p in new[] { mine, other }) if (!p.HasExited) p.Kill();
            }
        }
    }
}

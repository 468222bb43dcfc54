using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Alritia.AppFrame;
using Xunit;

namespace Sylenex.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does (its handlers, then the window) on its own
    /// thread, once for all tests; the window stays open until the exit test closes it.
    /// </summary>
    public class ProgramFixture
    {
        public static readonly ManualResetEvent Shown = new ManualResetEvent(false);
        private static Thread ui;

        public ProgramFixture()
        {
            lock (Shown)
            {
                if (ui == null)
                {
                    ShowProcess.instance().AppShow += () => Shown.Set();
                    MethodInfo main = typeof(csExtend).Assembly.GetType("Alritia.AppFrame.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                    ui = new Thread(() => main.Invoke(null, null));
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.IsBackground = true;
                    ui.Start();
                }
            }
            Assert.True(Shown.WaitOne(60000), "the window was not shown");
            OnWindow(() => 0); // the show handlers (reShow) have run once the window thread answers
        }

        public static AppFramework Window { get { return AppFramework.instance(); } }

        //在窗口线程上执行
        public static T OnWindow<T>(Func<T> f)
        {
            return (T)Window.Invoke(f);
        }

        //程序打开的对话框（保存文件、外部查看器的提示）是用户的一步：出现时关掉它
        public static void CloseNextDialog()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(100);
                    Form dialog = OnWindow(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal));
                    if (dialog != null) { dialog.BeginInvoke(new MethodInvoker(dialog.Close)); return; }
                }
            });
        }

        /// <summary>
        /// Calls window.external.PassRuleParams on the window's thread, as page script does, and
        /// returns the scripts that the call sent back to the page.
        /// </summary>
        public static string[] PassRuleParams(string str)
        {
            mshtml.HTMLWindow2Class win = (mshtml.HTMLWindow2Class)AppFramework.jc.htmlWin;
            int before = win.Scripts.Count;
            ScriptExternal external = (ScriptExternal)OnWindow(() => Window.webBrowser.ObjectForScripting);
            OnWindow(() => { external.PassRuleParams(str); return 0; });
            return win.Scripts.GetRange(before, win.Scripts.Count - before).ToArray();
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    // runs alone, after the other collections: the program exits
    [CollectionDefinition("exit", DisableParallelization = true)]
    public class ExitCollection : ICollectionFixture<ProgramFixture> { }
}

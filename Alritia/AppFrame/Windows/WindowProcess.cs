/*
 * Starts the application and finds or ends other running copies of it. MainRun first sets
 * AppFramework.AppPath and AppName from the executable path and only then looks for other copies,
 * because the process match compares against AppName. A process counts as a copy when its name
 * contains AppName, or when its /proc command line contains AppName plus ".exe".
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Alritia.AppFrame.Windows
{
    /// <summary>
    /// 启动主窗口，以及本程序其他实例的查找与结束
    /// </summary>
    public static class WindowProcess
    {
        //启动时是否已有本程序的其他实例
        public static bool isExistApp;

        public static void MainRun(string exePath)
        {
            string path = exePath.Replace("\\", "/");
            AppFramework.AppPath = Path.GetDirectoryName(path);
            AppFramework.AppName = Path.GetFileNameWithoutExtension(path);
            // Checked once at start; later calls to elseExistedSylenex report the live state.
            isExistApp = elseExistedSylenex().Count > 0;
            DomDataBase.instance();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until the main window's message loop ends.
            Application.Run(AppFramework.instance());
        }

        //程序所在文件夹中的 curFile 没有在运行时可以启动
        public static bool isRunApp(string curFile)
        {
            string name = Path.GetFileNameWithoutExtension(curFile.Replace("\\", "/"));
            // True only when no process with the file's base name is running and the file exists,
            // with curFile taken relative to AppPath.
            return Process.GetProcessesByName(name).Length == 0 && File.Exists(Path.Combine(AppFramework.AppPath, curFile.Replace("\\", "/")));
        }

        //本程序在运行的其他实例：进程号 → 进程
        public static Hashtable elseExistedSylenex()
        {
            Hashtable hs = new Hashtable();
            int self = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                // Reading another process's properties can throw, for example when it has exited
                // meanwhile; such processes are skipped rather than ending the scan.
                try
                {
                    if (p.Id != self && IsSylenex(p))
                    {
                        // Keyed by process id, so each process appears once.
                        hs[p.Id] = p;
                    }
                }
                catch (Exception)
                {
                }
            }
            return hs;
        }

        //结束本程序的其他实例
        public static void killSylenexProcess()
        {
            foreach (Process p in elseExistedSylenex().Values)
            {
                try
                {
                    // Failures are swallowed, so one process that cannot be ended does not stop
                    // the others from being killed.
                    p.Kill();
                }
                catch (Exception)
                {
                }
            }
        }

        private static bool IsSylenex(Process p)
        {
            // This is a case-insensitive substring match, so a process named "myappHelper" also
            // matches the app name "myapp".
            if (p.ProcessName.ToLower().IndexOf(AppFramework.AppName.ToLower()) >= 0)
            {
                return true;
            }
            //Mono 运行的程序：看命令行里的 exe
            string cmdline = "/proc/" + p.Id + "/cmdline";
            // The /proc file exists only where that file system is present; elsewhere only the
            // name test applies.
            return File.Exists(cmdline) && File.ReadAllText(cmdline).ToLower().IndexOf(AppFramework.AppName.ToLower() + ".exe") >= 0;
        }
    }
}

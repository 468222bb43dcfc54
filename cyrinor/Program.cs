/*
 * Kills running processes whose executable name contains "sylenex" and lives in this program's own
 * folder, then exits after a countdown or on Enter. Main waits for a key, runs clearek, then
 * starts a one-second timer whose handler counts down the shared static s and redraws the exit
 * message.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace cyrinor
{
    class Program
    {
        private static int s = 8;
        /// <summary>
        /// Lowercased and stripped of trailing separators so it can equal Path.GetDirectoryName
        /// output, which has none.
        /// </summary>
        private static string AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\').TrimEnd('/').ToLower();

        static void Main(string[] args)
        {
            Console.Title = "星河软件内存清理工具";
            Console.WriteLine("按任意键开始清理...");
            Console.ReadKey(true);

            clearek();

            Console.WriteLine("\r\n清理完毕！");
            Console.WriteLine("\r\n“星河软件内存清理工具”将在({0})秒后退出，或者按Enter(回车)键退出...", s);
            System.Timers.Timer timer = new System.Timers.Timer(1000);
            timer.Elapsed += new ElapsedEventHandler(WriteChar);
            timer.Start();
            Console.ReadLine();
        }

        private static void clearek()
        {
            string path;
            Process[] proc = Process.GetProcesses();
            foreach (Process p in proc)
            {
                string exe = MonoExe(p);
                // Under Mono the process name is the runtime's, so the .exe from the command line
                // is matched instead; the match is a case-insensitive substring.
                if ((exe == null ? p.ProcessName : Path.GetFileNameWithoutExtension(exe)).ToLower().IndexOf("sylenex") >= 0)
                {
                    path = (exe ?? p.MainModule.FileName).ToLower();

                    // Both sides are lowercased, so only processes started from this folder are
                    // killed.
                    if (AppPath.Equals(Path.GetDirectoryName(path)))
                    {
                        Console.WriteLine("\r\n正在清理：" + path);
                        p.Kill();
                    }
                }
            }

        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int readlink(string path, byte[] buf, int size);

        //Mono 运行的程序：进程名与主模块是 Mono 的，程序的 exe 在命令行里（相对路径按进程的当前文件夹）
        private static string MonoExe(Process p)
        {
            string proc = "/proc/" + p.Id + "/";
            // Where /proc is absent (Windows), null is returned and the process name is used
            // instead.
            if (!File.Exists(proc + "cmdline")) return null;
            foreach (string arg in File.ReadAllText(proc + "cmdline").Split('\0'))
            {
                if (arg.ToLower().EndsWith(".exe"))
                {
                    byte[] cwd = new byte[4096];
                    int n = readlink(proc + "cwd", cwd, cwd.Length);
                    // readlink returns -1 on failure; clamping to 0 yields an empty directory, so
                    // the argument resolves against this program's current folder.
                    return Path.GetFullPath(Path.Combine(System.Text.Encoding.UTF8.GetString(cwd, 0, Math.Max(n, 0)), arg));
                }
            }
            return null;
        }

        private static void WriteChar(Object sender, ElapsedEventArgs e)
        {
            // Starting from 8, ticks show 7 down to 1, and the eighth tick exits.
            if (s > 1)
            {
                s--;
            }
            else
            {
                (sender as System.Timers.Timer).Stop();
                Environment.Exit(-1);
                return;
            }
            // Moves up over the blank line and the previous message so the new count overwrites
            // it.
            Console.CursorTop = Console.CursorTop - 2;
            Console.CursorLeft = 0;

            Console.WriteLine("\r\n“星河软件内存清理工具”将在({0})秒后退出，或者按Enter(回车)键退出...", s);

        }

    }
}

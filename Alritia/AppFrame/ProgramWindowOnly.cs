/*
 * Starts the Windows application by passing the executing assembly's path, with forward slashes
 * turned into backslashes, to WindowProcess.MainRun.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace Alritia.AppFrame
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Alritia.AppFrame.Windows.WindowProcess.MainRun(Assembly.GetExecutingAssembly().Location.Replace("/","\\"));
        }
    }
}

using System;
using System.IO;
using System.Windows.Forms;

namespace Alritia.AppFrame.Windows
{
    /// <summary>
    /// 启动主窗口
    /// </summary>
    public static class WindowProcess
    {
        public static void MainRun(string exePath)
        {
            string path = exePath.Replace("\\", "/");
            AppFramework.AppPath = Path.GetDirectoryName(path);
            AppFramework.AppName = Path.GetFileNameWithoutExtension(path);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(AppFramework.instance());
        }
    }
}

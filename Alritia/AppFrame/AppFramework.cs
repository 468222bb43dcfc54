/*
 * Hosts the application's HTML interface in a borderless WinForms window and connects page script
 * with C#. The single form, reached through instance(), loads Html/index.html from the startup
 * folder once it is shown, then starts background workers that report through regShow,
 * upgradeShow, mainVerupShow and noticeShow. Each report is turned into a JavaScript call string
 * and run through the shared js2cInteraction window. Page script calls back through ScriptExternal
 * and through public methods such as the mouse-drag trio. Extra browser benches are created by
 * name on demand, and a one-minute timer and the closing handler forward to the process
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Alritia.WebFramework;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 主窗口：承载网页的浏览器，网页脚本通过 window.external.PassRuleParams 调用 C#
    /// </summary>
    public class AppFramework : Form
    {
        /// <summary>
        /// Base folder for the index page and, in BSEntry, for the file whose write time drives the
        /// trial and registration periods.
        /// </summary>
        public static string AppPath = Application.StartupPath;
        public static string AppName = "sylenex";
        /// <summary>
        /// A missing Server setting becomes an empty string, not null.
        /// </summary>
        public static string AppServer = ConfigurationManager.AppSettings["Server"] ?? "";
        /// <summary>
        /// Shared with BSEntry: ACode fills it lazily from the config file, activation sets it, and
        /// RegOverTime clears it.
        /// </summary>
        public static string ActiveCode = "";
        public static string upgradeserverfile = "";
        /// <summary>
        /// Assigned in the constructor; ScriptExternal and execFrameScript both use it, so they
        /// only work once the form has been built.
        /// </summary>
        public static js2cInteraction jc;
        public static Alritia.Sylenex.ActivateService mySoftService = new Alritia.Sylenex.ActivateService();
        public static Alritia.Sylenex.UpgradeService myUpgradeService = new Alritia.Sylenex.UpgradeService();
        public static Alritia.Sylenex.ReportService myReportService = new Alritia.Sylenex.ReportService();

        public ContextMenuStrip contextMenu = new ContextMenuStrip();
        public Panel fwBottom = new Panel();
        public MyWebBrowser webBrowser = new MyWebBrowser();
        /// <summary>
        /// Browsers by name; "main" is registered in the constructor, so GetBench("main") returns
        /// the docked browser instead of creating one.
        /// </summary>
        private Dictionary<string, MyWebBrowser> benches = new Dictionary<string, MyWebBrowser>();
        private Timer timer = new Timer();
        /// <summary>
        /// Offset of the press inside the page, subtracted from the screen cursor in mouseMove.
        /// </summary>
        private Point mousePoint;
        private bool isMouseDown;

        private static AppFramework appFramework;
        /// <summary>
        /// Lazily builds the form on first call and returns the same object afterwards; the
        /// constructor is private, so other code reaches the form through this method.
        /// </summary>
        public static AppFramework instance()
        {
            if (appFramework == null)
            {
                appFramework = new AppFramework();
            }
            return appFramework;
        }

        private AppFramework()
        {
            Text = AppName;
            Size = new Size(1024, 700);
            webBrowser.Dock = DockStyle.Fill;
            // Registering the main browser lets GetBench treat it like any other bench while
            // WebBrowser_Resize leaves its Fill dock alone.
            benches["main"] = webBrowser;
            // Page script sees this object as window.external; GetBench hands the same object to
            // every bench, so all benches reach one handler.
            webBrowser.ObjectForScripting = new ScriptExternal();
            fwBottom.Dock = DockStyle.Bottom;
            fwBottom.Height = 24;
            // The Fill browser is added before the bottom panel; WinForms docks the later-added
            // control first, so the panel takes its 24 pixels and the browser fills the rest.
            Controls.Add(webBrowser);
            Controls.Add(fwBottom);
            // Wraps the main browser; htmlWin is checked right after because every script call
            // goes through it.
            jc = new js2cInteraction(webBrowser);
            if (jc.htmlWin == null)
            {
                //浏览器没有给出 window 对象时（Mono 的 WebBrowser 没有脚本引擎），用 mshtml 的替身
                jc.htmlWin = new mshtml.HTMLWindow2Class();
            }
            //无标题窗口（由网页拖动、最大化、最小化），系统菜单的最大化、最小化交给 maxForm / mixForm
            Load += delegate
            {
                // Runs on Load, when the window handle exists, and receives the current 1024x700
                // size.
                Alritia.Sylenex.Windows.HideTitle.HideFormTitle(this, Width, Height);
                // Any failure while setting up the system menu is swallowed; the window then lacks
                // the redirected maximize and minimize, but still opens.
                try
                {
                    Alritia.Sylenex.Windows.SystemMenu.InitSystemMenu(this);
                    Alritia.Sylenex.Windows.SystemMenu.overrideSystemEvent((int)Windows.WindowMessages.SC_MAXIMIZE, maxForm, true);
                    Alritia.Sylenex.Windows.SystemMenu.overrideSystemEvent((int)Windows.WindowMessages.SC_MINIMIZE, mixForm, true);
                }
                catch (Exception)
                {
                    //没有系统菜单（如 X11 下）
                }
            };
            Shown += delegate
            {
                // Navigating on Shown rather than in the constructor means the page loads into an
                // already visible window.
                webBrowser.Navigate(Path.Combine(AppPath, "Html", "index.html"));
                ShowProcess.instance().OnShow();
                // Each worker gets its own background thread, and its callback is one of the show
                // methods below.
                StartThread(new Alritia.Sylenex.RegTread(this, regShow, 60000).Run);
                StartThread(new Alritia.Sylenex.Reg1Tread(this, regShow, 3600000).Run);
                StartThread(new Alritia.Sylenex.UpgradeTread(this, upgradeShow).Run);
                StartThread(new Alritia.Sylenex.MainVerup(this, mainVerupShow).Run);
                StartThread(new Alritia.Sylenex.noticeTread(this, noticeShow).Run);
            };
            //Mono 的 Application.Exit 只引发 FormClosing，不引发 FormClosed
            FormClosing += delegate { timer.Stop(); DisposeProcess.instance().OnDispose(); };
            // 60000 ms, so one tick a minute; the Windows Forms timer ticks on the UI thread and
            // passes the current time as text.
            timer.Interval = 60000;
            timer.Tick += delegate { TimerProcess.instance().OnTimer(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")); };
            timer.Start();
        }

        /// <summary>
        /// Background threads do not keep the process alive after the form closes.
        /// </summary>
        private static void StartThread(System.Threading.ThreadStart run)
        {
            System.Threading.Thread t = new System.Threading.Thread(run);
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// SystemMenu.WndProc sees each message first; when it returns true the message counts as
        /// handled and the base handler is skipped, which is how the maximize and minimize
        /// overrides take effect.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (!Alritia.Sylenex.Windows.SystemMenu.WndProc(ref m))
            {
                base.WndProc(ref m);
            }
        }

        //注册状态、升级、主程序升级、通知：交给网页显示
        public void regShow()
        {
            execFrameScript("regShow()");
        }

        public void upgradeShow(string str)
        {
            // Single quotes are escaped so the text can sit inside a single-quoted JavaScript
            // literal, e.g. it's becomes 'it\'s'.
            execFrameScript("upgradeShow('" + str.Replace("'", "\\'") + "')");
        }

        public void mainVerupShow(string str)
        {
            execFrameScript("mainVerupShow('" + str.Replace("'", "\\'") + "')");
        }

        public void noticeShow(string str)
        {
            execFrameScript("noticeShow('" + str.Replace("'", "\\'") + "')");
        }

        //在网页中执行脚本
        public void execFrameScript(string strEvent)
        {
            // Null or empty script is ignored; anything else is run in the page as JavaScript.
            if (!string.IsNullOrEmpty(strEvent))
            {
                jc.htmlWin.execScript(strEvent, "Javascript");
            }
        }

        public void frameexecScript(string strEvent)
        {
            execFrameScript(strEvent);
        }

        //重新显示窗口
        public void reShow()
        {
            Visible = true;
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Activate();
        }

        public void showMe()
        {
            reShow();
        }

        public void maxForm()
        {
            // Toggles, so the system-menu maximize command restores the window when it is already
            // maximized.
            WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
        }

        public void mixForm()
        {
            WindowState = FormWindowState.Minimized;
        }

        //拖动无标题窗口：按下记录位置，移动时跟随鼠标
        public void mouseDown(string x, string y)
        {
            // Coordinates arrive from page script as strings; int.Parse throws on anything that is
            // not a whole number.
            mousePoint = new Point(int.Parse(x), int.Parse(y));
            isMouseDown = true;
        }

        public void mouseMove()
        {
            if (isMouseDown)
            {
                // Window position is the cursor minus the press offset, e.g. pressed at (100,10)
                // with the cursor now at (600,300) gives a window at (500,290).
                Location = new Point(Control.MousePosition.X - mousePoint.X, Control.MousePosition.Y - mousePoint.Y);
            }
        }

        public void mouseUp()
        {
            isMouseDown = false;
        }

        //数据库连接状态
        public void checkConnect(string str)
        {
            execFrameScript("checkConnect('" + str + "')");
        }

        //上传进度，交给网页显示
        public void UploadShow(string strStatus, string rfindex, bool isend, string dtype)
        {
            // Backslashes are doubled before quotes are escaped, so the backslashes added for
            // quotes are not doubled again, e.g. C:\a's becomes C:\\a\'s; isend is written as a
            // bare JavaScript boolean.
            execFrameScript("UploadShow('" + strStatus.Replace("\\", "\\\\").Replace("'", "\\'") + "','" + rfindex + "'," + (isend ? "true" : "false") + ",'" + dtype + "')");
        }

        //导入结果，交给网页显示
        public void ImportEvent(string str, string findex)
        {
            execFrameScript("ImportEvent('" + str.Replace("'", "\\'") + "','" + findex + "')");
        }

        //下载完成：导入数据后通知网页
        public void obj_DownloadFileBlock(object sender, EventArgs e)
        {
            // The sender must be a download object; the cast throws for anything else.
            download dl = (download)sender;
            // Unzip and SQL import run only when there is a file name and no server error;
            // otherwise the server error text, or "", is reported.
            string ret = dl.FileName != null && dl.SerError == null ? dl.setUnzipFileAndSql() : (dl.SerError ?? "");
            DownloadShow(dl.Rfindex, ret);
        }

        public void obj_DownloadFileBlock3(object sender, EventArgs e)
        {
            download dl = (download)sender;
            // In this and the next three handlers a server error takes precedence, and only
            // without one does the handler-specific processing run.
            DownloadShow(dl.Rfindex, dl.SerError ?? dl.setUnzipFileAndSql2());
        }

        public void obj_DownloadFileBlockExport(object sender, EventArgs e)
        {
            download dl = (download)sender;
            DownloadShow(dl.Rfindex, dl.SerError ?? dl.FileName);
        }

        public void obj_DownloadZipFileComplete(object sender, EventArgs e)
        {
            download dl = (download)sender;
            DownloadShow(dl.Rfindex, dl.SerError ?? dl.setUnZipDataSqliteinfo());
        }

        public void obj_DownloadFileComplete(object sender, EventArgs e)
        {
            download dl = (download)sender;
            DownloadShow(dl.Rfindex, dl.SerError ?? dl.setDataSqliteinfo());
        }

        private void DownloadShow(string rfindex, string ret)
        {
            // Download events may arrive off the UI thread; BeginInvoke queues ImportEvent on the
            // UI thread without waiting, and null results are sent as "".
            if (InvokeRequired)
            {
                BeginInvoke(new DeFrameImport(ImportEvent), new object[] { ret ?? "", rfindex });
            }
            else
            {
                ImportEvent(ret ?? "", rfindex);
            }
        }

        //取得指定名称的浏览器工作台，第一次取时创建
        public MyWebBrowser GetBench(string bname)
        {
            MyWebBrowser mwb;
            // Each name gets one browser, created on first request and reused afterwards.
            if (!benches.TryGetValue(bname, out mwb))
            {
                mwb = new MyWebBrowser();
                mwb.Name = bname;
                // Shares the main browser's window.external object with the new bench.
                mwb.ObjectForScripting = webBrowser.ObjectForScripting;
                benches[bname] = mwb;
                Controls.Add(mwb);
                // Places the new bench above the main browser before it is laid out.
                mwb.BringToFront();
                WebBrowser_Resize(mwb);
            }
            return mwb;
        }

        //按边距放置工作台：停靠时随窗口大小
        public void WebBrowser_Resize(MyWebBrowser mwb)
        {
            // The main browser keeps its Fill dock and is not repositioned.
            if (mwb == webBrowser)
            {
                return;
            }
            mwb.Dock = DockStyle.None;
            mwb.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            Rectangle r = ClientRectangle;
            // Bounds are the client area minus the four margins, with width and height clamped at
            // 0, e.g. a 1024x676 client with 10 on every side gives (10,10) and 1004x656.
            mwb.SetBounds(r.Left + mwb.BM.MarginLeft, r.Top + mwb.BM.MarginTop,
                Math.Max(0, r.Width - mwb.BM.MarginLeft - mwb.BM.MarginRight), Math.Max(0, r.Height - mwb.BM.MarginTop - mwb.BM.MarginBottom));
            // The anchor is applied after the bounds, so a docked bench keeps its margins and
            // stretches with the window, while an undocked one keeps its size at the top left.
            mwb.Anchor = mwb.IsDock ? AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right : AnchorStyles.Top | AnchorStyles.Left;
        }

        //下载文件后的数据处理
        public void handleDataFileStart(HandleDataFileStartEventArgs e)
        {
            HandleDataProcess.instance().OnHandleData(e);
        }

        //上传文件后客户端的处理
        public string handleDataUpFileEnd(HandleUpDataFileStartEventArgs e)
        {
            // Repacks the upload arguments into the download event type for HandleUpDataProcess,
            // then always returns "".
            HandleUpDataProcess.instance().OnHandleData(new HandleDataFileStartEventArgs(e.Index, e.DPath, e.Inarrp));
            return "";
        }
    }

    /// <summary>
    /// 浏览器工作台：可停靠，带四边边距
    /// </summary>
    public class MyWebBrowser : WebBrowser
    {
        /// <summary>
        /// New benches stretch with the window unless this is cleared before GetBench lays them
        /// out.
        /// </summary>
        public bool IsDock = true;
        public BenchMargin BM = new BenchMargin();
    }

    public class BenchMargin
    {
        public int MarginTop;
        public int MarginRight;
        public int MarginBottom;
        public int MarginLeft;
    }

    /// <summary>
    /// 网页脚本的 window.external 对象
    /// </summary>
    [ComVisible(true)]
    public class ScriptExternal
    {
        public void PassRuleParams(string str)
        {
            // Forwards page text to the static js2cInteraction, so the form must have been
            // constructed before script calls this.
            AppFramework.jc.jhOnStop(str);
        }
    }
}

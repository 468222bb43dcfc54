/*
 * Wires the application's event singletons to local handlers and then hands control to the window
 * loop. Main attaches the rule, dispose, show, data-upload and timer handlers before it calls
 * WindowProcess.MainRun. The handlers mostly forward to CSRuleEx. Two helpers let other code run
 * script through AppFramework, either directly or through BeginInvoke with the shared deScript
 * delegate.
 */
using System;
using System.Windows.Forms;
using Alritia.WebFramework;
using Alritia.DAFramework;
using Alritia.AppFrame.Windows;

namespace Alritia.AppFrame
{
    static class Program
    {
        /// <summary>
        /// Delegate handed to BeginInvoke by delegateExecScript; nothing in this class assigns it,
        /// so it has to be set before that method is used.
        /// </summary>
        public static DeExecScript deScript;

        [STAThread]
        static void Main()
        {
            RuleExtendProcess.instance().druleExtend += new RuleExtendProcess.DeruleExtend(csExtend.ruleExtend);
            RuleExtendProcess.instance().druleExtendreqContent += new RuleExtendProcess.DeruleExtendreqContent(csExtend.ruleExtendreqContent);
            DisposeProcess.instance().AppDispose += new DisposeProcess.DeDisposeProcess(IDispose);
            ShowProcess.instance().AppShow += new ShowProcess.DeShowProcess(reShow);
            HandleDataProcess.instance().AppHandleData += new HandleDataProcess.DeHandleDataProcess(AppHandleData);
            HandleUpDataProcess.instance().AppHandleData += new HandleUpDataProcess.DeHandleUpDataProcess(AppHandleUpData);
            TimerProcess.instance().AppDispose += new TimerProcess.DeTimerProcess(IAlritiaTimer);
            // The executing assembly's location has its forward slashes turned into backslashes
            // before MainRun receives it.
            WindowProcess.MainRun(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(@"/", @"\"));
        }

        static void IDispose()
        {
            CSRuleEx.ExitDataing();
        }

        static void IAlritiaTimer(string curdate)
        {
            // Each tick triggers CSRuleEx.AutoRequest with three empty arguments; any exception is
            // caught and dropped, so a failed request does not propagate out of the timer handler.
            try
            {
                CSRuleEx.AutoRequest("", "", "");
            }
            catch
            { }
        }

        static void reShow()
        {
            CSRuleEx.SetDataing();
            // Login info is loaded only while no user ID is set, so a repeated show keeps the user
            // already loaded.
            if (CSRuleEx.UserID == "")
            {
                CSRuleEx.setLogininfo();
            }
            CSRuleEx.UpdateDatabase();
            CSRuleEx.StartEkangPro();
        }

        static void AppHandleData(HandleDataFileStartEventArgs e)
        {
        }

        static void AppHandleUpData(HandleDataFileStartEventArgs e)
        {
            // Only the first element of ArrTable is passed on, so the event must carry at least
            // one.
            CSRuleEx.SetUploadData(e.DPath, e.ArrTable[0]);
        }

        /// <summary>
        /// 调用js脚本执行方法
        /// </summary>
        /// <param name="strEvent"></param>
        public static void frameExecScript(string strEvent)
        {
            try
            {
                AppFramework.instance().frameexecScript(strEvent);
            }
            catch
            { }
        }

        /// <summary>
        /// 线程安全调用方法
        /// </summary>
        /// <param name="strEvent"></param>
        public static void delegateExecScript(string strEvent)
        {
            try
            {
                AppFramework.instance().BeginInvoke(deScript, new object[] { strEvent });
            }
            catch
            { }
        }
    }
}

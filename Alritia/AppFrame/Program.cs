/*
 * Bridges script calls from the hosted window framework to local C# code and starts the desktop
 * app. Main subscribes handlers to the framework's singleton event objects and only then launches
 * the main window, so the handlers are in place before the window runs. The csExtend methods pick
 * an action by the third element of the string array they receive and return a JSON-style quoted
 * string to the script. Program also offers two ways to push script back into the window: a direct
 * call and a queued call through a stored delegate.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;


using Alritia.AppFrame;
using Alritia.AppFrame.Windows;

namespace Alritia.AppFrame
{
    ///这是一个自定义的扩展类，对Windows.Forms.Execscript的扩展，并且冲裁重写该脚本执行对象
    public static class csExtend
    {




        /// <summary>
        /// Any array with fewer than three elements throws here; an unmatched p[2] leaves r
        /// unchanged.
        /// </summary>
        public static string ruleExtend(string[] p)
        {

            // The default reply is the quoted JSON string "success", so callers that skip every
            // case still get a parseable value.
            string r = "\"success\"";
            switch (p[2])//方法类型
            {
                case "1"://模拟js对话框

                    Program.frameExecScript("loginback('aa')");
                    break;


            }




            return r;
        }


        public static string ruleExtendreqContent(string[] p, Hashtable reqContent)
        {
            string r = "\"success\"";
            switch (p[2])//方法类型
            {
                //旧版方式转换
                case "1"://模拟js对话框
                    // Type "1" only sends a fixed script call back to the window and keeps the
                    // default reply.
                    Program.frameExecScript("loginback('aa')");
                    break;

                case "initrecope":
                    r = CSRuleEx.IniteSp(p);
                    break;


                case "initreciptbyd2d":
                    // This case reads indexes 3 to 9, so the array needs at least ten elements,
                    // e.g. p.Length == 10.
                    r = CSRuleEx.IniteSpbydatetodate(p[3], p[4], p[5], p[6], p[7], p[8], p[9]);
                    break;
                case "YsRk":
                    r = CSRuleEx.YsRk(p);
                    break;
                case "YsCh":
                    r = CSRuleEx.YsCh(p);
                    break;
                case "getSession":
                    r = CSRuleEx.getSession();
                    break;



            }




            return r;
        }

    }

    static class Program
    {

        /// <summary>
        /// delegateExecScript passes this delegate to BeginInvoke, so it must be assigned before
        /// that call.
        /// </summary>
        public static DeExecScript deScript = null;
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>







        [STAThread]
        static void Main()
        {



            //绑定扩展脚本执行类，系统调用运行时将要执行的代码
            //重写扩展脚本，将执行的代码提交到自己的扩展类
            RuleExtendProcess.instance().druleExtend += new RuleExtendProcess.DeruleExtend(csExtend.ruleExtend);
            RuleExtendProcess.instance().druleExtendreqContent += new RuleExtendProcess.DeruleExtendreqContent(csExtend.ruleExtendreqContent);


            //应用程序事件相应事件，1 退出应用程序程序的相应线程绑定 ，2 处理自定义显示程序的项的代码
            DisposeProcess.instance().AppDispose += new DisposeProcess.DeDisposeProcess(IDispose);
            ShowProcess.instance().AppShow += new ShowProcess.DeShowProcess(reShow);

            //处理数据事件，相应运行后，文件下载完成后的处理线程绑定
            HandleDataProcess.instance().AppHandleData += new HandleDataProcess.DeHandleDataProcess(AppHandleData);
            //上传文件后，客户端本身可以处理的相应线程绑定
            HandleUpDataProcess.instance().AppHandleData += new HandleUpDataProcess.DeHandleUpDataProcess(AppHandleUpData);



            TimerProcess.instance().AppDispose += new TimerProcess.DeTimerProcess(IAlritiaTimer);

            //获取当前应用程序本身的路径，启动主窗口
            WindowProcess.MainRun(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("/", "\\"));
        }
        /// <summary>
        /// 应用程序退出线程
        /// </summary>
        private static void IDispose()
        {
            // Runs when the app shuts down, so the SQLite data backup happens on exit.
            CSRuleEx.backSqliteData();



        }
        private static void IAlritiaTimer(string curdate)
        {

        }





        /// <summary>
        /// 自定义显示线程绑定
        /// </summary>
        private static void reShow()
        {


            // An empty user ID means nobody is logged in, so this logs in as "admin" and stores
            // the login info before the data steps below.
            if (CSRuleEx.UserID == "")
            {
                loginstate.setLogin("admin", "", "", null, "1", "1");//记住密码登录
                CSRuleEx.setLogininfo();
            }


            CSRuleEx.dataChange();
            CSRuleEx.updateDatabase();
            CSRuleEx.GetFoodData();
            CSRuleEx.StartEkangPro();


        }


        //文件下载后的处理
        private static void AppHandleData(HandleDataFileStartEventArgs e)
        {
        }


        //上传文件后，客户端本身可以处理的相应线程绑定
        private static void AppHandleUpData(HandleDataFileStartEventArgs e)
        {
        }





        /// <summary>
        /// 执行脚本，主要执行相应操作后，返回的js脚本
        /// </summary>
        /// <param name="strEvent"></param>
        /// 
        public static void frameExecScript(string strEvent)
        {
            // Any script error is swallowed, so callers never see a failure.
            try
            {
                AppFramework.instance().frameexecScript(strEvent);
            }
            catch
            {
            }

        }

        /// <summary>
        /// 异步调用执行脚本线程
        /// </summary>
        /// <param name="strEvent"></param>
        public static void delegateExecScript(string strEvent)
        {
            try
            {
                // Queues the delegate with the script string instead of waiting for it; errors
                // here are also swallowed.
                AppFramework.instance().BeginInvoke(deScript, new object[] { strEvent });
            }
            catch
            {

            }
        }
    }
}

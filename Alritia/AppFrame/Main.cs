/*
 * Declares the callback delegate types the interface uses for script events, status text, upload
 * progress and registration changes, plus a shared counter.
 */
using System.Windows.Forms;
using mshtml;
using System.Management;
using System.Web;
namespace Alritia.AppFrame
{
    /// <summary>
    /// 事件执行函数代理
    /// </summary>
    /// <param name="strEvent"></param>
    public delegate void DeExecScript(string strEvent);//执行程序里含有的函数
    public delegate void DeFrameImport(string str, string findex);//界面调用近件需要参数的委托声明
    public delegate void DeRegTimerShow(string str);//RegTimer调用界面上的委托声明,主要是用于Tip显示问题
    public delegate void DeUploadShow(string strStatus, string rfindex, bool isend, string dtype);//传送文件进度
    public delegate void DecheckConnectShow(string str);//数据库连接状态
    public delegate void DeehaiTimerShow(string str);//定时器
    public delegate void DenoticeShow(string str);//通知
    public delegate void DeupgradeShow(string str);//升级
    public delegate void DeRegShow();//注册状态
    public delegate void DeMainVerupShow(string str);//主程序版本升级
    public static class RunCount
    {
        /// <summary>
        /// This is a public static field that starts at 0, and nothing here synchronizes access to
        /// it.
        /// </summary>
        public static int EnterTimes = 0;  //进入主界面后访问数据库执行操作计数
    }
}

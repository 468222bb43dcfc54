/*
 * Process-wide hook points. Each class creates one static instance at type initialisation; callers
 * reach it through instance(), attach handlers to its event and later fire them through its On or
 * rule method. When nothing is attached, notifications do nothing and the rule methods return a
 * default reply. The EventArgs classes carry download size and progress, and the table names and
 * path passed to the data events. Their setters are private, so the values are fixed once
 * constructed.
 */
using System;
using System.Collections;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 扩展规则的处理：Rule 把 ExRule 请求交给这里，由 Program 绑定的扩展类处理
    /// </summary>
    public class RuleExtendProcess
    {
        public delegate string DeruleExtend(string[] p);
        public delegate string DeruleExtendreqContent(string[] p, Hashtable reqContent);
        /// <summary>
        /// Events are multicast. When several handlers are attached, invoking the delegate returns
        /// the last handler's result.
        /// </summary>
        public event DeruleExtend druleExtend;
        public event DeruleExtendreqContent druleExtendreqContent;
        private static RuleExtendProcess process = new RuleExtendProcess();
        public static RuleExtendProcess instance() { return process; }

        public string ruleExtend(string[] p)
        {
            // With no handler, the reply is a JSON empty string, "".
            return druleExtend != null ? druleExtend(p) : "\"\"";
        }

        public string ruleExtendreqContent(string[] p, Hashtable reqContent)
        {
            // Falls back to ruleExtend without reqContent, so a host that attached only
            // druleExtend still answers.
            return druleExtendreqContent != null ? druleExtendreqContent(p, reqContent) : ruleExtend(p);
        }
    }

    /// <summary>
    /// 应用程序退出时的处理
    /// </summary>
    public class DisposeProcess
    {
        public delegate void DeDisposeProcess();
        public event DeDisposeProcess AppDispose;
        private static DisposeProcess process = new DisposeProcess();
        public static DisposeProcess instance() { return process; }
        /// <summary>
        /// The null check is needed because invoking an event that has no subscribers throws
        /// NullReferenceException.
        /// </summary>
        public void OnDispose() { if (AppDispose != null) AppDispose(); }
    }

    /// <summary>
    /// 主窗口显示时的处理
    /// </summary>
    public class ShowProcess
    {
        public delegate void DeShowProcess();
        public event DeShowProcess AppShow;
        private static ShowProcess process = new ShowProcess();
        public static ShowProcess instance() { return process; }
        public void OnShow() { if (AppShow != null) AppShow(); }
    }

    /// <summary>
    /// 下载文件后的数据处理
    /// </summary>
    public class HandleDataProcess
    {
        public delegate void DeHandleDataProcess(HandleDataFileStartEventArgs e);
        public event DeHandleDataProcess AppHandleData;
        private static HandleDataProcess process = new HandleDataProcess();
        public static HandleDataProcess instance() { return process; }
        public void OnHandleData(HandleDataFileStartEventArgs e) { if (AppHandleData != null) AppHandleData(e); }
    }

    /// <summary>
    /// 上传文件后客户端自身的数据处理
    /// </summary>
    public class HandleUpDataProcess
    {
        public delegate void DeHandleUpDataProcess(HandleDataFileStartEventArgs e);
        public event DeHandleUpDataProcess AppHandleData;
        private static HandleUpDataProcess process = new HandleUpDataProcess();
        public static HandleUpDataProcess instance() { return process; }
        public void OnHandleData(HandleDataFileStartEventArgs e) { if (AppHandleData != null) AppHandleData(e); }
    }

    /// <summary>
    /// 定时器，每次计时把当前时间交给绑定的处理
    /// </summary>
    public class TimerProcess
    {
        public delegate void DeTimerProcess(string curdate);
        /// <summary>
        /// This AppDispose is raised by OnTimer with the time string. It is separate from
        /// DisposeProcess.AppDispose.
        /// </summary>
        public event DeTimerProcess AppDispose;
        private static TimerProcess process = new TimerProcess();
        public static TimerProcess instance() { return process; }
        public void OnTimer(string curdate) { if (AppDispose != null) AppDispose(curdate); }
    }

    //下载开始的参数
    public class DownloadFileStartEventArgs : EventArgs
    {
        public DownloadFileStartEventArgs(int contentLength) { ContentLength = contentLength; }
        public int ContentLength { get; private set; }
    }

    //下载进度的参数
    public class DownloadFileEventArgs : EventArgs
    {
        public DownloadFileEventArgs(int totalBytes, int readPos, int secondsSpent, string rfindex)
        {
            TotalBytes = totalBytes; ReadPos = readPos; SecondsSpent = secondsSpent; Rfindex = rfindex;
        }
        public int TotalBytes { get; private set; }
        public int ReadPos { get; private set; }
        public int SecondsSpent { get; private set; }
        public string Rfindex { get; private set; }
    }

    //下载数据后处理的参数
    public class HandleDataFileStartEventArgs : EventArgs
    {
        /// <summary>
        /// The tables array is stored as given, so later changes made through the caller's
        /// reference show up in ArrTable.
        /// </summary>
        public HandleDataFileStartEventArgs(string tableName, string path, string[] tables)
        {
            TableName = tableName; DPath = path; ArrTable = tables;
        }
        public string TableName { get; private set; }
        public string DPath { get; private set; }
        public string[] ArrTable { get; private set; }
    }
}

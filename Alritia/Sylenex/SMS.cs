/*
 * Drives a GSM modem over a serial port with AT commands to send and receive SMS in PDU mode.
 * Commands go through ExeATCommand, which writes to the port and polls ReadExisting until OK,
 * ERROR or the retry budget runs out. While it polls, it pauses the DataReceived listener and cuts
 * unsolicited +CMTI notifications out of the reply, reading those messages at once via
 * SetMessageByIndex. Received PDUs are decoded in setReceiveMessage, which holds parts of
 * multi-part messages in hsbefore until all arrive, then raises ReceiveMessageEvent and deletes
 * their storage slots. The IsSending, IsReceiveing and isgetingDataReceive flags let sending, bulk
 * listing and unsolicited reads wait for one another.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections;

namespace Alritia.Sylenex
{
    #region SMS短讯类
    /// <summary>
    /// SMS短讯类
    /// </summary>
    public class SMS
    {
        #region Member

        /// <summary>
        /// Modem port, set up in the constructor as 8 data bits, no parity and one stop bit; every
        /// command and read goes through this one object.
        /// </summary>
        private SerialPort s_port;
        /// <summary>
        /// Decodes received PDUs into sender, text and time, plus the extra header string that
        /// setReceiveMessage uses to group multi-part messages.
        /// </summary>
        private PDUCoding sms = new PDUCoding();            // PDU格式解码类对象
        /// <summary>
        /// Encodes outgoing text into a PDU string; its nLength value becomes the argument of
        /// AT+CMGS.
        /// </summary>
        private PDU_DeCoding smsSend = new PDU_DeCoding();  // 送出短讯
        private int iBaudrate = 9600;                       // 通讯埠传输速度         
        private string sCenterNumber;                       // 短讯中心号码
        /// <summary>
        /// Milliseconds slept between polling passes; it is also the wait unit for the busy flags,
        /// and five times it is the pause after a listing command.
        /// </summary>
        private int retryTimeOut = 1000;                    // 重试的时间
        /// <summary>
        /// Polling loops continue while their counter is at most this value, so the default 5
        /// allows six passes, about six seconds at the default timeout.
        /// </summary>
        private int retryCount = 5;                         // 重试的次数
        private string readBuffer = String.Empty;           // 储存读取资料
        /// <summary>
        /// Maps an 8-character multi-part ID to an object[] sized to the total part count; slot n-1
        /// holds the Receiveinfo of part n, or null until that part arrives.
        /// </summary>
        private Hashtable hsbefore = new Hashtable();       // 储存拆分短信的部分
        /// <summary>
        /// Accumulates unsolicited text between DataReceived events, so a notification split across
        /// two reads can still be matched on the later one.
        /// </summary>
        private string autoresponse = String.Empty;         // 读自动回复时接收资料
        /// <summary>
        /// True only while GetDataReceive is attached to the port's DataReceived event.
        /// </summary>
        private bool IsListen;                              // 是否开启监听
        public bool Opened;                               // 是否已经打开
        /// <summary>
        /// Set during the bulk listing in delMessages and getNewMessages; IsSendMessage waits while
        /// it is true.
        /// </summary>
        public bool IsReceiveing;                           // 是否正在接收阅读，以防冲突
        /// <summary>
        /// Set for the whole of IsSendMessage; the bulk readers wait while it is true.
        /// </summary>
        public bool IsSending;                              // 是否正在发送，以防冲突
        #endregion

        #region 自动读取委托

        /// <summary>
        /// 读自动回复信息委托
        /// </summary>
        /// <param name="SendPhoneNumber">传送人</param>
        /// <param name="SendTime">传送时间</param>
        /// <param name="SendContent">信息内容</param>
        /// <param name="isauto">自动读取</param>
        public delegate void ReceiveMessageHandle(string SendPhoneNumber, string SendTime, string SendContent, bool isauto);  // 读自动回复信息委托
        /// <summary>
        /// Backing delegate for ReceiveMessageEvent; setReceiveMessageEvent invokes it directly.
        /// </summary>
        private ReceiveMessageHandle receiveMessageHandler;  // 置读自动回复信息状态
        public event ReceiveMessageHandle ReceiveMessageEvent
        {
            add
            {
                // Add and remove lock the instance so that concurrent subscriptions cannot lose
                // each other's change to the multicast delegate.
                lock (this)
                {
                    receiveMessageHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    receiveMessageHandler -= value;
                }
            }
        }
        #endregion

        #region 设置状态委托
        /// <summary>
        /// 设置状态委托
        /// </summary>
        /// <param name="state">状态</param>
        public delegate void setStatehandle(StateCode state);   // 设置状态回复信息委托
        /// <summary>
        /// Backing delegate for setState; called with ReadEnd after a full unread listing and
        /// SendReading after each delivered message, only when a handler is attached.
        /// </summary>
        private setStatehandle setStateHandler;  // 设置状态
        public event setStatehandle setState
        {
            add
            {
                lock (this)
                {
                    setStateHandler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    setStateHandler -= value;
                }
            }
        }
        #endregion
        #region 构造
        /// <summary>
        /// SMS构造
        /// </summary>
        /// <param name="p_COMPort">连接埠</param>
        /// <param name="p_BaudRate">传输速度</param>
        /// <param name="p_CenterNumber">短讯中心号码</param>
        /// <param name="p_RetryCount">重试次数，超过阅读状态回传失败</param>
        /// <returns></returns>
        public SMS(string p_COMPort, int p_BaudRate, string p_CenterNumber, int p_RetryCount)
        {
            // A zero or negative rate keeps the 9600 default.
            if (p_BaudRate > 0)
                this.iBaudrate = p_BaudRate;
            // Only creates the port object; nothing is opened until Open or IsOpen runs.
            this.s_port = new SerialPort(p_COMPort,
                                    iBaudrate,
                                    Parity.None,
                                    8,
                                    StopBits.One);
            this.sCenterNumber = p_CenterNumber;
            this.retryCount = p_RetryCount;

        }

        #endregion
        #region 监听状态
        public bool IsListened
        {
            get { return IsListen; }
        }
        #endregion

        #region 连接埠
        public string ComPort
        {
            get { return s_port.PortName; }
        }
        #endregion

        #region 开启监听
        /// <summary>
        /// 开始监听
        /// </summary>
        public void ListenPortStart()
        {
            // Subscribes at most once and only if the port can be opened; a failed open leaves
            // listening off.
            if (!IsListen)
            {
                bool iopen=IsOpen();
                if(iopen)
                {
                    s_port.DataReceived += new SerialDataReceivedEventHandler(GetDataReceive);
                    IsListen = true;
                }
            }
        }
        #endregion
        #region 停止监听
        /// <summary>
        /// 停止监听
        /// </summary>
        public void ListenPortStop()
        {
            if (IsListen)
            {
                IsListen = false;
                // A freshly created delegate removes the earlier subscription because delegates
                // compare equal by target and method.
                s_port.DataReceived -= new SerialDataReceivedEventHandler(GetDataReceive);
            }
        }
        #endregion
        /// <summary>
        /// 是否正接收并监听手机返回的自动数据
        /// </summary>
        public bool isgetingDataReceive;
        /// <summary>
        /// 处理监听到的串行口数据
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">SerialDataReceivedEventArgs</param>
        public void GetDataReceive(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the serial port's event thread whenever bytes arrive while listening; every
            // exception is swallowed so nothing escapes back into that thread.
            try
            {
                // The flag covers only the read itself, so IsSendMessage and the bulk readers wait
                // just while bytes are being pulled.
                isgetingDataReceive = true;
                autoresponse += s_port.ReadExisting();
                isgetingDataReceive = false;
                // An ERROR anywhere discards the whole buffer, including any notifications it
                // still held.
                if (autoresponse.ToUpper().IndexOf("ERROR") != -1)
                {
                    autoresponse = String.Empty;
                }
                // Line breaks are stripped here, so this path matches with a pattern lacking CR
                // LF, unlike isMatchCMTI.
                autoresponse = autoresponse.Replace("\r", "").Replace("\n", "");
                if (autoresponse.Length > 0 && autoresponse.IndexOf("+CMTI:") != -1)
                {
                    // The digits after the storage name in a new-message indication are the
                    // storage index of the message.
                    string strMatch_Index = "\\+CMTI: \\\"SM\\\",[0-9]+";
                    MatchCollection matches = Regex.Matches(autoresponse, strMatch_Index, RegexOptions.IgnoreCase);
                    foreach (Match m in matches)
                    {
                        Match RegexMatch = Regex.Match(m.Value, @"\d+");
                        if (RegexMatch.Success)
                        {
                            int pIndex = int.Parse(RegexMatch.Value);
                            // Each handled notification and every +WIND: n token are cut out
                            // before reading; e.g. a buffer of +CMTI: "SM",22+WIND: 4 becomes
                            // empty and index 22 is read with isauto true.
                            autoresponse = autoresponse.Replace(m.Value, "");
                            autoresponse = Regex.Replace(autoresponse, @"\+WIND: \d+", "", RegexOptions.IgnoreCase);
                            // SetMessageByIndex goes through ExeATCommand, which detaches this
                            // handler for its own reads and reattaches it afterwards.
                            SetMessageByIndex(pIndex, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #region 执行读取操作
        /// <summary>
        /// 执行AT命令
        /// </summary>
        /// <param name="p_ATCommand">AT命令指令</param>
        /// <returns>Modem返回讯息</returns>
        private string ExeATCommand(string p_ATCommand)
        {
            string message = string.Empty;
            int rtCount = 0;
            // An empty command or a closed port returns an empty string without writing anything.
            if (p_ATCommand != string.Empty && s_port.IsOpen == true)
            {
                // Remembers whether listening was on so it can be restored; while it is off,
                // replies are read here instead of by GetDataReceive.
                bool islisten = IsListen;
                //停止监听操作
                ListenPortStop();
                s_port.Write(p_ATCommand);
                // Ends on OK or ERROR anywhere in the accumulated reply, or once the counter
                // passes retryCount; each counted pass sleeps retryTimeOut.
                while (message.IndexOf("OK") == -1 &&
                   message.IndexOf("ERROR") == -1 && rtCount <= retryCount)
                {

                    message = message + s_port.ReadExisting();
                    //过滤匹配的自动回复模块返回数据。
                    if (!isMatchCMTI(ref message, true))
                    {
                        // Output no longer than the command text is treated as nothing but its
                        // echo.
                        if (message.Length > 0 && message.Length > p_ATCommand.Length)
                        {
                            // The > prompt also ends the wait, since a command expecting a PDU
                            // body answers with it instead of OK.
                            if (message.IndexOf("OK") >= 0 || message.EndsWith("> "))
                            {
                                if (islisten)
                                {
                                    ListenPortStart();
                                }
                                // Removes the echoed command and its CR LF; e.g. sending AT\r and
                                // receiving AT\r\r\nOK\r\n leaves OK\r\n.
                                message = message.Replace(p_ATCommand + "\r\n", String.Empty);
                                break;
                            }
                        }
                        rtCount++;
                        Thread.Sleep(retryTimeOut);
                    }
                }
                // Reached on every path; ListenPortStart does nothing if the success branch
                // already restarted listening.
                if (islisten)
                {
                    ListenPortStart();
                }
            }

            // The reply may be partial or empty when the retries ran out.
            return message;
        }
        #endregion
        #region 执行发送操作
        /// <summary>
        /// 执行AT命令
        /// </summary>
        /// <param name="p_ATCommand">AT命令指令</param>
        /// <returns>Modem返回讯息</returns>
        private bool ExeSendATCommand(string p_ATCommand)
        {
            string message = string.Empty;
            int rtCount = 0;
            try
            {
                if (p_ATCommand != string.Empty && s_port.IsOpen == true)
                {
                    // Unlike ExeATCommand this does not touch the listener, which IsSendMessage
                    // has already stopped, and it strips no echo.
                    s_port.Write(p_ATCommand);
                    while (message.IndexOf("OK") == -1 &&
                       message.IndexOf("ERROR") == -1 && rtCount <= retryCount)
                    {
                        message = message + s_port.ReadExisting();
                        //过滤匹配的自动回复模块返回数据。
                        if (!isMatchCMTI(ref message, true))
                        {
                            // Once notifications are removed, the first OK gives true and an ERROR
                            // without OK gives false.
                            if (message.IndexOf("OK") != -1 || message.IndexOf("ERROR") != -1)
                            {
                                if (message.IndexOf("OK") != -1)
                                {

                                    return true;
                                }
                                else if (message.IndexOf("ERROR") != -1)
                                {
                                    return false;
                                }
                            }

                            rtCount++;
                            Thread.Sleep(retryTimeOut);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when retries run out, the port is closed, the command is empty or an
            // exception was swallowed; all of these report true.
            return true;
        }
        #endregion
        #region 打开串行端口

        /// <summary>
        /// 打开串行端口
        /// </summary>
        public void Open()
        {
            try
            {
                // An already open port is closed and reopened before PDU mode is set again.
                if (s_port.IsOpen)
                {
                    s_port.Close();
                    s_port.Open();
                }
                else
                {
                    s_port.Open();
                }
                // Opened must be true before SetPDU because Close acts only when Opened is set,
                // and it is needed to shut the port if the mode command gets no answer.
                Opened = true;
                // An empty reply means nothing arrived within the retry budget, so the port is
                // closed again and Opened ends false.
                if (SetPDU() == "")  // 讯息目录模式
                {
                    Close();
                }
            }
            catch (Exception)
            {
                Opened = false;
            }
        }
        #endregion
        #region 判断是否能打开串行端口
        /// <summary>
        /// 判断是否能打开串行端口
        /// </summary>
        public bool IsOpen()
        {
            try
            {
                // Opens lazily and selects PDU mode, ignoring the reply; a port that is already
                // open is left untouched.
                if (s_port.IsOpen == false)
                {
                    s_port.Open();
                    SetPDU();  // 讯息目录模式
                    
                }
                // Opened mirrors the port; an exception returns false without changing Opened.
                Opened=s_port.IsOpen;
                return Opened;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region 关闭串行端口
        /// <summary>
        /// 关闭串行端口
        /// </summary>
        public void Close()
        {
            // Pending input and output are discarded before closing; whatever happens, Opened ends
            // false.
            if (Opened)
            {
                try
                {
                    s_port.DiscardOutBuffer();
                    s_port.DiscardInBuffer();
                    s_port.Close();
                }
                catch
                {
                    Opened = false;
                }
            }
            Opened = false;
        }
        #endregion
        #region 判断与设备是否可以正常连接
        /// <summary>
        /// 判断与设备是否可以正常连接
        /// </summary>
        public bool IsConnect()
        {
            bool isOpen = IsOpen();
            bool IsOK = false;
            if (isOpen)
            {
                // Waits a second before a bare AT probe; success is any OK in the reply.
                Thread.Sleep(1000);
                readBuffer = this.ExeATCommand("AT\r");
                if (readBuffer.IndexOf("OK") != -1)
                {
                    IsOK= true;
                }
                // The port is closed after the probe unless the listener still needs it.
                if (!IsListen)
                    Close();
            }
            if (IsOK)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion


        #region 设置讯息状态模式为PDU
        private string SetPDU()
        {
            // Returns the modem's raw reply; Open treats an empty one as failure.
            return this.ExeATCommand("AT+CMGF=0\r");  // 讯息目录模式为PDU格式
        }
        #endregion
        #region 设置讯息状态模式为TEXT
        private string SetText()
        {
            return this.ExeATCommand("AT+CMGF=1\r");  // 讯息目录模式为文字格式
        }
        #endregion
        #region 获取卡的号码
        /// <summary>
        /// 获取卡的号码
        /// </summary>
        /// <returns></returns>
        public string getPhone()
        {
            // Returns the raw AT+CNUM reply with the echo removed; the number is not parsed out.
            return this.ExeATCommand("AT+CNUM\r");
        }
        #endregion
        #region 发送讯息
        /// <summary>
        /// 发送讯息
        /// </summary>
        /// <param name="sNumber">接收的手机号码</param>
        /// <param name="sSMSContent">接受的内容</param>
        /// <returns></returns>
        public bool IsSendMessage(string sNumber, string sSMSContent)
        {
            // Opens the port if needed; the PDU below is built even when opening fails.
            bool isOpen = IsOpen();
            bool IsSendOk = false;
            //将数据设置为PDU格式
            string text = smsSend.smsDecodedsms(sCenterNumber, sNumber, sSMSContent);
            bool islisten = IsListen;
            if (isOpen)
            {
                // Waits without limit until no unsolicited read or bulk listing is in progress.
                while (this.isgetingDataReceive||IsReceiveing)
                {
                    Thread.Sleep(retryTimeOut);
                }
                // IsSending makes the bulk readers wait; it is cleared again on both exit paths.
                IsSending = true;
                int rtCount = 0;
                //停止监听操作
                ListenPortStop();

                // PDU mode is reselected before AT+CMGS, whose argument is the length the encoder
                // reports.
                SetPDU(); //设置为PDU
                // smsSend.nLength is read only after smsDecodedsms has run for this message.
                string strhead = String.Format("AT+CMGS={0}\r", smsSend.nLength);
                s_port.Write(strhead);
                string message = "";
                //读取发送后返回的消息验证
                //Ctrl+Z代码为: 0x1A
                while (message.IndexOf("OK") == -1 &&
               message.IndexOf("ERROR") == -1 && rtCount <= retryCount)
                {
                    message = message + s_port.ReadExisting();
                    //过滤匹配的自动回复模块返回数据。
                    if (!isMatchCMTI(ref message, true))
                    {
                        // The two tests in the condition both require the trimmed reply to end in
                        // >, so only the prompt ends this wait early; OK or ERROR end it through
                        // the loop condition.
                        if (message.Length > 0 && message.Length > strhead.Length)
                        {
                            //不能是ends，针对MU609V14和iPhone来，收到的返回是\r\n> ，ends为空，有空格，导致无法正常发送
                            if ((message.IndexOf("OK") >= 0 || message.Trim().EndsWith(">")) && message.Trim().EndsWith(">"))
                            {
                                break;
                            }
                        }
                        rtCount++;
                        Thread.Sleep(retryTimeOut);
                    }
                }
                //错误返回
                if (message.IndexOf("ERROR") >= 0)
                {
                    // An ERROR reply wins even if a prompt also appeared.
                    IsSendOk = false;
                }
                else if (message.Length > 0 && message.Trim().EndsWith(">"))
                {
                    // The prompt means the modem is waiting for the PDU body.
                    IsSendOk = true;//处理PDU格式
                }
            }

            // Any outcome other than the prompt, including a closed port or exhausted retries,
            // restores listening and returns false without sending the body.
            if (!IsSendOk)
            {
                IsSending = false;
                if (islisten)
                {
                    ListenPortStart();
                }
                return false;
            }
            else
            {
                IsSendOk = false;
                //隐藏^Z，支持各种手机
                IsSendOk = ExeSendATCommand(String.Format("{0}\x001A\r", text));
                IsSending = false;
                if (islisten)
                {
                    ListenPortStart();
                }
                return IsSendOk;
            }
        }
        #endregion


        #region 匹配自动返回的回复数据信息,并进行过滤
        /// <summary>
        /// 匹配自动返回的回复数据信息,并进行过滤
        /// </summary>
        /// <param name="stemp">需要匹配的总的数据信息</param>
        /// <param name="isWrite">数据是否需要删除</param>
        public bool isMatchCMTI(ref string stemp, bool isWrite)
        {
            //\r\n+CMTI: "SM",22\r\nOK\r\n\r\n+WIND: 4\r\n\r\n+CMTI: "SM",23\r\n\r\n+WIND: 4\r\nOK\r\n
            //\r\n+CMTI: "SM",21\r\n\r\n+WIND: 4\r\nOK\r\n
            //CT-C1688的返回\r\n+CMTI: "SM",27\r\nOK\r\n 
            //205的返回\r\nOK\r\n+CMTI: "SM",28\r\n

            Regex regex = new Regex("\\r\\n\\+CMTI: \\\"SM\\\",[0-9]+\\r\\n");
            // Unlike GetDataReceive, this pattern needs CR LF around the notification, as in the
            // reply samples above.
            MatchCollection mc = regex.Matches(stemp);
             for (int i = 0; i < mc.Count; i++ )
            {
                Match m=mc[i];
                // With isWrite false nothing is removed, so after any match stemp stays non-empty
                // and the method returns false.
                if (isWrite)
                {
                    Match RegexMatch = Regex.Match(m.Value, @"\d+");
                    if (RegexMatch.Success)
                    {
                        int pIndex = int.Parse(RegexMatch.Value.ToString());
                        // Removes this notification and all +WIND: n tokens, then reads the
                        // message at once; SetMessageByIndex re-enters ExeATCommand, which sees
                        // listening already stopped.
                        stemp = stemp.Replace(m.Value, "");
                        stemp = Regex.Replace(stemp, @"\+WIND: \d+", "", RegexOptions.Multiline);//模块返回的自动数据+WIND: 5
                        SetMessageByIndex(pIndex, true);
                    }
                }
                // True means the input held nothing but notifications, e.g. \r\n+CMTI: "SM",21\r\n
                // becomes empty; callers then skip the rest of that polling pass.
                if (stemp == "")
                    return true;
            }
            return false;
        }

        #endregion

        #region 删除短消息
        /// <summary>
        /// 清除短消息
        /// </summary>
        public bool delMessages()
        {
            // Listening state is captured first so finally can restore it on every path, including
            // exceptions.
            bool islisten = IsListen;
            try
            {
                bool isOpen = IsOpen();
                if (isOpen)
                {
                    ListenPortStop();
                    //删除短消息 
                    string sATCommand = "AT+CMGD=1,4\r";
                    ExeATCommand(sATCommand);
                    sATCommand = "AT+CMGL=4\r";
                    string mString = string.Empty;
                    if (sATCommand != string.Empty && s_port.IsOpen == true)
                    {
                        // Waits while an unsolicited read or a send is running, then marks a bulk
                        // read so IsSendMessage waits in turn.
                        while (isgetingDataReceive ||IsSending)
                        {
                            Thread.Sleep(retryTimeOut);
                        }
                        IsReceiveing = true;
                        s_port.Write(sATCommand);
                        // Allows five polling intervals, 5 s by default, for the listing to arrive
                        // before reading starts.
                        System.Threading.Thread.Sleep(retryTimeOut * 5);
                        // Seeded with a non-empty value so the loop runs at least once; it ends
                        // when a read returns only whitespace.
                        string stemp = "stemp";
                        while (stemp.Trim() != String.Empty)
                        {
                            stemp = s_port.ReadExisting();
                            //过滤匹配的自动回复模块返回数据。
                            if (!isMatchCMTI(ref stemp, false))
                            {
                                mString += stemp;
                                // A blank read after more output than the command text means the
                                // listing is complete, and the echo is then removed.
                                if (mString.Length > 0 && mString.Length > sATCommand.Length && stemp.Trim() == "")
                                {
                                    mString = mString.Replace(sATCommand, string.Empty);
                                    break;
                                }
                                System.Threading.Thread.Sleep(retryTimeOut);
                            }
                        }
                    }

                    IsReceiveing = false;
                    if (mString.Length > 0 && mString.IndexOf("+CMGL:") != -1)
                    {
                        // Each match runs from +CMGL: through the following whitespace and hex PDU
                        // up to the next +, so it covers header and body.
                        Regex rx = new Regex(@"\+CMGL:[\sA-Za-z0-9,]*");//匹配所有编号
                        MatchCollection mc = rx.Matches(mString);
                        for (int jj = 0; jj < mc.Count; jj++)
                        {
                            Match m = mc[jj];
                            string sTemp = m.Value.Replace("OK", "").Trim();

                            string[] arrValue = sTemp.Split(new string[] { "\r", "\n" }, StringSplitOptions.None);
                            // The first comma field of the header is the storage index handed to
                            // AT+CMGD.
                            string[] pIndex = arrValue[0].Replace("+CMGL:", "").Trim().Split(','); //得到<index>索引号

                            ExeATCommand("AT+CMGD=" + pIndex[0]+"\r");//删除单条短信即可
                        }
                    }
                }
            }
            catch
            {
                // Any exception reports false; finally still restores listening.
                return false;
            }
            finally
            {
                if (islisten)
                {
                    ListenPortStart();
                }
            }
            return true;
        }
        #endregion

        #region 读取所有未读短消息
        /// <summary>
        /// 读取短消息
        /// </summary>
        public bool getNewMessages()
        {
            bool islisten = IsListen;
            try
            {
                bool isOpen = IsOpen();
                if (isOpen)
                {
                    ListenPortStop();

                    // Status 0 lists received unread messages in PDU mode.
                    string sATCommand = "AT+CMGL=0\r";
                    string mString = string.Empty;

                    if (sATCommand != string.Empty && s_port.IsOpen == true)
                    {
                        // Same wait and busy marking as in delMessages, so a send cannot
                        // interleave with the listing.
                        while (isgetingDataReceive ||IsSending)
                        {
                            Thread.Sleep(retryTimeOut);
                        }
                        IsReceiveing = true;
                        s_port.Write(sATCommand);
                        System.Threading.Thread.Sleep(retryTimeOut * 5);
                        string stemp = "stemp";
                        while (stemp.Trim() != String.Empty)
                        {
                            stemp = s_port.ReadExisting();
                            //过滤匹配的自动回复模块返回数据。
                            if (!isMatchCMTI(ref stemp, false) )
                            {
                                mString += stemp;
                                //判断短信读取完毕
                                if (mString.Length > 0 && mString.Length > sATCommand.Length && stemp.Trim() == "")
                                {
                                    mString = mString.Replace(sATCommand, string.Empty);
                                    break;
                                }
                                System.Threading.Thread.Sleep(retryTimeOut);
                            }
                        }
                    }
                    IsReceiveing = false;
                    if (mString.Length > 0 && mString.IndexOf("+CMGL:") != -1)
                    {
                        //解析 -未读短讯的数量
                        Regex rx = new Regex(@"\+CMGL:[\sA-Za-z0-9,]*");//匹配所有编号
                        MatchCollection mc = rx.Matches(mString);
                        for (int jj = 0; jj < mc.Count; jj++)
                        {

                            Match m = mc[jj];

                            string sTemp = m.Value.Replace("OK", "").Trim();

                            // Splitting on CR and LF separately leaves an empty entry between
                            // them, so for +CMGL: 3,0,,23\r\nhex the header is entry 0 and the PDU
                            // entry 2.
                            string[] arrValue = sTemp.Split(new string[] { "\r", "\n" }, StringSplitOptions.None);
                            string[] pIndex = arrValue[0].Replace("+CMGL:", "").Trim().Split(','); //得到<index>索引号
                            // Status field 0 means received unread; any other entry is skipped.
                            if (pIndex[1] == "0")//未读
                            {
                                //通讯协定定义的PDU格式讯息
                                string smsDecoding = arrValue[2];
                                // Empty number and time make setReceiveMessage decode both from
                                // the PDU; multi-part pieces go into hsbefore instead of being
                                // delivered.
                                setReceiveMessage(smsDecoding, pIndex[0], false, "", "");
                            }
                        }
                        //组合处理过滤掉的超长短信部分
                        if (hsbefore.Count > 0)
                        {
                            // Iterates a copy because entries are removed from hsbefore inside the
                            // loop; every group still incomplete after the listing is delivered as
                            // it stands.
                            foreach (DictionaryEntry de in new Hashtable(hsbefore))
                            {
                                string pkey = de.Key.ToString();


                                object[] strarr = hsbefore[pkey] as object[];
                                string strph = "";
                                string strtcontent = "";

                                string strph1 = "";
                                string strt1 = "";
                                string strpIndex = "";
                                int j = strarr.Length;
                                string[] tempIndex = new string[j];
                                for (int i = 0; i < j; i++)
                                {
                                    // A null slot casts to null without error; the check below
                                    // decides what it means.
                                    Receiveinfo ri = (Receiveinfo)strarr[i];
                                    if (strarr[i] != null)
                                    {
                                        strph += ri.Content;
                                        strph1 += "\r\n" + ri.Strcontent;
                                        strt1 = ri.PhoneNumber;
                                        strtcontent = ri.Rtime;

                                        tempIndex[i] = ri.PIndex;
                                        // Part numbers are one-based positions in the slot array.
                                        strpIndex += (i + 1).ToString() + ",";
                                    }
                                    else if (strph != "")
                                    {
                                        // A gap closes the current run of consecutive parts; e.g.
                                        // with 3 slots holding parts 1 and 2, the text becomes
                                        // (1,2//3) followed by the joined content, and both
                                        // indexes are deleted.
                                        strph = "(" + strpIndex.TrimEnd(',') + "//" + j + ")" + strph;
                                       
                                        setReceiveMessageEvent(strph1, strt1, strtcontent, strph, false, tempIndex);
                                        strph = "";
                                        strph1 = "";
                                        strpIndex = "";
                                        // A fresh index array means the next run deletes only its
                                        // own slots.
                                        tempIndex = new string[j];
                                    }
                                }
                                if (strph != "")
                                {
                                    strph = "(" + strpIndex.TrimEnd(',') + "//" + j + ")" + strph;

                                    // Delivers the last run when the array does not end in a gap.
                                    setReceiveMessageEvent(strph1, strt1, strtcontent, strph, false, tempIndex);
                                }
                                // Each entry is dropped after flushing, so no partial group
                                // survives this call.
                                hsbefore.Remove(pkey);

                            }
                        }
                        // ReadEnd is raised only when the listing held at least one +CMGL entry.
                        if (setStateHandler != null)
                            setStateHandler(StateCode.ReadEnd);
                    }
                    // An error anywhere in the listing yields false, even after messages were
                    // delivered.
                    if (mString.Length > 0 && mString.ToLower().IndexOf("error") != -1)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (islisten)
                {
                    ListenPortStart();
                }
            }
            return true;
        }
        #endregion
        #region 读取指定位置短信
        /// <summary>
        /// 读取指定位置短信
        /// </summary>
        public bool SetMessageByIndex(int pIndex, bool isauto)
        {
            try
            {
                bool isOpen = IsOpen();
                // An index of zero or less, or a port that cannot open, returns true without
                // sending any command.
                if (isOpen && pIndex > 0)
                {
                    // Goes through ExeATCommand, so the listener is paused and restored and nested
                    // notifications are handled too.
                    string sMgs = ExeATCommand(String.Format("AT+CMGR={0}\r", pIndex));
                    if (sMgs.Length > 0 && sMgs.IndexOf("+CMGR:") != -1)
                    {
                        // Takes the +CMGR: header line, its line breaks and the word characters
                        // after them, which form the hex PDU.
                        Match m = Regex.Match(sMgs, @"\+CMGR: .+,\d*,.*(\r\n)+\w+");
                        string[] strArray = m.Value.Split(new string[] { "\r", "\n" }, StringSplitOptions.None);
                        string sTemp = strArray[0];
                        string[] sMsgID = sTemp.Split(',');
                        // The second comma field without quotes is the number; when it is empty
                        // the PDU decoder supplies sender and time instead.
                        string strph = sMsgID[1].Trim('\\', '"');
                        string strph1 = "";
                        if (strph != "")
                        {
                            // A leading 12520 is removed from the number.
                            if (strph.StartsWith("12520"))
                            {
                                strph = strph.Remove(0, "12520".Length);
                            }
                            // Fourth and fifth fields are joined into the time string passed to
                            // the decoder overload that takes a time.
                            strph1 = (sMsgID[3] + " " + sMsgID[4]).Trim('\\', '"');
                        }
                        // The last line of the match is the PDU.
                        setReceiveMessage(strArray[strArray.Length - 1], pIndex + "", isauto, strph, strph1);
                    }
                    // Returns false only on an error reply or an exception; a reply lacking +CMGR:
                    // still returns true.
                    if (sMgs.Length > 0 && sMgs.ToLower().IndexOf("error") != -1)
                    {
                        return false;
                    }
                }

            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 短消息代码部分
        /// <summary>
        /// 处理读取到的短消息内容
        /// </summary>
        /// <param name="strcontent"></param>
        /// <param name="pIndex"></param>
        /// <param name="isauto"></param>
        private void setReceiveMessage(string strcontent, string pIndex, bool isauto, string strph, string strt)
        {
            string SendPhoneNumber = strph;
           
            string SendContent = "";// 读取短消息内容
            DateTime SendTime = new DateTime();// 短消息发生时间
            PDUCoding.GSMCode CodingScheme = PDUCoding.GSMCode.Bit7;// 短讯编码方式
            string sIndex = "";// 短讯超长多条的Index标记
            string addSMS = "";// 超长短信额外增加的部分
            bool isRight = false;// 是否获取成功
            // Without a number from the caller the full decoder extracts sender, time and coding;
            // otherwise the overload given the time string fills content, time and the multi-part
            // header.
            if (strph == "")
                isRight = sms.DecodingMsg(strcontent, ref SendPhoneNumber, ref SendContent, ref SendTime, ref CodingScheme, ref sIndex, ref addSMS);
            else
                isRight = sms.DecodingMsg(strcontent, strt, ref SendContent, ref SendTime, ref addSMS);
            if (isRight)
            {
                // Defaults to this message's own index, so a plain message deletes just its slot
                // after delivery.
                string[] tempIndex = { pIndex };         // 存储短信长度，接收完毕删除暂存指定位置的短信Index
                int bLength;   // 短信总数
                int sendOrde;   // 第几条
                // An addSMS of at least 12 characters splits into an 8-character group ID and 4
                // digits, two for the part count and two for this part's number; e.g. an ID
                // followed by 0302 means part 2 of 3.
                string strID = addSMS.Length >= 12 ? addSMS.Substring(0, 8) : "";   // 增加ID
                string strIndex = addSMS.Length >= 12 ? addSMS.Substring(8, 4) : "";   // 短信总数，第几条
                // Parts with an unusable header, a number outside 1 to the count, or a number past
                // an existing group's array length are delivered alone as ordinary messages.
                if (addSMS != "" && strIndex.Length == 4
                    && Int32.TryParse(strIndex.Substring(0, 2), out bLength)
                    && Int32.TryParse(strIndex.Substring(2, 2), out sendOrde)
                    && sendOrde >= 1 && sendOrde <= bLength
                    && (!hsbefore.ContainsKey(strID) || sendOrde <= ((object[])hsbefore[strID]).Length))
                {
                    Receiveinfo rinfo = new Receiveinfo();
                    rinfo.PIndex = pIndex;
                    rinfo.PhoneNumber = SendPhoneNumber.Trim();
                    rinfo.Content = SendContent.Trim();
                    rinfo.Rtime = SendTime.ToString().Trim();
                    rinfo.Strcontent = strcontent;
                    if (hsbefore.ContainsKey(strID))
                    {
                        object[] strarr = hsbefore[strID] as object[];// 读取暂存数据
                        // Storing by position means a repeated part overwrites the earlier copy.
                        strarr[sendOrde - 1] = rinfo;
                        hsbefore[strID] = strarr;

                        SendContent = "";
                        strcontent = "";
                        tempIndex = new string[strarr.Length];
                        // Any empty slot ends here and keeps the group buffered; otherwise parts
                        // are joined in order, raw PDUs separated by CR LF, and every slot index
                        // is collected for deletion.
                        for (int i = 0; i < strarr.Length; i++)
                        {
                            if (strarr[i] == null)
                                return;
                            SendContent += ((Receiveinfo)strarr[i]).Content;
                            strcontent += "\r\n";
                            strcontent += ((Receiveinfo)strarr[i]).Strcontent;

                            tempIndex[i] = ((Receiveinfo)strarr[i]).PIndex;
                        }
                        hsbefore.Remove(strID);
                    }
                    else
                    {
                        object[] strarr = new object[bLength];
                        strarr[sendOrde - 1] = rinfo;
                        // A new ID gets an array sized by this part's count; a count of 1 is
                        // delivered at once and its entry removed.
                        hsbefore.Add(strID, strarr);

                        if (bLength > 1)  // 多条短讯，先暂存
                            return;
                        hsbefore.Remove(strID);
                    }
                }
                // Reached for plain messages and completed groups; the time is passed in
                // DateTime's default string form.
                setReceiveMessageEvent(strcontent, SendPhoneNumber.Trim(), SendTime.ToString().Trim(), SendContent, isauto, tempIndex);
            }
        }
        #endregion
        #region 触发短讯读取事件
        private void setReceiveMessageEvent(string strcontent, string SendPhoneNumber, string SendTime, string SendContent, bool isauto, string[] arrpIndex)
        {
            // Subscribers get sender, time and trimmed text before any slot is deleted, so storage
            // is cleared only after the handler returns.
            receiveMessageHandler(SendPhoneNumber, SendTime, SendContent.Trim(), isauto);

            // 将当前短信删除
            for (int k = 0; k < arrpIndex.Length; k++)
            {
                //'删除指定位置短息
                if (arrpIndex[k] != null)
                {
                    // Null entries, left by gaps in a flushed group, are skipped; every other
                    // index is deleted with its own AT+CMGD.
                    ExeATCommand("AT+CMGD=" + arrpIndex[k] + "\r");
                }
            }
            if (setStateHandler != null)
                setStateHandler(StateCode.SendReading);  // 修改为可读状态
        }
        #endregion
    }
    #endregion
    #region 接收短信实体类
    /// <summary>
    /// One buffered part of a multi-part message: storage index, sender, decoded text, time string
    /// and raw PDU, held in hsbefore until its group is delivered.
    /// </summary>
    public class Receiveinfo
    {
        private string pIndex;
        private string phoneNumber;
        private string content;
        private string rtime;
        private string strcontent;
        public Receiveinfo()
        {

        }
        public string PIndex
        {
            get { return pIndex; }
            set { pIndex = value; }
        }

        public string PhoneNumber
        {
            get { return phoneNumber; }
            set { phoneNumber = value; }
        }
        public string Content
        {
            get { return content; }
            set { content = value; }
        }
        public string Rtime
        {
            get { return rtime; }
            set { rtime = value; }
        }
        public string Strcontent
        {
            get { return strcontent; }
            set { strcontent = value; }
        }
    }
    #endregion
}

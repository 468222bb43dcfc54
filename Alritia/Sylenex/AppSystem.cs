/*
 * AppSystem is a static hub with three jobs. It makes backups of the data files on exit. It reads
 * and changes the web service endpoints, and sends activation and bug-report data to those
 * services. It also keeps an in-memory XML tree layer whose per-DOM state lives in the static
 * hashtables, each keyed by DOM name. GetRootDomID must run for a DOM name before SelectDom and
 * the node insert, append or remove methods use it, because they read that DOM's tag names, its
 * temp document and its last removed node from those tables. systemExit ties saving, backups and
 * process shutdown together, and its order of steps depends on the value passed to it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections;
using Alritia.Sylenex.Windows;
namespace Alritia.Sylenex
{
	/// <summary>
	/// AppSystem 的摘要说明。
	/// </summary>
    public static class AppSystem
	{
		//激活有关的属性

        /// <summary>
        /// 激活的web服务对象mySoftService
        /// </summary>
        public static ActivateService mySoftService = new ActivateService();
        /// <summary>
        /// The backup service client is used by setWebServer to probe the backup endpoint and by
        /// ReportBug to send reports.
        /// </summary>
        public static BackupServiceClient myBackupService = new BackupServiceClient();
        //xml内存操作的相关属性
        //创建树的临时dom类，树会复制临时dom类作为模板
        public static Hashtable temp = new Hashtable();
        //记录要删除的节点，用户XmlDomDB会作为不显示节点显示，另外的dom类会作为节点删除
        public static Hashtable DelNode = new Hashtable();
        //记录每个dom类树第一个标签名
        public static Hashtable FirstTagName = new Hashtable();
        //记录每个dom类树包含节点的标签名
        public static Hashtable FileTagName = new Hashtable();
        //记录每个dom类树最后一个层的标签名
        public static Hashtable LastTagName = new Hashtable();
        //树节点的ID表示的标签名
        public static Hashtable IDLabel = new Hashtable();
        //树节点的Name属性表示的标签名
        public static Hashtable NameLabel = new Hashtable();
        /// <summary>
        /// This flag gates both backups in systemExit: the zipped snapshot in path "3" and the
        /// User.db copy in paths "2" and "3".
        /// </summary>
        public static bool backupOnExit = true;

		/// <summary>
		/// 退出时备份
		/// </summary>
        public static void BackupOnExit()
        {
                // There is no try/catch here, so a missing User.db or a failed copy throws to the
                // caller. Each day gets one folder, and the overwrite flag on the copy means
                // several exits on the same day keep only the last User.db.
                string path = Application.StartupPath+"\\History";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                DateTime d = DateTime.Now;
                string path2 = path + "\\" + d.ToString("yyyy-MM-dd");
                if (!Directory.Exists(path2))
                    Directory.CreateDirectory(path2);
                File.Copy(Application.StartupPath + "\\Data\\User.db", path2 + "\\User.db", true);
            return;

        }
        public static void BackUpHistory()
        {
            // The timestamp has 18 digits, down to ten-thousandths of a second. It names both the
            // staging folder and the zip file, so two backups in the same moment would share a
            // folder.
            string Date = DateTime.Now.ToString("yyyyMMddHHmmssffff"), p = Application.StartupPath + "\\History\\";
            // The empty catch abandons the backup silently on any error. A failure after the
            // staging folder is made leaves that folder in place, because the delete step is never
            // reached.
            try
            {
                Directory.CreateDirectory(p + Date);
                // Every file in this list must exist under DomDataBase.file2. If one is missing,
                // File.Copy throws and the catch ends the whole backup.
                string[] fs = new string[] {  "Attendance.xml","Class.xml","crowd.xml","SylenexData.db"
,"FatRecord.xml","MedicalHis.xml","Pantryplan.xml","NumberOfMeal.xml"
,"PhysicalHis.xml","Scheme.xml","Updefault.xml","UpdefaultAfter.xml"
                };
                foreach (string file in fs)
                    File.Copy(DomDataBase.file2 + "\\" + file, p + Date + "\\" + file, true);
                // sbdata.db is optional: it is copied only when present, so its absence never
                // stops the backup.
                string sbdatapath = AppFramework.AppPath + "\\Data\\sbdata.db";
                if (File.Exists(sbdatapath))
                    File.Copy(sbdatapath, p + Date + "\\sbdata.db", true);
                // The archive goes into the same yyyy-MM-dd day folder under History that
                // BackupOnExit uses, since both build the path from Application.StartupPath.
                string savepath = p + System.DateTime.Now.ToString("yyyy-MM-dd") + @"\" + Date + ".db";
                if (!Directory.Exists(Path.GetDirectoryName(savepath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(savepath));
                // Zipping must finish before the staging folder is deleted recursively; only the
                // .db archive is left behind.
                Zip.ZipFile(p + Date, savepath);
                Directory.Delete(p + Date, true);
            }
            catch (Exception)
            {
            }
        }
        //设置信息的的相关方法（包括设置更新服务器、静默升级、设置备份服务器）
        public static string getWebServer()
        {
            Alritia.Sylenex.Properties.Settings mysettin = new Alritia.Sylenex.Properties.Settings();
            string savestr, strWeb, stract;
            string str1;
            savestr = mysettin.Food_BackupService_BackupService.Replace("http://", "");
            strWeb = savestr.Split('/')[0];
            savestr = mysettin.Food_ActivateService_ActivateService.Replace("http://", "");
            stract = savestr.Split('/')[0];
            // This empty value is overwritten a few lines below by the report host.
            str1 = "";

            savestr = mysettin.Sylenex_ReportService_ReportService.Replace("http://", "");
            str1 = savestr.Split('/')[0];

            string strstr = strWeb + Sp.s1 + stract + Sp.s1 + str1; ;
            return strstr;

        }

        //实时激活
        public static string setWebServer(string str)
        {
            string[] strsplit;
            string resultstr;
            try
            {
                // Field 0 picks the service: "1" is backup, "2" is activation, and any other value
                // falls into the report branch or the final else. Field 1 is the new host. For
                // "3", fields 2 and 3 plus ProductNo form the check string. The method returns "1"
                // when the host answers and is saved, "2" for no answer, an unknown selector or
                // short input, "3" when probing threw, and "4" when the report server is chosen
                // while unregistered.
                strsplit = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);

                Alritia.Sylenex.Properties.Settings mysettin = new Alritia.Sylenex.Properties.Settings();
                // weburl is the host part of the configured URL, and it is the text that gets
                // replaced below. UpdateStr keeps the live URL of the chosen client so the inner
                // catch can put it back.
                string weburl = strsplit[0] == "1" ? mysettin.Food_BackupService_BackupService.Replace("http://", "").Split('/')[0] : (strsplit[0] == "2" ? mysettin.Food_ActivateService_ActivateService.Replace("http://", "").Split('/')[0] : mysettin.Sylenex_ReportService_ReportService.Replace("http://", "").Split('/')[0]), UpdateServer = "", UpdateStr = strsplit[0] == "1" ? myBackupService.Url : (strsplit[0] == "2" ? mySoftService.Url : AppFramework.myReportService.Url), CheckStr;
                XmlDocument cof = XmlConfig.LoadApp();
                try
                {
                    if (strsplit[0] == "1")
                    {
                        UpdateServer = mysettin.Food_BackupService_BackupService.Replace(weburl, strsplit[1]);
                        // The URL is set before the probe so that isBackConnect tests the new
                        // host. Only an exception restores the old URL; a false result leaves the
                        // probed URL on the client.
                        myBackupService.Url = UpdateServer;
                        if (myBackupService.isBackConnect())
                        {
                            // The new URL is written to the app config through XmlConfig, not to
                            // Settings. getWebServer keeps reporting the Settings host.
                            XmlConfig.SetValue(cof, "Food_BackupService_BackupService", UpdateServer);
                            XmlConfig.SaveApp(cof);
                            myBackupService.Url = UpdateServer;
                            resultstr = "1";
                        }
                        else
                            resultstr = "2";
                    }
                    else if (strsplit[0] == "2")
                    {
                        UpdateServer = mysettin.Food_ActivateService_ActivateService.Replace(weburl, strsplit[1]);
                        mySoftService.Url = UpdateServer;
                        if (mySoftService.isAcConnect())
                        {
                            XmlConfig.SetValue(cof, "Food_ActivateService_ActivateService", UpdateServer);
                            XmlConfig.SaveApp(cof);
                            mySoftService.Url = UpdateServer;
                            resultstr = "1";
                        }
                        else
                            resultstr = "2";
                    }
                    else if (strsplit[0] == "3")
                    {
                        // The report server can be changed only after registration; otherwise the
                        // method returns "4" without probing.
                        if (!RegistrationInfo.isReg)
                        {
                            resultstr = "4";
                        }
                        else
                        {
                            UpdateServer = mysettin.Sylenex_ReportService_ReportService.Replace(weburl, strsplit[1]);
                            // The report probe also carries the caller's fields 2 and 3 and the
                            // product number, joined with Sp.s1.
                            CheckStr = strsplit[2] + Sp.s1 + strsplit[3] + Sp.s1 + RegistrationInfo.ProductNo;
                            AppFramework.myReportService.Url = UpdateServer;
                            if (AppFramework.myReportService.isReportConnect(CheckStr))
                            {
                                XmlConfig.SetValue(cof, "Sylenex_ReportService_ReportService", UpdateServer);
                                XmlConfig.SaveApp(cof);
                                AppFramework.myReportService.Url = UpdateServer;
                                resultstr = "1";
                            }
                            else
                                resultstr = "2";

                        }
                    }
                    else
                        resultstr = "2";
                }
                catch (Exception)
                {
                    //还原
                    if (strsplit[0] == "1")
                        myBackupService.Url = UpdateStr;
                    else if (strsplit[0] == "2")
                        mySoftService.Url = UpdateStr;
                    else
                        AppFramework.myReportService.Url = UpdateStr;

                    // Reaching this catch means the probe or the config save threw after the URL
                    // was changed, which is why the URL was restored above.
                    resultstr = "3";
                }
            }
            catch
            {
                // The outer catch handles failures before or outside probing. For example, input
                // with no Sp.s1 leaves strsplit[1] missing, and the method returns "2".
                resultstr = "2";
            }
            return resultstr;
        }

        /// <summary>
        /// This works like setWebServer but only for the upgrade service. The host in the
        /// configured upgrade URL is replaced by str and probed, and the result is "1" when the
        /// host answers and is saved, or "0" otherwise.
        /// </summary>
        public static string testUpgradeWeb(string str)
        {
            string savestr, strWeb, resultstr;
            Alritia.Sylenex.Properties.Settings mysettin = new Alritia.Sylenex.Properties.Settings();
            savestr = mysettin.Food_UpgradeService_UpgradeService.Replace("http://", "");
            strWeb = savestr.Split('/')[0];
            XmlDocument cof = XmlConfig.LoadApp();
            string str1 = mysettin.Food_UpgradeService_UpgradeService.Replace(strWeb, str);
            string url2 = AppFramework.myUpgradeService.Url;
            try
            {
                AppFramework.myUpgradeService.Url = str1;
                if (AppFramework.myUpgradeService.isUpgradeConnect())
                {
                    XmlConfig.SetValue(cof, "Food_UpgradeService_UpgradeService", str1);
                    XmlConfig.SaveApp(cof);
                    AppFramework.myUpgradeService.Url = str1;
                    resultstr = "1";
                }
                else
                    resultstr = "0";
            }
            catch
            {
                // Only the exception path puts the previous upgrade URL back; a false probe leaves
                // str1 on the client.
                AppFramework.myUpgradeService.Url = url2;
                resultstr = "0";
            }
            return resultstr;
        }
        /// <summary>
        /// The children of Configs/Upgrade in the "config" DOM are replaced by one Url element per
        /// Sp.s1-separated entry, and then the DOM is saved. An empty input still yields one empty
        /// Url element, because splitting "" returns a single empty string.
        /// </summary>
        public static string setUpgradeServer(string str)
        {
            XmlNode up;
            string[] s;
            string r;
            int i;
            //修改xml
            try
            {
                // When "config" is not yet registered, GetRootDomID loads it with the default tag
                // names.
                if (DomDataBase.instance().domDB["config"]==null)
                    GetRootDomID("config", null, null, null, null, null);
                up = ((XmlNode)DomDataBase.instance().domDB["config"]).SelectSingleNode("//Configs/Upgrade");
                // XmlNode.RemoveAll drops both the child nodes and the attributes of the Upgrade
                // element before the new Url children are added.
                up.RemoveAll();
                s = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
                for (i = 0; i < s.Length; i++)
                {
                    xml.CreateNode(up, "Url", s[i]);
                }
                DomDataBase.instance().Save("config");
                r = "1";
            }
            catch
            {
                r = "2";
            }
            return r;
        }
        //发送错误报告到服务器
        //返回0表示错误，返回1表示成功
        #region  发送错误报告
        public static string ReportBug(string str)
        {
            try
            {
                // The product number is put in front of the report so the backup service receives
                // it as the first Sp.s1 field.
                str = RegistrationInfo.ProductNo+Sp.s1+str;
                myBackupService.ReportBug(str);
                return "1";
            }
            catch
            {
                return "0";
            }
        }
        #endregion
        #region 激活有关的方法
        /// <summary>
        /// Field 0 chooses the mode. "0" checks a serial, machine code and registration code
        /// locally, with no network call. Any other value activates online through mySoftService
        /// and maps the service reply to the return codes commented below.
        /// </summary>
        public static string setActivateInfo(string str)
        {
            string[] strArray;
            string strtype, mno;
            string sno;
            string sn;
            string ver;
            string schoolinfo;
            string strCheckPno;
            strArray = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string strdata;
            strtype = strArray[0];
            if (strtype == "0")//验证序列号
            {
                sn = strArray[1];//识别码
                mno = strArray[2];//机器码
                strdata = strArray[3];//注册码
                // Once a product number is held, the supplied machine code must equal the one
                // computed locally, or the method returns "-4".
                if (RegistrationData.ProductNo != "")
                {
                    if (RegistrationInfo.checkMachineNo() != mno)
                        return "-4";
                }
                // checkPNoperiod returns "0" for a valid serial. "-1" is passed back as is, and
                // any other value becomes "-3".
                strCheckPno = RegistrationInfo.checkPNoperiod(sn);
                if (strCheckPno != "0")
                {
                    if (strCheckPno == "-1")
                        return "-1";//序列号时间已过激活（失败）
                    else
                        return "-3";//序列号无效（失败）
                }
                // The machine code and serial are concatenated and passed with the registration
                // code to ia. A true result stores the data through setReginfo and returns that
                // result; otherwise the method returns "-1".
                if (CodeGenerator.instance().ia(mno + sn, strdata))
                    return RegistrationInfo.setReginfo("", sn, mno, strdata);
                return "-1";

            }
            else//第三次联网激活
            {
                try
                {
                    // Only an exception from this probe counts as a connection error; its true or
                    // false return is ignored.
                    mySoftService.isAcConnect();
                }
                catch
                {
                    return "-2";//联接错误
                }
                sn = "";//激活状态
                ver = RegistrationInfo.FullVersion;//版本号
                schoolinfo = getSchool();
                // The machine code is derived from the serial in field 1, and the serial is then
                // stored in RegistrationData.ProductNo before the service call.
                mno = RegistrationInfo.getMachineNo(strArray[1]);//机器码
                RegistrationData.ProductNo = strArray[1];//从注册类中获取原序列号p1
                // The request joins serial, field 2, field 3, machine code, school list and full
                // version with Sp.s1. The out value sn is not read afterwards.
                sno = mySoftService.checkSNAndActivate(strArray[1] + Sp.s1 + strArray[2] + Sp.s1 + strArray[3] + Sp.s1 + mno + Sp.s1 + schoolinfo + Sp.s1 + ver, out sn);
                if (sno == "-1")
                    return "-1";//如果序列号错误（激活失败）
                if (sno == "0")
                    return "0";//如果激活暂时失败，请再激活！
                if (sno == "2")
                    return "2";//表示已经使用，请打电话联系
                if (sno == "4")
                    return "4";//表示该软件版本无法激活请发送快信给服务器端
                // A service reply of "-2" is passed back to the caller as "-3".
                if (sno == "-2")
                    //激活的授权过期-----------------------------------------------------------------------（也表示激活失败）
                    return "-3";
                // A reply of "1" followed by Sp.s1 and a code carries the registration code in its
                // second field. That code is checked with ia before setReginfo stores it, with
                // field 2 as the first argument.
                if (sno.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[0] == "1")
                {
                    if (CodeGenerator.instance().ia(mno + strArray[1], sno.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[1]))//验证注册码
                        return RegistrationInfo.setReginfo(strArray[2], strArray[1], mno, sno.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[1]);
                    else
                    {
                        return "0";
                    }
                }

                // A reply whose first field is "3" is passed back whole so the caller can read its
                // other fields; any other reply gives "0".
                if (sno.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[0] == "3")
                    return sno;
                return "0";
            }

        }
        //确认激活
        public static string confirmActivate(string str)
        {
            // The stored product number, the caller's string and the machine code are sent to the
            // service. "0", "-1" and "-2" are passed straight through. Any other reply is treated
            // as a registration code, checked with ia and stored through setReginfo.
            string sn, stractivate;
            sn = "";
            string mno = RegistrationInfo.getMachineNo(RegistrationInfo.ProductNo);
            stractivate = mySoftService.confirmActivate(RegistrationInfo.ProductNo + Sp.s1 + str + Sp.s1 + mno, out sn);
            if (stractivate == "0") return "0";
            if (stractivate == "-1") return "-1";
            if (stractivate == "-2") return "-2";
            if (CodeGenerator.instance().ia(mno + RegistrationInfo.ProductNo, stractivate))
                return RegistrationInfo.setReginfo("", RegistrationInfo.ProductNo, mno, stractivate);
            return "0";
        }
        public static string getPNoAndRNo()
        {
            // The result is the stored product number and its machine code, joined with Sp.s1.
            return RegistrationInfo.ProductNo + Sp.s1 + RegistrationInfo.getMachineNo(RegistrationInfo.ProductNo);
        }
        public static string getRNo(string str)
        {
            // Assigning ProductNo here is a side effect: later calls that read
            // RegistrationData.ProductNo see this value too.
            RegistrationData.ProductNo = str;
            return RegistrationInfo.checkMachineNo();
        }
        #endregion
        #region 涉及创建学校文件时候写入的方法，如果创建学生的文件出现问题，请将下面的方法还有他的上一个方法一起删除
        public static string getSchool()
        {

            // The "School" DOM is loaded on demand. The inner text of each child of the first Yous
            // element is joined with Sp.s1, and the trailing separator is cut off. For example,
            // children "A" and "B" give "A"+Sp.s1+"B". With no children, Substring gets a negative
            // length and throws ArgumentOutOfRangeException.
            if (DomDataBase.instance().domDB["School"] == null)
                GetRootDomID("School", null, null, null, null, null);
            XmlNode flNode = ((XmlNode)DomDataBase.instance().domDB["School"]).SelectSingleNode("//Yous");
            string schStr = "";
            for (int i = 0; i < flNode.ChildNodes.Count; i++)
            {
                schStr += flNode.ChildNodes[i].InnerText + Sp.s1;
            }
            //删除最后一个|号
            return schStr.Substring(0, schStr.Length - Sp.s1.Length);
        }
        #endregion
        public static void ClearPeopleXml()
        {
        }

        #region 树形菜单相关方法
        //加载树使用的相关方法，该类的静态属性里全局静态属性
        //加载整个xml模板的Dom
        //如果不想使用BaseData,这些方法就都还可以用，用来加载其他的xml文件
        //采用类和树的类型
        public static void ReloadXml(string DomName, int type)
        {
            // Type 0 reads from the zip1 folder under DomDataBase temp, and any other value reads
            // from zip2. GetRootDomID then resets this DOM's tag tables to the defaults along with
            // its temp document and removed node.
            string filename = type == 0 ? "zip1\\" + DomName + ".xml" : "zip2\\" + DomName + ".xml";
            DomDataBase.instance().LoadXml(DomName, DomDataBase.instance().temp + filename);
            //加载临时dom类和要删除的节点
            GetRootDomID(DomName, null, null, null, null, null);
        }
        //指定xml第一个标签，树第三层有的标签，最后一个标签
        //其中一个有问题就按照默认的加载
        public static void ReloadXml(string DomName, int type, string firstTagName, string fileTagName, string lastTagName,string idlabel,string namelabel)
        {
            // This overload is the same as the one above, except the caller's tag and label names
            // are recorded instead of the defaults.
            string filename = type == 0 ? "zip1\\" + DomName + ".xml" : "zip2\\" + DomName + ".xml";
            DomDataBase.instance().LoadXml(DomName, DomDataBase.instance().temp + filename);
            //加载临时dom类和要删除的节点
            GetRootDomID(DomName, firstTagName, fileTagName, lastTagName,idlabel,namelabel);
        }
        //增加相应的hashtable里元素
        //添加string
        public static void AddHashtable(Hashtable hs, string name, string value)
        {
            // The four overloads are upserts that differ only in key or value type. Unlike
            // Hashtable.Add, they never throw on a duplicate key. The int-key overload stores a
            // boxed int, which is a different key from the same number as a string.
            if (hs.ContainsKey(name))
            {
                hs.Remove(name);
                hs.Add(name, value);
            }
            else
                hs.Add(name, value);

        }
        //添加XmlNode
        public static void AddHashtable(Hashtable hs, string name, XmlNode value)
        {
            if (hs.ContainsKey(name))
            {
                hs.Remove(name);
                hs.Add(name, value);//修改，考虑到要修改或者评估属性，修改临时dom类
            }
            else
                hs.Add(name, value);

        }
        //添加XmlDocument
        public static void AddHashtable(Hashtable hs, string name, XmlDocument value)
        {
            if (hs.ContainsKey(name))
            {
                hs.Remove(name);
                hs.Add(name, value);//修改，考虑到要修改或者评估属性，修改临时dom类
            }
            else
                hs.Add(name, value);

        }
        //添加对象
        public static void AddHashtable(Hashtable hs, int name, XmlNode value)
        {
            if (hs.ContainsKey(name))
            {
                hs.Remove(name);
                hs.Add(name, value);
            }
            else
                hs.Add(name, value);


        }
        /// <summary>
        /// SetNamedItem replaces any attribute with the same name, so calling this again with the
        /// same name updates the attribute instead of adding a second one.
        /// </summary>
        public static void SetAttribute(XmlNode node, string attname, string attvalue)
        {
            XmlNode objattr = node.OwnerDocument.CreateAttribute(attname);
            objattr.Value = attvalue;
            node.Attributes.SetNamedItem(objattr);
            node.Attributes[attname].Value = attvalue;

        }
        //获得dom类节点的层级
        public static String[] getLevelString(int level, string DomName)
        {
            // Both paths start at "CF/FK", and level -1 returns them unchanged. The loop appends
            // the file tag level+1 times. Then str[1] drops the last two characters and adds the
            // last-level tag. For example, level 1 with the defaults gives "CF/FK/KI/KI" and
            // "CF/FK/KI/FO". Cutting two characters matches the two-letter default "KI".
            string[] str = new string[2];
            str[0] = str[1] = "CF/FK";
            if (level == -1)
                return str;
            for (int i = -1; i < level; i++)
            {
                str[0] += "/" + FileTagName[DomName];
            }
            str[1] = str[0].Substring(0, str[0].Length - 2);
            str[1] += LastTagName[DomName];
            return str;
        }
        //从xml中加载整个树形模板的dom
        public static void LoadXmlDom(string DomName)
        {
            // If the DOM is not loaded, the DomDB index is read from xmlPath once and cached under
            // "DomDB". A Dom entry with this name and place='system' selects zip1; no such entry
            // selects zip2. A DOM that is already loaded only goes through GetRootDomID again,
            // which clears its temp document and removed node.
            if (DomDataBase.instance().GetDom(DomName) == null)
            {
                int filetype = 1;
                if (DomDataBase.instance().domDB["DomDB"] == null)
                {
                    XmlDocument domDB = new XmlDocument();
                    domDB.Load(DomDataBase.xmlPath);
                    AddHashtable(DomDataBase.instance().domDB, "DomDB", domDB);
                }
                XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["DomDB"]).SelectSingleNode("//Dom[@name='" + DomName + "' and @place='system']");
                if (node != null)
                    filetype = 0;
                ReloadXml(DomName, filetype);
            }
            else
            {
                GetRootDomID(DomName, null, null, null, null, null);
            }
        }
        /// <summary>
        /// This overload is the same as the one above, but it passes the caller's tag and label
        /// names through to ReloadXml or GetRootDomID.
        /// </summary>
        public static void LoadXmlDom(string DomName, string firstTagName, string fileTagName, string lastTagName, string idlabel, string namelabel)
        {
            if (DomDataBase.instance().GetDom(DomName) == null)
            {
                int filetype = 1;
                if (DomDataBase.instance().domDB["DomDB"] == null)
                {
                    XmlDocument domDB = new XmlDocument();
                    domDB.Load(DomDataBase.xmlPath);
                    AddHashtable(DomDataBase.instance().domDB, "DomDB", domDB);
                }
                XmlNode node = ((XmlDocument)DomDataBase.instance().domDB["DomDB"]).SelectSingleNode("//Dom[@name='" + DomName + "' and @place='system']");
                if (node != null)
                    filetype = 0;
                ReloadXml(DomName, filetype, firstTagName, fileTagName, lastTagName, idlabel, namelabel);
            }
            else
            {
                GetRootDomID(DomName, firstTagName, fileTagName, lastTagName, idlabel, namelabel);
            }
        }
        //--从dom类中选择某个节点，有p其实就是dom类
        //用于nxpath
        public static XmlNode SelectDom(string DomName, string ID, string level)
        {
            // The ID "temp" returns the root FK element of the temp document. Any other ID is
            // searched in the loaded DOM, then among the temp document's FK children, and finally
            // falls back to the last node removed by RemoveNode, which may be null.
            if (ID == "temp")
                return ((XmlDocument)AppSystem.temp[DomName]).DocumentElement;
            else
            {
                string[] l = new String[2];
                string xpath = "";
                XmlNode node;
                if (level != "")
                {
                    // level must be numeric text, or Convert.ToInt32 throws FormatException. With
                    // level "0" and the default tags, the query is "//CF/FK/KI[@ID
                    // ='x']|/CF/FK/FO[@ID ='x']".
                    l = getLevelString(Convert.ToInt32(level), DomName);
                    xpath = "//" + l[0] + "[@ID ='" + ID + "']|/" + l[1] + "[@ID ='" + ID + "']";
                }
                else
                {
                    // An empty level searches at any depth below CF/FK for either the file tag or
                    // the last-level tag with this ID.
                    xpath = "//" + getLevelString(-1, DomName)[0] + "//" + FileTagName[DomName] + "[@ID ='" + ID + "']|/" + getLevelString(-1, DomName)[1] + "//" + LastTagName[DomName] + "[@ID ='" + ID + "']";
                }
                if ((node = ((XmlNode)DomDataBase.instance().domDB[DomName]).SelectSingleNode(xpath)) == null)
                {
                    XmlDocument dom = (XmlDocument)temp[DomName];
                    if ((node = dom.SelectSingleNode("//FK/" + FileTagName[DomName] + "[@ID ='" + ID + "']|//FK/" + LastTagName[DomName] + "[@ID ='" + ID + "']")) == null)
                        node = (XmlNode)AppSystem.DelNode[DomName];
                }
                return node;
            }
        }
        public static string[] GetDomAttribute(string DomName, string ID, string level)
        {
            XmlNode node = SelectDom(DomName, ID, level);
            string[] str = GetDomAttrByNode(DomName, node);
            return str;
        }
        public static string GetRootDomAttribute(String DomName, string ID, string level)
        {
            XmlNode node = SelectDom(DomName, ID, level);
            string[] str = GetDomAttrByNode(DomName, node);
            // The four values from GetDomAttrByNode are joined with Sp.s5.
            return Function.Join(str, Sp.s5);
        }
        //获得一个DOM
        public static String[] GetDomAttrByNode(String DomName, XmlNode seldom)
        {

            // The node's name is read from the attribute literally called NA, not from the per-DOM
            // NameLabel. A null node or one without NA throws. Elements 2 and 3 tell whether the
            // node has no previous sibling and no next sibling.
            string[] str = new String[4];
            str[0] = seldom.Attributes["NA"].Value;
            str[1] = seldom.Name;
            str[2] = seldom.PreviousSibling == null ? "true" : "fales";
            str[3] = seldom.NextSibling == null ? "true" : "false";
            return str;
        }
        //加载树的时候获得root根节点的ID
        public static string GetRootDomID(string DomName, string firstTagName, string fileTagName, string lastTagName, string idlabel, string namelabel)
        {
            //对名称赋初始值
            firstTagName = firstTagName == null ? "FK" : firstTagName;
            // The defaults FK, KI, FO, ID and NA are filled in for any null argument. They are
            // recorded for this DOM before loading, because SelectDom and getLevelString read
            // these tables.
            fileTagName = fileTagName == null ? "KI" : fileTagName;
            lastTagName = lastTagName == null ? "FO" : lastTagName;
            idlabel = idlabel == null ? "ID" : idlabel;
            namelabel = namelabel == null ? "NA" : namelabel;
            AppSystem.AddHashtable(AppSystem.FirstTagName, DomName, firstTagName);
            AppSystem.AddHashtable(AppSystem.FileTagName, DomName, fileTagName);
            AppSystem.AddHashtable(AppSystem.LastTagName, DomName, lastTagName);
            AppSystem.AddHashtable(AppSystem.IDLabel, DomName, idlabel);
            AppSystem.AddHashtable(AppSystem.NameLabel, DomName, namelabel);
            //如果没有加载就以以前的默认方式加载
            if (DomDataBase.instance().GetDom(DomName) == null)
                LoadXmlDom(DomName, firstTagName, fileTagName, lastTagName, idlabel, namelabel);
            XmlDocument domXml = DomDataBase.instance().GetDom(DomName);
            //如果将domXml保存为temp就出现temp一直是发生了修改的xml文档问题，这样创建新结点的时候每次都都出现生成的(id号一直是变化之前的前一次修改的)
            AppSystem.AddHashtable(DomDataBase.instance().domDB, DomName, domXml);
            // Each call replaces the temp document with a new one, so any nodes held in the
            // previous temp are dropped.
            AppSystem.AddHashtable(temp, DomName, new XmlDocument());
            #region 对一下两个属性以及初始化
            //保存临时xml树形dom类
            XmlNode n = ((XmlDocument)AppSystem.temp[DomName]).CreateElement("FK");
            // This ID lets SelectDom return the temp root when it is asked for ID "temp".
            AppSystem.SetAttribute(n, "ID", "temp");
            ((XmlDocument)AppSystem.temp[DomName]).AppendChild(n);
            //保存要删除的节点
            AppSystem.AddHashtable(AppSystem.DelNode, DomName, (XmlNode)null);
            #endregion
            //取出xml的第一个标签，一定不能没有标签存在
            XmlNode root = domXml.SelectSingleNode("//" + AppSystem.FirstTagName[DomName]);
            if (root == null || root.Attributes["ID"] == null) return "";
            return root.Attributes["ID"].Value;
        }
        public static void CloneRootDom(string DomName, string ID)
        {
        }
        //插入到指定节点之前插入到父节点）
        public static void InsertBeforeNode(String DomName, string childNodeId, string MoveId, string pNodeId, string childlevel, string movelevel, string plevel)
        {
            // ImportNode makes a deep copy in the parent's document, so the source node stays
            // where it was and the copy is inserted. A null insnode puts the copy at the end, and
            // an insnode that is not a child of the parent makes InsertBefore throw.
            XmlNode childnode = SelectDom(DomName, childNodeId, childlevel);
            XmlNode insnode = SelectDom(DomName, MoveId, movelevel);
            XmlNode parentnode = SelectDom(DomName, pNodeId, plevel);
            parentnode.InsertBefore(parentnode.OwnerDocument.ImportNode(childnode, true), insnode);
            saveClass(parentnode);
        }
        //插入到指定节点之后插入到父节点
        public static void InsertAfterNode(String DomName, string childNodeId, string MoveId, string pNodeId, string childlevel, string movelevel, string plevel)
        {
            XmlNode childnode = SelectDom(DomName, childNodeId, childlevel);
            XmlNode insnode = SelectDom(DomName, MoveId, movelevel);
            XmlNode parentnode = SelectDom(DomName, pNodeId, plevel);
            // A null insnode makes InsertAfter put the copy at the start of the parent's children.
            parentnode.InsertAfter(parentnode.OwnerDocument.ImportNode(childnode, true), insnode);
            saveClass(parentnode);
        }
        //复制子节点到父节点
        public static void AppendNode(String DomName, string childNodeId, string pNodeId, string childlevel, string plevel)
        {
            XmlNode childnode = SelectDom(DomName, childNodeId, childlevel);
            XmlNode parentnode = SelectDom(DomName, pNodeId, plevel);
            //首先存储新添加的节点
            parentnode.AppendChild(parentnode.OwnerDocument.ImportNode(childnode, true));
            // The Class save check looks at the target parent's document, as the insert methods
            // do.
            saveClass(parentnode);
        }
        //创建新节点
        public static XmlNode CreateNewNode(string DomName, string style, string id, string name)
        {
            // The element is created by the DOM's document but is not attached; the caller must
            // add it to the tree. A null id or name leaves out that attribute. The attribute names
            // come from IDLabel and NameLabel, or ID and NA when this DOM was never registered.
            XmlElement e = ((XmlDocument)DomDataBase.instance().domDB[DomName]).CreateElement(style);
            if (id != null)
            {
                string idLabel = (string)AppSystem.IDLabel[DomName] == null ? "ID" : (string)AppSystem.IDLabel[DomName];
                e.SetAttribute(idLabel, id);
            }
            if (name != null)
            {
                string nameLabel = (string)AppSystem.NameLabel[DomName] == null ? "NA" : (string)AppSystem.NameLabel[DomName];
                e.SetAttribute(nameLabel, name);//基本信息肯定需要名字，以这个为标准来
            }
            return e;
        }
        public static void saveClass(XmlNode childNode)
        {
            // The whole owner document is searched, and only the "Class" DOM is saved, whichever
            // DOM the node belongs to.
            if (childNode.OwnerDocument.SelectSingleNode("//FK[@ID='Ubbanji']") != null)
            {
                DomDataBase.instance().Save("Class");
            }
        }
        //删除一个指定ID的节点
        public static void RemoveNode(string DomName, string ID, string level)
        {
            XmlNode remveNode = SelectDom(DomName, ID, level);
            // The node is detached but keeps its OwnerDocument, so the saveClass check below still
            // works.
            remveNode.ParentNode.RemoveChild(remveNode);
            // Only the most recent removed node per DOM is kept. SelectDom returns it when an ID
            // is found neither in the DOM nor in temp.
            AddHashtable(DelNode, DomName, remveNode);
            saveClass(remveNode);
        }
        #endregion
        #region 其他方法的调用
        public static string runApp(string curFile)
        {
            // Forward slashes in the path become backslashes before the process starts. The method
            // returns "1" after starting the program, or "0" when isRunApp declines. The main
            // window's showMe runs only for the sylenex product while its window is visible.
            if (WindowProcess.isRunApp(curFile))
            {
                string s = (AppFramework.AppPath + "\\" + curFile).Replace("/", "\\");
                System.Diagnostics.Process.Start(s);
                if (Application.ProductName.ToLower() == "sylenex" && AppFramework.instance().Visible)
                    AppFramework.instance().showMe();
                return "1";

            }
            else
                return "0";
        }
        #endregion
        /// <summary>
        /// 获取Webservice服务相关信息
        /// </summary>
        public static string reportPath = "";

        /// <summary>
        /// 系统退出方法
        /// </summary>
        /// <param name="issave">
        /// False表示不保存直接退出,True表示保存之后退出
        /// </param>
        public static void systemExit(string issave)
        {
            #region 饭统退出
            // For this app name, the program exits at once with no save, backup or wait, whatever
            // issave holds.
            if (AppFramework.AppName == "ekangfy")
            {
                Application.Exit();
                return;
            }
            #endregion
            #region 营养退出
            // "1" saves everything to zip first, and "0" skips that save. In both cases the list
            // of other sylenex instances decides between the plain shutdown and the relaunch.
            if (issave == "0" || issave == "1")
            {
                Hashtable hs = WindowProcess.elseExistedSylenex();
                if (issave == "1")
                {
                    DomDataBase.instance().SaveAllToZip(0);
                }
                // When another instance exists, sylenex.exe is started and NotSave is skipped.
                if (hs.Count < 1)
                {                   
                        DomDataBase.instance().NotSave();
                        AppFramework.instance().contextMenu.Close();
                        Application.Exit();
                }
                else
                {
                    string s = (AppFramework.AppPath + "\\sylenex.exe").Replace("/", "\\");
                    System.Diagnostics.Process.Start(s);
                    Application.Exit();
                }
            }
            else if (issave == "2" || issave == "3")
            {
                // "2" discards changes. "3" clears people data, takes the zipped snapshot when
                // backupOnExit is set, and then saves all. Any issave value other than "0" to "3"
                // does nothing.
                if (issave == "2")
                {
                    DomDataBase.instance().NotSave();
                }
                else
                {
                    ClearPeopleXml();
                    if (backupOnExit)
                        BackUpHistory();
                    DomDataBase.instance().SaveAllAndExit();
                }
                // After the one-second pause, BackupOnExit copies User.db only when backupOnExit
                // is set.
                Thread.Sleep(1000);
                if (backupOnExit)
                    BackupOnExit();
                
                AppFramework.instance().contextMenu.Close();
                DateTime d = DateTime.Now;
                // This loop checks once a second for DomDataBase.xmlPath to disappear, and stops
                // once DateTickDiff from the start exceeds 120000.
                while (File.Exists(DomDataBase.xmlPath))
                {
                    if (Function.DateTickDiff(d, DateTime.Now) > 120000)
                        break;
                    else
                        Thread.Sleep(1000);
                }
                // The remaining sylenex processes are killed only after the wait loop has ended,
                // and then the application exits.
                WindowProcess.killSylenexProcess();
                Application.Exit();
                                       
            }
            #endregion
        }
	}
}

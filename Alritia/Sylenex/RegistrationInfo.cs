/*
 * Exposes registration state held in RegistrationData and passes registration work to it, loading
 * the needed XML documents into DomDataBase's domDB on demand. Most methods follow one pattern: if
 * the named document ("Reg", "Our", "config") is missing from domDB, AppSystem.GetRootDomID loads
 * it, then the XmlDocument goes to a RegistrationData call, and writes are persisted with SaveOne.
 * FullVersion calls getReg when BuildNumber is empty, so version-dependent calls such as
 * getMachineNo and checkMachineNo can trigger that loading. getstrOurs and getstrConfig build
 * bracketed lists of single-quoted strings, and getstrOurs also fills strSoftName and strMyServer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Alritia.Sylenex;
using Alritia.Sylenex.Windows;

namespace Alritia.Sylenex
{
    /// <summary>
    /// The read-only properties hold no state of their own; each reads a RegistrationData member
    /// when accessed.
    /// </summary>
    public static class RegistrationInfo
    {
        /** MAC地址 */
        public static string Mac { get { return RegistrationData.Mac; } }
        public static string MachineCode { get { return RegistrationData.strMco; } }
        /** 是否注册 */
        public static bool isReg { get { return RegistrationData.isReg; } }
        /** 是否过期 */
        public static bool isOverdue { get { return RegistrationData.isOverdue; } }
        /** 是注册的机器码 */
        public static string regMachineNo { get { return RegistrationData.regMachineNo; } }
        /** 是注册的机器序列号 */
        public static string ProductNo { get { return RegistrationData.ProductNo; } }
        /** 是注册的机器序列码和期限 */
        public static string strReg { get { return RegistrationData.strReg; } }
        /** 是注册版本 */
        public static string BuildNumber { get { return RegistrationData.VNo; } }
        /** 返回版本号 */
        public static string FullVersion
        {
            get
            {
                // An empty BuildNumber makes getReg run before the version string is built on the
                // next line.
                if (BuildNumber == "") getReg();
                return Application.ProductVersion.Split('.')[0] + "." + Application.ProductVersion.Split('.')[1] + "." + BuildNumber + "." + Application.ProductVersion.Split('.')[3];
            }
        }
        /** 检测机器是否注册过  PNo机器序列号  RNo验证序列码 ANo期限 */
        public static Boolean checkMachine(String PNo, String RNo, String ANo)
        {
            string machineNo = getMachineNo(PNo);
            // An empty machine number, which getMachineNo returns for an empty PNo, counts as a
            // match.
            if (machineNo == "" || machineNo == RNo) return true;
            return false;
        }

        /** 获取机器码(根据序列号判断) */
        public static String getMachineNo(string PNo)
        {
            if (PNo == "") return "";
            // The stored regMachineNo is reused only when PNo equals the registered ProductNo; any
            // other serial number is computed from PNo and FullVersion.
            if (regMachineNo != null && regMachineNo != "" && PNo == ProductNo) return regMachineNo;
            return RegistrationData.gm(PNo, FullVersion);
        }
        /** 获取机器码 */
        public static String checkMachineNo()
        {
            // With no registered ProductNo, returns "" without computing anything.
            if (ProductNo == "") return "";
            return RegistrationData.cm(FullVersion);
        }
        /** 检测机器是否可用 (字符验证) */
        public static String checkPNoperiod(String pNo)
        {
            return CodeGenerator.instance().cs(pNo, false);
        }
        /** 获取注册机器码（序列号） */
        public static String getReg()
        {
            // Once strReg is set it is returned directly, so the loading below runs only while it
            // is null or empty.
            if (strReg != null && strReg != "") return strReg;
            // Hands setSave to RegistrationData as a setSaveOnehandle delegate before gr is
            // called.
            RegistrationData.b(new RegistrationData.setSaveOnehandle(setSave));
            if (DomDataBase.instance().domDB["Reg"] == null) AppSystem.GetRootDomID("Reg", null, null, null, null, null);
            string PNo = windowReg.readAndSetSn();
            string pno = RegistrationData.gr((XmlDocument)DomDataBase.instance().domDB["Reg"], PNo, WindowProcess.isExistApp);
            // Runs after gr, so its isReg check sees the state as it stands after that call.
            initsetSchool();//用来自动登录学校设置界面
            return pno;
        }
        /** 用来自动登录学校设置界面 */
        private static void initsetSchool()
        {
            // Only when unregistered and the School City node is blank does it copy city and name
            // from windowReg, saving only if at least one of them is non-empty.
            if (isReg == false)
            {
                if (DomDataBase.instance().domDB["School"] == null) AppSystem.LoadXmlDom("School");
                // Assumes the School document has City and Name nodes; a missing node throws
                // NullReferenceException.
                XmlNode xn = ((XmlDocument)DomDataBase.instance().domDB["School"]).SelectSingleNode("//City");
                if (xn.InnerText.Trim() == "")
                {
                    windowReg.readSchool();
                    if (windowReg.SchoolCity != "" || windowReg.SchoolName != "")
                    {
                        XmlNode xn1 = ((XmlDocument)DomDataBase.instance().domDB["School"]).SelectSingleNode("//Name");
                        xn.InnerText = windowReg.SchoolCity;
                        xn1.InnerText = windowReg.SchoolName;
                        DomDataBase.instance().Save("School");
                    }
                }
            }
        }
        /** 检测二级目录是否已注册 */
        public static bool isRegByxml()
        {
            if (DomDataBase.instance().domDB["Reg"] == null) AppSystem.GetRootDomID("Reg", null, null, null, null, null);
            return RegistrationData.ir((XmlDocument)DomDataBase.instance().domDB["Reg"]);
        }
        /** 获取序列号 */
        public static string getregSN()
        {
            // unzipfolder2 and delzipfolder2 bracket the gs call; an exception in between skips
            // delzipfolder2.
            DomDataBase.instance().unzipfolder2();
            if (DomDataBase.instance().domDB["Reg"] == null) AppSystem.GetRootDomID("Reg", null, null, null, null, null);
            RegistrationData.gs((XmlDocument)DomDataBase.instance().domDB["Reg"]);
            DomDataBase.instance().delzipfolder2();
            // ProductNo is read after gs, so it reflects whatever that call left in
            // RegistrationData.
            return RegistrationInfo.ProductNo;
        }
        /** 删除注册器或站点 reg 要删除的注册信息列表中一行 PNo 删除某系列下  */
        public static void   delReginfo( XmlNode reg , string PNo )
        {
            if (DomDataBase.instance().domDB["Reg"] == null) AppSystem.GetRootDomID("Reg", null, null, null, null, null);
            RegistrationData.dr((XmlDocument)DomDataBase.instance().domDB["Reg"], reg, PNo);
            DomDataBase.instance().SaveOne("Reg");
        }
        /// <summary>
        /// 设置机器自动注册信息, 不用验证机器码和序列号是否匹配(批量注册器/注册服务器用)
        /// </summary>
        /// <param name="Name">站点名称</param>
        /// <param name="PNo">序列号</param>
        /// <param name="RNo">机器码</param>
        /// <param name="ANo">期限</param>
        /// <returns>返回2为期限出错,其他为成功</returns>
        public static String setReginfo(String Name, String PNo, String RNo, String ANo)
        {
            try
            {
                if (DomDataBase.instance().domDB["Reg"] == null) AppSystem.GetRootDomID("Reg", null, null, null, null, null);
                // SaveOne persists "Reg" only if sr returns normally.
                String isyear = RegistrationData.sr((XmlDocument)DomDataBase.instance().domDB["Reg"], Name, PNo, RNo, ANo); DomDataBase.instance().SaveOne("Reg"); return isyear;
            }
            catch { return "0"; }
        }
        /** 委托 */
        public static void setSave(string DomName) { DomDataBase.instance().SaveOne(DomName); }
        /** 获取strOurs 返回值 */
        public static string getstrOurs()
        {
            if (DomDataBase.instance().domDB["Our"] == null) AppSystem.GetRootDomID("Our", null, null, null, null, null);
            XmlNode xnOurAdd = ((XmlNode)DomDataBase.instance().domDB["Our"]).SelectSingleNode("//Ours/Address");
            StringBuilder strArr = new StringBuilder("[");
            // Requires at least four children under Address; the fourth child's text becomes
            // strSoftName.
            RegistrationInfo.strSoftName = xnOurAdd.ChildNodes[3].InnerText;
            for (int i = 0; i < xnOurAdd.ChildNodes.Count; i++)
            {
                strArr.Append("'" + xnOurAdd.ChildNodes[i].InnerText + "',");
            }
            // Because the XPath starts with "//", it searches the whole Our document, not just
            // xnOurAdd.
            RegistrationInfo.strMyServer = xnOurAdd.SelectSingleNode("//Ours/Address/Www").InnerText;
            strArr.Append("'" + RegistrationInfo.FullVersion + "']");
            return strArr.ToString();
        }
        /// <summary>
        /// strMyServer and strSoftName stay empty until getstrOurs runs.
        /// </summary>
        public static string strMyServer="";
        public static string strSoftName="";
        public static string getstrOursIndate()
        {
            if (DomDataBase.instance().domDB["Our"] == null) AppSystem.GetRootDomID("Our", null, null, null, null, null);
            XmlNode xnOurAdd = ((XmlNode)DomDataBase.instance().domDB["Our"]).SelectSingleNode("//Ours/Address");
            // Throws if Address has no Indate attribute.
            return  xnOurAdd.Attributes["Indate"].Value;
        }
        public static string getstrConfig()
        {

            if (DomDataBase.instance().domDB["config"] == null) AppSystem.GetRootDomID("config", null, null, null, null, null);
            XmlNodeList xnUrl = ((XmlNode)DomDataBase.instance().domDB["config"]).SelectNodes("//Configs/Upgrade/Url");
            StringBuilder strArr = new StringBuilder();
            for (int j = 0; j < xnUrl.Count; j++)
            {
                strArr.Append("'" + xnUrl[j].InnerText + "',");
            }
            // Drops the trailing comma, e.g. two Url nodes give "['u1','u2']"; with no Url nodes
            // the result is "[]".
            if (strArr.Length > 0) strArr.Remove(strArr.Length - 1, 1);
            return "[" + strArr + "]";
        }
    }
}

// Stand-in for the licence back-end (registration data, code generator and the activation web
// service). There is no licence server here: nothing is ever registered, every activation and
// every registration code is refused, and no key is made. The activation service counts as
// reachable only while its Url names this machine, as the other service stand-ins do.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Alritia.Sylenex.Properties;

namespace Alritia.Sylenex
{
    public static class RegistrationData
    {
        public delegate void setSaveOnehandle(string domName);
        private static setSaveOnehandle saveOne;

        public static bool isReg = false;
        public static bool isOverdue = false;
        public static string ProductNo = "";
        public static string regMachineNo = "";
        public static string strReg = "";
        public static string VNo = "0";
        public static string Mac { get { return Environment.MachineName; } }
        public static string strMco { get { return cm(VNo); } }

        public static void b(setSaveOnehandle handle) { saveOne = handle; }

        //机器码：由本机、序列号与版本得出
        public static string gm(string pno, string ver)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Mac + "|" + pno + "|" + ver)), 0, 8).Replace("-", "");
            }
        }

        public static string cm(string ver) { return gm(ProductNo, ver); }

        //读注册信息：只记下序列号，不会成为已注册
        public static string gr(XmlDocument doc, string pno, bool isExistApp)
        {
            ProductNo = pno ?? "";
            isReg = false;
            return ProductNo;
        }

        public static bool ir(XmlDocument doc) { return false; }

        public static void gs(XmlDocument doc) { }

        public static void dr(XmlDocument doc, XmlNode reg, string pno)
        {
            isReg = false;
            strReg = "";
        }

        //保存注册信息：拒绝（2 为期限出错）
        public static string sr(XmlDocument doc, string name, string pno, string rno, string ano) { return "2"; }
    }

    public class CodeGenerator
    {
        private static CodeGenerator generator = new CodeGenerator();
        public static CodeGenerator instance() { return generator; }

        public bool ia(string seed, string code) { return false; }

        public string ga(string seed) { return RegistrationData.gm(seed, ""); }

        //序列号有效期：-1 过期
        public string cs(string pno, bool flag) { return "-1"; }
    }

    public class ActivateService : LocalServiceStandIn
    {
        public ActivateService() { Url = new Settings().Food_ActivateService_ActivateService; }

        //连得上：Url 指向本机时
        public bool isAcConnect() { return Reachable; }

        //-1：已撤销
        public int isRegistered(string info) { return -1; }

        //-1：序列号错误
        public string checkSNAndActivate(string info, out string sn)
        {
            sn = "";
            return "-1";
        }

        public string confirmActivate(string info, out string sn)
        {
            sn = "";
            return "-1";
        }
    }
}

// Stand-in for the licence library (machine code and activation check). The licence back-end
// is not here: gR gives this machine's code, iA refuses every activation code.
using System;
using System.Security.Cryptography;
using System.Text;

namespace JaldeRexWorkCA
{
    public static class getEncode
    {
        //机器码：由机器名与程序名得出
        public static string gR(string appName)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] h = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + appName));
                return BitConverter.ToString(h, 0, 8).Replace("-", "");
            }
        }
    }

    public static class getActC
    {
        public static bool iA(string machineCode, string code)
        {
            return false;
        }
    }
}

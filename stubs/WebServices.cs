// Stand-ins for the backup, report and upgrade web services (SOAP), which are not here. Each keeps
// what is sent to it in a folder on this machine, Services/<port>/<path of its Url> beside the
// program, and answers from the files there. It is reachable only while its Url (from the
// settings) names this machine.
using System;
using System.IO;
using System.Text;
using Alritia.AppFrame;
using Alritia.Sylenex.Properties;

namespace Alritia.Sylenex
{
    public abstract class LocalServiceStandIn
    {
        public string Url;

        protected bool Reachable
        {
            get
            {
                Uri u;
                return Uri.TryCreate(Url ?? "", UriKind.Absolute, out u) && u.IsLoopback;
            }
        }

        //该服务在本机的文件夹
        public string Folder
        {
            get
            {
                if (!Reachable) throw new System.Net.WebException("unable to connect to " + Url);
                Uri u = new Uri(Url);
                string dir = Path.Combine(AppFramework.AppPath, "Services", u.Port.ToString(), u.AbsolutePath.Trim('/').Replace('/', '_'));
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        //收下上传的一段文件：写在 序列号/文件名 的 start 处
        public void UploadFile(string sn, string fileName, byte[] data, long start)
        {
            string dir = Path.Combine(Folder, sn);
            Directory.CreateDirectory(dir);
            using (FileStream fs = new FileStream(Path.Combine(dir, Path.GetFileName(fileName)), FileMode.OpenOrCreate))
            {
                fs.Position = start;
                fs.Write(data, 0, data.Length);
            }
        }

        protected string ReadText(string name)
        {
            string f = Path.Combine(Folder, name);
            return File.Exists(f) ? File.ReadAllText(f, Encoding.UTF8) : "";
        }
    }

    public class BackupServiceClient : LocalServiceStandIn
    {
        public BackupServiceClient() { Url = new Settings().Food_BackupService_BackupService; }

        public bool isBackConnect() { return Reachable; }

        public void ReportBug(string str)
        {
            File.AppendAllText(Path.Combine(Folder, "bugs.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + str + Environment.NewLine, Encoding.UTF8);
        }

        //开始日期 s1 结束日期 s1 序列号：返回该时段的备份，名称 s3 时间，以 s2 分隔
        public string getBackUpPoints(string str, out string info)
        {
            info = "";
            string[] a = str.Split(new string[] { Sp.s1 }, StringSplitOptions.None);
            string dir = Path.Combine(Folder, a[2]);
            StringBuilder sb = new StringBuilder();
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir, "*.db"))
                {
                    string day = File.GetLastWriteTime(f).ToString("yyyyMMdd");
                    if (string.CompareOrdinal(day, a[0].Replace("-", "")) >= 0 && string.CompareOrdinal(day, a[1].Replace("-", "")) <= 0)
                    {
                        sb.Append((sb.Length > 0 ? Sp.s2 : "") + Path.GetFileNameWithoutExtension(f) + Sp.s3 + File.GetLastWriteTime(f).ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                }
            }
            return sb.ToString();
        }

        public byte[] getBackupFile(string sn, string fileName)
        {
            string f = Path.Combine(Folder, sn, Path.GetFileName(fileName));
            return File.Exists(f) ? File.ReadAllBytes(f) : null;
        }

        public byte[] SHBDownCheckData(string file, string path)
        {
            string f = Path.Combine(Folder, "shb", path.Replace(Sp.s1, "_").Replace('\\', '_'), file.Trim('\\', '/'));
            return File.Exists(f) ? File.ReadAllBytes(f) : null;
        }
    }

    public class ReportService : LocalServiceStandIn
    {
        public ReportService() { Url = new Settings().Sylenex_ReportService_ReportService; }

        public bool isRConnect() { return Reachable; }

        public bool isReportConnect(string check) { return Reachable; }

        public string getNotice(string productNo) { return ReadText("notice.txt"); }

        //用户 s1 密码 s1 年度：已上报文件的校验信息
        public string checkReportFile(string str)
        {
            return ReadText("check_" + str.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[2] + ".txt");
        }

        //收下上报的数据文件
        public string dataToSql(string path)
        {
            File.Copy(path, Path.Combine(Folder, Path.GetFileName(path)), true);
            return "1";
        }
    }

    public class UpgradeService : LocalServiceStandIn
    {
        public UpgradeService() { Url = new Settings().Food_UpgradeService_UpgradeService; }

        public bool isUpgradeConnect() { return Reachable; }

        //版本 s1 序列号：有新版本时返回新版本号，否则 "0"（新版本号在 version.txt）
        public string isNewVersionByNo(string str)
        {
            Version newest, mine;
            if (!Version.TryParse(ReadText("version.txt").Trim(), out newest) || !Version.TryParse(str.Split(new string[] { Sp.s1 }, StringSplitOptions.None)[0], out mine))
            {
                return "0";
            }
            return newest > mine ? newest.ToString() : "0";
        }

        public string getMainVerUpgradeInfo(string str) { return ReadText("mainver.txt"); }
    }
}

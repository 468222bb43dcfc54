/*
 * Reads one byte range of a file and sends it, with its offset, to a backup or report upload
 * service. Each upload reopens the file read-only, so instances covering different ranges of one
 * file can run side by side.
 */
using System.IO;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 把文件的一段（start 起 len 字节）上传：备份到备份服务，上报数据与上报表到上报服务
    /// </summary>
    public class FileThread
    {
        private int start;
        private int len;
        private string path;
        private string sn;
        private string year, county, unit, map;

        public FileThread(int start, int len, string path, string sn)
        {
            this.start = start;
            this.len = len;
            this.path = path;
            this.sn = sn;
        }

        //上报表另带年度、区县、单位与联系信息
        public FileThread(int start, int len, string path, string sn, string year, string county, string unit, string map) : this(start, len, path, sn)
        {
            this.year = year;
            this.county = county;
            this.unit = unit;
            this.map = map;
        }

        private byte[] ReadPart()
        {
            byte[] data = new byte[len];
            using (FileStream fs = File.OpenRead(path))
            {
                fs.Position = start;
                int read = 0;
                // Read may return fewer bytes than asked, so this loops. At end of file it stops
                // early and the tail stays zero: a 100-byte file with start 80 and len 50 gives 20
                // data bytes, then 30 zeros.
                while (read < len)
                {
                    int n = fs.Read(data, read, len - read);
                    if (n == 0) break;
                    read += n;
                }
            }
            return data;
        }

        //备份文件上传（线程方法）
        public void UploadFile(object state)
        {
            AppSystem.myBackupService.UploadFile(sn, Path.GetFileName(path), ReadPart(), start);
        }

        public void UploadReportFile()
        {
            AppFramework.myReportService.UploadFile(sn, Path.GetFileName(path), ReadPart(), start);
        }

        //返回上报服务收下的文件名
        public string UploadSHBZJReportFile()
        {
            // Year Y, county C, unit U and file d.zip give Y_C_U_d.zip. With the four-argument
            // constructor these fields are null, so the name becomes ___d.zip.
            string name = year + "_" + county + "_" + unit + "_" + Path.GetFileName(path);
            AppFramework.myReportService.UploadFile(sn, name, ReadPart(), start);
            // The text file is rewritten on every chunk upload.
            File.WriteAllText(Path.Combine(AppFramework.myReportService.Folder, sn, name + ".txt"), map ?? "");
            return name;
        }
    }
}

/*
 * Static helpers for a web application's file handling: deleting a file or a whole folder tree,
 * sending a server file to the HTTP client in chunks, turning file and folder details into display
 * strings, and building physical paths from an id stored in an XML settings file. downFile can
 * call DeleteFile to remove the file once it has been sent. The two attribute methods share
 * transformUnit to format sizes, and folder sizes come from the recursive DirSize. downFile and
 * its path mapping go through HttpContext.Current, so it works only inside a request.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 功能：文件系统的文件操作。
    /// </summary>
    public class HandleFile
    {
        public HandleFile()
        {
        }
        /// <summary>
        /// 1、删除目录的下文件
        /// 2、删除文件
        /// </summary>
        /// <param name="filename"></param>
        public static void DeleteFile(string filename)
        {
            // Any exception, such as a locked file or missing rights, is caught and discarded, so
            // the caller gets no sign that a delete failed.
            try
            {
                string tempdir = filename;

                if (File.Exists(tempdir))
                {
                    // Attributes are reset to Normal first because File.Delete throws on a
                    // read-only file.
                    File.SetAttributes(tempdir, FileAttributes.Normal);
                    File.Delete(tempdir);
                }
                else if (Directory.Exists(tempdir))
                {
                    // The recursive flag removes the folder along with all its files and
                    // subfolders.
                    Directory.Delete(tempdir, true);
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Sends filepath, taken as relative to the application root, as an attachment download; if
        /// del is true the file is deleted after the stream is closed.
        /// </summary>
        public static void downFile(string filepath, bool del)
        {
            System.IO.Stream iStream = null;
            // Map the file path.
            filepath = System.Web.HttpContext.Current.Server.MapPath("~/" + filepath);

            // Buffer to read 10K bytes in chunk:
            byte[] buffer;
            // Length of the file:
            int length;
            // Total bytes to read:
            long dataToRead;
            string filename = Path.GetFileName(filepath);
            // Identify the file name.

            // Prepare Response header to download file.
            System.IO.FileInfo fileinfo = new System.IO.FileInfo(filepath);
            // Chunk size is the file length capped at 10000 bytes. A 25,000-byte file goes out as
            // 10000, 10000 and 5000 bytes, with dataToRead going 25000, 15000, 5000, 0. An empty
            // file gets a zero-length buffer, the loop never runs, and only the headers are sent.
            int dblength = fileinfo.Length > 10000 ? (int)10000 : (int)fileinfo.Length;

            buffer = new byte[dblength];
            try
            {
                iStream = new System.IO.FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                dataToRead = iStream.Length;
                System.Web.HttpContext.Current.Response.ContentType = "application/octet-stream";
                // The file name is URL-encoded as UTF-8 so that non-ASCII names can be carried in
                // the header.
                System.Web.HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment; filename=" + System.Web.HttpUtility.UrlEncode((filename),System.Text.Encoding.UTF8));

                // Read the bytes.
                while (dataToRead > 0)
                {
                    // Verify that the client is connected.
                    if (System.Web.HttpContext.Current.Response.IsClientConnected)
                    {
                        // Read the data in buffer.
                        length = iStream.Read(buffer, 0, dblength);
                        // Write the data to the current output stream.
                        System.Web.HttpContext.Current.Response.OutputStream.Write(buffer, 0, length);
                        // Flush the data to the HTML output.
                        System.Web.HttpContext.Current.Response.Flush();
                        buffer = new byte[dblength];

                        dataToRead = dataToRead - length;
                    }
                    else
                    {
                        //prevent infinite loop if user disconnects
                        dataToRead = -1;
                    }
                }
            }
            finally
            {
                // iStream is null only if opening the file failed, and in that case the file is
                // neither closed nor deleted.
                if (iStream != null)
                {
                    //Close the file.
                    buffer = null;
                    iStream.Close();
                    iStream.Dispose();
                    // Deletion also happens when the client disconnected before the whole file was
                    // sent.
                    if (del)
                        DeleteFile(filepath);
                }
            }
        }

        #region 列出列表文件的名称大小时间属性，
        ///<summary>
        ///获得当前文件夹的大小
        ///2005/5
        ///实现原理:递归
        ///</summary>
        private static long DirSize(DirectoryInfo d)
        {
            // Adds the sizes of the files directly in d, then the recursive total of each
            // subdirectory, so the result covers the whole tree.
            long Size = 0;   
            // Add file sizes.   
            FileInfo[] fis = d.GetFiles();   
            foreach (FileInfo fi in fis)   
            {    
                Size += fi.Length;   
            }   
            // Add subdirectory sizes.   

            DirectoryInfo[] dis = d.GetDirectories();   
            foreach (DirectoryInfo di in dis)   
            {    
                Size += DirSize(di);   
            }   
            return(Size); 
        }

        /// <summary>
        /// 当前文件文件属性
        /// 2005/5
        /// </summary>
        /// <param name="fileinfo"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string fileAttribute(FileInfo fileinfo, string type)
        {
            string fileAttribute = "";
            // Any type other than the five handled keys returns an empty string.
            switch (type)
            {
                case "Name":
                    fileAttribute = fileinfo.Name;
                    break;
                case "Size":
                    fileAttribute = transformUnit(fileinfo.Length);
                    break;
                case "Time":
                    // Shows whichever is later, the last-write time or the creation time.
                    fileAttribute = (fileinfo.LastWriteTime >= fileinfo.CreationTime ? fileinfo.LastWriteTime.ToString() : fileinfo.CreationTime.ToString());
                    break;
                case "Attribute":
                    fileAttribute = fileinfo.Attributes.ToString();
                    break;
                case "Readonly":
                    // RA marks a read-only file and A marks any other file.
                    fileAttribute = (fileinfo.IsReadOnly == true ? "RA" : "A");
                    break;
            }
            return fileAttribute;
        }
        /// <summary>
        /// 1、当前文件夹的属性
        /// </summary>
        /// <param name="dirinfo"></param>
        /// <param name="type"></param>
        public static string directoryAttribute(DirectoryInfo dirinfo, string type)
        {
            string dirAttrib = "";
            switch (type)
            {
                case "Name":
                    dirAttrib = dirinfo.Name;
                    break;
                case "Size":
                    // This reads the length of every file beneath the folder through DirSize.
                    dirAttrib = transformUnit(DirSize(dirinfo));
                    break;
                case "Time":
                    dirAttrib = (dirinfo.LastWriteTime >= dirinfo.CreationTime ? dirinfo.LastWriteTime.ToString() : dirinfo.CreationTime.ToString());
                    break;
                case "Attribute":
                    dirAttrib = dirinfo.Attributes.ToString();
                    break;
                case "Readonly":
                    // Folders always return an empty string for Readonly.
                    dirAttrib = "";
                    break;
            }
            return dirAttrib;
        }
        /// <summary>
        /// 长度按照1024-1进制转换
        /// Kb和Mb
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private static string transformUnit(long size)
        {
            // Anything under 1024 bytes, including 0, is shown as 1KB.
            if (size < 1024)
                return ("1KB");
            else if (size < 1024 * 1024)
            {
                // Integer division truncates, so 1536 bytes gives 1KB, and 1,572,864 bytes falls
                // through to the MB branch as 1MB. The int cast holds because size is below
                // 1,048,576 here.
                int x = (int)size / 1024;
                return (x.ToString() + "KB");
            }
            else
                return ((size / (1024 * 1024)).ToString() + "MB");
        }
        #endregion

        /// <summary>
        /// 根据相对路径得到在服务器端的绝对路径
        /// </summary>
        /// <param name="rootNum"></param>
        /// <param name="relPath"></param>
        /// <returns></returns>
        public static string ConnectPath(string rootNum, string relPath)
        {
            try
            {
                string astrPath = string.Empty;
                // An empty rootNum selects the project root. Any other value is an id looked up in
                // the XML file at Rule.LangXMLPath.
                if (rootNum == string.Empty)
                {
                    astrPath = Rule.ProjectPath;
                }
                else
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With a null resolver, loading does not fetch external entities or DTDs.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(Rule.LangXMLPath);

                    //查出文件物理路径名
                    foreach (XmlNode xmlNode in xmlDoc.SelectNodes("RunInfo/Paths/path"))
                    {
                        XmlAttribute idAttr = xmlNode.Attributes["id"];
                        if (idAttr != null && idAttr.Value == rootNum)
                        {
                            // A matching node that has no value attribute throws, and the catch
                            // turns that into an empty result.
                            astrPath = xmlNode.Attributes["value"].Value;
                            break;
                        }
                    }
                }

                // An id with no match returns an empty string rather than relPath on its own.
                if (astrPath == string.Empty)
                    return string.Empty;

                // relPath is appended with no separator added, so the slash must already be at the
                // end of the root or the start of relPath.
                return astrPath + relPath;
            }
            catch (Exception)
            {
                // Load or query errors, such as a missing XML file, also return an empty string.
                return string.Empty;
            }
        }
    }
}

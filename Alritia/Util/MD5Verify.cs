/*
 * Computes MD5 digests as 32-character lowercase hex strings and uses them to seal and check a
 * file. EncodeFiletoZip hashes the file and moves it into a GUID-named folder beside it. It writes
 * the hash to md5.txt in that folder and hands the folder to Zip.ZipFile, with the original path
 * as the second argument. CompareEncodeZipFile unzips such a file into a new GUID folder, hashes
 * the first .db file found there with EncodeFile, and compares the result with md5.txt.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Alritia.AppFrame;
namespace Alritia.Util
{
    /// <summary>
    /// MD5验证文件的类
    /// </summary>
    public class MD5Verify
    {
        //Declare MD5CryptoServiceProvider instance
        private MD5 md5verify;

        //New MD5CryptoServiceProvider instance
        public MD5Verify()
        {
            // The one MD5 instance is reused by every method; ComputeHash reinitializes it after
            // each call, so successive hashes do not mix.
            md5verify = new MD5CryptoServiceProvider();
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="filePath">正在压缩单文件绝对路径</param>
        /// <returns>MD5值</returns>
        public string EncodeFiletoZip(string filePath)
        {
            string retString = "";
            FileStream file = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] retVal = md5verify.ComputeHash(file);
            for (int i = 0; i < retVal.Length; i++)
            {
                // Each byte becomes two lowercase hex digits (0x0A gives "a", padded to "0a"), so
                // the 16 digest bytes give 32 characters, the same form EncodeFile produces for
                // the later comparison.
                retString += Convert.ToString(retVal[i], 16).PadLeft(2, '0');
            }
            // The stream was opened without delete sharing, so it is closed before the file is
            // moved below.
            file.Close();

            Guid guid = Guid.NewGuid();
            // A fresh GUID in "n" form (32 hex digits, no hyphens) names a temp folder in the
            // file's own directory.
            string tmpPath = Path.GetDirectoryName(filePath) + "\\" + guid.ToString("n");
            if (Directory.Exists(tmpPath))
            {
                Directory.Delete(tmpPath, true);
            }
            Directory.CreateDirectory(tmpPath);
            // After the move the original path is free, and it is passed to Zip.ZipFile as its
            // second argument.
            File.Move(filePath, Path.Combine(tmpPath, Path.GetFileName(filePath)));
            // Encoding.UTF8 writes a byte-order mark; File.ReadAllText with UTF-8 in
            // CompareEncodeZipFile strips it again, so the stored text equals a freshly computed
            // hash.
            File.WriteAllText(tmpPath + "\\md5.txt", retString, Encoding.UTF8);
            
            
            Zip.ZipFile(tmpPath, filePath);
            

            // This cleanup is not in a finally block, so if Zip.ZipFile throws, the temp folder
            // and the moved file stay where they are.
            if(Directory.Exists(tmpPath)){
                Directory.Delete(tmpPath, true);
            }

            return retString;
        }

        /// <summary>
        /// 压缩加密的文件和真实的文件进行比较
        /// </summary>
        /// <param name="filePath">压缩加密的文件绝对路径</param>
        /// <returns></returns>
        public int CompareEncodeZipFile(string filePath)
        {           

            //进行文件验证
            if(!File.Exists(filePath)){
                // Returns -1 here, 0 on a hash mismatch and 1 after a match; errors from unzipping
                // or reading propagate after the finally block has cleaned up.
                return -1;
            }

            Guid guid = Guid.NewGuid();
            string tmpPath = Path.GetDirectoryName(filePath) + "\\" + guid.ToString("n");
            if (Directory.Exists(tmpPath))
            {
                Directory.Delete(tmpPath, true);
            }

            Directory.CreateDirectory(tmpPath);

            string TargetPath = Path.Combine(tmpPath, Path.GetFileName(filePath));

            try
            {
                Zip.UnzipFiles(filePath, tmpPath, true);

            
                ////读取之前存储的MD5值
                string StrMD5;
                // A missing md5.txt throws FileNotFoundException, which propagates once the temp
                // folder is removed.
                StrMD5 = File.ReadAllText( tmpPath + "\\md5.txt" , Encoding.UTF8);
                //从解压目录中获取真实的.db文件
                string[] qq = Directory.GetFiles(tmpPath, "*.db");
                // Only the first .db match is checked; with none, qq[0] throws
                // IndexOutOfRangeException and the finally block still removes the temp folder.
                TargetPath = qq[0];
                // An ordinal comparison is enough because both strings come from the same
                // lowercase hex formatting.
                if (EncodeFile(TargetPath) == StrMD5)
                {               
                    // On a match the archive is deleted and the verified .db takes its path, so
                    // the caller's path names the raw file again; the temp folder goes here, and
                    // the finally block then finds it gone.
                    File.Delete(filePath);
                    File.Move(TargetPath, filePath);
                    Directory.Delete(tmpPath, true);                
                    return 1;
                }

                return 0;
            }
            finally
            {
                if (Directory.Exists(tmpPath))
                {
                    Directory.Delete(tmpPath, true);
                }
            }
        }

        ////// 得到单个文件的MD5值字符串
        public string EncodeFile(string filePath)
        {
            string retString = "";
            FileStream file = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] retVal = md5verify.ComputeHash(file);
            for (int i = 0; i < retVal.Length; i++)
            {
                retString += Convert.ToString(retVal[i], 16).PadLeft(2, '0');
            }
            file.Close();
            return retString;
        }


        //Return MD5 String of InputStirng
        public string EncodeString(string strToEncrypt)
        {
            string retString = "";
            UTF8Encoding ByteConverter = new UTF8Encoding();
            byte[] btValue = ByteConverter.GetBytes(strToEncrypt);
            byte[] retValue = md5verify.ComputeHash(btValue);
            for (int i = 0; i < retValue.Length; i++)
            {
                retString += Convert.ToString(retValue[i], 16).PadLeft(2, '0');
            }
            return retString.PadLeft(32, '0');
        }

        /// <summary>
        ///  转成16进度字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public string GetMD5ByToHex(string filePath)
        {
            string OutPutStr = "";
            FileStream fs = new FileStream(filePath, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] bt = md5verify.ComputeHash(fs);
            fs.Close();
            for (int i = 0; i < bt.Length; i++)
            {
                // The "{0:x2}" format in toHex gives the same two lowercase digits as
                // Convert.ToString with PadLeft, so this returns what EncodeFile returns for the
                // same file.
                OutPutStr = OutPutStr + toHex(bt[i]);
            }
            return OutPutStr;
        }

        private String toHex(decimal dec)
        {
            String result = "";
            UInt32 bigint = Convert.ToUInt32(dec);
            result = String.Format("{0:x2}", bigint);
            return result;
        }
    }
}

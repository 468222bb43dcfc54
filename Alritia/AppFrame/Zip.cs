/*
 * Wraps SharpZipLib's FastZip to pack a whole directory into a zip file, unpack an archive into a
 * directory, and test whether a file is a readable zip.
 */
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Alritia.AppFrame
{
    /// <summary>
    /// 压缩与解压（SharpZipLib）
    /// </summary>
    public static class Zip
    {
        //把目录压缩成 zip 文件
        public static void ZipFile(string dir, string zipFile)
        {
            try
            {
                // Packs the directory recursively with no file filter. On FileNotFoundException
                // the whole archive is built once more, and a second failure propagates.
                new FastZip().CreateZip(zipFile, dir, true, null);
            }
            catch (FileNotFoundException)
            {
                //打包中途数据库的 -wal/-shm 随最后一个连接关闭而删除（内容已写回数据库）：重新打包
                new FastZip().CreateZip(zipFile, dir, true, null);
            }
        }

        //解压 zip 文件到目录
        public static void UnzipFiles(string zipFile, string dir, bool overwrite)
        {
            Directory.CreateDirectory(dir);
            // Creates the target directory first. overwrite picks Always or Never for existing
            // files, and the final true restores the stored file times.
            new FastZip().ExtractZip(zipFile, dir, overwrite ? FastZip.Overwrite.Always : FastZip.Overwrite.Never, null, null, null, true);
        }

        public static bool isZipfile(string path)
        {
            try
            {
                using (ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(path))
                {
                    // Any failure to open or test the archive counts as not a zip.
                    return zf.TestArchive(false);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}

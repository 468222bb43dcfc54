/*
 * Keeps one process-wide table of named XML documents whose files come from two archives in the
 * Data folder. On first use, instance() builds the object and opens it. If User.db is missing,
 * Open copies it from UserInit.db, unpacks both archives into temp unless their folders already
 * exist, then loads the catalog and each document it lists. domDB and domPath are filled together
 * by LoadXml. Save writes a document back to its path, and SaveAllToZip saves the documents under
 * temp\zip2 and repacks them. NotSave empties both tables and deletes temp.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Alritia.AppFrame
{
    /// <summary>
    /// XML 文档库：文档名 → XmlDocument。
    /// 打开时把系统数据包 Data\System.db 解到 temp\zip1，用户数据包 Data\User.db 解到 temp\zip2
    /// （含 SylenexData.db），再载入目录 zip1\DomDB.xml 所列的文档
    /// （&lt;Doms&gt;&lt;Dom name place='system'|'user' /&gt;：system 在 zip1，其余在 zip2）。
    /// 保存写回解开的文件，打包时把 zip2 写回用户数据包；退出后 temp 被删除。
    /// </summary>
    public class DomDataBase
    {
        /// <summary>
        /// Public, keyed by document name; it also holds the catalog itself under the key "DomDB".
        /// </summary>
        public Hashtable domDB = new Hashtable();
        /// <summary>
        /// Maps each name to its file. SaveAllToZip and Restore test its temp\zip2 prefix to tell
        /// user documents from system ones.
        /// </summary>
        private Hashtable domPath = new Hashtable();
        /// <summary>
        /// Set only by unzipfolder2, so delzipfolder2 deletes zip2 only when this object unpacked
        /// it.
        /// </summary>
        private bool unzipped2;
        private static DomDataBase dataBase;

        public static DomDataBase instance()
        {
            if (dataBase == null)
            {
                dataBase = new DomDataBase();
                dataBase.Open();
            }
            return dataBase;
        }

        private static string DataPath { get { return AppFramework.AppPath + "\\Data\\"; } }

        //临时目录，以 \ 结尾
        public string temp { get { return DataPath + "temp\\"; } }

        //用户数据包
        public string zip2Path { get { return DataPath + "User.db"; } }

        //系统数据包
        public string zip1Path { get { return DataPath + "System.db"; } }

        /// <summary>
        /// Goes through instance(), so reading this opens the database if it is not open yet.
        /// </summary>
        public static string file2 { get { return instance().temp + "zip2\\"; } }

        //文档目录，只在打开期间存在
        public static string xmlPath { get { return instance().temp + "zip1\\DomDB.xml"; } }

        public static string backUpPath { get { return AppFramework.AppPath + "\\Backup\\"; } }

        //解开数据包并载入目录中的文档
        private void Open()
        {
            Directory.CreateDirectory(backUpPath);
            // An existing User.db is never overwritten by the initial data.
            if (!File.Exists(zip2Path) && File.Exists(DataPath + "UserInit.db"))
            {
                File.Copy(DataPath + "UserInit.db", zip2Path);
            }
            // An existing folder is reused rather than unpacked again, so files left in temp by a
            // run that did not clear it are what gets loaded.
            if (!Directory.Exists(temp + "zip1") && File.Exists(zip1Path))
            {
                Zip.UnzipFiles(zip1Path, temp + "zip1", true);
            }
            if (!Directory.Exists(temp + "zip2") && File.Exists(zip2Path))
            {
                Zip.UnzipFiles(zip2Path, temp + "zip2", true);
            }
            if (!File.Exists(xmlPath))
            {
                // Without a catalog, domDB stays empty and GetDom returns null for every name.
                return;
            }
            XmlDocument doms = new XmlDocument();
            doms.Load(xmlPath);
            // The catalog's path lies under zip1, so SaveAllToZip never writes it.
            domDB["DomDB"] = doms;
            domPath["DomDB"] = xmlPath;
            foreach (XmlElement dom in doms.SelectNodes("//Dom"))
            {
                string name = dom.GetAttribute("name");
                // For example, a Dom with name="Items" and place="user" resolves to
                // temp\zip2\Items.xml. Any place other than exactly "system", including a missing
                // attribute, goes to zip2.
                string path = temp + (dom.GetAttribute("place") == "system" ? "zip1\\" : "zip2\\") + name + ".xml";
                // A listed document whose file is missing is skipped without error and is then
                // absent from domDB.
                if (File.Exists(path))
                {
                    //与 LoadXmlDom 一样：载入后登记其标签（树的各层、ID 与名称属性）
                    LoadXml(name, path);
                    Alritia.Sylenex.AppSystem.GetRootDomID(name, null, null, null, null, null);
                }
            }
        }

        public XmlDocument GetDom(string name)
        {
            // The Hashtable indexer yields null for an unknown name, so callers get null rather
            // than an exception.
            return (XmlDocument)domDB[name];
        }

        public void LoadXml(string name, string path)
        {
            // Replaces the table entry. A caller still holding the previous XmlDocument is no
            // longer editing the one that Save writes.
            domDB[name] = HandleXml.LoadXml(path);
            domPath[name] = path;
        }

        //写回文档的文件
        public void Save(string name)
        {
            XmlDocument doc = GetDom(name);
            if (doc == null)
            {
                return;
            }
            // A document without a recorded path, such as one placed straight into domDB, is
            // written to zip2\name.xml. That path is remembered, so later SaveAllToZip calls
            // include it.
            string path = (string)domPath[name] ?? file2 + name + ".xml";
            domPath[name] = path;
            doc.Save(path);
        }

        //保存并写入用户数据包
        public void SaveOne(string name)
        {
            Save(name);
            // Packs the whole zip2 folder, not just this document.
            Zip.ZipFile(temp + "zip2", zip2Path);
        }

        //保存全部用户文档并打包
        public void SaveAllToZip(int type)
        {
            foreach (string name in new ArrayList(domDB.Keys))
            {
                // Only paths under temp\zip2 are saved. A null path becomes "" and is skipped.
                if (((string)domPath[name] ?? "").StartsWith(temp + "zip2"))
                {
                    Save(name);
                }
            }
            Zip.ZipFile(temp + "zip2", zip2Path);
        }

        //保存、打包后清除临时目录
        public void SaveAllAndExit()
        {
            SaveAllToZip(0);
            // Saving and packing must come before NotSave deletes temp, or unsaved edits are lost.
            NotSave();
        }

        //不保存，清除临时目录
        public void NotSave()
        {
            domDB.Clear();
            domPath.Clear();
            if (Directory.Exists(temp))
            {
                // The singleton stays set, so instance() does not reopen. Afterwards GetDom
                // returns null and Save does nothing.
                Directory.Delete(temp, true);
            }
        }

        //升级前删除生成的网页
        public void delHtml()
        {
            if (Directory.Exists(temp))
            {
                // The pattern "*.htm*" matches both .htm and .html files in every folder under
                // temp.
                foreach (string f in Directory.GetFiles(temp, "*.htm*", SearchOption.AllDirectories))
                {
                    File.Delete(f);
                }
            }
        }

        /// <summary>
        /// 用备份包（zip）恢复用户数据：解到 zip2，重新载入已载入的用户文档并写回用户数据包。
        /// 失败返回 "0"
        /// </summary>
        public string Restore(string zipPath, bool reload)
        {
            if (!File.Exists(zipPath) || !Zip.isZipfile(zipPath))
            {
                return "0";
            }
            Zip.UnzipFiles(zipPath, temp + "zip2", true);
            if (reload)
            {
                foreach (string name in new ArrayList(domDB.Keys))
                {
                    string path = (string)domPath[name];
                    // Only user documents already in domDB are reloaded. Documents in the backup
                    // that were never loaded are not added.
                    if (path != null && path.StartsWith(temp + "zip2") && File.Exists(path))
                    {
                        LoadXml(name, path);
                    }
                }
            }
            // Packing happens even when reload is false, so User.db takes on the backup's contents
            // either way.
            Zip.ZipFile(temp + "zip2", zip2Path);
            return "1";
        }

        //恢复到初始数据
        public void RestoreToBegin()
        {
            // The result is ignored. Without UserInit.db, Restore returns "0" and nothing changes.
            Restore(DataPath + "UserInit.db", true);
        }

        public void DeleteDom(string name)
        {
            // Removes the entries from memory only. The file stays in temp and in the archive, and
            // Open loads it again if the catalog lists it.
            domDB.Remove(name);
            domPath.Remove(name);
        }

        /// <summary>
        /// Copies recursively. With overwrite false, File.Copy throws on the first file that
        /// already exists in dst.
        /// </summary>
        public void CopyDir(string src, string dst, bool overwrite)
        {
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src))
            {
                File.Copy(f, Path.Combine(dst, Path.GetFileName(f)), overwrite);
            }
            foreach (string d in Directory.GetDirectories(src))
            {
                CopyDir(d, Path.Combine(dst, Path.GetFileName(d)), overwrite);
            }
        }

        //未打开时临时解开用户数据包
        public void unzipfolder2()
        {
            // If zip2 already exists, nothing is unpacked and unzipped2 is left unchanged.
            if (!Directory.Exists(temp + "zip2") && File.Exists(zip2Path))
            {
                Zip.UnzipFiles(zip2Path, temp + "zip2", true);
                unzipped2 = true;
            }
        }

        public void delzipfolder2()
        {
            if (unzipped2)
            {
                Directory.Delete(temp + "zip2", true);
                unzipped2 = false;
            }
        }
    }
}

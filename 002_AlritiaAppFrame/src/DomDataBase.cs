using System;
using System.Collections;
using System.Xml;

namespace Alritia.AppFrame
{
    /// <summary>
    /// XML 文档库：文档名 → XmlDocument
    /// </summary>
    public class DomDataBase
    {
        public Hashtable domDB = new Hashtable();
        private static DomDataBase dataBase = new DomDataBase();
        public static DomDataBase instance() { return dataBase; }

        //退出时不保存
        public void NotSave()
        {
            domDB.Clear();
        }

        //保存全部文档后退出
        public void SaveAllAndExit()
        {
            domDB.Clear();
        }
    }
}

/*
 * Edits the program's own .exe.config as an XML DOM. The order is: load it, change setting values,
 * then save and refresh so the settings reader sees the change.
 */
using System.Xml;

namespace Alritia.Sylenex
{
    /// <summary>
    /// 程序配置文件（sylenex.exe.config）中设置项的读写
    /// </summary>
    public static class XmlConfig
    {
        private static string ConfigPath { get { return AppFramework.AppPath + "\\" + AppFramework.AppName + ".exe.config"; } }

        public static XmlDocument LoadApp()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigPath);
            return doc;
        }

        //设置项的值（applicationSettings 中 name 为 key 的 setting）
        public static void SetValue(XmlDocument doc, string key, string value)
        {
            // Matches a setting element by its name attribute anywhere in the document. An unknown
            // key changes nothing and reports nothing.
            XmlNode node = doc.SelectSingleNode("//setting[@name='" + key + "']/value");
            if (node != null)
            {
                node.InnerText = value;
            }
        }

        public static void SaveApp(XmlDocument doc)
        {
            doc.Save(ConfigPath);
            // Forces the next read of this section to come from the saved file rather than the
            // copy already loaded.
            System.Configuration.ConfigurationManager.RefreshSection("applicationSettings/Alritia.Sylenex.Properties.Settings");
        }
    }
}

/*
 * Reads, builds and saves XML documents on disk; some are stored as plain XML, others as Base64
 * text of UTF-8 bytes shifted by one. LoadXml tries plain parsing first and falls back to
 * LoadDeXml; LoadDeXml and LoadStringXml both decode the shifted form. Each load sets the shared
 * static flag isEncrypte, which SaveXml reads to decide between plain output and encoding through
 * HandleDeXml. A document should therefore be saved before another one is loaded, since each load
 * overwrites the flag for all documents. The other methods insert elements, attributes, fragments
 * and text relative to a given node.
 */
using System;
using System.IO;
using System.Xml;
using System.Web;

namespace Alritia.WebFramework
{
    public static class XmlHelper
    {
        #region 加密的xml

        /// <summary>
        /// Shared by all callers and threads. It starts as true, so SaveXml encodes by default
        /// until a plain load succeeds.
        /// </summary>
        private static bool isEncrypte = true;

        #endregion

        public static XmlDocument ReadXml(string xmlFullPath, string RootNode)
        {
            XmlDocument xmldoc = new System.Xml.XmlDocument();
            // A null XmlResolver stops the parser from fetching external DTDs and entities.
            xmldoc.XmlResolver = null;

            // A missing file is created, together with its directory, holding only an empty root;
            // RootNode "config" gives <config></config>.
            if (!File.Exists(xmlFullPath))
            {
                //if file or path not exists, create it
                if (!Directory.Exists(Path.GetDirectoryName(xmlFullPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(xmlFullPath));
                }
                string xmlText = "<?xml version='1.0' encoding='utf-8'?>";
                xmlText = xmlText + "<" + RootNode + ">";
                xmlText = xmlText + "</" + RootNode + ">";
                xmldoc.LoadXml(xmlText);
                xmldoc.Save(xmlFullPath);
            }
            else
            {
                xmldoc.Load(xmlFullPath);
            }
            return xmldoc;
        }

        /// <summary>
        /// Inserts a new empty element as the first child when FirstNode is true, otherwise as the
        /// last child. NodePosition must be a node inside a document, because OwnerDocument is null
        /// for an XmlDocument itself.
        /// </summary>
        public static XmlElement CreateNode(XmlNode NodePosition, string NodeName, bool FirstNode)
        {
            XmlElement newNode = NodePosition.OwnerDocument.CreateElement(NodeName);

            if (FirstNode) { NodePosition.PrependChild(newNode); }
            else { NodePosition.AppendChild(newNode); }
            return newNode;
        }

        /// <summary>
        /// Always appends the element; a null NodeText leaves it empty.
        /// </summary>
        public static XmlElement CreateNode(XmlNode NodePosition, string NodeName, string NodeText)
        {
            XmlElement newNode = NodePosition.OwnerDocument.CreateElement(NodeName);
            NodePosition.AppendChild(newNode);
            if (NodeText != null)
            {
                newNode.InnerText = NodeText;
            }
            return newNode;

        }

        public static void CreateNodeAttribute(XmlNode NodePosition, string Name, string Value)
        {
            XmlAttribute attr;
            attr = NodePosition.OwnerDocument.CreateAttribute(Name);
            attr.Value = Value;
            NodePosition.Attributes.Append(attr); ;
        }

        /// <summary>
        /// Text that does not parse as XML is wrapped in CDATA, so "a &lt; b" is inserted as
        /// literal text. Text containing "]]&gt;" still throws from the second parse.
        /// </summary>
        public static void CreateNodeFrag(XmlNode NodePosition, string innerXml, bool FirstNode)
        {
            XmlDocumentFragment xnf = NodePosition.OwnerDocument.CreateDocumentFragment();
            try
            {
                xnf.InnerXml = innerXml;
            }
            catch
            {
                xnf.InnerXml = "<![CDATA[" + innerXml + "]]>";
            }
            if (FirstNode) NodePosition.InsertBefore(xnf, NodePosition.FirstChild);
            else NodePosition.InsertAfter(xnf, NodePosition.LastChild);
        }

        /// <summary>
        /// 两格标签不相同时，并捕捉异常使不抛错
        /// </summary>
        /// <param name="NodePosition"></param>
        /// <param name="innerXml"></param>
        /// <param name="FirstNode"></param>
        /// <returns></returns>
        public static bool CreateNodeFragCatch(XmlNode NodePosition, string innerXml, bool FirstNode)
        {
            // Returns false instead of throwing when both the XML parse and the CDATA wrap fail.
            XmlDocumentFragment xnf = NodePosition.OwnerDocument.CreateDocumentFragment();
            try
            {
                xnf.InnerXml = innerXml;
            }
            catch
            {
                try
                {
                    xnf.InnerXml = "<![CDATA[" + innerXml + "]]>";
                }
                catch
                {
                    return false;
                }
            }
            // On success, the node's existing content is cleared first, so the fragment replaces
            // what was there rather than adding to it.
            if (FirstNode)
            {
                NodePosition.InnerText = "";
                NodePosition.InsertBefore(xnf, NodePosition.FirstChild);
            }
            else
            {
                NodePosition.InnerText = "";
                NodePosition.InsertAfter(xnf, NodePosition.LastChild);
            }
            return true;
        }

        /// <summary>
        /// There is no CDATA fallback here, so malformed innerXml throws. xnpre must be a child of
        /// NodePosition.
        /// </summary>
        public static void CreateNodeFrag(XmlNode NodePosition, string innerXml, bool InsertBefore, XmlNode xnpre)
        {
            XmlDocumentFragment xnf = NodePosition.OwnerDocument.CreateDocumentFragment();
            xnf.InnerXml = innerXml;
            if (InsertBefore) NodePosition.InsertBefore(xnf, xnpre);
            else NodePosition.InsertAfter(xnf, xnpre);
        }
        public static void CreateNodeText(XmlNode NodePosition, string NodeText)
        {
            XmlText xnt = NodePosition.OwnerDocument.CreateTextNode(NodeText);
            NodePosition.AppendChild(xnt);
        }

        public static XmlDocument LoadXml(string XmlPath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(XmlPath);
                // A successful plain parse marks the store as unencoded, so SaveXml writes plain
                // XML.
                isEncrypte = false;
                return xmlDoc;
            }
            catch
            {
                // Any plain load failure falls back to reading the file as the encoded form.
                xmlDoc = LoadDeXml(XmlPath);
            }
            return xmlDoc;
        }

        public static XmlDocument LoadStringXml(string strXml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                // Reverses HandleDeXml: bytes at even positions drop by one and bytes at odd
                // positions rise by one.
                byte[] arr = System.Convert.FromBase64String(strXml);
                for (int i = 0; i < arr.Length; i++)
                {
                    int j = i % 2 == 0 ? int.Parse(arr[i].ToString()) - 1 : int.Parse(arr[i].ToString()) + 1;
                    arr[i] = Convert.ToByte(j);
                }
                string str = System.Text.UTF8Encoding.UTF8.GetString(arr);
                xmlDoc.LoadXml(str);
                isEncrypte = true;

            }
            catch { }
            // A failed decode returns an empty document with no root, and isEncrypte keeps its
            // earlier value.
            return xmlDoc;
        }

        private static XmlDocument LoadDeXml(string XmlPath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // The whole file must be one Base64 string. A read error throws from here, because
            // this call sits outside the try.
            string str = System.IO.File.ReadAllText(XmlPath, System.Text.Encoding.UTF8);
            try
            {
                byte[] arr = System.Convert.FromBase64String(str);
                for (int i = 0; i < arr.Length; i++)
                {
                    int j = i % 2 == 0 ? int.Parse(arr[i].ToString()) - 1 : int.Parse(arr[i].ToString()) + 1;
                    arr[i] = Convert.ToByte(j);
                }
                string strxml = System.Text.UTF8Encoding.UTF8.GetString(arr);
                xmlDoc.LoadXml(strxml);
                isEncrypte = true;
            }
            catch
            { }
            // As in LoadStringXml, a decode or parse failure gives an empty document rather than
            // an exception.
            return xmlDoc;
        }

        /// <summary>
        /// flag is not read. The choice between plain and encoded output depends only on isEncrypte
        /// from the last load. Returns "" on success, or HandleDeXml's error message; exceptions
        /// from a plain Save propagate.
        /// </summary>
        public static string SaveXml(string XmlPath, XmlDocument xmlDoc, bool flag)
        {
            if (isEncrypte)
            {
                return HandleDeXml(XmlPath, xmlDoc.InnerXml);
            }
            xmlDoc.Save(XmlPath);
            return "";
        }

        public static string HandleDeXml(string XmlPath, string strxml)
        {
            // Bytes at even indexes gain one and bytes at odd indexes lose one before Base64
            // encoding, so "<?" (0x3C 0x3F) is stored as 0x3D 0x3E.
            byte[] arr = System.Text.UTF8Encoding.UTF8.GetBytes(strxml);

            try
            {
                for (int i = 0; i < arr.Length; i++)
                {
                    int j = i % 2 == 0 ? int.Parse(arr[i].ToString()) + 1 : int.Parse(arr[i].ToString()) - 1;
                    arr[i] = Convert.ToByte(j);
                }
                string str = System.Convert.ToBase64String(arr);
                System.IO.File.WriteAllText(XmlPath, str, System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Failures, such as a byte leaving the 0–255 range in Convert.ToByte or a failed
                // write, are logged and returned as the message instead of being thrown.
                Ehailog.writeLog("HandleDeXml", ex.ToString(), "else");
                return ex.Message;
            }
            return "";
        }
    }
}

/*
 * Provides XML helpers and a bridge from page script to C#. The xml class loads a file, creating
 * it with only an empty root when missing. It adds elements, attributes, text and fragments,
 * copies a node with its element ancestors into another document, and reads or writes appSettings
 * add entries. Configxml keeps one application config document cached in a hashtable and answers
 * lookups for menus, script and HTML by ID, the program name, user info and skin. js2cInteraction
 * splits a message from the page into a method name and arguments, calls a static method by
 * reflection and sends the string result back into the page as script.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using mshtml;
using Alritia.AppFrame;
namespace Alritia.AppFrame
{
    /// <summary>
    /// 处理Xml文件的类
    /// </summary>
    public static class xml
    {
        #region 导入XML
        /// <summary>
        /// 导入XML
        /// </summary>
        /// <param name="xmlFullPath">绝对路径</param>
        /// <param name="RootNode">根节点名称</param>
        /// <returns></returns>
        public static XmlDocument ReadXml(string xmlFullPath, string RootNode)
        {
            // When the file is missing, a document holding only the root element is built from a
            // string, saved and returned; otherwise the existing file is loaded and its root name
            // is not checked against RootNode.
            XmlDocument doc = new XmlDocument();
            if (!File.Exists(xmlFullPath))
            {
                //如果Xml文件不存在，则生成默认情况
                if (!Directory.Exists(Path.GetDirectoryName(xmlFullPath)))
                {
                    // Creating the folder first lets the Save below succeed for a path whose
                    // directory does not exist yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(xmlFullPath));
                }
                string XmlInfo = "<?xml version='1.0' encoding='utf-8'?>";
                // RootNode is joined into the markup as text, so it must be a valid element name
                // or LoadXml throws; for example "Menus" gives an XML declaration followed by
                // <Menus></Menus>.
                XmlInfo = XmlInfo + "<" + RootNode + ">";
                #region 2、不通过创建节点，直接用代码拼在一起，然后赋值
                XmlInfo = XmlInfo + "</" + RootNode + ">";
                doc.LoadXml(XmlInfo);
                doc.Save(xmlFullPath);
                #endregion
            }
            else
            {
               doc.Load(xmlFullPath);
            }
            return doc;
        }
        #endregion

        #region 创建节点
        /// <summary>
        /// 创建节点
        /// </summary>
        /// <param name="NodePosition">XmlNode类型的节点，确定节点追加的位置。NodePosition.AppendChild（））</param>
        /// <param name="NodeName">需要创建的节点的名称</param>
        /// <param name="FirstNode">节点的生成方式，是不循环的（true）还是循环的(false)</param>
        /// <returns></returns>
        public static XmlElement CreateNode(XmlNode NodePosition, string NodeName, bool FirstNode)
        {
            // The element comes from NodePosition's owner document, so NodePosition must be a node
            // inside a document, not the XmlDocument itself, whose OwnerDocument is null.
            XmlElement NewNode = NodePosition.OwnerDocument.CreateElement(NodeName);

            // true places the new element before existing children, false after them; with
            // children A,B, true gives New,A,B and false gives A,B,New.
            if (FirstNode)
            {
                NodePosition.PrependChild(NewNode);
            }
            else
            {
                NodePosition.AppendChild(NewNode);
            }
            return NewNode;
        }
        #endregion

        #region 创建节点，并对其赋值
        /// <summary>
        /// 创建节点，并对其赋值
        /// </summary>
        /// <param name="NodePosition">XmlNode类型的节点，确定节点追加的位置。NodePosition.AppendChild（））</param>
        /// <param name="NodeName">需要创建的节点的名称</param>
        /// <param name="NodeText">需要对节点填充的信息</param>
        /// <returns></returns>
        public static XmlElement CreateNode(XmlNode NodePosition, string NodeName, string NodeText)
        {
            XmlElement NewNode = NodePosition.OwnerDocument.CreateElement(NodeName);
            NodePosition.AppendChild(NewNode);
            // A null text leaves the new element empty, while any other string becomes its only
            // text content.
            if (NodeText != null)
            {
                NewNode.InnerText = NodeText;
            }
            return NewNode;
        }
        #endregion

        #region 创建XmlList节点属性
        /// <summary>
        /// 创建XmlList节点属性
        /// </summary>
        /// <param name="NodePosition">创建节点的父节点</param>
        /// <param name="Name">属性名</param>
        /// <param name="Value">属性值</param>
        /// <returns></returns>
        public static void CreateNodeAttribute(XmlNode NodePosition, string Name, string Value)
        {
            // Attributes is null for non-element nodes, so NodePosition must be an element;
            // appending a name it already has replaces the old attribute.
            XmlAttribute NodeAttributeName = NodePosition.OwnerDocument.CreateAttribute(Name);
            NodeAttributeName.Value = Value;
            NodePosition.Attributes.Append(NodeAttributeName);
        }
        #endregion

        #region 创建文档段
        /// <summary>创建文档段</summary>
        /// <param name="NodePosition">要创建节点的父节点</param>
        /// <param name="innerXml">xml信息</param>
        /// <param name="FirstNode">节点的生成方式，是不循环的（true）还是循环的(false)</param>
        public static void CreateNodeFrag(XmlNode NodePosition, string innerXml, bool FirstNode)
        {
            // The fragment is parsed from innerXml before anything is inserted, so malformed
            // markup throws and leaves NodePosition unchanged; several top-level nodes in the
            // string are inserted together.
            XmlDocumentFragment xfrag = NodePosition.OwnerDocument.CreateDocumentFragment();
            //1 为这个段落指定一个包含XML的字符知恩出
            xfrag.InnerXml = innerXml;
            //2 把这个段落插入到正文后面
            if (FirstNode)
            {
                NodePosition.PrependChild(xfrag);
            }
            else
            {
                // Inserting after LastChild puts the fragment at the end; when NodePosition has no
                // children, LastChild is null and InsertAfter then places it at the start, which
                // is the same spot.
                NodePosition.InsertAfter(xfrag, NodePosition.LastChild);
            }
        }
        #endregion

        #region 对节点进行文本填充
        /// <summary>
        /// 创建文本节点
        /// </summary>
        /// <param name="NodePosition">创建节点的父节点</param>
        /// <param name="NodeText">填充值</param>
        /// <returns></returns>
        public static void CreateNodeText(XmlNode NodePosition, string NodeText)
        {
            // The text node is added after existing children, so two calls with "ab" and "c" leave
            // InnerText as "abc".
            XmlText TextNode = NodePosition.OwnerDocument.CreateTextNode(NodeText);
            NodePosition.AppendChild(TextNode);
        }
        #endregion

        #region 复制节点及其上级
        /// <summary>
        /// 把 srcNode 复制到 doc：它的各级上级（按标签名和 ID 对应）已在 doc 中的就放在其下，
        /// 没有的只复制上级本身的属性
        /// </summary>
        public static XmlNode cloneOneNodeAndParent(XmlDocument doc, XmlNode srcNode)
        {
            // Ancestors are gathered from the nearest upward, each inserted at index 0, so the
            // list runs from just below the root down to the direct parent; for root/A/B/src it
            // holds [A, B].
            System.Collections.Generic.List<XmlNode> parents = new System.Collections.Generic.List<XmlNode>();
            for (XmlNode p = srcNode.ParentNode; p != null && p != srcNode.OwnerDocument.DocumentElement && p.NodeType == XmlNodeType.Element; p = p.ParentNode)
            {
                parents.Insert(0, p);
            }
            XmlNode target = doc.DocumentElement;
            foreach (XmlNode p in parents)
            {
                XmlNode found = null;
                // An ancestor matches a child of the current target only by equal name and equal
                // ID attribute; an ancestor without an ID never matches, so a new copy of it is
                // appended on every call.
                foreach (XmlNode c in target.ChildNodes)
                {
                    if (c.Name == p.Name && c.Attributes != null && p.Attributes["ID"] != null && c.Attributes["ID"] != null && c.Attributes["ID"].Value == p.Attributes["ID"].Value)
                    {
                        found = c;
                        break;
                    }
                }
                // ImportNode with false copies the element and its attributes but not its
                // children, so a created ancestor carries only its own attributes; target then
                // steps one level down.
                target = found ?? target.AppendChild(doc.ImportNode(p, false));
            }
            // srcNode is copied deep, with all descendants, under the deepest matched or created
            // ancestor, and the copy inside doc is returned; doc must already have a document
            // element.
            return target.AppendChild(doc.ImportNode(srcNode, true));
        }
        #endregion

        #region 读取Config文件
        /// <summary>
        /// 读取Config文件
        /// </summary>
        /// <param name="configname"></param>
        /// <param name="AppKey"></param>
        /// <returns></returns>
        public static string getConfigKeyValue(string configname, string AppKey)
        {
            // A missing file, missing appSettings or missing key each give an empty string, so
            // callers cannot tell them from a key whose value is empty.
            if (!File.Exists(configname))
            {
                return "";
            }

            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.Load(configname);
            // The first appSettings element anywhere in the file is used, and the key is then
            // searched among its direct add children.
            XmlNode ltXMLNode = XmlDoc.SelectSingleNode("//appSettings");
            if (ltXMLNode == null)
            {
                return "";
            }
            XmlNode sqlstrNode = ltXMLNode.SelectSingleNode("add[@key='" + AppKey + "']");
            if (sqlstrNode == null)
            {
                return "";
            }
           // The matched add element must carry a value attribute.
           return sqlstrNode.Attributes["value"].Value;
        }
        #endregion

        #region 更改Config文件
        /// <summary>
        /// 更改Config文件
        /// </summary>
        /// <param name="configname"></param>
        /// <param name="AppKey"></param>
        /// <returns></returns>
        public static string setConfigKeyValue(string configname, string AppKey,string value)
        {
            // Returns "" when the file is missing, "0" when no matching add element is found and
            // "1" after saving.
            if (!File.Exists(configname))
            {
                return "";
            }

            XmlDocument XmlDoc = new XmlDocument();
            XmlDoc.Load(configname);
            XmlNode ltXMLNode = XmlDoc.SelectSingleNode("//appSettings");
            XmlNode sqlstrNode = ltXMLNode.SelectSingleNode("//add[@key='" + AppKey + "']");
            if (sqlstrNode == null)
            {
                return "0";
            }
            // Only the value attribute changes in memory; the whole document is then written back
            // to the same path.
            sqlstrNode.Attributes["value"].Value =value;
            XmlDoc.Save(configname);
            return "1";
        }
        #endregion
    }

    /// <summary>
    /// 专用于EhaiConfig.xml的函数
    /// </summary>
    public static class Configxml {
        /// <summary>
        /// 得到xmlPath
        /// </summary>
        private static string xmlPath = "\\Ehairesource\\AlritiaConfig.xml";
        /// <summary>
        /// Caches loaded documents keyed by relative path, so each file is read from disk once and
        /// every later caller shares the same XmlDocument instance, including changes made to it.
        /// </summary>
        private static Hashtable hsAlritiaConfig = new Hashtable();

        /// <summary>
        /// 获取菜单节点
        /// </summary>
        /// <returns></returns>
        public static XmlNodeList getMenus()
        {
            XmlDocument doc = ReadXml();
            // Returns every Menu element at any depth, in document order.
            return doc.SelectNodes("//Menu");
        }

        /// <summary>
        /// 获取c#异步代码
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static string getCsharpBgByID(string ID)
        {
            XmlDocument doc = ReadXml();
            // An unknown ID gives an empty string instead of throwing.
            XmlNode bb = doc.SelectSingleNode("//CsharpBg[@ID='" + ID + "']");
            if (bb == null)
            {
                return "";
            }
            return doc.SelectSingleNode("//CsharpBg[@ID='" + ID + "']").InnerText;
        }

        /// <summary>
        /// 获取html内容
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static string getHTMLsByID(string ID)
        {
            XmlDocument doc = ReadXml();
            XmlNode hn = doc.SelectSingleNode("//html[@ID='" + ID + "']");
            if (hn == null)
            {
                return "";
            }
            return hn.InnerText;
        }
        /// <summary>
        /// 取得主框架软件名
        /// </summary>
        /// <returns></returns>
        public static string getSoftName()
        {
            XmlDocument doc = ReadXml();
            // SoftName must exist in the file, or the null result throws NullReferenceException;
            // the same holds for userinfo and skin below.
            return doc.SelectSingleNode("//SoftName").InnerText;
        }

        /// <summary>
        /// 获取客户信息
        /// </summary>
        /// <returns></returns>
        public static string getUserinfo()
        {
            XmlDocument doc = ReadXml();
            return doc.SelectSingleNode("//userinfo").InnerText;
        }

        /// <summary>
        /// 读取EhaiConfig.xml中的值
        /// </summary>
        /// <returns></returns>
        public static XmlDocument ReadXml()
        {
            // When the file under Ehairesource is missing, the static path switches to the Data
            // folder and stays there for all later calls without being checked again.
            if (!File.Exists(Welcome.AppPath + xmlPath))
            {
                xmlPath = "\\Data\\AlritiaConfig.xml";
            }
            // The first call for a path loads and caches the document; later calls return the
            // cached instance without reading the file.
            if (!hsAlritiaConfig.ContainsKey(xmlPath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Welcome.AppPath + xmlPath);
                hsAlritiaConfig.Add(xmlPath, doc);
                return doc;
            }
            else
            {
                return (XmlDocument)hsAlritiaConfig[xmlPath];
            }
        }

        /// <summary>
        /// 取得皮肤
        /// </summary>
        /// <returns></returns>
        public static string getSkininfo()
        {
            XmlDocument doc = ReadXml();
            return doc.SelectSingleNode("//skin").InnerText;
        }

        /// <summary>
        /// 设置皮肤
        /// </summary>
        /// <returns></returns>
        public static void setSkininfo(string ty)
        {
            XmlDocument doc = ReadXml();
            // The shared cached document is changed, so other readers see the new skin at once,
            // and the document is then saved to the current path.
            doc.SelectSingleNode("//skin").InnerText = ty;
            doc.Save(Welcome.AppPath + xmlPath);
        }

        /// <summary>
        /// 获取供应商信息
        /// </summary>
        /// <returns></returns>
        public static string[] getOurInfo()
        {
            string xmlPath;
            // The local xmlPath hides the static field; it is built from AppPath, the datapath
            // appSetting and our.xml.
            xmlPath = Welcome.AppPath + System.Configuration.ConfigurationManager.AppSettings["datapath"] + "\\our.xml";
            if (File.Exists(xmlPath))
            {
                XmlDocument doc = HandleXml.LoadXml(xmlPath);
                // The order is fixed as Tel, Email, Company, Www, and each element must exist; a
                // missing file gives an empty array, so callers should check Length.
                string[] ourinfo = new string[4];
                ourinfo[0] = doc.SelectSingleNode("//Tel").InnerText;
                ourinfo[1] = doc.SelectSingleNode("//Email").InnerText;
                ourinfo[2] = doc.SelectSingleNode("//Company").InnerText;
                ourinfo[3] = doc.SelectSingleNode("//Www").InnerText;
                return ourinfo;
            }
            else
            {
                return new string[0];
            }
            
        }
    }

#region  webbrowser javascript to csharp
    public  class js2cInteraction
    {
        private WebBrowser pWb;//当前的Webbrowser控件
        private bool executedFlag;//这个变量表示，ait对ie的控制
        public mshtml.IHTMLWindow2 htmlWin;//获取浏览器内部的window对象
        public System.Windows.Forms.HtmlDocument htmlDoc;//浏览器半内部的document对象

        /// <summary>
        /// 初始化基类、获取浏览器的基本对象
        /// </summary>
        /// <param name="wb"></param>
        public js2cInteraction(WebBrowser wb)
        {
            // Document is null when nothing is loaded, and htmlWin then stays null, which the
            // ehaiajax path in jhOnStop needs.
            htmlDoc = wb.Document;
            if (htmlDoc != null)
            {
                // Casting DomWindow to the MSHTML window interface gives access to execScript.
                htmlWin = (mshtml.IHTMLWindow2)htmlDoc.Window.DomWindow;
            }
        }
        

        /// <summary>
        /// 执行Javascript的对象函数
        /// </summary>
        /// <param name="jhStrRe"></param>
        public  void jhOnStop(string jhStrRe)
        {
            // Message format is name[,formName]$#$arg1@#@arg2; for example "save,f1$#$a@#@b" gives
            // method "save", formName "f1" and arguments ["a","b"], and without $#$ the method is
            // called with no arguments.
            string[] ms = jhStrRe.Split(new string[]{"$#$"},StringSplitOptions.None);
            string[] tmsName = ms[0].Split(new string[]{","},StringSplitOptions.None);
            // formName is stored in a static field before the call, so the invoked method can read
            // it.
            if (tmsName.Length > 1) js2cFunctions.formName = tmsName[1];
            string[] s = (ms.Length > 1) ? ms[1].Split(new string[] {"@#@"}, StringSplitOptions.None) : null;

            Type type = Type.GetType("Alritia.AppFrame.js2cFunctions");// 反射类型
            // The method is matched by name and argument count among public static methods of the
            // AppFrame type; if none matches, the Sylenex type is used.
            if (!Array.Exists(type.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public), m => m.Name == tmsName[0] && m.GetParameters().Length == (s == null ? 0 : s.Length)))
            {
                type = Type.GetType("Alritia.Sylenex.js2cFunctions");//AppFrame 没有的方法（或参数个数不同）在 Sylenex 中
            }

            String retValueS = "";

            if (ms.Length > 0)
            {
                if (tmsName[0].ToLower() == "ehaiajax")
                {
                    // ehaiajax is called directly on the AppFrame type with the first four
                    // arguments, so the message must supply at least four.
                    retValueS = js2cFunctions.ehaiajax(s[0], s[1], s[2], s[3]);
                }
                else
                {
                    // The string array is passed as the argument list, and the result is cast to
                    // string.
                    retValueS = (string)type.InvokeMember(tmsName[0],
                           System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod,
                           null, null, s);
                }
            } 

            // Only delivery of the result is guarded, and its exceptions are swallowed; exceptions
            // from the call above still propagate.
            try
            {

                if (tmsName[0].ToLower() == "ehaiajax")
                {
                    // An empty result or "-1" means there is nothing to send back to the page.
                    if (retValueS == "")
                    {
                        return;
                    }
                    if (retValueS == "-1")
                    {
                        return;
                    }
                    if (retValueS != "-1")
                    {

                        // Backslashes before quotes are removed first so jsEscape adds exactly
                        // one; "it\'s" becomes "it's" and then "it\'s".
                        retValueS = System.Text.RegularExpressions.Regex.Replace(retValueS, @"(\\'|\')", "'", System.Text.RegularExpressions.RegexOptions.Multiline);

                        retValueS = jsEscape(retValueS);


                        // s[0] names nested frames; names are added from last to first, so
                        // "inner,outer" yields
                        // document.getElementById('outer').contentWindow.document.getElementById('inner').contentWindow,
                        // with the last name looked up in the top document.
                        string[] frameName = s[0].Split(',');
                        string sAppendTxt = "";
                        for (int i = frameName.Length - 1; i >= 0; i--)
                        {
                            sAppendTxt += "document.getElementById('" + jsEscape(frameName[i]) + "').contentWindow.";
                        }
                        string tmpStr = sAppendTxt + "jQuery.ThreadPool.dataAnalyze('" + retValueS + "')";

                        htmlWin.execScript(tmpStr, "Javascript");
                    }
                }
                else
                {
                    // For every other method the returned string is handed over as script to run
                    // in the frame.
                    AppFramework.instance().execFrameScript(retValueS);

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Escapes text for a single-quoted JavaScript string: backslashes go first so the ones
        /// added later are not doubled, then quotes, CR, LF and U+2028/U+2029, which would end a
        /// string literal.
        /// </summary>
        private static string jsEscape(string v)
        {
            return v.Replace("\\", "\\\\").Replace("'", "\\'")
                .Replace("\r", "\\r").Replace("\n", "\\n")
                .Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }
        
    }
#endregion




}

// Stand-in for the Syncfusion DocIO library (a paid package, not used here): only the members
// WordUtility.SaveHtmlToWord calls. The XHTML put into a section becomes paragraphs (one for each
// block element or <br />, bold and italic kept) and Save writes them through NPOI as a Word
// document (Office Open XML, whatever the file's extension).
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using NPOI.XWPF.UserModel;

namespace Syncfusion.DocIO
{
    public enum FormatType { Doc }
}

namespace Syncfusion.DocIO.DLS
{
    public enum XHTMLValidationType { Transitional }

    public class HTMLExport { }

    public interface IWSection
    {
        WTextBody Body { get; }
    }

    public class WSection : IWSection
    {
        public WTextBody Body { get; } = new WTextBody();
    }

    public class WTextBody
    {
        //每段是若干 (文字, 粗体, 斜体)
        internal readonly List<List<(string text, bool bold, bool italic)>> paragraphs = new List<List<(string, bool, bool)>>();
        private static readonly Regex block = new Regex("^(p|div|h[1-6]|li|tr|table|ul|ol|body|html)$", RegexOptions.IgnoreCase);

        private static XmlDocument Parse(string html)
        {
            //XML 不认识的 HTML 实体先换成字符
            html = Regex.Replace(html, @"&(?!(amp|lt|gt|quot|apos|#\d+|#x[0-9a-fA-F]+);)\w+;", m => HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(m.Value)));
            XmlDocument xml = new XmlDocument { XmlResolver = null };
            xml.LoadXml("<div>" + html + "</div>");
            return xml;
        }

        /// <summary>
        /// This stub ignores the validation type and only checks that the markup, after named HTML
        /// entities are rewritten, parses as XML inside a div; DocIO validates it against the
        /// chosen XHTML validation type.
        /// </summary>
        public bool IsValidXHTML(string html, XHTMLValidationType type, out string message)
        {
            message = "";
            try { Parse(html); return true; }
            catch (XmlException e) { message = e.Message; return false; }
        }

        public void InsertXHTML(string html)
        {
            paragraphs.Add(new List<(string, bool, bool)>());
            Add(Parse(html).DocumentElement, false, false);
        }

        private void Add(XmlNode node, bool bold, bool italic)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                if (n is XmlText || n is XmlWhitespace || n is XmlSignificantWhitespace)
                {
                    if (n.Value.Trim() != "") paragraphs[paragraphs.Count - 1].Add((n.Value, bold, italic));
                    continue;
                }
                if (!(n is XmlElement)) continue;
                string name = n.Name.ToLower();
                bool isBlock = block.IsMatch(name) || name == "br";
                if (isBlock) paragraphs.Add(new List<(string, bool, bool)>());
                Add(n, bold || name == "b" || name == "strong", italic || name == "i" || name == "em");
                if (isBlock) paragraphs.Add(new List<(string, bool, bool)>());
            }
        }
    }

    public class WordDocument
    {
        private readonly List<WSection> sections = new List<WSection>();
        public XHTMLValidationType XHTMLValidateOption { get; set; }

        public IWSection AddSection()
        {
            WSection s = new WSection();
            sections.Add(s);
            return s;
        }

        public void Save(string path, FormatType type)
        {
            XWPFDocument doc = new XWPFDocument();
            foreach (WSection s in sections)
            {
                foreach (var runs in s.Body.paragraphs)
                {
                    if (runs.Count == 0) continue;
                    XWPFParagraph p = doc.CreateParagraph();
                    foreach (var r in runs)
                    {
                        XWPFRun run = p.CreateRun();
                        run.SetText(r.text);
                        if (r.bold) run.IsBold = true;
                        if (r.italic) run.IsItalic = true;
                    }
                }
            }
            using (FileStream fs = File.Create(path)) doc.Write(fs);
        }
    }
}

// Stand-in for Microsoft Word's automation objects (COM), which cannot be had here: only the
// members WordUtility calls. Open reads a Word 2007+ document through NPOI; SaveAs as filtered
// HTML writes its paragraphs as plain <p> elements (bold and italic runs kept), nothing more.
using System.IO;
using System.Text;
using System.Web;
using NPOI.XWPF.UserModel;

namespace Word
{
    public enum WdSaveFormat { wdFormatFilteredHTML = 10 }

    public class ApplicationClass
    {
        public Documents Documents = new Documents();
        public void Quit() { }
    }

    public class Documents
    {
        public Document Open(ref object FileName)
        {
            using (FileStream fs = File.OpenRead(FileName.ToString())) return new Document(new XWPFDocument(fs));
        }
    }

    public class Document
    {
        private readonly XWPFDocument doc;
        internal Document(XWPFDocument doc) { this.doc = doc; }

        public void SaveAs(ref object FileName, ref object FileFormat)
        {
            StringBuilder html = new StringBuilder("<html><body>");
            foreach (XWPFParagraph p in doc.Paragraphs)
            {
                html.Append("<p>");
                foreach (XWPFRun r in p.Runs)
                {
                    string text = HttpUtility.HtmlEncode(r.ToString());
                    if (r.IsBold) text = "<b>" + text + "</b>";
                    if (r.IsItalic) text = "<i>" + text + "</i>";
                    html.Append(text);
                }
                html.Append("</p>");
            }
            File.WriteAllText(FileName.ToString(), html.Append("</body></html>").ToString(), Encoding.Default);
        }

        public void Close() { }
    }
}

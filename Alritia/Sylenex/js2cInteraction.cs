/*
 * Captures the document loaded in a WebBrowser, and its window as the mshtml IHTMLWindow2 COM
 * interface. htmlWin stays null when no document is loaded.
 */
using System.Windows.Forms;
using mshtml;

namespace Alritia.Sylenex
{
    public class js2cInteraction
    {
        public HtmlDocument htmlDoc = null;
        public mshtml.IHTMLWindow2 htmlWin = null;

        public js2cInteraction(WebBrowser wb)
        {
            // 获取当前文档对象
            htmlDoc = wb.Document;
            // 获取当前 window 对象
            if (htmlDoc != null)
                htmlWin = (mshtml.IHTMLWindow2)htmlDoc.Window.DomWindow;


        }
    }
}

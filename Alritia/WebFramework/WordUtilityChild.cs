/*
 * Converts a document to HTML through COM automation, either with the Word interop classes or by
 * late binding to the KWps.Application object, then reads the saved file back with getHtmlContent
 * into html. Both helpers report failure only by appending the exception message to errors,
 * leaving html unchanged. They quit the application in finally whether or not the conversion
 * succeeded.
 */
using System;
using System.Reflection;
using System.Text;

namespace Alritia.WebFramework
{
    /// <summary>
    /// Word 文档转 Html：有 Word 时用 Word 另存为筛选过的网页，否则用 WPS 文字
    /// </summary>
    public static partial class WordUtility
    {
        private static void wordToHtmlChild(object docPath, string savefilehtml, ref StringBuilder errors, ref string html)
        {
            Word.ApplicationClass word = null;
            try
            {
                word = new Word.ApplicationClass();
                Word.Document doc = word.Documents.Open(ref docPath);
                object target = savefilehtml;
                object format = Word.WdSaveFormat.wdFormatFilteredHTML;
                doc.SaveAs(ref target, ref format);
                doc.Close();
                html = getHtmlContent(savefilehtml);
            }
            catch (Exception e)
            {
                errors.Append(e.Message);
            }
            finally
            {
                if (word != null) word.Quit();
            }
        }

        //WPS 文字的自动化对象与 Word 相同，按名称调用
        private static void wpsToHtmlChild(object docPath, string savefilehtml, ref StringBuilder errors, ref string html)
        {
            object wps = null;
            try
            {
                // Passing true makes GetTypeFromProgID throw when the ProgID is not registered;
                // that lands in the catch, and wps stays null, so Quit is skipped.
                wps = Activator.CreateInstance(Type.GetTypeFromProgID("KWps.Application", true));
                object docs = wps.GetType().InvokeMember("Documents", BindingFlags.GetProperty, null, wps, null);
                // Members are reached by name through InvokeMember, so arguments go in an object
                // array instead of by ref as the Word interop calls take them.
                object doc = docs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod, null, docs, new object[] { docPath });
                doc.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, doc, new object[] { savefilehtml, 10 });
                doc.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, doc, null);
                html = getHtmlContent(savefilehtml);
            }
            catch (Exception e)
            {
                errors.Append(e.Message);
            }
            finally
            {
                if (wps != null) wps.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod, null, wps, null);
            }
        }
    }
}

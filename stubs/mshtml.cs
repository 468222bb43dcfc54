// Stand-in for Internet Explorer's mshtml interop (COM). There is no Internet Explorer here:
// the window object records the scripts it is asked to run, so the program's answers to the
// page can be read back; no script engine runs them.
using System.Collections.Generic;

namespace mshtml
{
    public interface IHTMLWindow2
    {
        object execScript(string code, string language);
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMNode parentNode { get; }
        IHTMLDOMNode removeChild(IHTMLDOMNode oldChild);
    }

    public class HTMLWindow2Class : IHTMLWindow2
    {
        public readonly List<string> Scripts = new List<string>();

        public object execScript(string code, string language)
        {
            lock (Scripts)
            {
                Scripts.Add(code);
            }
            return null;
        }
    }
}

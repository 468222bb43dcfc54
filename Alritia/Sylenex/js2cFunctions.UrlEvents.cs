/*
 * Combines an optional script file or resource with optional inline script and stores the text
 * under a URL in the shared DictUrlEvent map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mshtml;
using System.Web;
using System.Windows.Forms;
using System.IO;
namespace Alritia.Sylenex
{
    public static partial class js2cFunctions
    {
        
         static public void AddUrlEvent(string url,string evscript,string fscript)
        {
            StringBuilder sb = new StringBuilder();

            // Both fscript and evscript must be non-null, since Trim is called on them.
            if (fscript.Trim() != string.Empty)
            {
                string df = AppFramework.AppPath + Path.DirectorySeparatorChar + fscript;
                // A file under AppPath takes precedence; otherwise getrescontent supplies fscript.
                if (File.Exists(df))
                {
                    sb.Append(File.ReadAllText(df,Encoding.UTF8));
                }
                else
                {
                    sb.Append(getrescontent(fscript));
                }
               
            }

            // Inline script follows the file or resource text in the combined string.
            if (evscript.Trim() != string.Empty)
            {
                sb.Append(evscript);
            }

            // A repeated URL replaces its earlier script rather than appending to it.
            if (!DictUrlEvent.ContainsKey(url))
                DictUrlEvent.Add(url, sb.ToString());
            else
                DictUrlEvent[url] = sb.ToString();
        }
    }
}

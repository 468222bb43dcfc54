/*
 * Holds shared separator characters, each the first character of a URL-decoded escape, plus start
 * and end marker strings, as static fields for the application frame.
 */
using System.Web;

namespace Alritia.AppFrame
{
   public static class  AlritiaGlobal
    {
        public static char SplitInChar = HttpUtility.UrlDecode("%18")[0];
        public static char MsgSplitChar = HttpUtility.UrlDecode("%17")[0];
        public static char SplitChar = HttpUtility.UrlDecode("%16")[0];
        public static char PmSplitChar = HttpUtility.UrlDecode("%15")[0];

        public static string SecretCharStart = "%11_";
        public static string SecretCharEnd = "%12";
    }
}

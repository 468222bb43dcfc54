/*
 * Waits 120 seconds and then looks for a newer version, passing any answer to the form through the
 * ds delegate on the UI thread. When the SoftType setting is "1" or "2", the check is an HTTP
 * request to the Server setting and the web service is never tried. Otherwise the upgrade web
 * service is asked. Exceptions are swallowed, and the check runs once.
 */
using System;
using System.Web;
using System.Windows.Forms;

namespace Alritia.Sylenex
{
    class UpgradeTread
    {
        AppFramework pf;
        DeupgradeShow ds;
        public UpgradeTread(AppFramework appform,DeupgradeShow degrade)
        {
            pf = appform;
            ds = degrade;
        }

        public void Run()
        {
            System.Threading.Thread.Sleep(120000);
            if (pf.InvokeRequired)
            {
                try
                {
                    Alritia.Sylenex.Properties.Settings set = new Alritia.Sylenex.Properties.Settings();
                    string softType = set.SoftType;
                    if (!string.IsNullOrEmpty(softType))
                    {
                        if (softType.Trim() == "1" || softType.Trim() == "2")
                        {
                            string productway = RegistrationInfo.isReg ? RegistrationInfo.ProductNo : "sylenex";
                            string upgradeway = set.upgradeserverpath;
                            string upgradeurl = "g.asmx?uid=" + productway + "&vn=" + Application.ProductVersion + "&type=" + (string.IsNullOrEmpty(upgradeway) ? "" : upgradeway);
                            string myserverway = set.Server;
                            string msg = new requestClass(myserverway).requestMethod(upgradeurl);
                            // An empty reply or "-1" shows nothing. Any other reply is URL-decoded
                            // before it is passed on.
                            if (msg != "" && msg != "-1")
                            {
                                pf.BeginInvoke(ds, new object[] { HttpUtility.UrlDecode(msg) });
                            }
                            return;
                        }
                    }
                    if (AppFramework.myUpgradeService.isUpgradeConnect())
                    {
                        string verno = RegistrationInfo.isReg ? RegistrationInfo.ProductNo : "";
                        string rtn = AppFramework.myUpgradeService.isNewVersionByNo(RegistrationInfo.FullVersion + Sp.s1 + verno);
                        pf.BeginInvoke(ds, new object[] { rtn });
                    }
                }
                catch
                {
                }
            }
        }
    }
}

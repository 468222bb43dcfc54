/*
 * Waits 400 seconds, then fetches main-version upgrade information for a registered copy when the
 * upgrade service answers. The reply string is passed to the form through the ds delegate on the
 * UI thread. The check runs once, and every exception raised during the fetch is swallowed.
 */
namespace Alritia.Sylenex
{
    class MainVerup
    {
        AppFramework pf;
        DeMainVerupShow ds;
        public MainVerup(AppFramework appform, DeMainVerupShow degrade)
        {
            pf = appform;
            ds = degrade;
        }

        public void Run()
        {
            System.Threading.Thread.Sleep(400000);
            // This is false when Run executes on the UI thread or when the form's handle does not
            // exist yet; in that case nothing is fetched.
            if (pf.InvokeRequired)
            {
                if (RegistrationInfo.isReg)
                {
                    try
                    {
                        if (AppFramework.myUpgradeService.isUpgradeConnect())
                        {
                            // Only registered copies are checked. The request joins the build
                            // number and the product number with Sp.s1.
                            string msgb = AppFramework.myUpgradeService.getMainVerUpgradeInfo(RegistrationInfo.BuildNumber + Sp.s1 + RegistrationInfo.ProductNo);
                            pf.BeginInvoke(ds, new object[] { msgb });
                        }                        
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}

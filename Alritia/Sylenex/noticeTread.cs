/*
 * Waits 250 seconds, then fetches the notice for the product number when the copy is registered
 * and the report service answers. The notice is passed to the form through ds on the UI thread.
 * Exceptions from the fetch are written to trace output.
 */
namespace Alritia.Sylenex
{
    class noticeTread
    {
        AppFramework pf;
        DenoticeShow ds;
        public noticeTread(AppFramework appform, DenoticeShow degrade)
        {
            pf = appform;
            ds = degrade;
        }

        public void Run()
        {
            System.Threading.Thread.Sleep(250000);
            // When this is false, or when the copy is not registered, no new thread is started and
            // the repetition ends.
            if (pf.InvokeRequired)
            {
                if (RegistrationInfo.isReg)
                {
                    try
                    {
                        if (AppFramework.myReportService.isRConnect())
                        {
                            string msgb = AppFramework.myReportService.getNotice(RegistrationInfo.ProductNo);
                            pf.BeginInvoke(ds, new object[] { msgb });
                        }
                    }
                    catch (System.Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex);
                    }
                    // Reschedules itself on a new background thread, so the fetch repeats
                    // every 250 seconds while registered, also after a failed fetch.
                    System.Threading.Thread myThread250 = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
                    myThread250.IsBackground = true;
                    myThread250.Start(); //启动新线程
                }
            }
        }
    }
}

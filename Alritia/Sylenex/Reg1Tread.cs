/*
 * After sleeping itime milliseconds, checks a registered copy's activation against
 * AppFramework.mySoftService and revokes the registration locally when the service rejects it. The
 * request joins four values with Sp.s1: the product number, the current machine number, the ga
 * result for the registered machine number plus the product number, and the full version. If the
 * first attempt throws, the service URL is switched to RegistrationInfo.strMyServer and the check
 * is repeated once. If that attempt also throws, Run is started again on a new background thread,
 * which sleeps itime again before retrying.
 */
namespace Alritia.Sylenex
{
    class Reg1Tread
    {
        AppFramework pf;
        DeRegShow ds;
        int itime;
        public Reg1Tread(AppFramework appform,DeRegShow degrade,int inttime)
        {
            pf = appform;
            ds = degrade;
            itime = inttime;
        }

        public void Run()
        {
            System.Threading.Thread.Sleep(itime);
            if (pf.InvokeRequired)
            {
                if(RegistrationInfo.isReg)
                {
                    string verno = RegistrationInfo.FullVersion;
                    //获取机器码

                    try
                    {
                        if (AppFramework.mySoftService.isAcConnect())
                        {
                            string macno = RegistrationInfo.checkMachineNo();
                            // An empty machine number ends the check without revoking anything and
                            // without scheduling a retry.
                            if (macno == "")
                            {
                                return;
                            }

                            int irtn = AppFramework.mySoftService.isRegistered(RegistrationInfo.ProductNo + Sp.s1 + macno + Sp.s1 + CodeGenerator.instance().ga(RegistrationInfo.regMachineNo + RegistrationInfo.ProductNo) + Sp.s1 + verno);
                            // Replies 2, -1 and -2 revoke the registration. The registration flag
                            // is cleared, the product's stored registration data is deleted, and
                            // ds, which takes no arguments, is queued on the UI thread.
                            if (irtn == 2 || irtn == -1 || irtn == -2)
                            {
                                RegistrationData.isReg = false;
                                RegistrationInfo.delReginfo(null, RegistrationInfo.ProductNo);
                                pf.BeginInvoke(ds);
                                return;
                            }
                            // Reply 3 copies Data\AlritiaFrame.dll over the copy in the
                            // application folder. Copy failures are ignored.
                            if (irtn == 3) //遇到破解文件检测是否需要重放
                            {
                                string sylenexFile = AppFramework.AppPath + "\\Data\\AlritiaFrame.dll";
                                try
                                {
                                    if (System.IO.File.Exists(sylenexFile))
                                    {
                                        System.IO.File.Copy(sylenexFile, AppFramework.AppPath + "\\AlritiaFrame.dll", true);
                                    }
                                }
                                catch
                                {
                                }
                            }

                        }
                    }
                    catch
                    {
                        // The new URL stays on the shared service object, so later calls through
                        // mySoftService also go to this server.
                        AppFramework.mySoftService.Url = "http://" + RegistrationInfo.strMyServer + "/SyleNexWebservice/ActivateService.asmx";

                        try
                        {
                            if (AppFramework.mySoftService.isAcConnect())
                            {
                                string macno = RegistrationInfo.checkMachineNo();
                                if (macno == "")
                                {
                                    return;
                                }
                                int irtn1 = AppFramework.mySoftService.isRegistered(RegistrationInfo.ProductNo + Sp.s1 + macno + Sp.s1 + CodeGenerator.instance().ga(RegistrationInfo.regMachineNo + RegistrationInfo.ProductNo) + Sp.s1 + verno);
                                if (irtn1 == 2 || irtn1 == -1 || irtn1 == -2)
                                {
                                    // Only this fallback path records the server through
                                    // AppSystem.setWebServer before revoking. Reply 3 is not
                                    // handled on this path.
                                    AppSystem.setWebServer("2" + Sp.s1 + RegistrationInfo.strMyServer);
                                    RegistrationData.isReg = false;
                                    RegistrationInfo.delReginfo(null, RegistrationInfo.ProductNo);
                                    pf.BeginInvoke(ds);
                                    return;
                                }
                            }
                        }
                        catch
                        {
                            // The new thread repeats the whole check, and its first attempt
                            // already uses the fallback URL set above.
                            System.Threading.Thread myThread3600000 = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
                            myThread3600000.IsBackground = true;
                            myThread3600000.Start(); //启动新线程
                        }

                    }
                }
            }
        }
    }
}

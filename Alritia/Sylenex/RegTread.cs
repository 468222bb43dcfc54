/*
 * After sleeping itime milliseconds, revokes a registered copy locally in two cases: the current
 * machine number differs from the registered one, or the product's period check returns anything
 * other than "0". Revoking clears the flag, records the current machine number, deletes the
 * product's stored registration and queues ds on the UI thread.
 */
using System;

namespace Alritia.Sylenex
{
    class RegTread
    {
        AppFramework pf;
        DeRegShow ds;
        int itime;
        public RegTread(AppFramework appform,DeRegShow degrade,int inttime)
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
                try
                {

                    if (RegistrationInfo.isReg)
                    {
                        string strMacNo = RegistrationInfo.checkMachineNo().Trim();
                        // An empty machine number skips the comparison. The two checks are
                        // independent, so both can fire and queue ds twice. Any exception, such as
                        // one from a null regMachineNo, is swallowed.
                        if (strMacNo != "" && strMacNo != RegistrationInfo.regMachineNo.Trim())
                        {
                            RegistrationData.isReg = false;
                            RegistrationData.regMachineNo = strMacNo;
                            RegistrationInfo.delReginfo(null, RegistrationInfo.ProductNo);
                            pf.BeginInvoke(ds);
                        }

                        string msg1 = RegistrationInfo.checkPNoperiod(RegistrationInfo.ProductNo);
                        
                        if (msg1 != "0")
                        {   
                            RegistrationData.isReg = false;
                            RegistrationData.regMachineNo = strMacNo;
                            RegistrationInfo.delReginfo(null, RegistrationInfo.ProductNo);
                            pf.BeginInvoke(ds);
                        }
                    }
                }
                catch
                {
                }
            }
        }
    }
}

/*
 * Runs three steps in order: it sets the registry value OPCSYSTEMDIR to the folder, reads the
 * device tree and prints it, then polls one read job until it is done. The exit code is 0 only
 * when the tree loads and the job ends with status Fertig; otherwise it is 1.
 */
using Microsoft.Win32;
using SWCOM;
using System;
using System.IO;
using System.Threading;

namespace SWCOMExample
{
    /// <summary>
    /// Loads the plant of an OPC system folder (default: plant\ beside the exe) through SWCOM_Local,
    /// prints its couplers, devices and data points and reads data point 1 of device 1.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // GetFullPath turns a relative argument into an absolute path against the current
            // directory, so the registry always gets a full path.
            string Dir = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plant"));
            // CreateSubKey opens the key or creates it. Writing under LocalMachine needs
            // administrator rights.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GARNENO\SYSTEM"))
                key.SetValue("OPCSYSTEMDIR", Dir);

            SWCOM_Local SWC = new SWCOM_Local();
            // ReadDeviceTree reports a failure by returning the exception instead of throwing it,
            // so the result is checked here.
            Exception e = SWC.ReadDeviceTree(DeviceTreeSource.FRAKONET_OPC_SYSTEM, null, false);
            if (e != null)
            {
                Console.WriteLine("Fehler: " + e.Message);
                return 1;
            }
            foreach (Datensammler DS in SWC.DeviceTree.DSList)
                foreach (Buskoppler BK in DS.BKList)
                {
                    Console.WriteLine("BK{0} {1} ({2}): {3}", BK.ID.BK, BK.Name, BK.TypStr, BK.VerbindungsStr);
                    foreach (Gerät GR in BK.GRList)
                    {
                        Console.WriteLine("  GR{0} {1}, Typ {2}", GR.ID, GR.Name, GR.TypNr);
                        foreach (DP_Base DP in GR.DP.DPList.Values)
                            Console.WriteLine("    DP{0} {1}: {2} x {3}", DP.Nr, DP.Name, DP.Type, DP.Mul);
                    }
                }

            SysAuftrag_Double SA = new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 1));
            float Fortschritt;
            bool Abgeschlossen;
            // The loop ends only when DoAuftrag sets Abgeschlossen. It calls DoAuftrag again every
            // 50 ms, and Fortschritt is not used.
            do
            {
                SWC.DoAuftrag(SA, out Fortschritt, out Abgeschlossen);
                Thread.Sleep(50);
            } while (!Abgeschlossen);
            Console.WriteLine("GR1 DP1 = {0} ({1})", SA.Value, SA.Status);
            return SA.Status == AuftragsStatus.Fertig ? 0 : 1;
        }
    }
}

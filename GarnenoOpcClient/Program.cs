using SWTOOLS;
using System.Threading;

namespace SyneTec
{
    /// <summary>
    /// GarnenoOpcClient.exe, as the service CalmeLor starts it: runs the OPC clients until
    /// CloseRequested is set, by the service through OPCCLIENT.INI or by the watchdog.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            LogText.Write_Line(Loglevel.Info, string.Format("*** GarnenoOpcClient START (V{0}) ***", swtools.GetMainAssemblyName().Version));
            GarnenoOPCClientsManagment manager = new GarnenoOPCClientsManagment();
            OPCErrors sc = manager.Start();
            LogText.Write_Line(Loglevel.Info, string.Format("Start des OPC-Clients: {0}", sc));
            // Without a configuration nothing runs, and the service starts the client anew. A
            // restart after a new Config_Version stops and starts the manager inside its watcher.
            if (!manager.IsRunning) return;
            while (!manager.CloseRequested)
                Thread.Sleep(500);
            if (manager.IsRunning) manager.Stop();
            LogText.Write_Line(Loglevel.Info, "*** GarnenoOpcClient STOP ***");
        }
    }
}

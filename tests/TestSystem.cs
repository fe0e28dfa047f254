using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A new temporary system folder, with the registry (HKLM\SOFTWARE\GARNENO\SYSTEM) pointing at
    /// it, as an installation of the suite has it.
    /// </summary>
    public class TestSystem : IDisposable
    {
        public readonly string Dir;

        public TestSystem()
        {
            Dir = Path.Combine(Path.GetTempPath(), "suite_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "KONFIGPRGDATA", "FRAKONET-OPC-CLIENT"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GARNENO\SYSTEM"))
            {
                key.SetValue("SYSTEMDIR", Dir);
                key.SetValue("PROGRAMDIR", Path.Combine(Dir, "PROGRAMM"));
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}

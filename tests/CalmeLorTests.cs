/*
 * Tests the service class Service1 by subclassing it and calling OnStart, OnStop and the
 * non-public Watchdog directly, much as mono-service would. Service.Create builds a TestSystem,
 * copies the client executable and its libraries from the test's output folder into the system's
 * program folder, and saves a default client configuration, so that OnStart finds a client it can
 * run. The subclass reads Service1's private fields Proc, WatchdogTimer and
 * ApplicationRunCheckTimer by reflection. WaitForClient and NewClient poll the client's log and
 * the Proc field against deadlines, because the service's timers start and restart the client on
 * their own. Dispose stops the timers, kills a live client and removes the test system.
 */
using CalmeLor;
using ConfigFile;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The service as mono-service drives it (OnStart, its timers, OnStop), supervising the real
    /// client in the test system's program folder.
    /// </summary>
    public class CalmeLorTests
    {
        class Service : Service1, IDisposable
        {
            public readonly TestSystem Sys;
            public readonly string ClientLog;

            /// <summary>
            /// Each call makes a new TestSystem, so the program folder starts empty and File.Copy,
            /// which does not overwrite, cannot clash. A file missing from the output folder makes
            /// Create throw before any service starts. The test treats a null result of SaveToFile
            /// as success.
            /// </summary>
            public static Service Create()
            {
                TestSystem sys = new TestSystem();
                string bin = AppDomain.CurrentDomain.BaseDirectory, dir = Path.Combine(sys.Dir, "PROGRAMM", "FRAKONET-OPC-CLIENT");
                Directory.CreateDirectory(dir);
                foreach (string f in new[] { "GarnenoOpcClient.exe", "ConfigFile.dll", "GeräteKonfiguration.dll", "DrameNo.dll", "MireTo.dll", "SWTOOLS.dll", "FRAKONET_Tools.dll", "TELTATEC_Tools.dll", "Softing.OPCToolbox.dll" })
                    File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
                Assert.Null(Config_File.SaveToFile(Path.Combine(sys.Dir, "KONFIGPRGDATA", "FRAKONET-OPC-CLIENT", "OPCCLIENT_CONFIG.XML"), OPCCLIENT_SETTINGS.Create_OpcClientSettings()));
                // The client's log lies in the LOG subfolder of the program folder; WaitForClient
                // and the first test read it.
                return new Service(sys, Path.Combine(dir, "LOG", "GarnenoOpcClient.LOG"));
            }

            Service(TestSystem sys, string clientLog) { Sys = sys; ClientLog = clientLog; }

            /// <summary>
            /// Proc reads the private field anew on each access, so after a restart it gives the
            /// new process, which NewClient compares by reference with the old one.
            /// </summary>
            public Process Proc { get { return (Process)Field("Proc"); } }

            object Field(string name)
            {
                return typeof(Service1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            }

            public void StartService() { OnStart(null); }
            public void StopService() { OnStop(); }
            /// <summary>
            /// Invoke runs Watchdog once on the test thread with a single null argument, so the
            /// asserts after each call see the result of that one pass.
            /// </summary>
            public void Watchdog() { typeof(Service1).GetMethod("Watchdog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, new object[] { null }); }

            /// <summary>
            /// Waits until the client has started for the given time: a request that comes
            /// earlier is taken back by its start.
            /// </summary>
            public void WaitForClient(int Starts)
            {
                // The OK line is counted over the whole log, so Starts is cumulative: after two
                // restarts the third start is awaited with 3. On timeout the method returns
                // silently, and the caller's later asserts fail instead.
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                while (Count(ClientLog, "Start des OPC-Clients: OK") < Starts && DateTime.UtcNow < end) Thread.Sleep(200);
            }

            static int Count(string file, string text)
            {
                // Splitting on the text gives one piece more than there are matches, e.g. two
                // matches give three pieces, hence the minus one. An IOException, which includes a
                // log not yet written (FileNotFoundException derives from it), counts as zero so
                // that polling goes on.
                try { return File.ReadAllText(file).Split(new[] { text }, StringSplitOptions.None).Length - 1; }
                catch (IOException) { return 0; }
            }

            /// <summary>
            /// Because Service itself lists IDisposable, the using blocks call this method. The
            /// timers are disposed before the kill, so that neither can start another client
            /// afterwards.
            /// </summary>
            public new void Dispose()
            {
                // mono-service ends the process after OnStop; here the timers are ended instead.
                ((Timer)Field("WatchdogTimer")).Dispose();
                ((Timer)Field("ApplicationRunCheckTimer")).Dispose();
                if (!Proc.HasExited) Proc.Kill();
                Sys.Dispose();
            }
        }

        /// <summary>
        /// Polls for up to 30 seconds until Proc holds a process other than old that is still
        /// running, then asserts exactly that, so a timeout ends as a test failure rather than a
        /// hang.
        /// </summary>
        static Process NewClient(Service s, Process old)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            while ((s.Proc == old || s.Proc.HasExited) && DateTime.UtcNow < end) Thread.Sleep(200);
            Assert.NotSame(old, s.Proc);
            Assert.False(s.Proc.HasExited);
            return s.Proc;
        }

        [Fact]
        public void StartsTheClient_RestartsItEachTimeItExits_AndStopClosesIt()
        {
            using (Service s = Service.Create())
            {
                s.StartService();
                Process first = s.Proc;
                Assert.False(first.HasExited);
                // Each kill waits for the matching start line first, since a request that comes
                // earlier is taken back by the client's start.
                s.WaitForClient(1);
                first.Kill();
                Process second = NewClient(s, first);
                s.WaitForClient(2);
                second.Kill();
                Process third = NewClient(s, second);
                s.WaitForClient(3);
                // StopService must end the client before it returns, and the log must show the
                // client was asked to close rather than being killed.
                s.StopService();
                Assert.True(third.HasExited);
                Assert.Contains("CloseRequested = TRUE", File.ReadAllText(s.ClientLog));
            }
        }

        [Fact]
        public void StaleWatchdogOrValues_RestartTheClient()
        {
            using (Service s = Service.Create())
            {
                s.StartService();
                Process first = s.Proc;
                s.WaitForClient(1);
                // With the client just started, a watchdog pass must keep the same process.
                s.Watchdog();
                Assert.Same(first, s.Proc);
                // Backdating OPCCLIENT.INI's write time by one minute makes the next Watchdog pass
                // end the client; unlike the polled restart, the exit must already have happened
                // when Watchdog returns.
                File.SetLastWriteTimeUtc(Path.Combine(s.Sys.Dir, "KONFIGPRGDATA", "FRAKONET-OPC-CLIENT", "OPCCLIENT.INI"), DateTime.UtcNow.AddMinutes(-1));
                s.Watchdog();
                Assert.True(first.HasExited);
                Process second = NewClient(s, first);
                // Values not read for more than twice their interval restart the client too.
                s.WaitForClient(2);
                // The oldest read time stamp is set three minutes back; the write must succeed
                // before Watchdog reads it.
                Assert.True(new MireTo.OpcClientController().WriteOldestValueReadTimeStamp(DateTime.UtcNow.AddMinutes(-3), DateTime.UtcNow, 60, 0));
                s.Watchdog();
                Assert.True(second.HasExited);
                NewClient(s, second);
            }
        }
    }
}

/*
 * Runs one background reading thread per OPC server. The thread opens a Softing DA session, starts
 * a read on each group when it is due, and the completion callback writes every value into the
 * server's history data and the log. A 10 s timer, started with the thread, starts the thread
 * again once it has ended after a lost connection or after three read timeouts in a row. The
 * static lock serialises group reads, completion handling and data file renaming across all
 * instances. Start_OpcServerThread begins the work; Stop_OpcServerThread or Dispose ends it.
 */
using System;
using ConfigFile;
using Softing.OPCToolbox.Client;
using Softing.OPCToolbox;
using SWTOOLS;
using System.Diagnostics;
using System.Threading;
using MireTo;
using System.Timers;

namespace SyneTec
{
    public class GarnenoOpcClient : IDisposable
    {
        /// <summary>
        /// Counts thread starts over all instances; thread names and log lines show its value at
        /// the moment they are written.
        /// </summary>
        private static int ThreadNr = 0;
        /// <summary>
        /// Shared by all instances. It serialises group reads, completion handling and data file
        /// renaming across every server.
        /// </summary>
        public static object SyncStatic = new object();

        /// <summary>
        /// Guards only dateOfOldestValue, which the completion callback writes and other threads
        /// read.
        /// </summary>
        private object Sync = new object();
        /// <summary>
        /// Makes Dispose run its body once even when called from several threads.
        /// </summary>
        private object SyncDispose = new object();
        private bool disposed = false;

        public ushort OpcServerId;
        private OPCCLIENT_SETTINGS config = null;
        private OpcClientController oCC = null;
        private string dataDir;
        private ServerHistoryData SHD = null;
        private Thread opcServerThread;
        /// <summary>
        /// Set by the reading thread after its connect attempt and cleared in its finally block;
        /// Stop_OpcServerThread waits on it.
        /// </summary>
        private bool oPCClientBereit;
        private bool serverConnectionLost;
        /// <summary>
        /// Stop request for the reading thread, checked once per loop cycle; the thread also sets
        /// it itself after a failed connect or read start.
        /// </summary>
        private bool beenden_des_OpcServerThreads_Angefordert = false;
        /// <summary>
        /// Size of the read timeout budget that count_NoReadEventDetected counts down from.
        /// </summary>
        private const int MaxReadTimeoutErrors = 3;
        /// <summary>
        /// Remaining read timeouts before a restart: 3 after a thread start or any completion, one
        /// less per group timeout, never below 0.
        /// </summary>
        private int count_NoReadEventDetected;
        /// <summary>
        /// Earliest valid timestamp of the last completed read; starts at the construction time in
        /// UTC.
        /// </summary>
        private DateTime dateOfOldestValue;
        private System.Timers.Timer ThreadControlTimer;
        public bool OPCClientBereit
        {
            get
            {
                return this.oPCClientBereit;
            }
        }

        public bool ServerConnectionLost
        {
            get
            {
                return this.serverConnectionLost;
            }
        }

        public int Count_NoReadEventDetected
        {
            get
            {
                return count_NoReadEventDetected;
            }
            set
            {
                count_NoReadEventDetected = value;
            }
        }

        public DateTime DateOfOldestValue
        {
            get
            {
                lock (Sync)
                {
                    return dateOfOldestValue;
                }
            }
            set
            {
                lock (Sync)
                {
                    dateOfOldestValue = value;
                }
            }
        }

        /// <summary>
        /// Refills the budget to 3; "reset" means full here, since the counter counts down towards
        /// 0.
        /// </summary>
        public void Reset_Count_noReadEventDetected()
        {
            Count_NoReadEventDetected = MaxReadTimeoutErrors;
        }

        /// <summary>
        /// A null result from SHD counts as success. The static lock keeps completions of every
        /// server from writing entries during the rename.
        /// </summary>
        public OPCErrors RenameDataFile()
        {
            lock (SyncStatic)
            {
                if (SHD.RenameDataFile() == null)
                    return OPCErrors.OK;
                return OPCErrors.errRenameDataFileFailed;
            }
        }
        /// <summary>
        /// A null result from SHD counts as success; anything else maps to errDeleteDataFileFailed.
        /// </summary>
        public OPCErrors DeleteDataFile()
        {
            if (SHD.DeleteDataFile() == null)
                return OPCErrors.OK;
            else
                return OPCErrors.errDeleteDataFileFailed;
        }
        /// <summary>
        /// Builds the history store and the 10 s timer, but neither the timer nor the thread is
        /// started here.
        /// </summary>
        public GarnenoOpcClient(ushort OpcServerId, OPCCLIENT_SETTINGS Config, string DataDir, OpcClientController OCC)
        {
            this.OpcServerId = OpcServerId;
            config = Config;
            dataDir = DataDir;
            oCC = OCC;
            SHD = new ServerHistoryData(OpcServerId, Config, DataDir, oCC);
            ThreadControlTimer = new System.Timers.Timer(10000);
            DateOfOldestValue = DateTime.UtcNow;
        }

        /// <summary>
        /// Each call creates a new thread object: STA, background so it cannot keep the process
        /// alive, lowest priority. Failures are logged and returned as
        /// errOpcServerThreadStartFailed instead of thrown.
        /// </summary>
        public OPCErrors Start_OpcServerThread()
        {
            try
            {
                ThreadNr++;
                opcServerThread = new Thread(new ThreadStart(DoOpcServerReading));
                opcServerThread.Name = string.Format("OpcServerReadingThread_Server_{0}_{1}", this.OpcServerId, ThreadNr);
                opcServerThread.SetApartmentState(ApartmentState.STA);
                opcServerThread.IsBackground = true;
                opcServerThread.Priority = ThreadPriority.Lowest;
                // Cleared before the thread runs, so a Stop right after this start is not lost.
                beenden_des_OpcServerThreads_Angefordert = false;
                opcServerThread.Start();
                // One Elapsed handler, however often the timer restarts the thread; Stop removes it.
                ThreadControlTimer.Elapsed -= new ElapsedEventHandler(ThreadControlTimer_Elapsed);
                ThreadControlTimer.Elapsed += new ElapsedEventHandler(ThreadControlTimer_Elapsed);
                LogText.Write_Line(Loglevel.DetailForDebugging, string.Format("{0} wird gestartet!", opcServerThread.Name), TimeMode.Ticks);
                ThreadControlTimer.Start();
            }
            catch (Exception Ex)
            {
                LogText.Write_Line(Loglevel.OnlyWarnings, string.Format("{0} konnte nicht gestartet werden!\n", opcServerThread.Name) + swtools.GetCompleteExceptionMessage(Ex), TimeMode.Ticks);
                return OPCErrors.errOpcServerThreadStartFailed;
            }
            return OPCErrors.OK;
        }

        /// <summary>
        /// Runs on a thread-pool thread every 10 s. Example: three timeouts bring the counter to 0,
        /// the reading thread ends itself, and the next tick finds it dead and starts a new one,
        /// which refills the counter. A live thread is never started twice.
        /// </summary>
        private void ThreadControlTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (((ServerConnectionLost == true) &&
                (OPCClientBereit == false)) ||
                (Count_NoReadEventDetected == 0)
                )
            {
                if (!opcServerThread.IsAlive)
                    Start_OpcServerThread();
            }
        }

        /// <summary>
        /// The timer is stopped and unhooked first, so it cannot restart the thread during the
        /// wait. Returns OK when there is no thread or it has already ended.
        /// </summary>
        public OPCErrors Stop_OpcServerThread()
        {
            beenden_des_OpcServerThreads_Angefordert = true;
            ThreadControlTimer.Stop();
            ThreadControlTimer.Elapsed -= new ElapsedEventHandler(ThreadControlTimer_Elapsed);
            if (opcServerThread != null)
            {
                if (opcServerThread.IsAlive)
                {
                    beenden_des_OpcServerThreads_Angefordert = true;
                    Stopwatch SW = new Stopwatch();
                    SW.Start();
                    bool timeout = false;
                    // This waits until the thread's finally block clears oPCClientBereit, or at
                    // most 10 s. The program has no UI thread whose messages it would pump.
                    while ((OPCClientBereit == true) && (!timeout))
                    {
                        // The thread sees the flag only after its 200 ms or 1000 ms pause and then
                        // sleeps 1000 ms in finally, so a normal stop takes roughly 1.2 to 2.2 s.
                        System.Threading.Thread.Sleep(10);
                        timeout = SW.ElapsedMilliseconds > 10 * 1000;
                    }
                    if (timeout)
                    {
                        LogText.Write_Line(Loglevel.OnlyWarnings, string.Format("OPC-Server {0}: Der OpcServer-Thread konnte nicht beendet werden! ({1})", OpcServerId, OPCErrors.errTimeoutWhenStoppingThread), TimeMode.Ticks);
                        return OPCErrors.errTimeoutWhenStoppingThread;
                    }
                }
            }
            return OPCErrors.OK;
        }

        /// <summary>
        /// Body of the reading thread. It connects, then loops: it starts due group reads, pauses,
        /// and leaves on a stop request, a lost connection, an exhausted timeout budget or
        /// disposal.
        /// </summary>
        private void DoOpcServerReading()
        {
            Softing_OPC_DaSession Session = null;
            // The timeout budget is reset first, so a restart after three timeouts does not trip
            // again at once.
            Reset_Count_noReadEventDetected();
            try
            {
                OPCErrors r = OPCErrors.OK;

                Session = new Softing_OPC_DaSession(OpcServerId, config);
                Session.ReadCompleted += OPC_ReadCompleted;

                r = Session.Init_and_Connect();
                foreach (Group G in Session.Groups)
                    G.Read_Timeout += G_Read_Timeout;

                LogText.Write_Line(Loglevel.ShowOperationsState, string.Format("OPC-Server {0}, Thread {1} gestartet: OPC-Connect, Ergebnis: {2}", OpcServerId, ThreadNr, r), TimeMode.Ticks);

                // A failed connect counts as a lost connection: the thread ends, and the timer
                // starts it anew. A good connect clears the flag.
                if (r != OPCErrors.OK)
                {
                    serverConnectionLost = true;
                    beenden_des_OpcServerThreads_Angefordert = true;
                }
                else serverConnectionLost = false;
                // Set whatever the connect result was, so Stop_OpcServerThread also waits for a
                // thread whose connect failed.
                oPCClientBereit = true;
                System.Threading.Thread.Sleep(1000);

                // loop over groups and check if the read-time has expired

                do
                {
                    foreach (Group G in Session.Groups)
                    {
                        if (oCC.BuildCsvFileForSetup > 0)
                            LogText.Write_Line(Loglevel.DetailForDebugging,"DoOpcServerReading: BuildCsvFileForSetup = " +  oCC.BuildCsvFileForSetup);
                        // BuildCsvFileForSetup above 1 forces every group to read each cycle.
                        // Example: at 4, cycles at 4, 3 and 2 force reads and count down with 1 s
                        // pauses; at 1 the normal schedule resumes with 200 ms pauses.
                        if ((G.IsTimeToStartRead()) || (oCC.BuildCsvFileForSetup > 1))
                        {
                            // Keeps read starts of all servers from overlapping each other,
                            // completions and renames.
                            lock (SyncStatic)
                            {
                                r = G.Start_Read();
                                LogText.Write_Line(Loglevel.DetailForDebugging, string.Format("OPC-Server {0}, Thread {1}: Start Read Group {2}: {3}", OpcServerId, ThreadNr, G.ID, r), TimeMode.Ticks);
                                if (r != OPCErrors.OK)
                                {
                                    serverConnectionLost = true;
                                    beenden_des_OpcServerThreads_Angefordert = true;
                                    LogText.Write_Line(Loglevel.OnlyWarnings, string.Format("OPC-Server {0}, Thread {1}: Verbindung fehlgeschlagen bzw. verloren  Group {2}: {3}", OpcServerId, ThreadNr, G.ID, r), TimeMode.Ticks);
                                    // Leaves only the group loop, so the remaining groups are
                                    // skipped this cycle. The outer loop ends after the pause.
                                    break;

                                }
                            }
                        }
                    }

                    if (oCC.BuildCsvFileForSetup > 1)
                    {
                        oCC.BuildCsvFileForSetup--;
                        Thread.Sleep(1000);
                    }
                    else
                        Thread.Sleep(200);

                    // Three read timeouts in a row end the thread too, marked as a lost connection so
                    // the timer starts it anew even when a late reply restores the count meanwhile.
                    if (Count_NoReadEventDetected == 0) serverConnectionLost = true;
                    if (beenden_des_OpcServerThreads_Angefordert || serverConnectionLost)
                        break;
                } while (!disposed);
            }
            catch (Exception EX)
            {
                // An exception counts as a lost connection, so the timer starts the thread anew.
                serverConnectionLost = true;
                LogText.Write_Line(Loglevel.OnlyWarnings, String.Format("OPC-Server {0}, Thread {1}: Exception aufgetreten!: {2}", OpcServerId, ThreadNr, EX), TimeMode.Ticks);
            }
            finally
            {
                // Runs on every exit path, normal stop or exception. Clearing oPCClientBereit is
                // what releases the wait in Stop_OpcServerThread; the handlers are then detached
                // from this session.
                System.Threading.Thread.Sleep(1000);
                LogText.Write_Line(Loglevel.ShowOperationsState, string.Format("OPC-Server {0}, Thread {1} beendet!", OpcServerId, ThreadNr), TimeMode.Ticks);
                oPCClientBereit = false;
                if (Session != null)
                {
                    Session.ReadCompleted -= OPC_ReadCompleted;
                    Session.DeInit();
                    foreach (Group G in Session.Groups)
                        G.Read_Timeout -= G_Read_Timeout;
                }
            }
        }

        /// <summary>
        /// Called when a group read gets no reply. Example: the first timeout leaves 2 and logs
        /// 1/3; the third leaves 0, logs a warning and makes the loop end the thread.
        /// </summary>
        private void G_Read_Timeout(Group G)
        {
            if (Count_NoReadEventDetected > 0)
                Count_NoReadEventDetected--;
            LogText.Write_Line(Loglevel.DetailForDebugging, String.Format("FEHLER! Der Leseaufruf für die Datenpunkte der Gruppe {0} ist fehlgeschlagen! ({1}/{2} Versuchen bis Anwendung beendet wird!", G.ID, MaxReadTimeoutErrors - Count_NoReadEventDetected, MaxReadTimeoutErrors), TimeMode.Ticks);
            if (Count_NoReadEventDetected == 0)
                LogText.Write_Line(Loglevel.OnlyWarnings, String.Format("FEHLER! Der Leseaufruf für die Datenpunkte der Gruppe {0} ist {1} mal fehlgeschlagen!", G.ID, MaxReadTimeoutErrors), TimeMode.Ticks);
        }

        /// <summary>
        /// executionContext identifies the group; it is passed to Write_Entry and logged as the
        /// group. Item IDs and values are paired by index n.
        /// </summary>
        private void OPC_ReadCompleted(
            DaSession aDaSession,
            uint executionContext,
            String[] itemIDs,
            String[] itemPaths,
            ValueQT[] values,
            int[] results,
            int result
            )
        {
            LogText.Write_Line(Loglevel.DetailForDebugging, string.Format("OPC-Server {0}, Thread {1}: Read Complete Group {2}", OpcServerId, ThreadNr, executionContext), TimeMode.Ticks);
            Loglevel LL;

            lock (SyncStatic)
            {
                try
                {
                    int n = 0;
                    int loggedLines = 0;
                    // MaxValue is the start of the minimum search and stays when no timestamp is
                    // later than 1980-01-02.
                    DateOfOldestValue = DateTime.MaxValue;
                    // Any completion counts as a reply, so the whole timeout budget is refilled
                    // even if other groups timed out before.
                    Reset_Count_noReadEventDetected();
                    foreach (ValueQT v in values)
                    {
                        // Timestamps on or before 1980-01-02 are ignored for the minimum but the
                        // value is still written and logged.
                        if ((v.TimeStamp > new DateTime(1980, 01, 02)) && (v.TimeStamp < DateOfOldestValue))
                        {
                            DateOfOldestValue = v.TimeStamp;
                        }
                        string IDN = itemIDs[n];
                        // A timestamp already stored ends the whole batch: later items are neither
                        // written nor logged nor counted in the minimum.
                        if (SHD.Write_Entry(executionContext, IDN, v) == OPCErrors.errDatasetWithThisTimeStampExists)
                        {
                            break;
                        }
                        // Good quality logs only at debug level; any other quality logs as a
                        // warning.
                        if (v.Quality == EnumQuality.GOOD)
                            LL = Loglevel.DetailForDebugging;
                        else
                            LL = Loglevel.OnlyWarnings;
                        if (v.Data != null)
                        {
                            // Double and float values are shown with three decimals, for example
                            // 12.3456 as 12.346; other types use ToString, and null data appears
                            // as ??? at warning level.
                            if (v.Data.GetType() == typeof(Double))
                            {
                                if (LogText.Write_Line(LL, string.Format("    {0,-70}, {1}: {2,15} {3}", IDN, v.TimeStamp.ToLocalTime().ToString("HH:mm:ss.fff"), ((double)v.Data).ToString("F3"), v.Quality.ToString()), TimeMode.Ticks))
                                    loggedLines++;
                            }
                            else
                                if (v.Data.GetType() == typeof(float))
                                {
                                    if (LogText.Write_Line(LL, string.Format("    {0,-70}, {1}: {2,15} {3}", IDN, v.TimeStamp.ToLocalTime().ToString("HH:mm:ss.fff"), ((float)v.Data).ToString("F3"), v.Quality.ToString()), TimeMode.Ticks))
                                        loggedLines++;
                                }
                                else
                                {
                                    if (LogText.Write_Line(LL, string.Format("    {0,-70}, {1}: {2,15} {3}", IDN, v.TimeStamp.ToLocalTime().ToString("HH:mm:ss.fff"), v.Data.ToString(), v.Quality.ToString()), TimeMode.Ticks))
                                        loggedLines++;
                                }
                        }
                        else
                        {
                            if (LogText.Write_Line(Loglevel.OnlyWarnings, string.Format("    {0,-70}, {1}: {2,15} {3}", IDN, v.TimeStamp.ToLocalTime().ToString("HH:mm:ss.fff"), "???", v.Quality.ToString()), TimeMode.Ticks))
                                loggedLines++;
                        }
                        n++;
                    }
                    // A blank line separates this batch in the log only if at least one line was
                    // written.
                    if (loggedLines++ > 0)
                        LogText.Write_Line(Loglevel.ShowOperationsState, string.Empty);
                }
                catch (Exception Ex)
                {
                    // The exception is logged and not rethrown, so it never reaches the OPC
                    // library that raised the callback.
                    LogText.Write_Line(Loglevel.OnlyWarnings, swtools.GetCompleteExceptionMessage(Ex), TimeMode.Ticks);
                }
            }
            return;
        }

        public void Dispose()
        {
            // Waits up to 10 s for the thread to stop; its own lock leaves the reads and completions
            // of all servers free meanwhile. Repeated calls do nothing.
            lock (SyncDispose)
            {
                if (!disposed)
                {
                    // disposed is set even when the stop timed out, so later calls do not retry.
                    Stop_OpcServerThread();
                    ThreadControlTimer.Dispose();
                    disposed = true;
                    System.GC.SuppressFinalize(this);
                }
            }
        }
    }
}

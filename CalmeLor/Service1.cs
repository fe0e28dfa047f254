using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using MireTo;
using FRAKONET_Tools;
using CalmeLor.Properties;
using SWTOOLS;

namespace CalmeLor
{
    /// <summary>
    /// Supervises the client process. It starts the client in OnStart and restarts it when the
    /// client exits, when the watchdog timestamps go stale, or after RestartIntervall.
    /// </summary>
    public class Service1 : ServiceBase
    {

        #region Konstanten, Felder und Eigenschaften

        /// <summary>
        /// Zeit, die der Dienst nach seiner Initialisierung wartet um laufende 
        /// </summary>
        private const int WDIntervallFirst = 30000; // in ms
        /// <summary>
        /// Used as Change(WDIntervallFirst, WDIntervall) after each restart: the next check is 30 s
        /// away, then every 10 s. This gives the new client time to write fresh timestamps.
        /// </summary>
        private const int WDIntervall = 10000; // in ms
        private string programDir;
        private string programPath;
        private string iniFileName;
        private DateTime TimeStampWatchdogFile;
        private DateTime TimeStampOldestValueRead;
        private DateTime TimeStampLastCsvExport;
        /// <summary>
        /// Both are compared with TotalSeconds after doubling, so they are in seconds. A value of 0
        /// or less disables the matching check.
        /// </summary>
        private int MaxIntervalValueRead;
        private int IntervalCsvImport;


        /// <summary> Startet das eigentliche Programm </summary>
        private Process Proc;
        private OpcClientController oCC;
        /// <summary> Name des auszuführenden Programms </summary>
        private const string ServiceApplication_Name = "GarnenoOpcClient.exe";
        /// <summary>
        /// Appended to programDir without inserting a separator, so programDir must already end
        /// with one.
        /// </summary>
        private const string OpcClientDir = @"FRAKONET-OPC-CLIENT\";

        /// <summary>Wird nach der eingebenen Zeit neu gestartet </summary>
        int RestartIntervall = CalmeLor.Properties.Settings.Default.RestartIntervall_Sek * 1000; // Neustart nach x Sekunden
        // Timer, die verändert werden können müssen in ein Feld geschrieben werden da, ansonsten der GarbageCollector diese entsorgt (lt. MSDN Dokumentation)
        /// <summary>Führt in jedem Intervall die Watchdog-Funktion aus</summary>
        private System.Threading.Timer WatchdogTimer;
        /// <summary>Prüft, ob die Service-App noch läuft. Wird diese beendet, wird sie gestartet und der Watchdog neu gestartet. Dadurch wird wesentlich früher reagiert, als durch den Watchdog.</summary>
        private System.Threading.Timer ApplicationRunCheckTimer;

        /// <summary>Stopuhr für die Ermittlung der Laufzeit</summary>
        private Stopwatch ST_ServiceApplicationRunTime;

        #endregion

        #region Eigenschaften

        public Service1()
        {
            InitializeComponent();

            // Subscribed first, so failures in the rest of the constructor and in timer callbacks
            // are logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            iniFileName = FOpcTools.GetOpcClientIniFileName() ;

            // Log-Level einstellen
            SWTOOLS.LogText.SetAllLogLevels(CalmeLor.Properties.Settings.Default.LogLevel_Errors,
                CalmeLor.Properties.Settings.Default.LogLevel_1,
                CalmeLor.Properties.Settings.Default.LogLevel_2,
                CalmeLor.Properties.Settings.Default.LogLevel_3,
                CalmeLor.Properties.Settings.Default.LogLevel_4,
                CalmeLor.Properties.Settings.Default.LogLevel_5,
                CalmeLor.Properties.Settings.Default.LogLevel_6,
                CalmeLor.Properties.Settings.Default.LogLevel_7,
                CalmeLor.Properties.Settings.Default.LogLevel_Debug);

            programDir = FTools.GetProgrammpfad();
            // The full path in the system's own form: Mono finds the program's assemblies beside
            // the path it is started with.
            programPath = System.IO.Path.GetFullPath(programDir + OpcClientDir + ServiceApplication_Name);
            oCC = new OpcClientController();
            // Clears a close request left by an earlier stop, so the newly started client is not
            // asked to close right away.
            oCC.SetRequestClose(false); // sicherheitshalber auf nicht beenden setzen 
            AssemblyName mainAssemblyName = swtools.GetMainAssemblyName();

            LogText.Write_Line(Loglevel.LL_1_Info,string.Empty); // Leerzeile bei neuem Start
            LogText.Write_Line(Loglevel.LL_1_Info, string.Format("*** Service START (V{0}) *** ", mainAssemblyName.Version), TimeMode.TimeAsUTC);

            // Both timers start ticking here, before OnStart. Watchdog's first run after 30 s
            // reads ST_ServiceApplicationRunTime, which only StartServiceApplication assigns.
            TimerCallback TCBWatchdog = new TimerCallback(Watchdog);

            // Zeitstempel lesen
            oCC.ReadOldestValueReadTimeStamp(out TimeStampWatchdogFile, out TimeStampOldestValueRead, out TimeStampLastCsvExport, out MaxIntervalValueRead, out IntervalCsvImport);

            // Watchdog
            // initiale Wartezeit (30 Sek.), bevor die Abgleichszeiten geprüft werden, da beim Start ein eventuell der WD den Dienst wegen Überschreitung neu startet und somit eine Endlosschleife erzeugen kann
            WatchdogTimer = new System.Threading.Timer(TCBWatchdog, null, new TimeSpan(0, 0, 30), new TimeSpan(0, 0, 30));

            // Prüff-Timer auf Läufen der Service-App. Wird das Programm beendet, wird es neu gestartet 
            ApplicationRunCheckTimer = new System.Threading.Timer(ApplicationRunCheck, null, new TimeSpan(0, 0, 5), new TimeSpan(0, 0, 5));
        }

        /// <summary>
        /// Behandeln von Unbehandelten Exceptions im AppDomain-Bereich
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

            Exception execptionObject = (Exception)e.ExceptionObject;

            LogText.Write_Line(Loglevel.LLErrors, swtools.GetCompleteExceptionMessage(execptionObject), TimeMode.TimeAsUTC);
            // Das Programm bleibt im Prinzip stehen. Aber in einem Dienst kann keine Messagebox geöffnet werden
            throw execptionObject;
        }

        /// <summary>
        /// Prüft, ob die Service-App noch läuft. 
        /// Wird diese beendet, wird sie gestartet und der Watchdog neu gestartet. Dadurch wird wesentlich früher reagiert, als durch den Watchdog.
        /// </summary>
        /// <param name="StateInfo"></param>
        private void ApplicationRunCheck(object StateInfo)
        {
            // Proc stays null until a start has been attempted, so no exit check happens before
            // that.
            if (Proc != null)
            {
                if (Proc.HasExited)
                {
                    LogText.Write_Line(Loglevel.LLErrors, Resources.MsgApplicationHasStopped, TimeMode.TimeAsUTC);

                    // The watchdog is paused while stopping and starting, because the stop can
                    // block for up to about 40 s and a watchdog tick could start a second restart
                    // meanwhile.
                    WatchdogTimer.Change(Timeout.Infinite, Timeout.Infinite); // Watchdog anhalten
                    
                    // In diesem Fall ist es unsicher, wie lange die Applikation zum Stoppen braucht. 
                    // Zudem ist unbekannt, ob diese weiter läuft. Darum wird hier versucht sie zu beenden und anschließend wieder zu starten.
                    if (StopServiceApplication())
                        StartServiceApplication();
                    // Resumes the watchdog after 30 s, then every 5 s.
                    WatchdogTimer.Change(WDIntervallFirst, 5000);
                }
            }
        }

        private void Watchdog(object StateInfo)
        {
            double diffSekWatchdogFile;
            double diffSekOldestRead;
            double diffSekLastCsvRun;
            double MaxIntervalValueReadx2;
            double MaxIntervalCsvImport;

            bool ErrFound = false;

            // The run-time limit is checked before any timestamps. RestartIntervall is
            // RestartIntervall_Sek * 1000 in ms, e.g. 86400 s gives 86,400,000 ms. Settings above
            // 2,147,483 s overflow int.
            if (ST_ServiceApplicationRunTime.ElapsedMilliseconds > RestartIntervall)
            {
                LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgRestartAfterRunTimeElapsed, ST_ServiceApplicationRunTime.Elapsed.TotalHours), TimeMode.TimeAsUTC);

                // The stop pauses the watchdog; it resumes 30 s after the restart, so the new client
                // has time to refresh the watchdog file.
                if (StopServiceApplication())
                    StartServiceApplication();
                WatchdogTimer.Change(WDIntervallFirst, WDIntervall);
                return;
            }

            LogText.Write_Line(Loglevel.LLDebug | Loglevel.LLErrors, Resources.MsgWatchdogCheck, TimeMode.TimeAsUTC);
            // Prüfungs-Check
            if (oCC.ReadOldestValueReadTimeStamp(out TimeStampWatchdogFile, out TimeStampOldestValueRead, out TimeStampLastCsvExport, out MaxIntervalValueRead, out IntervalCsvImport))
            {
                // The timestamps are compared with UtcNow, so they must be UTC. They are converted
                // with ToLocalTime only for the log.
                diffSekWatchdogFile = DateTime.UtcNow.Subtract(TimeStampWatchdogFile).TotalSeconds;
                
                // The fixed 15 s limit is also passed as the maximum in MsgWatchdogCheckSuccess;
                // change both together.
                if (diffSekWatchdogFile > 15)
                {
                    LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgWatchdogFileToOld, TimeStampWatchdogFile.ToLocalTime()), TimeMode.TimeAsUTC);
                    ErrFound = true;

                    if (StopServiceApplication())
                        StartServiceApplication();
                    WatchdogTimer.Change(WDIntervallFirst,WDIntervall);
                    return;
                }
                
                // Prüfung der Update-Sensoren auf Zeitablauf UpdateIntervall*2

                diffSekOldestRead = DateTime.UtcNow.Subtract(TimeStampOldestValueRead).TotalSeconds;
                // Example: MaxIntervalValueRead = 60 means stale after 120 s. Stale values restart
                // the client, as the other checks do.
                MaxIntervalValueReadx2 = MaxIntervalValueRead*2;
                if ((MaxIntervalValueRead > 0) && (diffSekOldestRead > MaxIntervalValueReadx2))
                {
                    LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgTimeoutOldestValueRead, TimeStampOldestValueRead.ToLocalTime()), TimeMode.TimeAsUTC);

                    if (StopServiceApplication())
                        StartServiceApplication();
                    WatchdogTimer.Change(WDIntervallFirst,WDIntervall);
                    return;
                }
                
                diffSekLastCsvRun = DateTime.UtcNow.Subtract(TimeStampLastCsvExport).TotalSeconds;
                // Example: IntervalCsvImport = 300 means stale after 600 s.
                MaxIntervalCsvImport = IntervalCsvImport * 2;
                if ((IntervalCsvImport > 0) && (diffSekLastCsvRun > MaxIntervalCsvImport))
                {
                    LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgTimeoutCsvImport, TimeStampLastCsvExport.ToLocalTime()), TimeMode.TimeAsUTC);
                    ErrFound = true;

                    if (StopServiceApplication())
                        StartServiceApplication();
                    WatchdogTimer.Change(WDIntervallFirst,WDIntervall);
                } else
                    if (ErrFound == false)
                        LogText.Write_Line(Loglevel.LLDebug | Loglevel.LLErrors, string.Format(Resources.MsgWatchdogCheckSuccess, diffSekWatchdogFile, 15, diffSekOldestRead, MaxIntervalValueReadx2, diffSekLastCsvRun, MaxIntervalCsvImport), TimeMode.TimeAsUTC);
                
            } 
            else
            {
                // A failed read is handled like stale data and the client is restarted.
                LogText.Write_Line(Loglevel.LLErrors, Resources.MsgReadingWatchdogFailed, TimeMode.TimeAsUTC);
                if (StopServiceApplication())
                    StartServiceApplication();
                WatchdogTimer.Change(WDIntervallFirst,WDIntervall);
            }

        }

        /// <summary>
        /// Exceptions from Kill are only logged; success is decided solely by HasExited within
        /// about 20 s. Returning false keeps callers from starting a second client while the old
        /// one may still run.
        /// </summary>
        private bool KillApplication()
        {
            LogText.Write_Line(Loglevel.LL_1_Info, Resources.MsgApplicationKill, TimeMode.TimeAsUTC);

            try
            {
                Proc.Kill();
            }
            catch (Exception exp)
            {
                LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgApplicationKillException, exp), TimeMode.TimeAsUTC);
            }

            //  Zu kurze Wartezeiten führt zu hängenden OPC-Applikationen

            Stopwatch ST_Timeout = Stopwatch.StartNew();
            bool Timeout = false;
            do
            {
                // Timeout is evaluated before the 500 ms sleep, so the loop can last up to about
                // 20.5 s.
                Timeout = (ST_Timeout.ElapsedMilliseconds > 20000);
                Thread.Sleep(500);
            } while ((Proc.HasExited == false) && (Timeout == false));


            if (Timeout == false)
                LogText.Write_Line(Loglevel.LL_1_Info, Resources.MsgApplicationKillSuccess, TimeMode.TimeAsUTC);
            else
                    LogText.Write_Line(Loglevel.LLErrors, Resources.MsgApplicationKillError, TimeMode.TimeAsUTC);

            return !Timeout;
        }

        /// <summary>
        /// First asks the client to close itself and waits up to 20 s. It falls back to Kill if the
        /// request could not be set or the client did not exit. Returns true only once the process
        /// has exited. Requires Proc to be non-null. It pauses the watchdog: the callers that restart
        /// the client resume it, OnStop leaves it paused.
        /// </summary>
        private bool StopServiceApplication()
        {
            // Erst Prüffunktion stoppen
            ApplicationRunCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
            // A watchdog tick during the stop would start a second stop and start.
            WatchdogTimer.Change(Timeout.Infinite, Timeout.Infinite);

            // The run check is stopped first so the exit caused here is not seen as an unexpected
            // stop.
            if (oCC.SetRequestClose(true))
            {
                LogText.Write_Line(Loglevel.LL_1_Info, Resources.MsgApplicationStop, TimeMode.TimeAsUTC);

                // Applikation soll sich von selbst beenden
                //  Zu kurze Wartezeiten führt zu hängenden OPC-Applikationen
                Stopwatch ST_Timeout = Stopwatch.StartNew();
                bool Timeout = false;
                do
                {
                    Timeout = (ST_Timeout.ElapsedMilliseconds > 20000);
                    Thread.Sleep(500);
                } while ((Proc.HasExited == false) && (Timeout == false));

                if (Timeout == false)
                    LogText.Write_Line(Loglevel.LL_1_Info, Resources.MsgApplicationStopSuccess, TimeMode.TimeAsUTC);
                else 
                    return KillApplication();

                return !Timeout;
            } 
            else
                return KillApplication();
        }

        protected override void OnStart(string[] args)
        {
            LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgServiceStart, ServiceApplication_Name), TimeMode.TimeAsUTC);

            if (StartServiceApplication())
                LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgServiceStartSuccess, Proc.ProcessName, Proc.Handle), TimeMode.TimeAsUTC);
            else
                LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgServiceStartError, programPath), TimeMode.TimeAsUTC);
        }

        private bool StartServiceApplication()
        {
            // Restarted on every start attempt, including failed ones, so the maximum run time
            // counts from the last attempt.
            ST_ServiceApplicationRunTime = Stopwatch.StartNew();

            LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgApplicationStart, ServiceApplication_Name), TimeMode.TimeAsUTC);

            try
            {
                // Replaces the previous Process reference. A missing or unstartable file throws;
                // the error is logged and false is returned.
                Proc = Process.Start(programPath);
                // StopServiceApplication has paused the run check: it watches the new process.
                ApplicationRunCheckTimer.Change(new TimeSpan(0, 0, 5), new TimeSpan(0, 0, 5));
                LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgApplicationStartSuccess, Proc.ProcessName, Proc.Handle), TimeMode.TimeAsUTC);
                return true;
            }
            catch (Exception exp)
            {
                LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgApplicationStartError, programPath, exp), TimeMode.TimeAsUTC);
                return false;
            }
        }

        protected override void OnStop()
        {
            LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgServiceStop, ServiceApplication_Name));

            // Any exception, including one from a null Proc, is caught so the service still
            // finishes stopping and logs it.
            try
            {
                if (StopServiceApplication())
                    LogText.Write_Line(Loglevel.LL_1_Info, string.Format(Resources.MsgServiceStopSuccess, Proc.ProcessName), TimeMode.TimeAsUTC);
            }
            catch (Exception exp)
            {
                LogText.Write_Line(Loglevel.LLErrors, string.Format(Resources.MsgServiceStopError, programPath, exp));
            }
            LogText.Write_Line(Loglevel.LL_1_Info, "*** Service STOPPED! *** ", TimeMode.TimeAsUTC);
        }

        #endregion

        #region Designer Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // 
            // Service1
            // 
            this.ServiceName = "CalmeLor";
        }

        #endregion

        #endregion
    }
}

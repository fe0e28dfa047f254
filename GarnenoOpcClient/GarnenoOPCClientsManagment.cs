/*
 * Runs the OPC client side: the constructor activates the toolkit licence and starts a watchdog
 * timer. Start loads the configuration, starts one GarnenoOpcClient thread per configured OPC
 * server and a CsvExport thread, and watches the configuration file and the INI file. A
 * configuration save with a new Config_Version restarts everything through Stop and Start. INI
 * changes reach the OpcClientController through UpdateIni and may delete fast-data files or raise
 * CloseRequested. Every 10 s the watchdog writes the oldest value date and the last export time.
 * INI writes are made with the INI watcher off under SyncIniWatcher, so they do not trigger its
 * handler.
 */
using ConfigFile;
using MireTo;
using SWTOOLS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SyneTec
{
    public class GarnenoOPCClientsManagment
    {
        /// <summary>
        /// Set by Start once the threads are launched, even if some of them failed, and cleared by
        /// Stop whatever its result; FSW_Changed restarts only while it is true.
        /// </summary>
        public bool IsRunning { get; set; }
        /// <summary>
        /// Only ever set to true in this class: by the watchdog, by either watcher handler on an
        /// exception, and when a client counter or the controller calls for it.
        /// </summary>
        public bool CloseRequested { get; set; }

        /// <summary>
        /// Used as both the first due time and the period of WatchdogTimer.
        /// </summary>
        private const int WatdogIntervall = 10000; //ms

        private string configFileName;
        private string configFilePath;
        private OPCCLIENT_SETTINGS config;
        /// <summary>
        /// Holds only clients whose thread started; the same list object is handed to CsvExport in
        /// Start and emptied again by Stop.
        /// </summary>
        private List<GarnenoOpcClient> GarnenoOpcClients;
        private CsvExport csvExport;
        private OpcClientController oCC;

        private FileSystemWatcher FSW_OPCConfig;
        private FileSystemWatcher FSW_IniFile;

        int MaxIntervalValueRead_old = 0;
        int IntervalCsvImport_old = 0;

        Timer WatchdogTimer;
        private readonly object SyncConfigChanged = new object();
        /// <summary>
        /// Taken around each switch of FSW_IniFile, so a state saved on one thread is not restored
        /// over a switch made meanwhile on another, and around the INI handler.
        /// </summary>
        private readonly object SyncIniWatcher = new object();

        public GarnenoOPCClientsManagment()
        {
            GarnenoOpcClients = new List<GarnenoOpcClient>();
            IsRunning = false;
            oCC = new OpcClientController();
            // FSW_IniFile is still null here, so UpdateIni skips the watcher switch and only
            // passes an empty info string to the controller.
            UpdateIni("");

            // Startet die Lizens
            int sc = Softing_OPC_DaSession.Activate_OPC_Licence();
            // Zero from the toolkit's Activate means success; any other code is only logged, and
            // construction goes on.
            if (sc == 0) LogText.Write_Line(Loglevel.Info, "OK! OPC-Client-Lizenz erfolgreich aktiviert!");
            else LogText.Write_Line(Loglevel.Error, string.Format("FEHLER! OPC-Client-Lizenz konnte nicht aktiviert werden! (Fehlercode {0})", sc));

            // The first tick comes after 10 s, then every 10 s; the callback itself suspends and
            // resumes the timer.
            WatchdogTimer = new System.Threading.Timer(new TimerCallback(Watchdog), null, WatdogIntervall, WatdogIntervall);
        }
        /// <summary>
        /// Callable only after Start has created FSW_IniFile. The watcher's state is saved and
        /// restored rather than set to true, so a call made while it is off, as in Start, leaves it
        /// off; the lock is reentrant, so a thread already holding it can call this.
        /// </summary>
        public bool WriteOldestValueReadTimeStamp(DateTime TimeStampOldestValueRead, DateTime TimeStampLastCsvExport,
        int MaxIntervalValueRead, int IntervalCsvImport)
        {
            lock (SyncIniWatcher)
            {
                bool enabled_saved = FSW_IniFile.EnableRaisingEvents;
                FSW_IniFile.EnableRaisingEvents = false;

                bool fileWritten = oCC.WriteOldestValueReadTimeStamp(TimeStampOldestValueRead, TimeStampLastCsvExport,
                                                                 MaxIntervalValueRead, IntervalCsvImport);

                FSW_IniFile.EnableRaisingEvents = enabled_saved;
                return fileWritten;
            }
        }

        private void Watchdog(Object StateInfo)
        {
            // Until Start has created csvExport the tick does nothing, and the timer runs on.
            if (csvExport == null) return;
            // Pauses the timer so a slow pass cannot overlap the next tick.
            WatchdogTimer.Change(-1, -1);
            try
            {
                // Starts at the current time and is lowered to the earliest DateOfOldestValue; at
                // 12:00 with clients at 11:58 and 11:59 it ends at 11:58, and with no clients it
                // stays at 12:00.
                DateTime DT = DateTime.UtcNow;
                // A copy: a restart on the config watcher's thread clears and refills the list.
                foreach (GarnenoOpcClient client in GarnenoOpcClients.ToArray())
                {
                    if (client.DateOfOldestValue < DT)
                    {
                        DT = client.DateOfOldestValue;
                    }
                    // In the Done state a client whose Count_NoReadEventDetected is zero sets
                    // CloseRequested; in any other state each client's counter is reset on every
                    // tick.
                    if (oCC.BuildCsvFileForSetup == BuildCsvFileForSetup_Common.Done)  // Nur für die Aggregation erlaubt
                    {
                        if (client.Count_NoReadEventDetected == 0) // Das BlockCounter sich nicht erhöht hat, wurde kein ReadEvent mehr detektiert
                        {
                            CloseRequested = true;
                        }
                    }
                    else
                    {
                        client.Reset_Count_noReadEventDetected();
                    }
                }

                // Aggregation benötigt alle Daten seitdem letzten Export
                // Setup benötigt die neuesten Daten, die immer geschrieben werden sollen
                int MaxIntervalValueRead = config.GetMaxUsedInterval();
                int IntervalCsvImport = config.GetIntervallCsvImport();

                // The tick goes through the public method, so the INI watcher is paused for this
                // write as well.
                WriteOldestValueReadTimeStamp(DT, csvExport.LastDateCsvExport, MaxIntervalValueRead, IntervalCsvImport);
            }
            catch (Exception ex)
            {
                // Any failure of a pass requests close, but the timer is still resumed below.
                LogText.Write_Line(Loglevel.Error, ex.GetCompleteExceptionMessage());
                CloseRequested = true;
            }
            WatchdogTimer.Change(WatdogIntervall, WatdogIntervall);
        }
        private void FSW_Changed(object sender, FileSystemEventArgs e)
        {
            // One save raises several events: they are handled one after another, so only the
            // first sees the new Config_Version and restarts.
            lock (SyncConfigChanged)
            try
            {
                configFileName = FOpcTools.GetOpcClientConfigFileName();

                OPCCLIENT_SETTINGS newConfig;
                // On success LoadConfigFile has already replaced the global
                // OPCCLIENTSETTINGS_MEMBER; on failure nothing else happens and the defaults in
                // newConfig are dropped.
                Exception ex = LoadConfigFile(configFileName, out newConfig);
                if (ex == null)
                {
                    // GetInfoString reads the field config, which still holds the old settings
                    // here, while LoadConfigFile has already published newConfig to
                    // OPCCLIENTSETTINGS_MEMBER.
                    UpdateIni(GetInfoString());
                    // config keeps the settings of the last Start and only a restart replaces it,
                    // so while stopped every later event with a differing version logs the message
                    // again without restarting.
                    if (newConfig.Config_Version != config.Config_Version)
                    {
                        LogText.Write_Line(Loglevel.Info, "Die Konfiguration des OPC-Clients hat sich geändert!");
                        if (IsRunning)
                        {
                            // If Stop reports an error, Start is not called and the client stays
                            // stopped, because Stop clears IsRunning whatever its result.
                            if (Stop() == OPCErrors.OK)
                            {
                                Thread.Sleep(1000);
                                OPCErrors clientCode = Start();
                                if (clientCode == OPCErrors.OK)
                                {
                                    LogText.Write_Line(Loglevel.Info, "Der OPC-Client wurde erfolgreich neu gestartet!");
                                }
                                else
                                {
                                    LogText.Write_Line(Loglevel.Info, string.Format("Beim Start des OPC-Clients ist der Fehler {0} aufgetreten!", clientCode));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogText.Write_Line(Loglevel.Error, ex.GetCompleteExceptionMessage());
                CloseRequested = true;
            }
        }
        /// <summary>
        /// Returns what oCC.Update returns. The watcher's prior state is restored, so calls made
        /// while it is off, from Start or from the INI handler, leave it off.
        /// </summary>
        private Exception UpdateIni(string Info)
        {
            lock (SyncIniWatcher)
            {
                // With no watcher yet, as in the constructor, only the controller update runs.
                bool enabled_saved = false;
                if (FSW_IniFile != null)
                {
                    enabled_saved = FSW_IniFile.EnableRaisingEvents;
                    FSW_IniFile.EnableRaisingEvents = false;
                }
                Exception ex = oCC.Update(Info);
                if (FSW_IniFile != null) FSW_IniFile.EnableRaisingEvents = enabled_saved;

                return ex;
            }
        }
        /// <summary>
        /// Creates new watchers and a new CsvExport on every call and reloads the configuration
        /// from disk into config, which is how a restart from FSW_Changed picks up the new
        /// settings.
        /// </summary>
        public OPCErrors Start()
        {
            FOpcTools.Write_Info("");
            string iniFileName = FOpcTools.GetOpcClientIniFileName();
            FSW_IniFile = new FileSystemWatcher(Path.GetDirectoryName(iniFileName), Path.GetFileName(iniFileName));
            FSW_IniFile.Changed += new FileSystemEventHandler(FSW_IniFile_ChangedOrCreated);
            FSW_IniFile.Created += new FileSystemEventHandler(FSW_IniFile_ChangedOrCreated);
            // Kept off until the startup write below is done, so that write does not reach the INI
            // handler.
            FSW_IniFile.EnableRaisingEvents = false;
            configFilePath = Path.GetDirectoryName(FOpcTools.GetOpcClientConfigFileName());
            // The configuration folder is created if missing; the DATA folder below it is created
            // by the data file writer.
            if (!Directory.Exists(configFilePath))
                Directory.CreateDirectory(configFilePath);

            configFileName = FOpcTools.GetOpcClientConfigFileName();


            // On failure config is replaced by defaults and the method returns before any client,
            // CsvExport or configuration watcher is created; the INI watcher stays off and
            // IsRunning is not changed.
            Exception ex = LoadConfigFile(configFileName, out config);
            if (ex != null)
            {
                LogText.Write_Line(Loglevel.Error, "Die Konfiguration des OPC-Clients konnte nicht geladen werden!\n" + ex.GetCompleteExceptionMessage());
                return OPCErrors.errConfigLoadFailed;
            }
            OPCErrors sc = OPCErrors.OK;
            // The INI handler builds the same DATA path when it deletes fast-data files.
            string DataDir = Path.Combine(configFilePath, "DATA\\");

            GarnenoOpcClients.Clear();
            foreach (OPCSERVER opc in config.OpcServers)
            {
                GarnenoOpcClient client = new GarnenoOpcClient(opc.ID, config, DataDir, oCC);
                // Clients whose thread fails to start are left out of the list, but startup
                // continues; sc keeps the failure.
                OPCErrors scClient = client.Start_OpcServerThread();
                if (scClient == OPCErrors.OK) GarnenoOpcClients.Add(client);
                else sc = scClient;
            }
            // CsvExport is given the list built above, which leaves out clients that failed to
            // start.
            csvExport = new CsvExport(config, DataDir, GarnenoOpcClients, oCC);
            OPCErrors scExport = csvExport.Start_CsvExportThread();
            // Set even when a client or the export thread failed; sc and scExport carry those
            // results.
            IsRunning = true;

            // Only Changed events for the configuration file's own name are watched.
            FSW_OPCConfig = new FileSystemWatcher(configFilePath, Path.GetFileName(configFileName));
            FSW_OPCConfig.Changed += new FileSystemEventHandler(FSW_Changed);
            FSW_OPCConfig.EnableRaisingEvents = true;

            // The INI watcher is still off here, so the saved state is false and restored as
            // false; the current time is passed for both dates and 9999 for both intervals.
            WriteOldestValueReadTimeStamp(DateTime.UtcNow, DateTime.UtcNow, 9999, 9999);
            // Switched on under the lock, like every other switch of this watcher.
            lock (SyncIniWatcher) FSW_IniFile.EnableRaisingEvents = true;
            // GetInfoString now reads the configuration just loaded.
            UpdateIni(GetInfoString());

            // A client error takes precedence over the export thread result.
            if (sc != OPCErrors.OK) return sc;
            else return scExport;
        }
        /// <summary>
        /// Counts data points per DS_Id in order of first appearance; DS_Ids 1, 1, 2 give
        /// "DS1:2DPs;DS2:1DPs;". Without a loaded config or without data points it returns an empty
        /// string.
        /// </summary>
        private string GetInfoString()
        {
            List<DSinfo> DSinfos = new List<DSinfo>();
            if (config != null)
            {
                foreach (DATAPOINT DP in config.DataPoints)
                {
                    DSinfo dsinfo = DSinfos.Find(x => x.ID == DP.DS_Id);
                    if (dsinfo != null) dsinfo.AnzahlDPs += 1;
                    else
                    {
                        dsinfo = new DSinfo(DP.DS_Id, 1);
                        DSinfos.Add(dsinfo);
                    }
                }
                string info = string.Empty;
                foreach (DSinfo dsinfo in DSinfos)
                {
                    info += "DS" + dsinfo.ID + ":" + dsinfo.AnzahlDPs + "DPs;";
                }
                return info;
            }
            else return string.Empty;
        }

        private void FSW_IniFile_ChangedOrCreated(object sender, FileSystemEventArgs e)
        {
            // The events of one write can come at once on two threads: one handler at a time, so
            // the second one's Update cannot reset the close request the first has just read.
            lock (SyncIniWatcher)
            {
                // Off for the whole handler, so UpdateIni below saves false and restores false; it
                // is switched back on at the end even after an exception.
                FSW_IniFile.EnableRaisingEvents = false;

                try
                {
                    // Read before UpdateIni, so the check below catches a move from Done to a
                    // value above zero made during that update.
                    bool wasAggregation = oCC.BuildCsvFileForSetup == BuildCsvFileForSetup_Common.Done;

                    UpdateIni(GetInfoString());

                    // Wenn eine neue Setup-CSV-Datei erstellt werden soll, 
                    // ist es sinnvoll, alle Datendateien zu löschen!
                    if (wasAggregation && oCC.BuildCsvFileForSetup > 0)
                    {
                        LogText.Write_Line(Loglevel.OpcClient, "OCC-FSW_IniFile_ChangedOrCreated 1:  BuildCsvFileForSetup = " + oCC.BuildCsvFileForSetup);
                        string DataDir = Path.Combine(configFilePath, "DATA\\");
                        try
                        {
                            // Deletes every ".DA~" file in DATA, for all servers; a failure is
                            // logged and the handler goes on.
                            string[] datafiles = Directory.GetFiles(DataDir, "*" + ServerHistoryData.DataFilenameExtForFastData);
                            foreach (var file in datafiles)
                                File.Delete(Path.Combine(DataDir, file));
                        }
                        catch (Exception ex)
                        {
                            LogText.Write_Line(Loglevel.Error, string.Format("Alte Datendateien konnten nicht gelöscht werden!\n{0}",
                                                           ex.GetCompleteExceptionMessage()));
                        }
                    }
                    LogText.Write_Line(Loglevel.OpcClient, "OCC-FSW_IniFile_ChangedOrCreated 2:  BuildCsvFileForSetup = " + oCC.BuildCsvFileForSetup);
                    // The controller's close request, as it stands after the update, is passed on
                    // to this object's flag.
                    if (oCC.CloseRequested)
                    {
                        CloseRequested = true;
                        LogText.Write_Line(Loglevel.OpcClient, "OCC-FSW_IniFile_ChangedOrCreated 3:  CloseRequested = TRUE");
                    }
                }
                catch (Exception ex)
                {
                    LogText.Write_Line(Loglevel.Error, ex.GetCompleteExceptionMessage());
                    CloseRequested = true;
                }
                FSW_IniFile.EnableRaisingEvents = true;
            }
        }
        /// <summary>
        /// Needs a prior successful Start; FSW_IniFile, FSW_OPCConfig and csvExport are
        /// dereferenced without null checks. Watchers are unhooked and switched off, not disposed.
        /// </summary>
        public OPCErrors Stop()
        {
            // Taken under the lock, so an INI handler running now finishes, and switches the
            // watcher back on, before it is turned off here.
            lock (SyncIniWatcher) FSW_IniFile.EnableRaisingEvents = false;
            FSW_OPCConfig.EnableRaisingEvents = false;
            FSW_OPCConfig.Changed -= new FileSystemEventHandler(FSW_Changed);
            FSW_IniFile.Changed -= new FileSystemEventHandler(FSW_IniFile_ChangedOrCreated);
            FSW_IniFile.Created -= new FileSystemEventHandler(FSW_IniFile_ChangedOrCreated);

            FOpcTools.Write_Info("");
            OPCErrors sc = OPCErrors.OK;
            // The clients are dropped below: Dispose stops each thread and releases its timer.
            foreach (GarnenoOpcClient client in GarnenoOpcClients)
                client.Dispose();
            // This is the same list object CsvExport was given; the export thread is stopped after
            // it has been emptied.
            GarnenoOpcClients.Clear();
            // Only the export thread's result is returned; disposing the clients yields no result.
            sc = csvExport.Stop_CsvExportThread();
            IsRunning = false;
            return sc;
        }
        /// <summary>
        /// On success the loaded settings are also published to
        /// OPCCLIENTSETTINGS_MEMBER.OpcClientSettings; on failure the out value is a fresh default
        /// from Create_OpcClientSettings and the global stays as it was.
        /// </summary>
        private Exception LoadConfigFile(string FileName, out OPCCLIENT_SETTINGS OpcConfig)
        {
            object newSettings;
            Exception ex = Config_File.LoadFromFile(FileName, typeof(OPCCLIENT_SETTINGS), out newSettings);
            if (ex == null)
            {
                OpcConfig = (OPCCLIENT_SETTINGS)newSettings;
                OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = OpcConfig;
            }
            else
            {
                OpcConfig = OPCCLIENT_SETTINGS.Create_OpcClientSettings();
            }


            return ex;
        }

        /// <summary>
        /// One entry per DS_Id with its data point count, built and used only by GetInfoString.
        /// </summary>
        private class DSinfo
        {
            public int ID;
            public int AnzahlDPs;
            public DSinfo(int ID, int AnzahlDPs)
            {
                this.ID = ID;
                this.AnzahlDPs = AnzahlDPs;
            }
        }
    }

}

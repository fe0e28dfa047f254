/*
 * Runs the OPC client manager end to end inside a temporary test system. A helper builds the
 * folders, a SYSTEM.XML with two projects and their data collectors, text files that back two OPC
 * servers, and a saved client configuration. It then starts the manager and reaches the manager's
 * private client list, threads and watchdog timer by reflection. Because reads and exports run on
 * their own timers, the tests poll against a deadline for the files the client writes: per-server
 * data files, the CSV export, the setup CSV, the INI handshake and the DatenLoader archives. Other
 * tests call ServerHistoryData, CsvFile, the SYSTEM.XML reader, the result file parser and the
 * interval helper directly.
 */
using ConfigFile;
using MireTo;
using Softing.OPCToolbox;
using SyneTec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The OPC client as its program runs it, on a test system with server files of the toolkit
    /// stand-in and the DatenLoader stand-in in the program folder.
    /// </summary>
    public class GarnenoOpcClientTests
    {
        /// <summary>
        /// Owns one test system and the manager started in it; Dispose stops the manager and its
        /// watchdog before the test system itself is disposed.
        /// </summary>
        class Client : IDisposable
        {
            public readonly TestSystem Sys = new TestSystem();
            public readonly string ConfigDir, DataDir, LoaderDir;
            /// <summary>
            /// Changes to Config reach the client only through Save, which writes
            /// OPCCLIENT_CONFIG.XML; Start reads that file.
            /// </summary>
            public readonly OPCCLIENT_SETTINGS Config = OPCCLIENT_SETTINGS.Create_OpcClientSettings();
            public GarnenoOPCClientsManagment Manager;

            public Client()
            {
                // DatenLoader.exe and SYSTEM.DTD come from the test's base folder and are copied
                // to where the client and loader look for them.
                string bin = AppDomain.CurrentDomain.BaseDirectory;
                ConfigDir = Path.Combine(Sys.Dir, "KONFIGPRGDATA", "FRAKONET-OPC-CLIENT");
                DataDir = Path.Combine(ConfigDir, "DATA");
                LoaderDir = Path.Combine(Sys.Dir, "PROGRAMM", "DatenLoader");
                Directory.CreateDirectory(LoaderDir);
                File.Copy(Path.Combine(bin, "DatenLoader.exe"), Path.Combine(LoaderDir, "DatenLoader.exe"));
                Directory.CreateDirectory(Path.Combine(Sys.Dir, "KONFIGPRGDATA", "DATENLOADER"));
                File.Copy(Path.Combine(bin, "SYSTEM.DTD"), Path.Combine(Sys.Dir, "KONFIGPRGDATA", "DATENLOADER", "SYSTEM.DTD"));
                // Project P1 Kessel uses collector DS3, and P2 Pumpe uses DS4 and DS5; each data
                // point's DS_Id refers to these numbers.
                File.WriteAllText(Path.Combine(Sys.Dir, "SYSTEM.XML"), "<!DOCTYPE SYSTEM SYSTEM \"SYSTEM.DTD\"><SYSTEM>"
                    + "<P ID=\"P1\" Name=\"Kessel\"><E_DATENSAMMLER><E_DS Datensammler=\"DS3\"/></E_DATENSAMMLER></P>"
                    + "<P ID=\"P2\" Name=\"Pumpe\"><E_DATENSAMMLER><E_DS Datensammler=\"DS4\"/><E_DS Datensammler=\"DS5\"/></E_DATENSAMMLER></P></SYSTEM>");
                Environment.SetEnvironmentVariable("OPC_SERVER_DIR", Path.Combine(Sys.Dir, "OPC"));
                Directory.CreateDirectory(Path.Combine(Sys.Dir, "OPC"));
                File.WriteAllText(Path.Combine(Sys.Dir, "OPC", "A.txt"), "K.Temp = 21.5\nK.Druck = 2.25\nK.Neu = 7\n");
                // The BAD mark makes P.Flow's reading bad: the data file records it with status
                // 00000 and the export leaves it out.
                File.WriteAllText(Path.Combine(Sys.Dir, "OPC", "B.txt"), "P.Flow = 3 ; BAD\n");
                // Reads every 2 seconds (a second read within 1 s counts as a repeated event), the
                // CSV import every 3 seconds.
                Config.TimeEvents.Add(new TIMEEVENT_INTERVAL() { ID = 9, Interval = 2, Start = 1044576000 });
                Config.TimeEvents.Add(new TIMEEVENT_INTERVAL() { ID = 10, Interval = 3, Start = 1044576000 });
                Config.BasicSettings.CSV_Import_TimeEvent_ID = 10;
                Config.OpcServers.Add(new OPCSERVER("opcda:///A"));
                Config.OpcServers.Add(new OPCSERVER("opcda:///B"));
                // Data points are numbered by their position in this list from 1, so K.Temp
                // appears as 0001, K.Druck as 0002 and P.Flow as 0003 in the data files.
                Config.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 1, OpcItem = "K.Temp", Unit = "°C", TimeEvent_Id = 9, DS_Id = 3, GR_Id = 2 });
                Config.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 1, OpcItem = "K.Druck", Unit = "bar", TimeEvent_Id = 9, DS_Id = 3, GR_Id = 2 });
                Config.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 2, OpcItem = "P.Flow", TimeEvent_Id = 9, DS_Id = 4, GR_Id = 1 });
                Save();
            }

            public void Save()
            {
                Assert.Null(Config_File.SaveToFile(Path.Combine(ConfigDir, "OPCCLIENT_CONFIG.XML"), Config));
            }

            public Client Start()
            {
                Manager = new GarnenoOPCClientsManagment();
                Assert.Equal(OPCErrors.OK, Manager.Start());
                return this;
            }

            public GarnenoOpcClient OpcClient(ushort server)
            {
                // Reads the manager's private client list; Single throws unless exactly one client
                // serves the given server id.
                return ((List<GarnenoOpcClient>)typeof(GarnenoOPCClientsManagment).GetField("GarnenoOpcClients", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager)).Single(x => x.OpcServerId == server);
            }

            public string Ini()
            {
                return File.ReadAllText(Path.Combine(ConfigDir, "OPCCLIENT.INI"));
            }

            public void Dispose()
            {
                if (Manager != null && Manager.IsRunning) Manager.Stop();
                // The program ends here; in the tests its watchdog would go on writing the next
                // test's INI file.
                if (Manager != null) ((Timer)typeof(GarnenoOPCClientsManagment).GetField("WatchdogTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Manager)).Dispose();
                // The test system is disposed last, once the manager and its watchdog have
                // stopped.
                Sys.Dispose();
            }
        }

        static void WaitFor(Func<bool> done, int seconds = 20)
        {
            // Polls every 200 ms until the condition holds or the deadline passes; the final
            // Assert evaluates it once more, so a condition met right at the deadline still
            // passes.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done() && DateTime.UtcNow < end) Thread.Sleep(200);
            Assert.True(done());
        }

        static string Text(string file)
        {
            // A file that is missing or still held by the client reads as empty, so polling
            // conditions stay false instead of throwing; FileNotFoundException and
            // DirectoryNotFoundException derive from IOException.
            try { return File.ReadAllText(file); }
            catch (IOException) { return ""; }
        }

        [Fact]
        public void Job1_ReadsEachServerIntoItsDataFile()
        {
            using (Client c = new Client().Start())
            {
                // Each server's readings go to a .DA_ file named by its two-digit server number.
                string a = Path.Combine(c.DataDir, "DATA_SERVER_01.DA_"), b = Path.Combine(c.DataDir, "DATA_SERVER_02.DA_");
                // File a must hold data point 2, so both of server 1's points have been read, and
                // file b must hold data point 3, P.Flow.
                WaitFor(() => Text(a).Contains("0002; ") && Text(b).Contains("0003; "));
                // A row holds the point number, a ten-digit number, the local time, the value with
                // a decimal comma padded to a fixed width, and the status.
                Assert.Matches(@"0001; \d{10}; \d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d; 21,5 +; 00192", Text(a));
                Assert.Contains("; 00000", Text(b));
            }
        }

        [Fact]
        public void Job2_ExportsThroughDatenLoaderPerProjectAndDS_AndDeletesTheFiles()
        {
            using (Client c = new Client())
            {
                // Project Pumpe has two used DSs: DS 4 with bad values only, and DS 5.
                c.Config.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 1, OpcItem = "K.Neu", TimeEvent_Id = 9, DS_Id = 5, GR_Id = 1 });
                c.Save();
                c.Start();
                // An ARCHIV_<project>_DS<nn>.CSV file appears in the loader folder for each
                // project and DS handed to DatenLoader; the export is finished once OPC_Export.csv
                // is gone.
                string archive = Path.Combine(c.LoaderDir, "ARCHIV_Kessel_DS03.CSV"), ds5 = Path.Combine(c.LoaderDir, "ARCHIV_Pumpe_DS05.CSV");
                WaitFor(() => File.Exists(archive) && File.Exists(ds5) && !File.Exists(Path.Combine(c.DataDir, "OPC_Export.csv")));
                Assert.Contains("10300; 00770; 001; 00;;;; ", File.ReadAllText(archive));
                // DS4 holds only P.Flow, whose readings are all bad, so its archive exists but is
                // empty.
                Assert.Equal("", File.ReadAllText(Path.Combine(c.LoaderDir, "ARCHIV_Pumpe_DS04.CSV")));
                // One loader run per DS and export: each row is imported once.
                string[] rows = File.ReadAllLines(ds5);
                Assert.NotEmpty(rows);
                Assert.Equal(rows.Distinct().Count(), rows.Length);
                // After a successful export, server 1's .DAT file is deleted.
                Assert.False(File.Exists(Path.Combine(c.DataDir, "DATA_SERVER_01.DAT")));
            }
        }

        [Fact]
        public void Export_WithoutDatenLoader_KeepsTheDataForTheNextExport()
        {
            using (Client c = new Client())
            {
                string loader = Path.Combine(c.LoaderDir, "DatenLoader.exe");
                // With the executable renamed, every loader run fails.
                File.Move(loader, loader + ".off");
                c.Start();
                string dat = Path.Combine(c.DataDir, "DATA_SERVER_01.DAT"), csv = Path.Combine(c.DataDir, "OPC_Export.csv");
                WaitFor(() => File.Exists(dat) && File.Exists(csv));
                // Four seconds is longer than the 3-second export interval, so at least one more
                // export runs and fails without deleting anything.
                Thread.Sleep(4000);
                Assert.True(File.Exists(dat) && File.Exists(csv));
                File.Move(loader + ".off", loader);
                // Once the loader is back, the next export takes the kept data and only then
                // deletes the .DAT file.
                WaitFor(() => File.Exists(Path.Combine(c.LoaderDir, "ARCHIV_Kessel_DS03.CSV")) && !File.Exists(dat));
            }
        }

        [Fact]
        public void Job3_SetupRequest_WritesSetupCsvWithDummyRows()
        {
            using (Client c = new Client().Start())
            {
                // The INI has no lock: the client may read it half written and miss the request.
                // Ask again until its setup data file shows it has taken it.
                string fast = Path.Combine(c.DataDir, "DATA_SERVER_01.DA~");
                // Up to five attempts, about two seconds apart; the DA~ file is the setup data
                // file the client writes once it has taken the request.
                for (int i = 0; i < 5 && !File.Exists(fast); i++)
                {
                    Thread.Sleep(1000);
                    File.WriteAllLines(Path.Combine(c.ConfigDir, "OPCCLIENT.INI"), new[] { "[CONTROL]", "BuildCsvFileForSetup=5" });
                    Thread.Sleep(1000);
                }
                string setup = Path.Combine(c.DataDir, "OPC_Export_Setup.csv");
                WaitFor(() => Text(setup).Contains("//Dummy-Value"));
                // Only the part after the [DATA] marker is checked, line by line.
                string[] data = Text(setup).Split(new[] { "[DATA]" }, StringSplitOptions.None)[1].Split('\n');
                Assert.Contains(data, l => l.StartsWith("10300; 00770; 001; 00;;;; ") && l.Contains("21,5"));
                // Exactly three rows carry a zero value padded to the value column's width,
                // besides the row with server 1's real reading.
                Assert.Equal(3, data.Count(l => l.Contains(";                      0; ")));
            }
        }

        [Fact]
        public void Job4_Handshake_InfoWatchdogRestartOnNewVersionAndClose()
        {
            using (Client c = new Client().Start())
            {
                // The client publishes how many data points each DS has: DS3 has K.Temp and
                // K.Druck, and DS4 has P.Flow.
                Assert.Contains("DPsFromDS=DS3:2DPs;DS4:1DPs;", c.Ini());
                Assert.Contains("[WATCHDOG]", c.Ini());
                c.Config.DataPoints.Add(new DATAPOINT() { OpcServer_Id = 1, OpcItem = "K.Neu", TimeEvent_Id = 9, DS_Id = 3 });
                // Raising Config_Version makes the running client take up the saved file; point 4
                // showing up in server 1's file proves it, and the manager keeps running.
                c.Config.Config_Version++;
                c.Save();
                WaitFor(() => Text(Path.Combine(c.DataDir, "DATA_SERVER_01.DA_")).Contains("0004; "));
                Assert.True(c.Manager.IsRunning);
                Assert.False(c.Manager.CloseRequested);
                // As the service asks: again, if a write of the client's watchdog took it away.
                for (int i = 0; i < 5 && !c.Manager.CloseRequested; i++)
                {
                    // SetRequestClose returns true when the request was written; CloseRequested
                    // turns true only once the manager has seen it.
                    Assert.True(new OpcClientController().SetRequestClose(true));
                    Thread.Sleep(2000);
                }
                Assert.True(c.Manager.CloseRequested);
            }
        }

        [Fact]
        public void ServerMissingAtStart_IsConnectedOnceItIsThere()
        {
            using (Client c = new Client())
            {
                string b = Path.Combine(c.Sys.Dir, "OPC", "B.txt");
                // Server 2's file is absent at start, so its first connection fails.
                File.Move(b, b + ".off");
                c.Start();
                Thread.Sleep(2000);
                File.Move(b + ".off", b);
                // Allows up to 30 seconds for reconnection and a first read.
                WaitFor(() => File.Exists(Path.Combine(c.DataDir, "DATA_SERVER_02.DA_")), 30);
                Assert.False(c.OpcClient(2).ServerConnectionLost);
                // A server that is not in the configuration: its session ends without one.
                Softing_OPC_DaSession s = new Softing_OPC_DaSession(9, c.Config);
                // Server id 9 is not in the configuration, yet DeInit of that session still
                // returns OK.
                Assert.Equal(OPCErrors.errServerIdNotFound, s.Init_and_Connect());
                Assert.Equal(OPCErrors.OK, s.DeInit());
            }
        }

        static Thread ReadingThread(GarnenoOpcClient client)
        {
            // Reads the private field holding a client's reading thread, so a test can tell when a
            // new thread has replaced it.
            return (Thread)typeof(GarnenoOpcClient).GetField("opcServerThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        }

        [Fact]
        public void ReadingThread_IsStartedAnew_AfterThreeReadTimeoutsOrAnException()
        {
            using (Client c = new Client())
            {
                // Server 1 reads once an hour, so no read completes meanwhile; server 2's time
                // event has no length, and preparing its group throws.
                c.Config.TimeEvents.Add(new TIMEEVENT_INTERVAL() { ID = 11, Interval = 3600, Start = 1044576000 });
                c.Config.TimeEvents.Add(new TIMEEVENT_INTERVAL() { ID = 12, Interval = 0, Start = 1044576000 });
                // Server 1's points use event 11 and server 2's points use event 12.
                foreach (DATAPOINT dp in c.Config.DataPoints) dp.TimeEvent_Id = (ushort)(dp.OpcServer_Id == 1 ? 11 : 12);
                c.Save();
                c.Start();
                GarnenoOpcClient a = c.OpcClient(1), b = c.OpcClient(2);
                Thread ta = ReadingThread(a), tb = ReadingThread(b);
                // OPCClientBereit turns true once server 1's client is ready to read.
                WaitFor(() => a.OPCClientBereit);
                // The timeouts of three reads in a row, as the group's timer raises them.
                MethodInfo timeout = typeof(GarnenoOpcClient).GetMethod("G_Read_Timeout", BindingFlags.NonPublic | BindingFlags.Instance);
                // Each call passes a group with handle 111; three calls in a row end the reading
                // loop.
                for (int i = 0; i < 3; i++) timeout.Invoke(a, new object[] { new Group(111, null, null, null) });
                // The last read's reply comes late, once the thread has left its loop.
                WaitFor(() => !a.OPCClientBereit);
                // The late reply carries the same handle 111 and empty result arrays, and the
                // restart must still go ahead.
                typeof(GarnenoOpcClient).GetMethod("OPC_ReadCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(a, new object[] { null, 111u, new string[0], new string[0], new ValueQT[0], new int[0], 0 });
                // Both clients get a new reading thread: server 1 after the timeouts and server 2
                // after its exception, within 30 seconds.
                WaitFor(() => ReadingThread(a) != ta && ReadingThread(b) != tb, 30);
            }
        }

        [Fact]
        public void ServerHistoryData_ToleratesUnderTenPercentBadRows()
        {
            using (Client c = new Client())
            {
                // ServerHistoryData and CsvFile read the settings from this static field, which is
                // shared by all tests, so it is set first and cleared at the end.
                OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = c.Config;
                ServerHistoryData shd = new ServerHistoryData(1, c.Config, c.DataDir + "/", new OpcClientController());
                Assert.Equal(OPCErrors.OK, shd.Write_Entry(109, "K.Temp", new ValueQT(21.5, EnumQuality.GOOD, new DateTime(2026, 12, 14, 8, 0, 0))));
                // A boolean value is no reading to export, and no bad row.
                Assert.Equal(OPCErrors.OK, shd.Write_Entry(109, "K.Druck", new ValueQT(true, EnumQuality.GOOD, DateTime.UtcNow)));
                // An item with no configured data point is refused with errDatapointNotFound.
                Assert.Equal(OPCErrors.errDatapointNotFound, shd.Write_Entry(109, "K.Unbekannt", new ValueQT(1.0, EnumQuality.GOOD, DateTime.UtcNow)));
                // RenameDataFile returns null on success; ReadAllEntries then reads the .DAT file,
                // which the lines below append to.
                Assert.Null(shd.RenameDataFile());
                List<ServerHistoryEntry> entries;
                Assert.Equal(OPCErrors.OK, shd.ReadAllEntries(out entries));
                Assert.Equal(21.5, entries.Single().Value);
                Assert.Equal(new DateTime(2026, 12, 14, 8, 0, 0), entries[0].UtcTimeValueRead);

                string dat = Path.Combine(c.DataDir, "DATA_SERVER_01.DAT");
                // Ten good rows plus one with a non-numeric second field make 1 bad row out of 12,
                // about 8 %; this is tolerated, but the result reports a partial failure.
                File.AppendAllLines(dat, Enumerable.Repeat("0001; 1481700000; 14.12.2026 08:00:00; 2.5; 00192", 10).Concat(new[] { "0001; x; 14.12.2026 08:00:00; 1; 00192" }));
                Assert.Equal(OPCErrors.errReadFromServerHistoryFilePartialyFailed, shd.ReadAllEntries(out entries));
                // An impossible day adds a second bad row: 2 of 13 is about 15 %, above 10 %, so
                // the read fails.
                File.AppendAllLines(dat, new[] { "0001; 1481700000; 32.12.2026 08:00:00; 1; 00192" });
                Assert.Equal(OPCErrors.errReadFromServerHistoryFileFailed, shd.ReadAllEntries(out entries));
                OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = null;
            }
        }

        [Fact]
        public void CsvFile_WritesSectionsInOrder_AndOnlyGoodValues()
        {
            using (Client c = new Client())
            {
                OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = c.Config;
                Directory.CreateDirectory(c.DataDir);
                // Row 0001 has status 00192 and row 0002 has status 00000; only the first counts
                // as good.
                File.WriteAllLines(Path.Combine(c.DataDir, "DATA_SERVER_01.DAT"), new[] {
                    "0001; 1481700000; 14.12.2026 08:00:00; 21,5; 00192", "0002; 1481700000; 14.12.2026 08:00:00; 2; 00000" });
                string csv = Path.Combine(c.DataDir, "OPC_Export.csv");
                uint good;
                Assert.Equal(OPCErrors.OK, new CsvFile(csv, c.Config, c.DataDir + "/", new OpcClientController()).Write_CSV(out good, false));
                Assert.Equal(1u, good);
                string[] lines = File.ReadAllLines(csv, System.Text.Encoding.GetEncoding(1252));
                Assert.Equal(new[] { "[DEVICE]", "[CHANNEL]", "[TYPE]", "[DATA]" }, lines.Where(l => l.StartsWith("[")));
                // The channel line two above [TYPE] belongs to data point 3 and ends with its OPC
                // item name.
                Assert.Equal("10300; 01025; 003; P.Flow", lines[lines.ToList().IndexOf("[TYPE]") - 2]);
                // The data row gives date and time in separate fields, the value right-aligned in
                // a fixed width, and the unit.
                Assert.Equal("10300; 00770; 001; 00;;;; 14.12.2026; 07:20:00;                   21,5; °C", lines.Last());
                // Fewer than 10 % bad rows are left out; more fail the file, which the export then keeps.
                string dat = Path.Combine(c.DataDir, "DATA_SERVER_01.DAT");
                // Nine more good rows and one bad row give 1 bad out of 12, about 8 %, so the file
                // is written and good becomes 1 + 9 = 10.
                File.AppendAllLines(dat, Enumerable.Repeat("0001; 1481700000; 14.12.2026 08:00:00; 21,5; 00192", 9).Concat(new[] { "0001; x; 14.12.2026 08:00:00; 1; 00192" }));
                Assert.Equal(OPCErrors.OK, new CsvFile(csv, c.Config, c.DataDir + "/", new OpcClientController()).Write_CSV(out good, false));
                Assert.Equal(10u, good);
                File.AppendAllLines(dat, new[] { "0002; x; 14.12.2026 08:00:00; 1; 00192" });
                // A second bad row makes 2 of 13, about 15 %, and the whole file fails.
                Assert.Equal(OPCErrors.errReadFromServerHistoryFileFailed, new CsvFile(csv, c.Config, c.DataDir + "/", new OpcClientController()).Write_CSV(out good, false));
                OPCCLIENTSETTINGS_MEMBER.OpcClientSettings = null;
            }
        }

        [Fact]
        public void Teltatec_ReadsProjectsAndCollectors_AndNeedsTheDtd()
        {
            using (Client c = new Client())
            {
                List<Projekt> projects;
                // ReadProjects returns null on success and lists each project's ID, name and DS
                // numbers from SYSTEM.XML.
                Assert.Null(Teltatec.ReadProjects(out projects));
                Assert.Equal(new[] { "1 Kessel 3", "2 Pumpe 4,5" }, projects.Select(p => p.ID + " " + p.Name + " " + string.Join(",", p.DSs.Select(d => d.ID))));
                // The read leaves a SYSTEM.DTD next to SYSTEM.XML, although the setup put one only
                // in the DATENLOADER folder.
                Assert.True(File.Exists(Path.Combine(c.Sys.Dir, "SYSTEM.DTD")));
                Projekt prj;
                // GetProjekt finds the project by DS number: DS5 belongs to Pumpe.
                Assert.Null(Teltatec.GetProjekt(5, out prj));
                Assert.Equal("Pumpe", prj.Name);
                File.Delete(Path.Combine(c.Sys.Dir, "SYSTEM.DTD"));
                File.Delete(Path.Combine(c.Sys.Dir, "KONFIGPRGDATA", "DATENLOADER", "SYSTEM.DTD"));
                // With neither DTD present, reading returns a SystemXmlReadException.
                Assert.IsType<SystemXmlReadException>(Teltatec.ReadProjects(out projects));
            }
        }

        [Fact]
        public void Resultfile_ReadsStatusAndMessages_AndRefusesOtherFiles()
        {
            string f = Path.GetTempFileName();
            // A Status line followed by one timestamped message line.
            File.WriteAllLines(f, new[] { "Status=-1025", "14.12.2026 10:00:00.000: INFO: DS_ID=3; keine gültige Lizenz" });
            TELTATEC_Tools.Resultfile erg = new TELTATEC_Tools.Resultfile();
            // Load returns the exception instead of throwing; null means the file was parsed.
            Assert.Null(erg.Load(f));
            Assert.Equal(-1025, erg.Status);
            Assert.Single(erg.ErrorList);
            File.WriteAllText(f, "Fehler");
            // A file without a Status line gives a FormatException.
            Assert.IsType<FormatException>(erg.Load(f));
            File.Delete(f);
            Assert.IsType<FileNotFoundException>(erg.Load(f));
        }

        [Fact]
        public void GetTimeStampNextIntervall_IsTheNextGridPointAfterNow()
        {
            // A start in the past moves forward by whole 15-minute steps to the first grid point
            // after now.
            DateTime start = new DateTime(2013, 2, 6), next = TELTATEC_Tools.FTools.GetTimeStampNextIntervall(start, TimeSpan.FromMinutes(15));
            Assert.True(next > DateTime.UtcNow && next <= DateTime.UtcNow.AddMinutes(15));
            Assert.Equal(0, (next - start).Ticks % TimeSpan.FromMinutes(15).Ticks);
            DateTime future = DateTime.UtcNow.AddDays(1);
            // A start that is still in the future comes back unchanged.
            Assert.Equal(future, TELTATEC_Tools.FTools.GetTimeStampNextIntervall(future, TimeSpan.FromMinutes(15)));
        }
    }
}

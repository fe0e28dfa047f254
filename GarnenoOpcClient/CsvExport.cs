/*
 * Runs a low-priority background worker that turns the OPC clients' history data files into a CSV
 * file and passes it to the external DatenLoader for import. Exports happen once per configured
 * interval, and immediately whenever the controller asks for a setup file. Start_CsvExportThread
 * works out the interval and the first due time, then starts DoCsvExport. Stop_CsvExportThread
 * sets a stop flag and polls csvExportThreadBereit, which the worker clears in its finally block.
 * Each timed pass renames in-use data files to export files, builds the CSV through CsvFile and
 * runs the loader once per used DS id; on success or on a final outcome it deletes the CSV and
 * data files. oCC.BuildCsvFileForSetup is shared with the controller and is set back to Done after
 * a setup build.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TELTATEC_Tools;
using SWTOOLS;

namespace SyneTec
{
	/// <summary>
	/// Holds one worker thread at a time; Start writes the interval, due time and stop flag that
	/// the worker then reads.
	/// </summary>
	class CsvExport : IDisposable
	{
		/// <summary>
		/// Guards LastDateCsvExport; the worker flags are read and written without this lock.
		/// </summary>
		public object Sync = new object();
		private object SyncDispose = new object();
		private bool disposed = false;

		/// <summary>
		/// The regular export file in dataDir. The loader is given this path, and Delete_CSVFile
		/// and Rename_CSVFile act only on it, never on the setup file.
		/// </summary>
		public static string CsvFilename = "OPC_Export.csv";
		public static string CsvFilenameForSetup = "OPC_Export_Setup.csv";

		/// <summary>
		/// Static, so it is shared by all instances and numbers every started thread in turn:
		/// CsvExportThread_1, CsvExportThread_2 and so on.
		/// </summary>
		static int ThreadNr = 0;
		Thread csvExportThread;

		/// <summary>
		/// Due time of the next timed export; IsTimeToExport compares UtcNow against it.
		/// </summary>
		DateTime nextTimeStampRead;
		ConfigFile.TIMEEVENT_INTERVAL csvExportIntervall;
		/// <summary>
		/// True while DoCsvExport is running; Stop_CsvExportThread waits for it to turn false.
		/// </summary>
		Boolean csvExportThreadBereit = false;
		List<GarnenoOpcClient> garnenoOpcClients;
		MireTo.OpcClientController oCC;

		/// <summary>
		/// Set by Stop_CsvExportThread and cleared by Start_CsvExportThread; the worker checks it
		/// once per pass, after its sleep.
		/// </summary>
		private Boolean beenden_des_CsvExportThreads_Angefordert = false;

		public bool CsvExportThreadBereit
		{
			get { return csvExportThreadBereit; }
		}

		DateTime lastDateCsvExport;
		public DateTime LastDateCsvExport
		{
			get { lock (Sync) { return lastDateCsvExport; } }
			set { lock (Sync) { lastDateCsvExport = value; } }
		}

		ConfigFile.OPCCLIENT_SETTINGS config;
		string dataDir;

		public CsvExport(ConfigFile.OPCCLIENT_SETTINGS Config, string DataDir, List<GarnenoOpcClient> GarnenoOpcClients, MireTo.OpcClientController OCC)
		{
			config = Config;
			dataDir = DataDir;
			garnenoOpcClients = GarnenoOpcClients;
			oCC = OCC;

			// Until the first successful export, readers see the construction time.
			LastDateCsvExport = DateTime.UtcNow;
		}

		public OPCErrors Start_CsvExportThread()
		{
			try
			{
				ThreadNr++;
				csvExportThread = new Thread(DoCsvExport);
				csvExportThread.Name = String.Format("CsvExportThread_{0}", ThreadNr);
				csvExportThread.SetApartmentState(ApartmentState.STA);
				csvExportThread.IsBackground = true;
				csvExportThread.Priority = ThreadPriority.Lowest;

				LogText.Write_Line(Loglevel.AllRequests, String.Format("{0} wird gestartet!", csvExportThread.Name), TimeMode.Local);

				// The cast with as gives null both when the ID is not found and when the event is
				// not an interval; both cases take the fallback below.
				csvExportIntervall = ConfigFile.TIMEEVENT.Find(config.BasicSettings.CSV_Import_TimeEvent_ID) as ConfigFile.TIMEEVENT_INTERVAL;
				if (csvExportIntervall == null)
				{
					LogText.Write_Line(Loglevel.Errors, String.Format("{0}: Es konnte kein CSV-Export-Intervall ermittelt werden!\nEs wird ein Standard-Intervall von 3600Sek. verwendet!", csvExportThread.Name), TimeMode.Local | TimeMode.TimeStamp);
					csvExportIntervall = new ConfigFile.TIMEEVENT_INTERVAL() { ID = 8, Interval = 3600, Start = 1044576000 };
				}

				// The interval in seconds becomes ticks: 3600 * 10,000,000 = 36,000,000,000 ticks,
				// which is one hour. FTools.GetTimeStampNextIntervall derives the due time from
				// the configured start and this length.
				nextTimeStampRead = TELTATEC_Tools.FTools.GetTimeStampNextIntervall(swtools.Time1980ToTime(csvExportIntervall.Start), new TimeSpan(csvExportIntervall.Interval * TimeSpan.TicksPerSecond));
				// Cleared before the thread runs, so a Stop right after this start is not lost.
				beenden_des_CsvExportThreads_Angefordert = false;
				csvExportThread.Start();
			}
			catch (Exception ex)
			{
				LogText.Write_Line(Loglevel.Errors, String.Format("{0} konnte nicht gestartet werden!\n", csvExportThread.Name) + swtools.GetCompleteExceptionMessage(ex), TimeMode.Local | TimeMode.TimeStamp);
				return OPCErrors.errOpcServerThreadStartFailed;
			}

			return OPCErrors.OK;
		}

		public OPCErrors Stop_CsvExportThread()
		{
			// Returns OK without waiting when no thread was ever started or the worker has already
			// ended.
			if (csvExportThread != null && csvExportThread.IsAlive)
			{
				LogText.Write_Line(Loglevel.AllRequests, String.Format("{0} wird beendet...", csvExportThread.Name), TimeMode.Local);

				beenden_des_CsvExportThreads_Angefordert = true;

				Stopwatch sw = new Stopwatch();
				sw.Start();

				bool timeout = false;

				// Waits for the worker's finally block to clear csvExportThreadBereit; gives up after
				// 10 s.
				while (csvExportThreadBereit && !timeout)
				{
					Thread.Sleep(10);
					timeout = sw.ElapsedMilliseconds > 10000;       // 10 Sekunden
				}

				// On timeout the stop flag stays set, so the worker can still end on a later pass.
				if (timeout)
				{
					LogText.Write_Line(Loglevel.Errors, String.Format("Der CsvExport-Thread konnte nicht beendet werden! ({0})", OPCErrors.errTimeoutWhenStoppingThread), TimeMode.Local | TimeMode.TimeStamp);
					return OPCErrors.errTimeoutWhenStoppingThread;
				}

				LogText.Write_Line(Loglevel.Info, String.Format("{0} erfolgreich beendet!", csvExportThread.Name), TimeMode.Local);
			}

			return OPCErrors.OK;
		}

		/// <summary>
		/// Uses the same calculation as Start_CsvExportThread. It is called at the start of every
		/// export pass, so the next pass waits for the following interval.
		/// </summary>
		private void SetNextIntervallStart()
		{
			nextTimeStampRead = TELTATEC_Tools.FTools.GetTimeStampNextIntervall(swtools.Time1980ToTime(csvExportIntervall.Start), new TimeSpan(csvExportIntervall.Interval * TimeSpan.TicksPerSecond));
		}

		public bool IsTimeToExport()
		{
			// Adds a one-second margin: with a due time of 12:00:00, the check turns true only
			// after 12:00:01 UTC.
			return (DateTime.UtcNow > nextTimeStampRead.AddSeconds(1));
		}

		private void DoCsvExport()
		{
			try
			{
				csvExportThreadBereit = true;
				LogText.Write_Line(Loglevel.Info, String.Format("CSV-Export-Thread {0} gestartet!", csvExportThread.Name), TimeMode.Local | TimeMode.TimeStamp);

				do
				{
					// A timed export runs only while the state is Done; any other state blocks it.
					// A setup request (IsBuilding) runs at once, whatever the interval.
					if ((IsTimeToExport() && oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.Done) || oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.IsBuilding)
					{
						// Runs for setup builds as well, so every export pass of either kind moves
						// the due time forward.
						SetNextIntervallStart();
						// Snapshot taken for the reset at the end of the pass. The checks below
						// re-read the live state, which the controller can change meanwhile.
						bool fuerSetup = oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.IsBuilding;

						LogText.Write_Line(Loglevel.Info, String.Empty);

						if (oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.IsBuilding)
							LogText.Write_Line(Loglevel.Info, "Erstellen der CSV-Datei zur Konfiguration des virtuellen Gerätes gestartet...", TimeMode.Local | TimeMode.TimeStamp);
						else
							LogText.Write_Line(Loglevel.Info, "Automatischer CSV-Export gestartet...", TimeMode.Local | TimeMode.TimeStamp);

						if (oCC.BuildCsvFileForSetup != MireTo.BuildCsvFileForSetup_Common.IsBuilding)
						{
							// With no in-use file for any server there is nothing to export.
							// continue jumps straight to the loop condition and skips this pass's
							// sleep and stop-flag check.
							if (!MinOneDataFileInUseExists())
							{
								LogText.Write_Line(Loglevel.Errors, String.Format("Es sind keine Daten für den CSV-Export vorhanden! Es wird kein Export ausgeführt!"), TimeMode.Local | TimeMode.TimeStamp);
								continue;
							}

							// In-use files are renamed to export files only when no leftover
							// export files exist. Otherwise the leftovers are exported first and
							// the current data waits.
							if (!MinOneDataFileForCsvExportExists())
							{
								foreach (GarnenoOpcClient garnenoOpcClient in garnenoOpcClients)
									garnenoOpcClient.RenameDataFile();
							}
							else
							{
								LogText.Write_Line(Loglevel.Errors, String.Format("Die DAT-Dateien für den letzen CSV-Export existieren immer noch!\nEs wird jetzt versucht diese Dateien zu importieren. Die aktuellen Daten werden erst zum nächsten Intervall exportiert.", CsvFilename), TimeMode.Local | TimeMode.TimeStamp);
							}
						}

						uint anzahlGood;
						// Builds the CSV from the export-stage history files and counts the rows
						// written with GOOD quality.
						OPCErrors rc = CreateCSVFile(out anzahlGood);
						if (rc == OPCErrors.OK)
						{
							if (oCC.BuildCsvFileForSetup != MireTo.BuildCsvFileForSetup_Common.IsBuilding)
							{
								// With zero GOOD rows the loader is not started, and the pass is
								// treated as errNoValidDataFound.
								if (anzahlGood != 0)
									rc = ExportCsvFileToTeltatec();
								else
									rc = OPCErrors.errNoValidDataFound;

								// These outcomes are final: the CSV and data files are deleted.
								// Any other error keeps them, so the next pass finds them through
								// MinOneDataFileForCsvExportExists and exports them before any new
								// data.
								if (rc == OPCErrors.OK || rc == OPCErrors.errNoLicense || rc == OPCErrors.errNoValidDataFound || rc == OPCErrors.errNoDataToExportForOneOrMoreDSFound)
								{
									Delete_CSVFile();
									foreach (GarnenoOpcClient garnenoOpcClient in garnenoOpcClients)
										garnenoOpcClient.DeleteDataFile();

									if (anzahlGood != 0)
									{
										LastDateCsvExport = DateTime.UtcNow;
									}
									else
									{
										LogText.Write_Line(Loglevel.Errors, "FEHLER! Keine Daten zum Exportieren gefunden!", TimeMode.Local | TimeMode.TimeStamp);
									}
								}
								else if (rc == OPCErrors.errDatenloaderTimeout)
								{
									// The loader was killed, so the files are kept for another
									// attempt. LastDateCsvExport still moves forward.
									LastDateCsvExport = DateTime.UtcNow;
								}
							}
							else
								LogText.Write_Line(Loglevel.Info, String.Format("OK! CSV-Datei mit {0} Datensätzen wurde erfolgreich erstellt!", anzahlGood), TimeMode.Local | TimeMode.TimeStamp);
						}
						else
							LogText.Write_Line(Loglevel.Errors, String.Format("FEHLER! Der CSV-Export nach TELTATEC ist fehlgeschlagen! ({0})", rc), TimeMode.Local | TimeMode.TimeStamp);

						// Resetting to Done ends the setup request; without it the loop would
						// rebuild the setup file on every pass. A request that came during a normal
						// export stays for the next pass.
						if (fuerSetup && oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.IsBuilding)
						{
							oCC.BuildCsvFileForSetup = MireTo.BuildCsvFileForSetup_Common.Done;
                            LogText.Write_Line(Loglevel.AllRequests, "DoCsvExport: oCC.BuildCsvFileForSetup auf 0 gesetzt!");
						}
					}

					// Spaces the passes 200 ms apart; this also sets how soon a stop request is
					// seen.
					Thread.Sleep(200);

					if (beenden_des_CsvExportThreads_Angefordert)
					{
						break;
					}

				} while (!disposed);
			}
			catch (Exception e)
			{
				// Any exception ends the worker; nothing here restarts it.
				LogText.Write_Line(Loglevel.Errors, swtools.GetCompleteExceptionMessage(e), TimeMode.Local | TimeMode.TimeStamp);
			}
			finally
			{
				// Clearing the flag lets a waiting Stop_CsvExportThread return.
				csvExportThreadBereit = false;
			}
		}

		/// <summary>
		/// Looks up the project of each used DS id and keeps the distinct projects by ID. After an
		/// error it carries on with the rest, then returns the last exception together with the
		/// projects it found.
		/// </summary>
		private Exception GetUsedProjects(out List<Projekt> Projects)
		{
			// The list is used as a set: key and value are the same DS id, held in ascending
			// order, and repeats are skipped.
			SortedList<ushort, ushort> usedDSs = GetUsedDSs();

			Projects = new List<Projekt>();
			Exception ex = null;

			foreach (ushort dsId in usedDSs.Values)
			{
				Projekt prj;
				Exception e = Teltatec.GetProjekt(dsId, out prj);
				if (e != null)
					ex = e;

				if (prj != null && !Projects.Exists(p => p.ID == prj.ID))
					Projects.Add(prj);
			}

			return ex;
		}

		private SortedList<ushort, ushort> GetUsedDSs()
		{
			SortedList<ushort, ushort> usedDSs = new SortedList<ushort, ushort>();

			foreach (ConfigFile.DATAPOINT dp in config.DataPoints)
			{
				if (!usedDSs.ContainsKey(dp.DS_Id))
					usedDSs.Add(dp.DS_Id, dp.DS_Id);
			}

			return usedDSs;
		}

		/// <summary>
		/// Scans the loader's result lines and uses the first line containing "INFO:" whose DS_ID=
		/// entry parses as an integer. DS_ID=3 gives "Export DS03: " plus the text after "; ".
		/// Returns null when no line qualifies.
		/// </summary>
		private String GetResultText(List<string> SL)
		{
			foreach (string sLine in SL)
			{
				String s = swtools.GetEintrag(sLine, 25, "DS_ID=", ";", false);

				if (sLine.Contains("INFO:"))
				{
					int ds;
					if (Int32.TryParse(s, out ds))
						return String.Format("Export DS{0:00}: ", ds) + swtools.GetEintrag(sLine, 25, "; ", string.Empty, false);
				}
			}

			return null;
		}

		/// <summary>
		/// Write the CSV-File into the TELTATEC archive
		/// </summary>
		private OPCErrors ExportCsvFileToTeltatec()
		{
			Exception ex;
			OPCErrors rc = OPCErrors.OK;

			try
			{
				// The loader is expected in a DatenLoader folder below the program directory.
				String pathDatLdr = Path.Combine(FTools.GetProgrammpfad(), @"DatenLoader\DatenLoader.exe");
				String csvFile = Path.Combine(dataDir, CsvFilename);

				List<Projekt> lsProjects;

				ex = GetUsedProjects(out lsProjects);
				if (ex != null)
				{
					LogText.Write_Line(Loglevel.Errors, ex.ToString(), TimeMode.Local | TimeMode.TimeStamp);
				}

				// Only DSs of the found projects that also appear in the configuration are
				// exported. Each one runs the loader once, one after another, with the same CSV
				// file.
				SortedList<ushort, ushort> usedDSs = GetUsedDSs();
				int nCntExport = 0;

				foreach (Projekt prj in lsProjects)
				{
					foreach (Datensammler vds in prj.DSs)
					{
						if (!usedDSs.Values.Contains(vds.ID))
						{
							continue;
						}

						nCntExport++;
						String args = String.Format("/PROJEKT: name=\"{0}\" /CSVIMPORT: dsid={1}, filename=\"{2}\"", prj.Name, vds.ID, csvFile);

						Process process = Process.Start(pathDatLdr, args);
						LogText.Write_Line(Loglevel.AllRequests, String.Format("Datenloader gestartet!\n{0} {1}", pathDatLdr, args), TimeMode.Local | TimeMode.TimeStamp);

						using (process)
						if (process.WaitForExit(2 * 60 * 1000))    // 2 Minuten Timeout
						{
							LogText.Write_Line(Loglevel.AllRequests, "Datenloader hat sich ordnungsgemäß beendet!", TimeMode.Local | TimeMode.TimeStamp);

							Resultfile erg = new Resultfile();
							// The result file name depends only on the user and the project, so it
							// is read straight after each run, before the next DS overwrites it.
							String ergDatei = Path.Combine(FTools.GetProgrammpfad(), String.Format(@"DatenLoader\DatenLoader_{0}_{1}.ERG", Environment.UserName, prj.Name));

							ex = erg.Load(ergDatei);
							if (ex == null)
							{
								// A status of 0 or more means success. A negative status is logged
								// with every line of the loader's error list.
								if (erg.Status >= 0)
								{
									String exportLogText = GetResultText(erg.ErrorList);
									if (exportLogText != null)
										LogText.Write_Line(Loglevel.Info, exportLogText, TimeMode.Local | TimeMode.TimeStamp);
									else
										LogText.Write_Line(Loglevel.Info, String.Format("OK! CSV-Export Projekt {0}, DS{1} erfolgreich ausgeführt", prj.Name, vds.ID), TimeMode.Local | TimeMode.TimeStamp);
								}
								else
								{
									LogText.Write_Line(Loglevel.Errors, String.Format("FEHLER! Beim CSV-Export nach TELTATEC (Projekt {0}, DS{1}) ist der Fehler {2} aufgetreten!", prj.Name, vds.ID, erg.Status), TimeMode.Local | TimeMode.TimeStamp);
									if (erg.ErrorList != null && erg.ErrorList.Count > 0)
									{
										foreach (string s in erg.ErrorList)
											LogText.Write_Line(Loglevel.Errors, s);
									}

									// A missing license returns at once and skips the remaining
									// DSs.
									if (erg.Status == -1025)	// keine gültige Lizenz vorhanden
										return OPCErrors.errNoLicense;

									// Only the first failure is kept, and the export goes on with
									// the other DSs. For example, -1030 on the first DS and then
									// -5 on the second returns
									// errNoDataToExportForOneOrMoreDSFound.
									if (rc == OPCErrors.OK)
									{
										if (erg.Status == -1030)	// keine Datensätze für Einlesen vorhanden
											rc = OPCErrors.errNoDataToExportForOneOrMoreDSFound;		// Fehler wird an Aufrufer zurückgeliefert
										else
											rc = OPCErrors.errDatenloaderExportFailed;
									}
								}
							}
							else
							{
								LogText.Write_Line(Loglevel.Errors, String.Format("FEHLER! Exception beim Lesen der Ergebnisdatei des Datenloaders nach dem CSV-Export {0}, DS{1} nach TELTATEC!\n{2}", prj.Name, vds.ID, swtools.GetCompleteExceptionMessage(ex)), TimeMode.Local | TimeMode.TimeStamp);
								// An unreadable result file stops the export, leaving the
								// remaining DSs undone.
								return OPCErrors.errLoadDatenloaderResultFileFailed;
							}
						}
						else
						{
							// The process is killed after the timeout, and the remaining DSs are
							// skipped.
							process.Kill();
							LogText.Write_Line(Loglevel.Errors, "Timeout beim Warten auf den Datenloader während des CSV-Exports! Der Prozess wurde zwangsbeendet!", TimeMode.Local | TimeMode.TimeStamp);
							return OPCErrors.errDatenloaderTimeout;
						}
					}
				}

				// Zero when no DS of any found project matched the configuration, including when
				// no project was found.
				if (nCntExport == 0)
				{
					LogText.Write_Line(Loglevel.Errors, "FEHLER! Es wurden keine Datensammler mit OPC-Kanälen in der TELTATEC-Konfiguration gefunden. Der CSV-Export wurde abgebrochen!", TimeMode.Local | TimeMode.TimeStamp);
					return OPCErrors.errCsvNoDevicesFound;
				}
			}
			catch (Exception e)
			{
				// A loader that could not run has imported nothing: the caller keeps the files.
				LogText.Write_Line(Loglevel.Errors, String.Format("Fehler beim Start des Datenloaders für den CSV-Export nach TELTATEC!\n{0}", swtools.GetCompleteExceptionMessage(e)));
				rc = OPCErrors.errDatenloaderExportFailed;
			}

			return rc;
		}

		/// <summary>
		/// A setup build writes to its own file, deleted first; a regular export rewrites
		/// CsvFilename. The dummy-entry flag is true exactly for setup builds.
		/// </summary>
		private OPCErrors CreateCSVFile(out uint AnzahlGood)
		{
			String csv_file;

			if (oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.IsBuilding)
			{
				csv_file = Path.Combine(dataDir, CsvFilenameForSetup);
				if (File.Exists(csv_file))
					File.Delete(csv_file);
			}
			else
				csv_file = Path.Combine(dataDir, CsvFilename);

			CsvFile cSV = new CsvFile(csv_file, config, dataDir, oCC);

			return cSV.Write_CSV(out AnzahlGood, oCC.BuildCsvFileForSetup == MireTo.BuildCsvFileForSetup_Common.IsBuilding);
		}

		private bool CSVFileExists()
		{
			String csv_file = Path.Combine(dataDir, CsvFilename);
			return File.Exists(csv_file);
		}

		/// <summary>
		/// Logs a failure and returns false instead of throwing.
		/// </summary>
		private bool Delete_CSVFile()
		{
			try
			{
				String csv_file = Path.Combine(dataDir, CsvFilename);
				if (File.Exists(csv_file))
					File.Delete(csv_file);

				return true;
			}
			catch (Exception e)
			{
				LogText.Write_Line(Loglevel.Errors, String.Format("FEHLER! Löschen der CSV-Datei fehlgeschlagen!\n{0}", swtools.GetCompleteExceptionMessage(e)), TimeMode.Local | TimeMode.TimeStamp);
				return false;
			}
		}

		/// <summary>
		/// Moves the CSV aside under a name carrying its UTC creation time, such as
		/// OPC_Export_yyyy_MM_dd HH_mm_ss.csv. Returns false on failure, which includes an existing
		/// target name.
		/// </summary>
		private bool Rename_CSVFile()
		{

			String csv_file = Path.Combine(dataDir, CsvFilename);

			try
			{
				if (File.Exists(csv_file))
				{
					String creationTimeStr = File.GetCreationTimeUtc(csv_file).ToString("yyyy_MM_dd HH_mm_ss");
					String csvFileExtentsion = Path.GetExtension(csv_file);
					String csvFileDirectory = Path.GetDirectoryName(csv_file);
					String csvFileNameWithoutExt = Path.Combine(csvFileDirectory, Path.GetFileNameWithoutExtension(csv_file));
					String csvFileNameBackup = csvFileNameWithoutExt + "_" + creationTimeStr + csvFileExtentsion;

					File.Move(csv_file, csvFileNameBackup);
				}

				return true;
			}
			catch (Exception e)
			{
				LogText.Write_Line(Loglevel.Errors, String.Format("Umbenennen der CSV-Datei fehlgeschlagen!\n{0}", swtools.GetCompleteExceptionMessage(e)), TimeMode.Local | TimeMode.TimeStamp);
				return false;
			}
		}

		/// <summary>
		/// True as soon as any configured server still has an export-stage history file.
		/// </summary>
		private bool MinOneDataFileForCsvExportExists()
		{
			foreach (var opc in config.OpcServers)
				if (File.Exists(ServerHistoryData.GetFilename_For_CsvExport(dataDir, opc.ID)))
					return true;

			return false;
		}

		/// <summary>
		/// True as soon as any configured server has an in-use history file.
		/// </summary>
		private bool MinOneDataFileInUseExists()
		{
			foreach (var opc in config.OpcServers)
				if (File.Exists(ServerHistoryData.GetFilename_inUse(dataDir, opc.ID)))
					return true;

			return false;
		}

		public void Dispose()
		{
			// Its own lock, so the worker can still set LastDateCsvExport while Stop waits for it.
			lock (SyncDispose)
			{
				// The thread is stopped before disposed is set, so the loop condition does not see
				// disposed until Stop returns.
				if (!disposed)
				{
					Stop_CsvExportThread();

					disposed = true;
					GC.SuppressFinalize(this);
				}
			}
		}
	}
}

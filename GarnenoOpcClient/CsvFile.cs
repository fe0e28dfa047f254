/*
 * Writes the CSV file that the loader imports, in code page 1252, as four sections in order:
 * DEVICE, CHANNEL, TYPE and DATA. Write_CSV is the only public entry point; it opens the shared
 * writer sw, and each Write_ method appends its section through it. Devices are keyed by DS_Id *
 * 256 + GR_Id and channels by data point ID; both are written in ascending key order, and the
 * first data point for a key wins. DATA rows come from each configured server's history file, GOOD
 * quality only, with optional dummy rows for a setup file. Device, Channel and Data each format
 * one semicolon-separated line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SWTOOLS;

namespace SyneTec
{
	class CsvFile
	{
		string filename;
		ConfigFile.OPCCLIENT_SETTINGS config;
		/// <summary>
		/// Written as the first field of every device, channel and data line; as D5 it prints
		/// "10300".
		/// </summary>
		ushort device_no = 10300;
		/// <summary>
		/// Matches the single TYPE entry "00".
		/// </summary>
		byte Type_no = 0;

		StreamWriter sw;

		string dataDir;

		SortedList<ushort, Device> devices;
		SortedList<ushort, Channel> channels;

		MireTo.OpcClientController oCC;

		public string Filename
		{
			get { return filename; }
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		public CsvFile(String Filename, ConfigFile.OPCCLIENT_SETTINGS Config, string DataDir, MireTo.OpcClientController OCC)
		{
			filename = Filename;
			config = Config;
			dataDir = DataDir;
			oCC = OCC;

			// Creates the target folder if it is missing; an existing folder is left as it is.
			Directory.CreateDirectory(Path.GetDirectoryName(filename));

			devices = new SortedList<ushort, Device>();
			channels = new SortedList<ushort, Channel>();
		}

		private String GetDeviceNameFromDP(ConfigFile.DATAPOINT DP)
		{
			return String.Format("Import von OPC-Client für GR {0} an DS {1}", DP.GR_Id, DP.DS_Id);
		}

		/// <summary>
		/// Returns the last dot-separated segment: "a.b.Temp" gives "Temp", and a name without a
		/// dot is returned whole.
		/// </summary>
		private String GetChannelNameFromOPCItem(String OpcItem)
		{
			String[] sa = OpcItem.Split('.');
			if (sa.Length > 0)
			{
				return sa[sa.Length - 1];
			}

			return string.Empty;
		}

		private OPCErrors Write_DEVICE()
		{
			sw.WriteLine("[DEVICE]");

			// Sortieren nach Device-ID
			devices.Clear();
			foreach (ConfigFile.DATAPOINT dp in config.DataPoints)
			{
				// DS_Id 3 and GR_Id 2 give 3 * 256 + 2 = 770. The cast to ushort keeps only the
				// low 16 bits of the sum.
				ushort id = (ushort)(dp.DS_Id * 256 + dp.GR_Id);   // Device-ID
				if (!devices.ContainsKey(id))
				{
					String name = GetDeviceNameFromDP(dp);

					Device d = new Device(device_no, id, name);
					devices.Add(id, d);
				}
			}


			foreach (Device d in devices.Values)
			{
				sw.WriteLine(d.ToString());
			}

			if (devices.Count > 0)
				return OPCErrors.OK;
			else
				return OPCErrors.errCsvNoDevicesFound;
		}

		private OPCErrors Write_CHANNEL()
		{
			sw.WriteLine(String.Empty);
			sw.WriteLine("[CHANNEL]");

			// Sortieren nach Serial-ID
			channels.Clear();
			foreach (ConfigFile.DATAPOINT dp in config.DataPoints)
			{
				ushort id = dp.ID;  // Serial-ID
				// When data point IDs repeat, the first one sets the device and name; the name is
				// the full OpcItem.
				if (!channels.ContainsKey(dp.ID))
				{
					string key = dp.OpcItem;
					ushort dev_id = (ushort)(dp.DS_Id * 256 + dp.GR_Id);  // Device-ID

					Channel c = new Channel(device_no, dev_id, id, key);
					channels.Add(id, c);
				}
			}


			foreach (Channel c in channels.Values)
			{
				sw.WriteLine(c.ToString());
			}

			if (devices.Count > 0)
				return OPCErrors.OK;
			else
				return OPCErrors.errCsvNoDevicesFound;
		}

		private OPCErrors Write_TYPE()
		{
			sw.WriteLine(String.Empty);
			sw.WriteLine("[TYPE]");
			sw.WriteLine("00; Absolutwert");

			return OPCErrors.OK;
		}

		/// <summary>
		/// Adds one row for each data point, repeats included, with value 0 and the current UTC
		/// time.
		/// </summary>
		private void WriteDummyEntryForEachDatapoint()
		{
			sw.WriteLine(String.Empty);
			sw.WriteLine("//Dummy-Value from each datapoint of OPC client configuration");

			foreach (ConfigFile.DATAPOINT dp in config.DataPoints)
			{
				ushort dev_id = (ushort)(dp.DS_Id * 256 + dp.GR_Id);  // Device-ID

				Data d = new Data(device_no, dev_id, dp.ID, Type_no, DateTime.UtcNow, 0, dp.Unit);
				sw.WriteLine(d.ToString());
			}
		}

		private OPCErrors Write_DATA(out uint AnzahlGood, bool MakeDummyEntryForEachDatapoint)
		{
			AnzahlGood = 0;
			OPCErrors result = OPCErrors.OK;

			sw.WriteLine(String.Empty);
			sw.WriteLine("[DATA]");

			// Every server is read even after an earlier one failed. result keeps the first
			// failure, which makes Write_CSV report the file as failed.
			foreach (ConfigFile.OPCSERVER server in config.OpcServers)
			{
				ServerHistoryData ohDat = new ServerHistoryData(server.ID, config, dataDir, oCC);
				List<ServerHistoryEntry> Entries;
				OPCErrors ec = ohDat.ReadAllEntries(out Entries);
				// Fewer than 10 % bad rows are ignored: the rows read are written.
				if (ec == OPCErrors.errReadFromServerHistoryFilePartialyFailed)
					ec = OPCErrors.OK;

				if (result == OPCErrors.OK)
					result = ec;

				if (ec == OPCErrors.OK)
				{
					foreach (ServerHistoryEntry e in Entries)
					{
						ConfigFile.DATAPOINT dp = ConfigFile.DATAPOINT.Find(e.DP_Id);
						if (dp == null)
						{
							// The rows of a data point taken out of the configuration can never be
							// imported: they are skipped, and do not keep the files for a later export.
							LogText.Write_Line(Loglevel.Errors, String.Format("beim Erstellen der CSV-Datei wurde der Datenpunkt {0} in der Konfiguration nicht gefunden!", e.DP_Id), TimeMode.Local);
						}
						else
						{
							ushort dev_id = (ushort)(dp.DS_Id * 256 + dp.GR_Id);  // Device-ID

							// Rows with any other quality are dropped and not counted.
							if (e.Quality == Softing.OPCToolbox.EnumQuality.GOOD)
							{
								Data d = new Data(device_no, dev_id, dp.ID, Type_no, e.UtcTime, e.Value, dp.Unit);
								sw.WriteLine(d.ToString());
								AnzahlGood++;
							}
						}
					}
				}
			}

			if (MakeDummyEntryForEachDatapoint)
				WriteDummyEntryForEachDatapoint();

			return result;
		}

		/// <summary>
		/// Write the CSV-File
		/// </summary>
		public OPCErrors Write_CSV(out uint AnzahlGood, bool MakeDummyEntryForEachDatapoint)
        {
            AnzahlGood = 0;

            try
            {
                // append false rewrites the file. The field sw is set only inside this using
                // block, so the Write_ methods can run only from here.
                using (sw = new StreamWriter(Filename, false, System.Text.Encoding.GetEncoding(1252)))
                {

                    OPCErrors rc = Write_DEVICE();
                    // CHANNEL and TYPE fail only when DEVICE does; a server whose data could not
                    // be read fails the file, so the caller keeps the data files.
                    if (rc == OPCErrors.OK)
						Write_CHANNEL();

					if (rc == OPCErrors.OK)
						Write_TYPE();

					if (rc == OPCErrors.OK)
						rc = Write_DATA(out AnzahlGood, MakeDummyEntryForEachDatapoint);

					if (rc != OPCErrors.OK)
						LogText.Write_Line(Loglevel.Errors, String.Format("Erstellen der CSV-Datei fehlgeschlagen! ({0})", rc), TimeMode.Local);

					return rc;
                }

            }
            catch (Exception e)
            {
                LogText.Write_Line(Loglevel.Errors, String.Format("Erstellen der CSV-Datei fehlgeschlagen! \n({0})", swtools.GetCompleteExceptionMessage(e)), TimeMode.Local);
                return OPCErrors.errCreateCSVFileFailed;
            }
        }
	}

	class Device
	{
		public ushort Device_No { get; set; }
		public ushort Serial_No { get; set; }
		public String Name { get; set; }

		public Device(ushort Device_No, ushort Serial_No, String Name)
		{
			this.Device_No = Device_No;
			this.Serial_No = Serial_No;
			this.Name = Name;
		}

		public override string ToString()
		{
			// For example: "10300; 00770; Import von OPC-Client für GR 2 an DS 3;".
			return String.Format("{0:D5}; {1:D5}; {2};", Device_No, Serial_No, Name);
		}
	}

	class Channel
	{
		public ushort Device_No { get; set; }
		public ushort Serial_No { get; set; }
		public ushort Channel_No { get; set; }
		public String Name { get; set; }

		public Channel(ushort Device_No, ushort Serial_No, ushort Channel_No, String Name)
		{
			this.Device_No = Device_No;
			this.Serial_No = Serial_No;
			this.Channel_No = Channel_No;
			this.Name = Name;
		}

		public override string ToString()
		{
			// D3 pads the channel number: 7 becomes "007", while numbers above 999 print in full.
			return String.Format("{0:D5}; {1:D5}; {2:D3}; {3}", Device_No, Serial_No, Channel_No, Name);
		}
	}

	class Data
	{
		public ushort Device_No { get; set; }
		public ushort Serial_No { get; set; }
		public ushort Channel_No { get; set; }
		public ushort Type_No { get; set; }
		public DateTime UtcTime { get; set; }
		public Double Value { get; set; }
		public String Unit { get; set; }

		public Data(ushort Device_No, ushort Serial_No, ushort Channel_No, ushort Type_No, DateTime UtcTime, Double Value, String Unit)
		{
			this.Device_No = Device_No;
			this.Serial_No = Serial_No;
			this.Channel_No = Channel_No;
			this.Type_No = Type_No;
			this.UtcTime = UtcTime;
			this.Value = Value;
			this.Unit = Unit;
		}

		public override string ToString()
		{
			// The timestamp fills two fields, date and time. Four empty fields follow the type.
			// The value is right-aligned in 22 characters and formatted with the current culture,
			// and the unit comes last.
			return String.Format("{0:D5}; {1:D5}; {2:D3}; {3:D2};;;; {4}; {5,22}; {6}",
				Device_No, Serial_No, Channel_No, Type_No, UtcTime.ToString("dd.MM.yyyy; HH:mm:ss"), Value, Unit);
		}
	}
}

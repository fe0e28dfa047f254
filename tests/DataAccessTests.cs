/*
 * Tests the DataPreparer's DataAccess against a live Firebird server. TestDatabases gives each
 * test a PREP database of its own by putting a GUID into its name, then drops the PREP and RAW
 * databases named in the config. The tests write and read through DataAccess and use plain SQL
 * only to seed or alter rows. They cover point descriptions; raw readings, first loaded from
 * measured value files and then from the raw database; a correction script that is saved, then
 * replayed after a delete; and the ID and time-grid helpers.
 */
using DataAccess_Base;
using DataPreparer_Config;
using DataPreparerToolsAndDef;
using FirebirdSql.Data.FirebirdClient;
using HDBreader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The DataPreparer's data layer against the Firebird server of .ci/firebird, each test on new
    /// databases of its own (dropped at the end).
    /// </summary>
    public class DataAccessTests
    {
        class TestDatabases : IDisposable
        {
            public readonly TestSystem Sys = new TestSystem();
            public readonly DatapreparerConfig Config = new DatapreparerConfig();
            public readonly DataAccess DA;

            public TestDatabases()
            {
                // Only the PREP name is changed here, and DataAccess is built afterwards so that
                // it uses the new name.
                Config.DB_DatabaseName_PREP = Config.DB_DatabaseName_PREP.Replace("GARNENO_", "TEST" + Guid.NewGuid().ToString("N") + "_");
                DA = new DataAccess(Config);
            }

            public string ConnectionString(string Database)
            {
                // Connects as the configured user to the local server; Sql uses it for the PREP
                // database, Dispose to drop both databases.
                return new FbConnectionStringBuilder { DataSource = "localhost", Database = Database, UserID = Config.DB_UserName, Password = Config.DB_Password }.ToString();
            }

            public void Sql(string Sql, params object[] Values)
            {
                using (FbConnection con = new FbConnection(ConnectionString(Config.DB_DatabaseName_PREP)))
                using (FbCommand c = new FbCommand(Sql, con))
                {
                    con.Open();
                    // The parameters are named @p0, @p1 and so on, in the order of Values, to
                    // match the placeholders in the SQL text.
                    for (int i = 0; i < Values.Length; i++) c.Parameters.AddWithValue("@p" + i, Values[i]);
                    c.ExecuteNonQuery();
                }
            }

            public void Dispose()
            {
                // Pooled connections would keep the databases in use, so the pools are cleared
                // before the drops.
                FbConnection.ClearAllPools();
                foreach (string db in new[] { Config.DB_DatabaseName_PREP, Config.DB_DatabaseName_RAW })
                    try { FbConnection.DropDatabase(ConnectionString(db)); } catch (Exception) { } // the client throws after the drop under Mono
                Sys.Dispose();
            }
        }

        /// <summary>
        /// Builds a description whose SysId comes from the three IDs, with a fixed unit, type,
        /// interval and time stamps; History fills HasHistoryInDB, and a null there must survive
        /// the round trip.
        /// </summary>
        static DP_Description Dp(uint Ds, uint Gr, uint Id, short? History)
        {
            return new DP_Description
            {
                DsId = Ds, GrId = Gr, DpId = Id, SysId = DataPreparerTools.GetSysID(Ds, Gr, Id), Name = "DP" + Id, Unit = "kWh",
                UserDefined_Name = "", HasHistoryInDB = History, DpType = 5, Native_Interval_sec = 3600,
                LastTimeStamp = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc), LastValidTimeStamp = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Utc)
            };
        }

        [Fact]
        public void Descriptions_ReadAndWriteBack()
        {
            using (TestDatabases t = new TestDatabases())
            {
                SortedList<uint, DS_Description> dss;
                // On fresh databases the DS list reads as empty and no error is returned.
                Assert.Null(t.DA.Read_DsDescriptions(0, out dss));
                Assert.Empty(dss);
                t.Sql("INSERT INTO DS_DESCRIPTION VALUES (1, 'Zentrale')");
                t.Sql("INSERT INTO GR_DESCRIPTION VALUES (1, 2, 'Zähler Halle', 10100)");
                t.Sql("INSERT INTO GR_DESCRIPTION VALUES (3, 4, 'Trafo', 20)");
                var dps = new SortedList<uint, DP_Description>();
                // All three points are written; the read below for DS 1 and GR 2 must give only
                // the two of that group.
                foreach (DP_Description d in new[] { Dp(1, 2, 1, null), Dp(1, 2, 2, 1), Dp(3, 4, 1, 0) }) dps.Add(d.SysId, d);
                Assert.Null(t.DA.Write_DPDescriptions(dps, DBImportMode.eRemove));

                SortedList<uint, GR_Description> grs;
                Assert.Null(t.DA.Read_GrDescriptions(1, 0, out grs));
                // GR descriptions are keyed by GR ID plus DS ID times 256: DS 1 with GR 2 gives
                // 258, and the group of DS 3 is left out by the DS argument 1.
                Assert.Equal("Zähler Halle", grs[2 + 1 * 256].Name);
                Assert.Equal(10100, grs[2 + 256].TypeNo);
                Assert.Single(grs);
                SortedList<uint, DP_Description> read;
                Assert.Null(t.DA.Read_DpDescriptions(1, 2, out read));
                Assert.Equal(2, read.Count);
                Assert.Null(read[DataPreparerTools.GetSysID(1, 2, 1)].HasHistoryInDB);
                Assert.Equal((short?)1, read[DataPreparerTools.GetSysID(1, 2, 2)].HasHistoryInDB);
                Assert.Equal(dps.Values[0].LastValidTimeStamp, read.Values[0].LastValidTimeStamp);

                // eRemove leaves only the written list in the table.
                dps.RemoveAt(0);
                dps.Values[0].HasHistoryInDB = 0;
                Assert.Null(t.DA.Write_DPDescriptions(dps, DBImportMode.eRemove));
                // DS and GR both 0 read every point, as the comparison with the whole written list
                // shows.
                Assert.Null(t.DA.Read_DpDescriptions(0, 0, out read));
                Assert.Equal(dps.Keys, read.Keys);
                Assert.Equal((short?)0, read.Values[0].HasHistoryInDB);
            }
        }

        [Fact]
        public void RawReadings_FromTheMeasuredValueFiles_ThenFromTheRawDatabase()
        {
            using (TestDatabases t = new TestDatabases())
            {
                string dir = Path.Combine(t.Sys.Dir, "KONFIGPRGDATA", "MWS", "DS1_GR2");
                Directory.CreateDirectory(dir);
                DateTime t0 = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);
                // Each record is the point ID as a ushort, the time from DateTime.ToBinary, the
                // value as a double and a flag byte. The IDs alternate 7, 8, 7, so point 7 gets
                // 100 at t0 and 102 at t0+2h.
                using (BinaryWriter bw = new BinaryWriter(File.Create(Path.Combine(dir, "MWS_0.DAT"))))
                    for (int i = 0; i < 3; i++)
                    {
                        bw.Write((ushort)(7 + i % 2));
                        bw.Write(t0.AddHours(i).ToBinary());
                        bw.Write(100.0 + i);
                        bw.Write((byte)0);
                    }
                // HDB_Reader gets the raw-value reader of DataAccess as a delegate. With no raw
                // rows in the database yet, the readings come from the file and the source is
                // Messwertspeicher.
                HDB_Reader dp = new HDB_Reader(t.DA.Read_DpRawValues);
                RawDataSource src;
                Assert.Null(dp.LoadRawData(1, 2, DateTime.MinValue, DateTime.MaxValue, out src));
                Assert.Equal(RawDataSource.Messwertspeicher, src);
                uint sys7 = DataPreparerTools.GetSysID(1, 2, 7);
                Assert.Equal(new[] { 100.0, 102.0 }, dp.HDBData[sys7].Select(h => h.Value));
                Assert.Equal(t0, dp.HDBData[sys7][0].TimeStamp);

                // Imported into the raw table, the next load takes them from there.
                foreach (List<HDB_Entry> hdbs in dp.HDBData.Values)
                    Assert.Null(t.DA.Write_DpRawValues(hdbs, DBImportMode.AlleEintraegeImportieren));
                // Now the source is ROGPASarchive, and the second reading of point 7 is still at
                // t0+2h.
                Assert.Null(dp.LoadRawData(1, 2, DateTime.MinValue, DateTime.MaxValue, out src));
                Assert.Equal(RawDataSource.ROGPASarchive, src);
                Assert.Equal(new[] { 100.0, 102.0 }, dp.HDBData[sys7].Select(h => h.Value));
                Assert.Equal(t0.AddHours(2), dp.HDBData[sys7][1].TimeStamp);

                // Replacing the device's readings keeps only the new ones and stores LastValidTimeStamp.
                var dps = new SortedList<uint, DP_Description> { { sys7, Dp(1, 2, 7, 1) } };
                Assert.Null(t.DA.Write_DPDescriptions(dps, DBImportMode.eRemove));
                dps[sys7].LastValidTimeStamp = t0;
                // A single reading one day after t0, its time given through TimeToTime1980, with
                // flags 0x0D that must come back unchanged.
                var manual = new List<HDB_Entry> { new HDB_Entry(150, sys7, SWTOOLS.swtools.TimeToTime1980(t0.AddDays(1)), 0x0D) };
                // Afterwards the group holds only point 7 with this one reading (point 8 from the
                // file is gone), and the description read back keeps the t0 set in the list.
                Assert.Null(t.DA.ReplaceAllDpRawValues_And_UpdateLastValidTimeStamp(1, 2, dps, manual));
                Assert.Null(dp.LoadRawData(1, 2, DateTime.MinValue, DateTime.MaxValue, out src));
                Assert.Equal(new[] { sys7 }, dp.HDBData.Keys);
                Assert.Equal(150, dp.HDBData[sys7].Single().Value);
                Assert.Equal(0x0D, dp.HDBData[sys7].Single().Flags);
                SortedList<uint, DP_Description> read;
                Assert.Null(t.DA.Read_DpDescriptions(1, 2, out read));
                Assert.Equal(t0, read[sys7].LastValidTimeStamp);
            }
        }

        [Fact]
        public void CorrectionScript_WritesSavesAndReplays()
        {
            using (TestDatabases t = new TestDatabases())
            {
                uint sys = DataPreparerTools.GetSysID(1, 2, 3);
                var dps = new SortedList<uint, DP_Description> { { sys, Dp(1, 2, 3, 1) } };
                Assert.Null(t.DA.Write_DPDescriptions(dps, DBImportMode.eRemove));
                DateTime h1 = new DateTime(2026, 1, 1, 1, 0, 0, DateTimeKind.Utc);
                for (int i = 0; i < 3; i++)
                    t.Sql("INSERT INTO DP_VALUES VALUES (@p0, 3600, @p1, @p2, 12, 0)", (long)sys, h1.AddHours(i), 100.0 + 12 * i);
                List<DP_Value> dpvs;
                Assert.Null(t.DA.Read_DpValues(sys, DBInterval.I_3600sec, h1.AddHours(1), h1.AddHours(5), out dpvs));
                Assert.Equal(new[] { 112.0, 124.0 }, dpvs.Select(v => v.Value));

                // The hour ending at h1+1h gets 24 instead of 12, spread over its 300-second values.
                var dces = Enumerable.Range(1, 12).Select(i => new DataCorrectionEntry(sys, h1.AddSeconds(i * 300), 2, 12)).ToList();
                DataCorrection dc = new DataCorrection(t.DA);
                Assert.Null(dc.Load());
                // The script runs between Load and Save; Save is what lets a new DataCorrection
                // load the same entries further down.
                Assert.Null(dc.DoScript(dces));
                Assert.Null(dc.Save());
                List<DP_Value> fives, replayed;
                Assert.Null(t.DA.Read_DpValues(sys, DBInterval.I_300sec, h1, h1.AddHours(1), out fives));
                // The hour is now split into twelve 300-second values, each with status 12, and
                // LastValidTimeStamp moves back to h1, the start of the corrected hour.
                Assert.Equal(12, fives.Count);
                Assert.All(fives, v => Assert.Equal(12, v.Status));
                SortedList<uint, DP_Description> read;
                Assert.Null(t.DA.Read_DpDescriptions(0, 0, out read));
                Assert.Equal(h1, read[sys].LastValidTimeStamp);

                // Deleted from a mark on, the point is prepared again from the mark, and the values
                // come back from the saved script.
                t.Sql("UPDATE DP_DESCRIPTION SET LAST_VALID_TS = @p0", h1.AddHours(2));
                Assert.Null(t.DA.Delete_DpValues(sys, h1.AddMinutes(30)));
                Assert.Null(t.DA.Read_DpDescriptions(0, 0, out read));
                Assert.Equal(h1.AddMinutes(30), read[sys].LastValidTimeStamp);
                Assert.Null(t.DA.Read_DpValues(sys, DBInterval.I_300sec, h1, h1.AddHours(1), out replayed));
                // Of the twelve 300-second values, only the five before the mark, h1+5min to
                // h1+25min, remain, and a single hourly value is left.
                Assert.Equal(5, replayed.Count);
                Assert.Null(t.DA.Read_DpValues(sys, DBInterval.I_3600sec, h1, h1.AddHours(5), out dpvs));
                Assert.Single(dpvs);
                DataCorrection loaded = new DataCorrection(t.DA);
                Assert.Null(loaded.Load());
                // The saved script holds all twelve entries; DoScript with no argument replays
                // them and restores the time stamps and differences from before the delete.
                Assert.Equal(12, loaded.DCs_All.Count);
                Assert.Null(loaded.DoScript());
                Assert.Null(t.DA.Read_DpValues(sys, DBInterval.I_300sec, h1, h1.AddHours(1), out replayed));
                Assert.Equal(fives.Select(v => v.TimeStamp), replayed.Select(v => v.TimeStamp));
                Assert.Equal(fives.Select(v => v.Value_Diff), replayed.Select(v => v.Value_Diff));

                // Shown only: the hour's value becomes the sum of its corrected parts.
                var rows = new ObservableCollection<DPValueEntry> { new DPValueEntry(new DP_Value { SysId = sys, TimeStamp = h1.AddHours(1), Value_Diff = 12 }, 5, dps[sys]), new DPValueEntry(new DP_Value { SysId = sys, TimeStamp = h1.AddHours(2), Value_Diff = 12 }, 5, dps[sys]) };
                // Only the rows passed in are changed, for the interval 3600: the row at h1+1h
                // gets 24 and status 12, while the row at h1+2h, outside the script, keeps 12.
                loaded.DoScript_DataGridOnly(rows, 3600);
                Assert.Equal(24, rows[0].DPV.Value_Diff, 6);
                Assert.Equal(12, rows[0].Status);
                Assert.Equal(12, rows[1].DPV.Value_Diff, 6);
            }
        }

        [Fact]
        public void SysId_GivesBackItsIds()
        {
            byte ds, gr;
            ushort dp;
            // GetIDsFromSysID gives DS and GR as bytes and DP as a ushort; values near the top of
            // these ranges must come back unchanged.
            TELTATEC_Tools.FTools.GetIDsFromSysID(DataPreparerTools.GetSysID(200, 17, 65000), out ds, out gr, out dp);
            Assert.Equal(new[] { 200, 17, 65000 }, new[] { (int)ds, gr, dp });
        }

        [Fact]
        public void TimeRaster_AndValidIntervals()
        {
            DateTime t = new DateTime(2026, 1, 1, 10, 0, 0);
            // Times are compared by their 300-second slot: 10:00:00 and 10:04:59 share a slot,
            // 09:59:59 lies in the slot before and 10:05:00 in the one after.
            Assert.Equal(0, DataPreparerTools.CompareTimeStampsRast(t, t.AddSeconds(299), DBInterval.I_300sec));
            Assert.True(DataPreparerTools.CompareTimeStampsRast(t.AddSeconds(-1), t, DBInterval.I_300sec) < 0);
            Assert.True(DataPreparerTools.CompareTimeStampsRast(t.AddSeconds(300), t, DBInterval.I_300sec) > 0);
            // Rounds to the nearest multiple of 300: 749 is 149 past 600 and goes down to 600, 751
            // is 151 past and goes up to 900.
            Assert.Equal(600u, SWTOOLS.swtools.GetNearestIntervallOnGrid(749u, 300));
            Assert.Equal(900u, SWTOOLS.swtools.GetNearestIntervallOnGrid(751u, 300));
            // 300 is accepted but 600 is not, although it is a multiple of 300.
            Assert.True(DataPreparerTools.IsValidDBInterval(300));
            Assert.False(DataPreparerTools.IsValidDBInterval(600));
        }
    }
}

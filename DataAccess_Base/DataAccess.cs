using DataPreparer_Config;
using DataPreparerToolsAndDef;
using FirebirdSql.Data.FirebirdClient;
using HDBreader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataAccess_Base
{
    /// <summary>
    /// The DataPreparer's databases on the Firebird server of its configuration: PREP holds the
    /// descriptions of collectors, devices and data points and the prepared values, RAW the raw
    /// readings. A database that does not exist yet is created with its schema (PREP.sql, RAW.sql).
    /// Each method returns the error instead of throwing; null means success. Times are UTC.
    /// </summary>
    public class DataAccess
    {
        readonly DatapreparerConfig Config;

        public DataAccess(DatapreparerConfig Config)
        {
            this.Config = Config;
        }

        #region Connection
        string ConnectionString(DB_PREPRAW Db)
        {
            FbConnectionStringBuilder cs = new FbConnectionStringBuilder();
            cs.DataSource = Config.DB_Hostname;
            cs.Database = Db == DB_PREPRAW.PREP ? Config.DB_DatabaseName_PREP : Config.DB_DatabaseName_RAW;
            cs.UserID = Config.DB_UserName;
            cs.Password = Config.DB_Password;
            cs.Charset = "UTF8";
            return cs.ToString();
        }

        FbConnection Open(DB_PREPRAW Db)
        {
            string cs = ConnectionString(Db);
            FbConnection con = new FbConnection(cs);
            try
            {
                con.Open();
                return con;
            }
            catch (FbException ex) when (ex.ErrorCode == 335544344) // I/O error: no such database
            {
                con.Dispose();
            }
            FbConnection.CreateDatabase(cs);
            con = new FbConnection(cs);
            con.Open();
            using (StreamReader sr = new StreamReader(typeof(DataAccess).Assembly.GetManifestResourceStream(Db + ".sql")))
            {
                string script = string.Join("\n", sr.ReadToEnd().Split('\n').Where(l => !l.StartsWith("--")));
                foreach (string sql in script.Split(';').Where(s => s.Trim() != String.Empty))
                    using (FbCommand c = new FbCommand(sql, con)) c.ExecuteNonQuery();
            }
            return con;
        }

        /// <summary>
        /// Runs the work in one transaction of the database.
        /// </summary>
        Exception Run(DB_PREPRAW Db, Action<FbConnection, FbTransaction> Work)
        {
            try
            {
                using (FbConnection con = Open(Db))
                using (FbTransaction tr = con.BeginTransaction())
                {
                    Work(con, tr);
                    tr.Commit();
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        static int Exec(FbConnection Con, FbTransaction Tr, string Sql, params object[] Values)
        {
            using (FbCommand c = Command(Con, Tr, Sql, Values)) return c.ExecuteNonQuery();
        }

        static FbCommand Command(FbConnection Con, FbTransaction Tr, string Sql, params object[] Values)
        {
            FbCommand c = new FbCommand(Sql, Con, Tr);
            for (int i = 0; i < Values.Length; i++) c.Parameters.AddWithValue("@p" + i, Values[i] ?? DBNull.Value);
            return c;
        }

        static void Read(FbConnection Con, FbTransaction Tr, string Sql, Action<FbDataReader> Row, params object[] Values)
        {
            using (FbCommand c = Command(Con, Tr, Sql, Values))
            using (FbDataReader r = c.ExecuteReader())
                while (r.Read()) Row(r);
        }

        static DateTime Utc(object o)
        {
            return o is DateTime ? DateTime.SpecifyKind((DateTime)o, DateTimeKind.Utc) : DateTime.MinValue;
        }

        static string Text(object o)
        {
            return o as string ?? String.Empty;
        }

        /// <summary>
        /// The SysIds of a device lie from GetSysID(ds, gr, 0) to GetSysID(ds, gr, 0xFFFF).
        /// </summary>
        static long FirstSysId(uint DsId, uint GrId) { return DataPreparerTools.GetSysID(DsId, GrId, 0); }
        static long LastSysId(uint DsId, uint GrId) { return DataPreparerTools.GetSysID(DsId, GrId, 0xFFFF); }
        #endregion

        #region Descriptions
        /// <summary>
        /// The data points by SysId; DsId or GrId 0 take every collector or device.
        /// </summary>
        public Exception Read_DpDescriptions(uint DsId, uint GrId, out SortedList<uint, DP_Description> DPDs)
        {
            SortedList<uint, DP_Description> list = new SortedList<uint, DP_Description>();
            DPDs = list;
            return Run(DB_PREPRAW.PREP, (con, tr) => Read(con, tr,
                "SELECT SYSID, DS_ID, GR_ID, DP_ID, NAME, UNIT, USER_NAME, PROCESSING, HAS_HISTORY, DP_TYPE, NATIVE_INTERVAL, LAST_TS, LAST_VALID_TS " +
                "FROM DP_DESCRIPTION WHERE (CAST(@p0 AS INTEGER) = 0 OR DS_ID = @p0) AND (CAST(@p1 AS INTEGER) = 0 OR GR_ID = @p1)",
                r => list.Add((uint)r.GetInt64(0), new DP_Description
                {
                    SysId = (uint)r.GetInt64(0), DsId = (uint)r.GetInt32(1), GrId = (uint)r.GetInt32(2), DpId = (uint)r.GetInt32(3),
                    Name = Text(r[4]), Unit = Text(r[5]), UserDefined_Name = Text(r[6]), Processing = (byte)r.GetInt16(7),
                    HasHistoryInDB = r.IsDBNull(8) ? (short?)null : r.GetInt16(8), DpType = (ushort)r.GetInt32(9),
                    Native_Interval_sec = (uint)r.GetInt32(10), LastTimeStamp = Utc(r[11]), LastValidTimeStamp = Utc(r[12])
                }), (int)DsId, (int)GrId));
        }

        /// <summary>
        /// The devices by GrId + DsId * 256; DsId or GrId 0 take every collector or device.
        /// </summary>
        public Exception Read_GrDescriptions(uint DsId, uint GrId, out SortedList<uint, GR_Description> GRDs)
        {
            SortedList<uint, GR_Description> list = new SortedList<uint, GR_Description>();
            GRDs = list;
            return Run(DB_PREPRAW.PREP, (con, tr) => Read(con, tr,
                "SELECT DS_ID, GR_ID, NAME, TYPE_NO FROM GR_DESCRIPTION WHERE (CAST(@p0 AS INTEGER) = 0 OR DS_ID = @p0) AND (CAST(@p1 AS INTEGER) = 0 OR GR_ID = @p1)",
                r =>
                {
                    GR_Description g = new GR_Description { DsId = (uint)r.GetInt32(0), GrId = (uint)r.GetInt32(1), Name = Text(r[2]), TypeNo = (ushort)r.GetInt32(3) };
                    list.Add(g.GrId + g.DsId * 256, g);
                }, (int)DsId, (int)GrId));
        }

        /// <summary>
        /// The data collectors by DsId; DsId 0 takes all.
        /// </summary>
        public Exception Read_DsDescriptions(uint DsId, out SortedList<uint, DS_Description> DSDs)
        {
            SortedList<uint, DS_Description> list = new SortedList<uint, DS_Description>();
            DSDs = list;
            return Run(DB_PREPRAW.PREP, (con, tr) => Read(con, tr,
                "SELECT DS_ID, NAME FROM DS_DESCRIPTION WHERE CAST(@p0 AS INTEGER) = 0 OR DS_ID = @p0",
                r => list.Add((uint)r.GetInt32(0), new DS_Description { DsId = (uint)r.GetInt32(0), Name = Text(r[1]) }), (int)DsId));
        }

        public Exception Write_DPDescriptions(SortedList<uint, DP_Description> DPDs, DBImportMode Mode)
        {
            return Run(DB_PREPRAW.PREP, (con, tr) =>
            {
                if (Mode == DBImportMode.eRemove) Exec(con, tr, "DELETE FROM DP_DESCRIPTION");
                foreach (DP_Description d in DPDs.Values)
                    Exec(con, tr, "UPDATE OR INSERT INTO DP_DESCRIPTION (SYSID, DS_ID, GR_ID, DP_ID, NAME, UNIT, USER_NAME, PROCESSING, HAS_HISTORY, DP_TYPE, NATIVE_INTERVAL, LAST_TS, LAST_VALID_TS) " +
                        "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12) MATCHING (SYSID)",
                        (long)d.SysId, (int)d.DsId, (int)d.GrId, (int)d.DpId, d.Name, d.Unit, d.UserDefined_Name, (short)d.Processing,
                        d.HasHistoryInDB, (int)d.DpType, (int)d.Native_Interval_sec, d.LastTimeStamp, d.LastValidTimeStamp);
            });
        }
        #endregion

        #region Raw readings
        /// <summary>
        /// The raw readings of one device from the raw database, sorted by time.
        /// </summary>
        public Exception Read_DpRawValues(byte DsId, byte GrId, DateTime From, DateTime To, out List<HDB_Entry> Entries)
        {
            List<HDB_Entry> list = new List<HDB_Entry>();
            Entries = list;
            return Run(DB_PREPRAW.RAW, (con, tr) => Read(con, tr,
                "SELECT SYSID, TS, VAL, FLAGS FROM DP_RAW_VALUES WHERE SYSID BETWEEN @p0 AND @p1 AND TS BETWEEN @p2 AND @p3 ORDER BY TS",
                r => list.Add(new HDB_Entry(r.GetDouble(2), (uint)r.GetInt64(0), 0, (byte)r.GetInt16(3)) { TimeStamp = Utc(r[1]) }),
                FirstSysId(DsId, GrId), LastSysId(DsId, GrId), Clamp(From), Clamp(To)));
        }

        /// <summary>
        /// Firebird's timestamps end in 9999 with a precision of 100 µs.
        /// </summary>
        static DateTime Clamp(DateTime t)
        {
            return new DateTime(Math.Min(t.Ticks, new DateTime(9999, 12, 31, 23, 59, 59).Ticks));
        }

        /// <summary>
        /// Adds the readings, replacing one of the same point and time; eRemove first removes the
        /// other readings of the points in the list.
        /// </summary>
        public Exception Write_DpRawValues(List<HDB_Entry> Entries, DBImportMode Mode)
        {
            return Run(DB_PREPRAW.RAW, (con, tr) =>
            {
                if (Mode == DBImportMode.eRemove)
                    foreach (uint sysId in Entries.Select(h => h.SysId).Distinct())
                        Exec(con, tr, "DELETE FROM DP_RAW_VALUES WHERE SYSID = @p0", (long)sysId);
                InsertRaw(con, tr, Entries);
            });
        }

        static void InsertRaw(FbConnection Con, FbTransaction Tr, List<HDB_Entry> Entries)
        {
            foreach (HDB_Entry h in Entries)
                Exec(Con, Tr, "UPDATE OR INSERT INTO DP_RAW_VALUES (SYSID, TS, VAL, FLAGS) VALUES (@p0, @p1, @p2, @p3) MATCHING (SYSID, TS)",
                    (long)h.SysId, h.TimeStamp, h.Value, (short)h.Flags);
        }

        /// <summary>
        /// Replaces every raw reading of the device by the given ones, then stores the
        /// LastValidTimeStamp of its data points, from which the DataPreparer prepares again.
        /// </summary>
        public Exception ReplaceAllDpRawValues_And_UpdateLastValidTimeStamp(ushort DsId, ushort GrId, SortedList<uint, DP_Description> DPDs, List<HDB_Entry> Entries)
        {
            Exception e = Run(DB_PREPRAW.RAW, (con, tr) =>
            {
                Exec(con, tr, "DELETE FROM DP_RAW_VALUES WHERE SYSID BETWEEN @p0 AND @p1", FirstSysId(DsId, GrId), LastSysId(DsId, GrId));
                InsertRaw(con, tr, Entries);
            });
            if (e != null) return e;
            return Run(DB_PREPRAW.PREP, (con, tr) =>
            {
                foreach (DP_Description d in DPDs.Values)
                    Exec(con, tr, "UPDATE DP_DESCRIPTION SET LAST_VALID_TS = @p1 WHERE SYSID = @p0", (long)d.SysId, d.LastValidTimeStamp);
            });
        }
        #endregion

        #region Prepared values
        /// <summary>
        /// The prepared values of the point in the interval, with time stamps from From to To,
        /// sorted by time.
        /// </summary>
        public Exception Read_DpValues(uint SysId, DBInterval Interval, DateTime From, DateTime To, out List<DP_Value> DPVs)
        {
            List<DP_Value> list = new List<DP_Value>();
            DPVs = list;
            return Run(DB_PREPRAW.PREP, (con, tr) => Read(con, tr,
                "SELECT TS, VAL, VAL_DIFF, STATUS FROM DP_VALUES WHERE SYSID = @p0 AND INTERVAL_SEC = @p1 AND TS BETWEEN @p2 AND @p3 ORDER BY TS",
                r => list.Add(new DP_Value
                {
                    SysId = SysId, TimeStamp = Utc(r[0]), Value = r.IsDBNull(1) ? 0 : r.GetDouble(1),
                    Value_Diff = r.IsDBNull(2) ? 0 : r.GetDouble(2), Status = r.IsDBNull(3) ? (short)0 : r.GetInt16(3)
                }), (long)SysId, (int)Interval, Clamp(From), Clamp(To)));
        }

        /// <summary>
        /// Deletes the prepared values of the point, of every interval, from the time on, and moves
        /// its LastValidTimeStamp back to that time, so that they are prepared again.
        /// </summary>
        public Exception Delete_DpValues(uint SysId, DateTime From)
        {
            return Run(DB_PREPRAW.PREP, (con, tr) =>
            {
                Exec(con, tr, "DELETE FROM DP_VALUES WHERE SYSID = @p0 AND TS >= @p1", (long)SysId, From);
                Exec(con, tr, "UPDATE DP_DESCRIPTION SET LAST_VALID_TS = @p1 WHERE SYSID = @p0 AND LAST_VALID_TS > @p1", (long)SysId, From);
            });
        }

        /// <summary>
        /// Writes corrections into the 300-second values, and moves the LastValidTimeStamp of their
        /// points back to the start of the earliest corrected interval.
        /// </summary>
        public Exception Write_DpValueCorrections(List<DataCorrectionEntry> DCEs)
        {
            return Run(DB_PREPRAW.PREP, (con, tr) =>
            {
                foreach (DataCorrectionEntry c in DCEs)
                {
                    Exec(con, tr, "UPDATE OR INSERT INTO DP_VALUES (SYSID, INTERVAL_SEC, TS, VAL_DIFF, STATUS) VALUES (@p0, 300, @p1, @p2, @p3) MATCHING (SYSID, INTERVAL_SEC, TS)",
                        (long)c.SysId, c.TimeStamp, c.Value_Diff, c.Status);
                    Exec(con, tr, "UPDATE DP_DESCRIPTION SET LAST_VALID_TS = @p1 WHERE SYSID = @p0 AND LAST_VALID_TS > @p1", (long)c.SysId, c.TimeStamp.AddSeconds(-300));
                }
            });
        }
        #endregion
    }
}

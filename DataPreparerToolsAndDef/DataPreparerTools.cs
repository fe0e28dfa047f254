using FRAKONET_Tools;
using System;
using System.IO;

namespace DataPreparerToolsAndDef
{
    public enum DB_Type { Firebird }

    /// <summary>
    /// The two databases of the DataPreparer: prepared values (PREP) and raw values (RAW).
    /// </summary>
    public enum DB_PREPRAW { PREP, RAW }

    public enum DPValues_Delete_Mode { No }

    public static class DataPreparerTools
    {
        /// <summary>
        /// The database file on the server: GARNENO_PREP_EMIS.FDB or GARNENO_RAW_EMIS.FDB in the
        /// data folder of the Firebird installation.
        /// </summary>
        public static string GetDataBasePath(DB_Type Type, DB_PREPRAW PrepRaw)
        {
            string name = PrepRaw == DB_PREPRAW.PREP ? "GARNENO_PREP_EMIS.FDB" : "GARNENO_RAW_EMIS.FDB";
            return Path.Combine(FTools.GetFirbirdPath(), "data", name);
        }

        /// <summary>
        /// The system-wide number of a data point: collector, device and point in one number.
        /// </summary>
        public static uint GetSysID(uint DsId, uint GrId, uint DpId)
        {
            return (DsId << 24) | (GrId << 16) | DpId;
        }

        public static bool IsValidDBInterval(uint Seconds)
        {
            return Enum.IsDefined(typeof(DBInterval), Seconds);
        }

        /// <summary>
        /// Compares the two times on the raster of the interval: each is put on the start of its
        /// interval first. Less than 0 when A lies in an earlier interval than B, 0 in the same.
        /// </summary>
        public static int CompareTimeStampsRast(DateTime A, DateTime B, DBInterval Raster)
        {
            long r = (long)Raster * TimeSpan.TicksPerSecond;
            return (A.Ticks / r).CompareTo(B.Ticks / r);
        }
    }
}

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

    public static partial class DataPreparerTools
    {
        /// <summary>
        /// The database file on the server: GARNENO_PREP_EMIS.FDB or GARNENO_RAW_EMIS.FDB in the
        /// data folder of the Firebird installation.
        /// </summary>
        public static string GetDataBasePath(DB_Type Type, DB_PREPRAW PrepRaw)
        {
            string name = PrepRaw == DB_PREPRAW.PREP ? "GARNENO_PREP_EMIS.FDB" : "GARNENO_RAW_EMIS.FDB";
            return Path.Combine(Path.Combine(FTools.GetFirbirdPath(), "data"), name);
        }
    }
}

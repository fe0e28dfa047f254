using System;

namespace DataPreparer_Config
{
    public static class DataPreparerConsts
    {
        /// <summary>
        /// The earliest time the DataPreparer evaluates: MinImportDate of its configuration (the
        /// default when the configuration cannot be read).
        /// </summary>
        public static DateTime GetMinValidTimeStamp()
        {
            DatapreparerConfig DC;
            DatapreparerConfig.LoadConfig(out DC);
            return DC.MinImportDate;
        }
    }
}

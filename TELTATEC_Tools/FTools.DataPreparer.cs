using System.Globalization;

namespace TELTATEC_Tools
{
    public static partial class FTools
    {
        /// <summary>
        /// The folder of the programs' configuration data: FRAKONET_Tools.FTools.GetConfigProgDataPath.
        /// </summary>
        public static string GetConfigProgDataPath()
        {
            return FRAKONET_Tools.FTools.GetConfigProgDataPath();
        }

        /// <summary>
        /// The processing code of a data point as it is shown.
        /// </summary>
        public static string GetProcessingStr(byte Processing)
        {
            return Processing.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The collector, device and point that a SysId holds (bits 24-31, 16-23 and 0-15, as
        /// DataPreparerTools.GetSysID puts them together).
        /// </summary>
        public static void GetIDsFromSysID(uint SysId, out byte DsId, out byte GrId, out ushort DpId)
        {
            DsId = (byte)(SysId >> 24);
            GrId = (byte)(SysId >> 16);
            DpId = (ushort)SysId;
        }
    }
}

using System;

namespace FRAKONET_Tools
{
    public static partial class FTools
    {
        /// <summary>
        /// The serial number of a P-NET identification string "&lt;name&gt; V &lt;version&gt; SN
        /// &lt;serial number&gt;"; 0 when it has none.
        /// </summary>
        public static UInt32 GetSerNrFromIdenStr(string IdenStr)
        {
            int i = IdenStr.LastIndexOf("SN ");
            UInt32 SerNr;
            return i >= 0 && UInt32.TryParse(IdenStr.Substring(i + 3).Trim(), out SerNr) ? SerNr : 0;
        }
    }
}

// Stand-in for the Softing OPC toolkit and the OPC DA servers it talks to: the shared types of the
// namespace Softing.OPCToolbox, as far as the suite calls them. Not the maker's code.
using System;

namespace Softing.OPCToolbox
{
    public enum EnumQuality : ushort
    {
        BAD = 0x00,
        GOOD = 0xC0
    }

    public enum EnumFeature
    {
        DA_CLIENT
    }

    public enum EnumTraceGroup : uint
    {
        OTB_TRACEGROUP_USERAPPLICATION = 0x00000001
    }

    /// <summary>
    /// A value with its quality and its time stamp (UTC).
    /// </summary>
    public class ValueQT
    {
        public ValueQT(object data, EnumQuality quality, DateTime timeStamp)
        {
            Data = data;
            Quality = quality;
            TimeStamp = timeStamp;
        }

        public object Data { get; private set; }
        public EnumQuality Quality { get; private set; }
        public DateTime TimeStamp { get; private set; }
    }

    public static class ResultCode
    {
        internal const int S_OK = 0;
        internal const int S_FALSE = 1;
        internal const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Success codes have the high bit clear.
        /// </summary>
        public static bool SUCCEEDED(int result)
        {
            return result >= 0;
        }
    }
}

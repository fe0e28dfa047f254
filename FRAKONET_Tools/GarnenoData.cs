using System;

namespace FRAKONET_Tools
{
    /// <summary>
    /// Byte arrays of device data.
    /// </summary>
    public static class GarnenoData
    {
        /// <summary>
        /// Count bytes from Offset, in reverse order if Swap.
        /// </summary>
        public static byte[] getBytes(byte[] Data, int Offset, int Count, bool Swap)
        {
            byte[] b = new byte[Count];
            Array.Copy(Data, Offset, b, 0, Count);
            if (Swap) Array.Reverse(b);
            return b;
        }
    }
}

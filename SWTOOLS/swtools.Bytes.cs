using System;

namespace SWTOOLS
{
    public static partial class swtools
    {
        /// <summary>
        /// A copy in reverse order (big-endian to little-endian and back).
        /// </summary>
        public static byte[] SwapBytes(byte[] Bytes)
        {
            byte[] b = (byte[])Bytes.Clone();
            Array.Reverse(b);
            return b;
        }
    }
}

/*
 * Converts between Int64 and the 5- and 6-byte little-endian numbers of the devices. ToInt64
 * copies the low n bytes into an 8-byte buffer, sign-extending the signed types, and FromInt64
 * keeps the lowest n bytes of the value, so Int48 and EML48 write the same bytes.
 */
using System;

namespace FRAKONET_Tools
{
    /// <summary>
    /// The 40- and 48-bit numbers of the devices, little-endian byte arrays: Int40 and Int48 are
    /// signed (two's complement), EML48 is unsigned.
    /// </summary>
    public static partial class FTools
    {
        public static Int64 Int40ToInt64(byte[] b) { return ToInt64(b, 5, true); }
        public static Int64 Int48ToInt64(byte[] b) { return ToInt64(b, 6, true); }
        public static Int64 EML48ToInt64(byte[] b) { return ToInt64(b, 6, false); }

        public static byte[] Int64ToInt40(Int64 v) { return FromInt64(v, 5); }
        public static byte[] Int64ToInt48(Int64 v) { return FromInt64(v, 6); }
        public static byte[] Int64ToEML48(Int64 v) { return FromInt64(v, 6); }

        static Int64 ToInt64(byte[] b, int n, bool Signed)
        {
            byte[] v = new byte[8];
            Array.Copy(b, v, n);
            // Fills the upper bytes with 0xFF when the top bit is set, e.g. FE FF FF FF FF FF is
            // -2 as Int48 but 281474976710654 as EML48.
            if (Signed && (b[n - 1] & 0x80) != 0)
                for (int i = n; i < 8; i++) v[i] = 0xFF;
            return BitConverter.ToInt64(v, 0);
        }

        static byte[] FromInt64(Int64 v, int n)
        {
            byte[] b = new byte[n];
            // Values outside the range lose their upper bytes, e.g. 2^48 gives six zero bytes.
            Array.Copy(BitConverter.GetBytes(v), b, n);
            return b;
        }
    }
}

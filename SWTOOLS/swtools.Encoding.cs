/*
 * Turns bytes into text with the encoding the caller passes.
 */
using System.Text;

namespace SWTOOLS
{
    public static partial class swtools
    {
        public static string ByteArrayToString(byte[] Bytes, Encoding Enc)
        {
            return Enc.GetString(Bytes);
        }
    }
}

using System;
using System.Text;

namespace SWTOOLS
{
    /// <summary>
    /// A keyed, reversible encoding of a text to hex digits: the UTF-8 bytes of the text are mixed
    /// with the bytes of the key and with their position, and written as two hex digits each. Only
    /// the same key gives the text back.
    /// </summary>
    public class CodeDecode
    {
        readonly byte[] key;

        public CodeDecode(string Key)
        {
            key = Encoding.UTF8.GetBytes(Key ?? String.Empty);
        }

        byte Mask(int i)
        {
            return (byte)((key.Length == 0 ? 0 : key[i % key.Length]) ^ (i * 29 + 101));
        }

        public string CodeToHexStr(string Text)
        {
            byte[] b = Encoding.UTF8.GetBytes(Text ?? String.Empty);
            StringBuilder sb = new StringBuilder(b.Length * 2);
            for (int i = 0; i < b.Length; i++) sb.Append(((byte)(b[i] ^ Mask(i))).ToString("X2"));
            return sb.ToString();
        }

        /// <summary>
        /// Throws FormatException for a text that is no hex string.
        /// </summary>
        public string DecodeFromHexStr(string HexText)
        {
            if (String.IsNullOrEmpty(HexText)) return String.Empty;
            if (HexText.Length % 2 != 0) throw new FormatException("Odd number of hex digits");
            byte[] b = new byte[HexText.Length / 2];
            for (int i = 0; i < b.Length; i++)
                b[i] = (byte)(Convert.ToByte(HexText.Substring(2 * i, 2), 16) ^ Mask(i));
            return Encoding.UTF8.GetString(b);
        }
    }
}

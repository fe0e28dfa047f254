using System;
using System.IO;
using System.IO.Compression;

namespace GZTOOLS
{
    /// <summary>
    /// gzip data in memory.
    /// </summary>
    public static class GzTools
    {
        /// <summary>
        /// Unpacks gzip data into Result; null on success, else the error.
        /// </summary>
        public static Exception DecompressByteArray(ref byte[] Compressed, ref byte[] Result)
        {
            try
            {
                using (GZipStream GZ = new GZipStream(new MemoryStream(Compressed), CompressionMode.Decompress))
                using (MemoryStream MS = new MemoryStream())
                {
                    GZ.CopyTo(MS);
                    Result = MS.ToArray();
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}

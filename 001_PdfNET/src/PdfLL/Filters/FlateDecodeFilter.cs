using System.IO;
using System.IO.Compression;

namespace PdfLL.Filters
{
    /// <summary>
    /// Decodes FlateDecode data: a zlib stream (two header bytes, deflate data). Whatever follows the
    /// deflate data (the Adler-32 checksum, if any, or end-of-line bytes) is not read.
    /// </summary>
    public class FlateDecodeFilter
    {
        private byte[] data;

        public FlateDecodeFilter(byte[] data)
        {
            this.data = data;
        }

        public byte[] Decode()
        {
            if (data.Length < 2 || (data[0] & 0x0f) != 8 || ((data[0] << 8) | data[1]) % 31 != 0)
                throw new PdfException("Invalid zlib header");

            using (DeflateStream deflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}

using System.IO;
using System.IO.Compression;
using PdfLL.Utils.Zlib;

namespace PdfLL.Filters
{
    /// <summary>
    /// Decodes FlateDecode data: a zlib stream (two header bytes, deflate data, Adler-32 checksum).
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

            byte[] decoded;
            using (DeflateStream deflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                deflate.CopyTo(output);
                decoded = output.ToArray();
            }

            // The checksum is compared only when the stream carries one after the deflate data.
            int end = data.Length - 4;
            if (end > 2)
            {
                long expected = ((long)data[end] << 24) | ((long)data[end + 1] << 16) | ((long)data[end + 2] << 8) | data[end + 3];
                if (new Adler32().adler32(1L, decoded, 0, decoded.Length) != expected)
                    throw new PdfException("Adler-32 checksum mismatch");
            }

            return decoded;
        }
    }
}

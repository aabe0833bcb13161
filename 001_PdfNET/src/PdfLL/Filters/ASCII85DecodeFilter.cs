using System.IO;

namespace PdfLL.Filters
{
    /// <summary>
    /// Decodes ASCII85Decode data: groups of five characters '!'..'u' give four bytes, 'z' gives
    /// four zero bytes, white space is skipped and "~>" ends the data.
    /// </summary>
    public class ASCII85DecodeFilter
    {
        private byte[] data;

        public ASCII85DecodeFilter(byte[] data)
        {
            this.data = data;
        }

        public byte[] Decode()
        {
            MemoryStream output = new MemoryStream();
            uint value = 0;
            int count = 0;

            int start = (data.Length >= 2 && data[0] == '<' && data[1] == '~') ? 2 : 0;
            for (int i = start; i < data.Length && data[i] != '~'; i++)
            {
                byte c = data[i];
                if (c == 'z' && count == 0)
                {
                    output.Write(new byte[4], 0, 4);
                }
                else if (c >= '!' && c <= 'u')
                {
                    value = value * 85 + (uint)(c - '!');
                    if (++count == 5)
                    {
                        WriteGroup(output, value, 4);
                        value = 0;
                        count = 0;
                    }
                }
                else if (!PdfLex.IsWhiteSpace(c))
                {
                    throw new PdfException("Invalid ASCII85 character");
                }
            }

            // A final partial group of n characters is padded with 'u' and gives n - 1 bytes.
            if (count == 1)
                throw new PdfException("Invalid ASCII85 final group");
            if (count > 1)
            {
                for (int i = count; i < 5; i++)
                    value = value * 85 + 84;
                WriteGroup(output, value, count - 1);
            }

            return output.ToArray();
        }

        private static void WriteGroup(MemoryStream output, uint value, int length)
        {
            for (int i = 0; i < length; i++)
                output.WriteByte((byte)(value >> (24 - 8 * i)));
        }
    }
}

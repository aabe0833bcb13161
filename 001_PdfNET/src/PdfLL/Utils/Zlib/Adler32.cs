/*
 * Computes the Adler-32 checksum used by zlib streams, continuing from a running value so data can
 * be checked in pieces.
 */
namespace PdfLL.Utils.Zlib
{
	internal sealed class Adler32
	{
		private const int BASE = 65521;
		private const int NMAX = 5552;

		// largest prime smaller than 65536

		// NMAX is the largest n such that 255n(n+1)/2 + (n+1)(BASE-1) <= 2^32-1
		internal long adler32(long adler, byte[] buf, int index, int len)
		{
			// A null buffer yields 1, the checksum's starting value.
			if (buf == null)
			{
				return 1L;
			}
			// s1 is the low 16 bits and s2 the high 16 bits. From adler 1 and the single byte
			// 0x61, s1 = 1 + 97 = 98 and s2 = 98, giving 0x00620062.
			long s1 = adler & 0xffff;
			long s2 = (adler >> 16) & 0xffff;
			
            while (len > 0)
			{
                // Bytes are taken in blocks of at most NMAX, so the modulo is needed only once per
                // block.
                int n = len < NMAX ? len : NMAX;
				len -= n;
                // Sixteen bytes per pass, written out in full; the remaining fewer than 16 bytes
                // are added one at a time below.
                while (n >= 16)
                {
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    n -= 16;
                }
                while (n != 0)
                {
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    n--;
                }
                s1 %= BASE;
                s2 %= BASE;
            }
			// Joins the two sums, and this result can be passed back as adler to continue over
			// further data.
			return((s2 << 16) | s1);
		}
	} // Adler32
} // namespace

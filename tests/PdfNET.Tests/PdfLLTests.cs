/*
 * Tests the PdfLL reader on its own: text extraction from helper-written files and from PDFs
 * assembled by hand as strings, the Flate and ASCII85 filters, CMap decoding and the object
 * parser. Zlib and ASCII85 are encoders written here, so the filters' input is built without the
 * library. OnePage with Xref produces a minimal file around a given font and content stream.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using PdfLL;
using PdfLL.Filters;
using Xunit;

namespace PdfNET.Tests
{
    public class PdfLLTests
    {
        private static string[] PageTexts(PdfLL.PdfReader reader)
        {
            // Each page's raw text is trimmed, so whitespace at either end doesn't affect the
            // comparison.
            return reader.GetPages().Select(p => p.Contents.ExtractText(DecodeOptions.Default).RawText.ToString().Trim()).ToArray();
        }

        [Fact]
        public void ExtractsEachPagesTextFromPathBytesAndStream()
        {
            // The second page's digits and its plus, equals and comma characters must come through
            // unchanged.
            string[] texts = { "First page text", "Call +49 30 1234, 3+4=7 and a+b" };
            string pdf = Pdfs.Write(Path.Combine(Pdfs.TempDir(), "two.pdf"), texts);

            using (var fromPath = new PdfLL.PdfReader(pdf))
                Assert.Equal(texts, PageTexts(fromPath));
            using (var fromBytes = new PdfLL.PdfReader(File.ReadAllBytes(pdf)))
                Assert.Equal(texts, PageTexts(fromBytes));
            using (var stream = File.OpenRead(pdf))
            using (var fromStream = new PdfLL.PdfReader(stream))
                Assert.Equal(texts, PageTexts(fromStream));
        }

        [Fact]
        public void NotAPdfFailsWithTheReadersException()
        {
            // ThrowsAny accepts PdfException or any subtype, whether it is thrown by the
            // constructor or by GetPages.
            Assert.ThrowsAny<PdfException>(() => new PdfLL.PdfReader(Encoding.ASCII.GetBytes("plain text, no PDF")).GetPages());
        }

        private static byte[] Zlib(byte[] data)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78);
            ms.WriteByte(0x9C);
            // leaveOpen keeps ms usable after the deflate stream is disposed. Disposal has to come
            // first, since it flushes the final block before the checksum is appended.
            using (var deflate = new DeflateStream(ms, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            // Adler-32 over the uncompressed bytes. For empty data, a stays 1 and b stays 0,
            // giving 1.
            uint a = 1, b = 0;
            foreach (byte x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            uint adler = (b << 16) | a;
            ms.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            return ms.ToArray();
        }

        [Fact]
        public void FlateDecodesZlibDataWhateverFollowsIt()
        {
            byte[] text = Encoding.ASCII.GetBytes("BT /F1 12 Tf (Hello) Tj ET");
            byte[] zlib = Zlib(text);
            Assert.Equal(text, new FlateDecodeFilter(zlib).Decode());
            // A trailing CR LF after the data must be ignored.
            Assert.Equal(text, new FlateDecodeFilter(zlib.Concat(new byte[] { 13, 10 }).ToArray()).Decode());
            // The data must also decode with its 4-byte checksum cut off.
            Assert.Equal(text, new FlateDecodeFilter(zlib.Take(zlib.Length - 4).ToArray()).Decode());
            // Bytes without a zlib header must fail.
            Assert.Throws<PdfException>(() => new FlateDecodeFilter(text).Decode());
        }

        [Fact]
        public void ASCII85DecodesGroupsZerosAndAPartialGroup()
        {
            Assert.Equal(Encoding.ASCII.GetBytes("Man is"), new ASCII85DecodeFilter(Encoding.ASCII.GetBytes("9jqo^\nBlb~>")).Decode());
            // z stands for four zero bytes, and the final two-character group !< yields one byte.
            // The leading <~ is accepted too.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 1 }, new ASCII85DecodeFilter(Encoding.ASCII.GetBytes("<~z!<~>")).Decode());
            // { lies outside the ASCII85 alphabet, so decoding must fail.
            Assert.Throws<PdfException>(() => new ASCII85DecodeFilter(Encoding.ASCII.GetBytes("9jqo{")).Decode());
        }

        /// <summary>
        /// A one-page PDF showing <paramref name="content"/> in the font dictionary <paramref name="font"/>
        /// (object 5); a further object, such as a CMap stream, can follow as object 6.
        /// </summary>
        private static byte[] OnePage(string font, string content, string object6 = null)
        {
            // Everything is ASCII, so string lengths equal byte counts, and both the stream Length
            // and the xref offsets match the bytes written.
            string pdf = "%PDF-1.4\n1 0 obj <</Type/Catalog/Pages 2 0 R>> endobj\n" +
                "2 0 obj <</Type/Pages/Kids[3 0 R]/Count 1>> endobj\n" +
                "3 0 obj <</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]/Contents 4 0 R/Resources<</Font<</F1 5 0 R>>>>>> endobj\n" +
                "4 0 obj <</Length " + content.Length + ">>\nstream\n" + content + "\nendstream\nendobj\n" +
                "5 0 obj " + font + " endobj\n" + (object6 == null ? "" : "6 0 obj " + object6 + "\nendobj\n");
            return Encoding.ASCII.GetBytes(pdf + Xref(pdf, object6 == null ? 5 : 6));
        }

        [Fact]
        public void APageInAFontWithAToUnicodeCMapGivesItsTextThroughAFilterArray()
        {
            // The CMap stream is ASCII85 text holding zlib data: /Filter [/ASCII85Decode /FlateDecode].
            string cmap = ASCII85(Zlib(Encoding.ASCII.GetBytes("1 beginbfchar\n<01> <0048>\nendbfchar\n1 beginbfrange\n<02> <03> <0069>\nendbfrange\n")));
            // Codes 01, 02 and 03 map to H and, through the range starting at 0069, to i and j,
            // giving "Hij". The filters have to run in array order to undo how the stream was
            // built.
            byte[] pdf = OnePage("<</Type/Font/Subtype/Type1/BaseFont/Helvetica/ToUnicode 6 0 R>>", "BT /F1 12 Tf 10 10 Td <010203> Tj ET",
                "<</Length " + cmap.Length + "/Filter[/ASCII85Decode/FlateDecode]>>\nstream\n" + cmap + "\nendstream");
            using (var reader = new PdfLL.PdfReader(pdf))
            {
                Assert.Equal(new[] { "Hij" }, PageTexts(reader));
            }
        }

        [Fact]
        public void AnIdentityHFontWithoutToUnicodeGivesTwoByteCodes()
        {
            // Without ToUnicode, each two-byte code of an Identity-H font is taken as the
            // character itself, so 0048 and 0069 give "Hi".
            byte[] pdf = OnePage("<</Type/Font/Subtype/Type0/BaseFont/Arial/Encoding/Identity-H>>", "BT /F1 12 Tf 10 10 Td <00480069> Tj ET");
            using (var reader = new PdfLL.PdfReader(pdf))
            {
                Assert.Equal(new[] { "Hi" }, PageTexts(reader));
            }
        }

        private static string ASCII85(byte[] data)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < data.Length; i += 4)
            {
                // A last group of n bytes is padded with zeros and written as n + 1 characters.
                // All-zero groups are written as !!!!! rather than z.
                int n = System.Math.Min(4, data.Length - i);
                uint v = 0;
                for (int k = 0; k < 4; k++)
                    v = (v << 8) | (k < n ? data[i + k] : (byte)0);
                var group = new char[5];
                // Digits are filled from the end, so the most significant base-85 digit comes
                // first, each offset from '!'.
                for (int k = 4; k >= 0; k--)
                {
                    group[k] = (char)('!' + v % 85);
                    v /= 85;
                }
                sb.Append(group, 0, n + 1);
            }
            return sb.Append("~>").ToString();
        }

        private static string Xref(string body, int objects)
        {
            // Entry 0 is the free-list head with generation 65535. Every entry is a 10-digit
            // offset, a 5-digit generation and a type letter, padded to 20 bytes by " \n".
            var sb = new StringBuilder("xref\n0 " + (objects + 1) + "\n0000000000 65535 f \n");
            for (int i = 1; i <= objects; i++)
                sb.Append(body.IndexOf(i + " 0 obj").ToString("D10") + " 00000 n \n");
            // startxref is the body length, because the xref table begins right after the body.
            return sb + "trailer <</Size " + (objects + 1) + "/Root 1 0 R>>\nstartxref\n" + body.Length + "\n%%EOF\n";
        }

        [Fact]
        public void CMapDecodesCodesAndReadsItsSystemInfo()
        {
            var cmap = new CMap("/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n" +
                "1 begincodespacerange\n<00> <FF>\nendcodespacerange\n" +
                "2 beginbfchar\n<01> <0048>\n<02> <0069>\nendbfchar\n" +
                "3 beginbfchar\n<03> <00660069>\n<04> <D83DDE00>\n<05> <006600660069>\nendbfchar\n" +
                "2 beginbfrange\n<10> <12> <0041>\n<20> <21> [<0058> <0059>]\nendbfrange\n", true);

            Assert.Equal("Adobe", cmap.Registry);
            Assert.Equal("UCS", cmap.Ordering);
            // The range 10 to 12 maps to 0041 and the two code points after it, giving A, B and C.
            Assert.Equal("HiABC", cmap.Decode(new byte[] { 1, 2, 0x10, 0x11, 0x12 }));
            // Several UTF-16 units for one code, and a range mapped to an array.
            Assert.Equal("fi\U0001F600ffiXY", cmap.Decode(new byte[] { 3, 4, 5, 0x20, 0x21 }));
            // A CID CMap writes its CIDs in decimal.
            Assert.Equal("\u0014", new CMap("1 begincidchar\n<41> 20\nendcidchar\n", false).Decode(new byte[] { 0x41 }));
            Assert.Null(new CMap("1 beginbfchar\n<01> <0048>\nendbfchar\n", true).Registry);
        }

        [Fact]
        public void TheParserReadsANumberAtTheStartOfItsStream()
        {
            var number = (PdfNumber)new Parser(new MemoryStream(Encoding.ASCII.GetBytes("42 ]"))).ReadObject();
            // The number is read even though a space and ] follow it.
            Assert.Equal(42, number.IntegerValue);
        }
    }
}

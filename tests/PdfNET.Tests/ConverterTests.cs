/*
 * Tests PdfConverter end to end on files made in a per-test temporary directory. Images are drawn
 * at 72 dpi so a page size in points equals the pixel size. A multi-page TIFF is built byte by
 * byte. Each test converts, stamps or fixes, then reopens the result with iTextSharp to check page
 * sizes, text, XMP identification and info entries. With no license present, every converted page
 * is expected to carry the demo text.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace PdfNET.Tests
{
    public class ConverterTests
    {
        private readonly string dir = Pdfs.TempDir();

        /// <summary>
        /// A width x height image at 72 dpi, so one pixel is one point on the page.
        /// </summary>
        private string MakeImage(string name, int width, int height, ImageFormat format)
        {
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(width, height))
            {
                bmp.SetResolution(72, 72);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    // Integer halves fill the top-left quarter blue, so the image is not a single
                    // flat colour.
                    g.FillRectangle(Brushes.Blue, 0, 0, width / 2, height / 2);
                }
                bmp.Save(path, format);
            }
            return path;
        }

        /// <summary>
        /// A multi-page TIFF, written by hand (libgdiplus saves one frame only): uncompressed
        /// 8-bit grey pages of (100 + 50 * page) x 80 pixels at 72 dpi.
        /// </summary>
        private string MakeTiff(string name, int frames)
        {
            string path = Path.Combine(dir, name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The header is "II" for little-endian, the TIFF magic 42, then offset 8 to the
                // first directory, right after these eight bytes.
                w.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
                w.Write(8u);
                for (int i = 0; i < frames; i++)
                {
                    // Frame widths grow by 50, so frames 0 and 1 are 100 x 80 and 150 x 80, the
                    // last two page sizes expected in the images test.
                    int width = 100 + 50 * i, height = 80;
                    long ifd = w.BaseStream.Position;
                    const int entries = 12;
                    // Each frame is laid out as: directory (2-byte count, 12 entries of 12 bytes,
                    // 4-byte next offset), then an 8-byte resolution rational, then the pixels.
                    // For frame 0: ifd = 8, resolution = 8 + 2 + 144 + 4 = 158, data = 166, and
                    // next = 166 + 8000 = 8166.
                    long resolution = ifd + 2 + entries * 12 + 4;
                    long data = resolution + 8;
                    // A next offset of 0 ends the directory chain after the last frame.
                    long next = i + 1 < frames ? data + width * height : 0;
                    w.Write((ushort)entries);
                    // Each entry has count 1. A type-3 value is masked to 16 bits, so written
                    // little-endian it sits in the first two bytes of the 4-byte value field.
                    void Entry(ushort tag, ushort type, uint value)
                    {
                        w.Write(tag);
                        w.Write(type);
                        w.Write(1u);
                        w.Write(type == 3 ? value & 0xFFFF : value);
                    }
                    // Entries are written in ascending tag order, as TIFF requires. One strip
                    // holds the whole frame, so rows per strip equals the height and the byte
                    // count is width * height. Both resolution tags point at the same rational.
                    Entry(256, 4, (uint)width);
                    Entry(257, 4, (uint)height);
                    Entry(258, 3, 8);
                    Entry(259, 3, 1);
                    Entry(262, 3, 1);
                    Entry(273, 4, (uint)data);
                    Entry(277, 3, 1);
                    Entry(278, 4, (uint)height);
                    Entry(279, 4, (uint)(width * height));
                    Entry(282, 5, (uint)resolution);
                    Entry(283, 5, (uint)resolution);
                    Entry(296, 3, 2);
                    w.Write((uint)next);
                    // The rational 72/1 written at the resolution offset gives 72 dpi both ways.
                    w.Write(72u);
                    w.Write(1u);
                    // One byte per pixel, all set to 128, fills exactly the width * height bytes
                    // promised by the strip byte count.
                    w.Write(Enumerable.Repeat((byte)128, width * height).ToArray());
                }
            }
            return path;
        }

        private static float[][] PageSizes(string pdf)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            try
            {
                return Enumerable.Range(1, reader.NumberOfPages).Select(p => new[] { reader.GetPageSize(p).Width, reader.GetPageSize(p).Height }).ToArray();
            }
            finally
            {
                reader.Close();
            }
        }

        [Fact]
        public void ImageToPdfMakesAPageSizedToTheImage()
        {
            string png = MakeImage("a.png", 200, 100, ImageFormat.Png);
            string pdf = Path.Combine(dir, "a.pdf");

            // Page size should equal the pixel size because the image is 72 dpi; the demo text
            // appears because no license is installed here.
            new PdfConverter().ImageToPdf(png, pdf);

            Assert.Equal(new[] { new[] { 200f, 100f } }, PageSizes(pdf));
            Assert.Contains(License.GetDemoText(), Pdfs.PageTexts(pdf)[0]);
        }

        [Fact]
        public void ImageToPdfFromStreamsAsPdfA()
        {
            string jpg = MakeImage("b.jpg", 120, 90, ImageFormat.Jpeg);
            var output = new MemoryStream();
            var converter = new PdfConverter();
            // Choosing PDF/A-2b must show up as part 2, conformance B in the XMP and as an
            // OutputIntents array in the catalog.
            converter.PdfExportSettings.Version = PdfVersion.PdfA2B;

            using (var input = File.OpenRead(jpg))
                converter.ImageToPdf(input, output);

            string pdf = Path.Combine(dir, "b.pdf");
            File.WriteAllBytes(pdf, output.ToArray());
            Assert.Equal(new[] { new[] { 120f, 90f } }, PageSizes(pdf));
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            string xmp = System.Text.Encoding.UTF8.GetString(reader.Metadata);
            Assert.Contains("<pdfaid:part>2</pdfaid:part>", xmp);
            Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", xmp);
            Assert.NotNull(reader.Catalog.GetAsArray(iTextSharp.text.pdf.PdfName.Outputintents));
            reader.Close();
        }

        [Fact]
        public void ImagesToPdfGivesAPageForEachImageAndEachTiffFrameWithBothStamps()
        {
            string png = MakeImage("c.png", 200, 100, ImageFormat.Png);
            string jpg = MakeImage("c.jpg", 120, 90, ImageFormat.Jpeg);
            string tiff = MakeTiff("d.tif", 2);
            string pdf = Path.Combine(dir, "c.pdf");

            // Expected pages: one per image, then one per TIFF frame, so 200 x 100, 120 x 90, 100
            // x 80 and 150 x 80, each with both stamp texts.
            new PdfConverter().ImagesToPdf(new[] { png, jpg, tiff }, pdf, new Stamp("Approved", StampAlignment.BottomRigth) { RelativeX = 5, RelativeY = 5 });

            Assert.Equal(new[] { new[] { 200f, 100f }, new[] { 120f, 90f }, new[] { 100f, 80f }, new[] { 150f, 80f } }, PageSizes(pdf));
            Assert.All(Pdfs.PageTexts(pdf), t => Assert.Contains("Approved", t));
            Assert.All(Pdfs.PageTexts(pdf), t => Assert.Contains(License.GetDemoText(), t));
        }

        [Fact]
        public void AFailedConversionLeavesNoOutput()
        {
            string notAnImage = Path.Combine(dir, "x.png");
            File.WriteAllText(notAnImage, "no image");
            string pdf = Path.Combine(dir, "x.pdf");

            // The text file named .png makes the conversion throw, and no partial PDF may be left
            // at the output path.
            Assert.Throws<PdfConverterException>(() => new PdfConverter().ImagesToPdf(new[] { notAnImage }, pdf));
            Assert.False(File.Exists(pdf));
        }

        [Fact]
        public void FixIncorrectPagesWidensAPageWhoseImageHasUnequalResolutions()
        {
            // A 100 x 100 pt page holding a 200 x 100 px image: 144 dpi across, 72 dpi down.
            string png = MakeImage("wide.png", 200, 100, ImageFormat.Png);
            string pdf = Path.Combine(dir, "squeezed.pdf");
            using (var fs = new FileStream(pdf, FileMode.Create))
            {
                var doc = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(100, 100));
                var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs);
                doc.Open();
                var img = iTextSharp.text.Image.GetInstance(File.ReadAllBytes(png));
                // Squeezing 200 px into 100 pt gives 144 dpi across, while 100 px into 100 pt
                // stays 72 dpi down.
                img.ScaleAbsolute(100, 100);
                img.SetAbsolutePosition(0, 0);
                writer.DirectContent.AddImage(img);
                doc.Close();
            }
            var fixedPages = new List<int>();
            var converter = new PdfConverter();

            int result;
            try
            {
                // Without settings, the conformance set here (3: PDF/A-1a) chooses the output's level.
                converter.SetConformance(3);
                result = converter.FixIncorrectPages(pdf, null, fixedPages);
            }
            finally
            {
                // Conformance is put back to 4 whether or not FixIncorrectPages throws.
                converter.SetConformance(4);
            }

            // One page was fixed and listed. The output goes beside the input with "_fixed" added,
            // widened to 200 x 100 so both directions are 72 dpi again.
            Assert.Equal(1, result);
            Assert.Equal(new[] { 1 }, fixedPages);
            string output = Path.Combine(dir, "squeezed_fixed.pdf");
            Assert.Equal(new[] { new[] { 200f, 100f } }, PageSizes(output));
            var reader = new iTextSharp.text.pdf.PdfReader(output);
            Assert.Contains("<pdfaid:conformance>A</pdfaid:conformance>", System.Text.Encoding.UTF8.GetString(reader.Metadata));
            reader.Close();
            // Run again on its own output, nothing is left to fix, so the count is 0.
            Assert.Equal(0, converter.FixIncorrectPages(output, converter.PdfExportSettings, new List<int>()));
        }

        [Fact]
        public void ApplyStampDrawsEachTextWithItsOptionsOnTheChosenPages()
        {
            string pdf = Pdfs.Write(Path.Combine(dir, "in.pdf"), new[] { "Page one", "Page two" });
            // Degree 45 gives the rotation matrix cos 45 = sin 45 = 0.70711 checked below, and red
            // fill is written as "1 0 0 rg".
            var big = new TextOptions("Arial", 20) { X = 105, Y = 148, Align = TextAlign.Center, FillColor = Color.Red, Degree = 45, Opacity = 0.5f };
            var small = new TextOptions("Times New Roman", 8) { X = 10, Y = 10, Bold = true };

            PdfConverter.ApplyStampPDFAAware(pdf, Path.Combine(dir, "all.pdf"), new[] { "CONFIDENTIAL", "Draft" }, new[] { big, small }, false, false);
            // With the first flag true, only page 1 is stamped, as the assertions on the second
            // page show.
            PdfConverter.ApplyStampPDFAAware(pdf, Path.Combine(dir, "first.pdf"), new[] { "CONFIDENTIAL" }, new[] { big }, true, false);

            string[] all = Pdfs.PageTexts(Path.Combine(dir, "all.pdf"));
            Assert.All(all, t => Assert.Contains("CONFIDENTIAL", t));
            Assert.All(all, t => Assert.Contains("Draft", t));
            string[] first = Pdfs.PageTexts(Path.Combine(dir, "first.pdf"));
            Assert.Contains("CONFIDENTIAL", first[0]);
            Assert.DoesNotContain("CONFIDENTIAL", first[1]);
            // Stamping fills in TextWidth on the options object passed in.
            Assert.True(big.TextWidth > 0);

            string content = System.Text.Encoding.ASCII.GetString(new iTextSharp.text.pdf.PdfReader(Path.Combine(dir, "all.pdf")).GetPageContent(1));
            Assert.Contains("0.70711 0.70711 -0.70711 0.70711", content);
            Assert.Contains("1 0 0 rg", content);
        }

        [Fact]
        public void ApplyMetadataWritesTheInfoAndThePdfaIdentification()
        {
            string pdf = Pdfs.Write(Path.Combine(dir, "in.pdf"), new[] { "Page one" });
            string dest = Path.Combine(dir, "meta.pdf");

            // Only Title and Author carry text; the XMP is expected to name PDF/A-1b and to
            // contain the title.
            PdfConverter.ApplyMetadataPDFAAware(pdf, dest, new Metadata { Title = "Invoice 7", Author = "Accounts", Subject = "", Keywords = "", Creator = "", Producer = "" });

            var reader = new iTextSharp.text.pdf.PdfReader(dest);
            Assert.Equal("Invoice 7", reader.Info["Title"]);
            Assert.Equal("Accounts", reader.Info["Author"]);
            string xmp = System.Text.Encoding.UTF8.GetString(reader.Metadata);
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", xmp);
            Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", xmp);
            Assert.Contains("Invoice 7", xmp);
            reader.Close();
        }

        [Fact]
        public void UnlicensedThereIsNoLicenseAndTheDemoStampOverloadStamps()
        {
            string pdf = Pdfs.Write(Path.Combine(dir, "in.pdf"), new[] { "Page one" });
            string dest = Path.Combine(dir, "demo.pdf");

            // No license is installed in the test run, so this overload with a feature is checked
            // to still stamp the text.
            Assert.False(PdfConverter.HasLicense(Features.ImageToPdf));
            PdfConverter.ApplyStampPDFAAware(pdf, dest, new[] { "DEMO" }, new[] { new TextOptions() }, true, false, Features.ImageToPdf);

            Assert.Contains("DEMO", Pdfs.PageTexts(dest)[0]);
        }
    }
}

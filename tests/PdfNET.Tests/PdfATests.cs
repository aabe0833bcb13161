/*
 * Tests PdfAConverter on small PDFs built with iTextSharp. Each source is broken in a specific way
 * through a stamper, converted, and then the result's catalog, XMP metadata, fonts, colour spaces
 * and content streams are inspected. Source gives the common starting page, and Stamped derives a
 * changed copy of it. Converted runs a default conversion and returns an open reader the caller
 * must close, and AssertPdfA checks what every conforming output needs. The converter's Errors
 * list is checked alongside the file, telling findings that were corrected from those only
 * reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfNET.Pdfa;
using Xunit;

namespace PdfNET.Tests
{
    public class PdfATests
    {
        private readonly string dir = Pdfs.TempDir();

        /// <summary>
        /// A page of Helvetica text (a standard font, not embedded) over an RGB rectangle.
        /// </summary>
        private string Source()
        {
            string path = Path.Combine(dir, "source.pdf");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(doc, fs);
                // The title Q3 is what AssertPdfA later expects to survive conversion, in both
                // Info and XMP.
                doc.AddTitle("Q3");
                doc.Open();
                PdfContentByte cb = writer.DirectContent;
                cb.SetRgbColorFill(200, 30, 30);
                cb.Rectangle(100, 500, 200, 100);
                cb.Fill();
                doc.Add(new Paragraph("Quarterly report"));
                doc.Close();
            }
            return path;
        }

        /// <summary>
        /// A copy of <paramref name="source"/> named <paramref name="name"/>, changed through a stamper.
        /// </summary>
        private string Stamped(string source, string name, System.Action<iTextSharp.text.pdf.PdfReader, PdfStamper> change)
        {
            string path = Path.Combine(dir, name);
            var reader = new iTextSharp.text.pdf.PdfReader(source);
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var stamper = new PdfStamper(reader, fs);
                // The change edits the reader's objects before Close writes them out. The stamper
                // closes inside the using, so the file is complete before the stream is disposed,
                // and the reader is closed only after that.
                change(reader, stamper);
                stamper.Close();
            }
            reader.Close();
            return path;
        }

        /// <summary>
        /// Converts at the default level, closing the demo message box, and opens the result.
        /// </summary>
        private iTextSharp.text.pdf.PdfReader Converted(string source)
        {
            // The output goes beside the source as its name plus "-a.pdf", so mono.pdf becomes
            // mono-a.pdf.
            string dest = Path.Combine(dir, Path.GetFileNameWithoutExtension(source) + "-a.pdf");
            using (var converter = new PdfAConverter())
                Pdfs.ClosingWindows(() => converter.Convert(source, dest));
            return new iTextSharp.text.pdf.PdfReader(dest);
        }

        private static void AssertPdfA(string pdf, string part, string conformance)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            try
            {
                // The XMP packet is read as UTF-8 and searched by plain substring, so the pdfaid
                // elements must appear in exactly this form.
                string xmp = Encoding.UTF8.GetString(reader.Metadata);
                // KeepOriginalMetadata (the default) keeps the source's title, in Info and XMP.
                Assert.Equal("Q3", reader.Info["Title"]);
                Assert.Contains("Q3", xmp);
                Assert.Contains("<pdfaid:part>" + part + "</pdfaid:part>", xmp);
                Assert.Contains("<pdfaid:conformance>" + conformance + "</pdfaid:conformance>", xmp);

                if (conformance == "A")
                {
                    // Level A outputs are also checked for MarkInfo with Marked set to true and
                    // for a structure tree root.
                    Assert.Equal("true", reader.Catalog.GetAsDict(PdfName.Markinfo).Get(PdfName.Marked).ToString());
                    Assert.NotNull(reader.Catalog.GetAsDict(PdfName.Structtreeroot));
                }

                PdfDictionary intent = reader.Catalog.GetAsArray(PdfName.Outputintents).GetAsDict(0);
                // The first output intent must carry its destination profile as an embedded stream
                // object.
                Assert.IsType<PrStream>(iTextSharp.text.pdf.PdfReader.GetPdfObject(intent.Get(PdfName.Destoutputprofile)));

                PdfDictionary fonts = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
                // An empty font dictionary would pass the loop below without checking anything, so
                // at least one font is required.
                Assert.NotEmpty(fonts.Keys);
                foreach (PdfName name in fonts.Keys)
                {
                    var font = (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(fonts.Get(name));
                    // A Type0 font keeps its descriptor on its first descendant font, while a
                    // simple font keeps it on the font itself.
                    PdfDictionary descendant = font.GetAsArray(PdfName.Descendantfonts)?.GetAsDict(0);
                    PdfDictionary descriptor = (descendant ?? font).GetAsDict(PdfName.Fontdescriptor);
                    // Any of the three font file keys counts as embedded, covering Type 1,
                    // TrueType and other font programs.
                    Assert.True(descriptor != null && (descriptor.Get(PdfName.Fontfile) ?? descriptor.Get(PdfName.Fontfile2) ?? descriptor.Get(PdfName.Fontfile3)) != null,
                        "font " + name + " is not embedded");
                }
            }
            finally
            {
                reader.Close();
            }
        }

        [Theory]
        [InlineData(Conformance.PdfA1B, "1", "B")]
        [InlineData(Conformance.PdfA2B, "2", "B")]
        [InlineData(Conformance.PdfA1A, "1", "A")]
        public void ConvertWritesAPdfAWithItsIdentificationOutputIntentAndEmbeddedFonts(Conformance level, string part, string conformance)
        {
            string source = Source();
            string dest = Path.Combine(dir, "pdfa.pdf");

            using (var converter = new PdfAConverter())
            {
                // A level set before is replaced whole.
                converter.SetConformance(Conformance.PdfA1A);
                converter.SetConformance(level);
                Assert.Equal(1, Pdfs.ClosingWindows(() => converter.Convert(source, dest)));
                // Every finding must be either a warning or corrected; a single uncorrected error
                // fails the test.
                Assert.DoesNotContain(converter.Errors, e => !e.Warning && !e.Corrected);
                if (conformance == "A")
                {
                    // The source has no structure: the converter's own check reports it.
                    Assert.Contains(converter.Errors, e => e.Error == PdfAError.CatalogStructTreeRootMissing && e.Warning);
                }
                else
                {
                    // For level B, the missing structure is not a finding at all.
                    Assert.DoesNotContain(converter.Errors, e => e.Error == PdfAError.CatalogStructTreeRootMissing);
                }
            }

            AssertPdfA(dest, part, conformance);
            string text = Pdfs.PageTexts(dest)[0];
            Assert.Contains("Quarterly report", text);
            // Converted pages also carry the demo stamp.
            Assert.Contains(License.GetDemoText(), text);
        }

        [Fact]
        public void ASubsetCidFontGetsACidSetOfCidZeroAndTheCidsItShows()
        {
            string source = Path.Combine(dir, "cid.pdf");
            BaseFont font = FontCache.GetFont("Arial", 12, false, false).BaseFont;
            using (var fs = new FileStream(source, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                writer.DirectContent.BeginText();
                writer.DirectContent.SetFontAndSize(font, 12);
                writer.DirectContent.ShowText("Hi");
                writer.DirectContent.EndText();
                doc.Close();
            }
            string dest = Path.Combine(dir, "cid-a.pdf");

            using (var converter = new PdfAConverter())
            {
                Pdfs.ClosingWindows(() => converter.Convert(source, dest));
                // The subset font arrives without a CIDSet, and the converter must add one and
                // mark the finding corrected.
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.CIDSetMissing && e.Corrected);
            }

            var reader = new iTextSharp.text.pdf.PdfReader(dest);
            // F1 is the name PdfWriter gave the only font on the page.
            var type0 = (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font).Get(new PdfName("F1")));
            var cidSet = (PrStream)iTextSharp.text.pdf.PdfReader.GetPdfObject(type0.GetAsArray(PdfName.Descendantfonts).GetAsDict(0).GetAsDict(PdfName.Fontdescriptor).Get(PdfName.Cidset));
            // CIDSet is a bit string over CIDs, most significant bit first. CID c is mask 0x80 >>
            // (c % 8) of byte c / 8, so CID 0 is the top bit of byte 0 and CID 9 is mask 0x40 of
            // byte 1.
            byte[] bits = iTextSharp.text.pdf.PdfReader.GetStreamBytes(cidSet);
            reader.Close();
            // The source shows "Hi" as two two-byte codes, the CIDs of Identity-H.
            var source1 = new iTextSharp.text.pdf.PdfReader(source);
            // Code page 28591 maps each byte to the char of the same value, so the four raw bytes
            // inside the literal before Tj come through unchanged. [\s\S] matches them even when
            // one of them is a line break.
            string shown = System.Text.RegularExpressions.Regex.Match(Encoding.GetEncoding(28591).GetString(source1.GetPageContent(1)), @"\(([\s\S]{4})\)Tj").Groups[1].Value;
            source1.Close();
            // Each CID is its two bytes read big-endian, and CID 0 is expected in the set as well.
            int[] cids = { 0, shown[0] << 8 | shown[1], shown[2] << 8 | shown[3] };
            // The set bits, enumerated in ascending order, must equal the sorted expected CIDs
            // exactly, so one extra bit also fails the test.
            Assert.Equal(cids.OrderBy(c => c), Enumerable.Range(0, bits.Length * 8).Where(c => (bits[c / 8] & 0x80 >> c % 8) != 0));
        }

        [Fact]
        public void AnUnembeddedFontIsReplacedByTheNearestInstalledFamily()
        {
            // An unembedded TrueType font "DejaVuSansMonoBook", which holds the names of both DejaVu
            // Sans Mono and DejaVu Sans.
            string source = Stamped(Source(), "mono.pdf", (reader, stamper) =>
            {
                PdfDictionary fonts = reader.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
                foreach (PdfName name in fonts.Keys)
                {
                    var font = (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(fonts.Get(name));
                    // Renaming every page font and declaring it TrueType leaves fonts without a
                    // font file, naming a family the converter must find among installed fonts.
                    font.Put(PdfName.Basefont, new PdfName("DejaVuSansMonoBook"));
                    font.Put(PdfName.Subtype, PdfName.Truetype);
                }
            });

            var result = Converted(source);
            PdfDictionary resultFonts = result.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Font);
            string[] names = resultFonts.Keys.Select(n => ((PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(resultFonts.Get(n))).GetAsName(PdfName.Basefont).ToString()).ToArray();
            result.Close();
            // Subset fonts carry a tag before the plus, so only the family name after it is
            // compared. The match must be the family with Mono in its name, not the shorter family
            // whose name is also a prefix of the source font's.
            Assert.Contains(names, n => n.EndsWith("+DejaVuSansMono"));
        }

        [Fact]
        public void ColourSpacesStayColourSpaces()
        {
            // A spot colour with a CMYK alternate, in the page's resources.
            string source = Stamped(Source(), "spot.pdf", (reader, stamper) =>
            {
                var tint = new PdfDictionary();
                // A type 2 function interpolates from C0 at tint 0 to C1 at tint 1 with exponent N
                // of 1, so full tint paints CMYK 0 1 0 0.
                tint.Put(new PdfName("FunctionType"), new PdfNumber(2));
                tint.Put(PdfName.Domain, new PdfArray(new float[] { 0, 1 }));
                tint.Put(new PdfName("C0"), new PdfArray(new float[] { 0, 0, 0, 0 }));
                tint.Put(new PdfName("C1"), new PdfArray(new float[] { 0, 1, 0, 0 }));
                tint.Put(PdfName.N, new PdfNumber(1));
                var spot = new PdfArray(PdfName.Separation);
                spot.Add(new PdfName("Spot"));
                spot.Add(PdfName.Devicecmyk);
                spot.Add(tint);
                var spaces = new PdfDictionary();
                spaces.Put(new PdfName("CS0"), spot);
                reader.GetPageN(1).GetAsDict(PdfName.Resources).Put(PdfName.Colorspace, spaces);
                // And an image in a calibrated grey.
                var image = new PdfStream(new byte[] { 128 });
                image.Put(PdfName.Subtype, PdfName.Image);
                image.Put(PdfName.Width, new PdfNumber(1));
                image.Put(PdfName.Height, new PdfNumber(1));
                image.Put(PdfName.Bitspercomponent, new PdfNumber(8));
                var calGray = new PdfArray(new PdfName("CalGray"));
                var white = new PdfDictionary();
                // CalGray needs a WhitePoint in its dictionary.
                white.Put(new PdfName("WhitePoint"), new PdfArray(new float[] { 0.9505f, 1, 1.089f }));
                calGray.Add(white);
                image.Put(PdfName.Colorspace, calGray);
                var xobjects = new PdfDictionary();
                // The image has to be added to the writer's body to get an indirect reference that
                // the XObject dictionary can point to.
                xobjects.Put(new PdfName("Im0"), stamper.Writer.AddToBody(image).IndirectReference);
                reader.GetPageN(1).GetAsDict(PdfName.Resources).Put(PdfName.Xobject, xobjects);
                // The content fills a rectangle at full tint of CS0 and paints Im0 scaled to 50 by
                // 50 at 100,100, so both resources are in use.
                stamper.GetOverContent(1).SetLiteral("/CS0 cs 1 scn 10 10 50 50 re f q 50 0 0 50 100 100 cm /Im0 Do Q\n");
            });

            var result = Converted(source);
            PdfArray converted = result.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Colorspace).GetAsArray(new PdfName("CS0"));
            // Element 2 of a Separation array is its alternate space.
            PdfObject alternate = iTextSharp.text.pdf.PdfReader.GetPdfObject(converted[2]);
            var convertedImage = (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(result.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject).Get(new PdfName("Im0")));
            PdfObject grey = iTextSharp.text.pdf.PdfReader.GetPdfObject(convertedImage.GetAsArray(PdfName.Colorspace)[1]);
            result.Close();
            // The alternate, a bare DeviceCMYK name in the source, must come back as an array, a
            // colour space with parameters. The CalGray parameters must still be a dictionary.
            Assert.IsType<PdfArray>(alternate);
            Assert.IsType<PdfDictionary>(grey);
        }

        [Fact]
        public void TextInAFormIsReencodedForItsReplacementFont()
        {
            // Helvetica with an encoding dictionary, which the converter replaces by an
            // Identity-H font, shown in a form XObject.
            string source = Path.Combine(dir, "form.pdf");
            using (var fs = new FileStream(source, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                PdfTemplate form = writer.DirectContent.CreateTemplate(300, 50);
                form.BeginText();
                // Unembedded WinAnsi Helvetica writes the text as a plain literal string, which
                // the first assertion below expects to be gone.
                form.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false), 12);
                form.ShowText("In a form");
                form.EndText();
                writer.DirectContent.AddTemplate(form, 100, 700);
                doc.Close();
            }
            string encoded = Stamped(source, "form-mac.pdf", (reader, stamper) =>
            {
                var encoding = new PdfDictionary(PdfName.Encoding);
                encoding.Put(PdfName.Baseencoding, PdfName.MacRomanEncoding);
                // Object 0 is the free head of the cross-reference table, so the scan starts at 1.
                // Every object that is a font dictionary gets the MacRoman encoding.
                for (int i = 1; i < reader.XrefSize; i++)
                    if (iTextSharp.text.pdf.PdfReader.GetPdfObject(reader.GetPdfObject(i)) is PdfDictionary font && PdfName.Font.Equals(font.GetAsName(PdfName.TYPE)))
                        font.Put(PdfName.Encoding, encoding);
            });

            var result = Converted(encoded);
            var xobjects = result.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
            // The form is the page's only XObject, so the first key finds it.
            var converted = (PrStream)iTextSharp.text.pdf.PdfReader.GetPdfObject(xobjects.Get(xobjects.Keys.First()));
            string content = Encoding.ASCII.GetString(iTextSharp.text.pdf.PdfReader.GetStreamBytes(converted));
            result.Close();
            Assert.DoesNotContain("(In a form)", content);
            // Nine characters at two bytes each under Identity-H make 18 bytes, written as 36 hex
            // digits.
            Assert.Matches("<[0-9A-F]{36}>", content);
        }

        [Fact]
        public void AMissingSourceFailsWithTheConvertersException()
        {
            using (var converter = new PdfAConverter())
            {
                // A missing source surfaces as the converter's own exception carrying
                // ConversionError, not as a file exception.
                var error = Assert.Throws<PdfAException>(() => converter.Convert(Path.Combine(dir, "missing.pdf"), Path.Combine(dir, "out.pdf")));
                Assert.Equal(PdfAError.ConversionError, error.Error);
            }
            Assert.False(File.Exists(Path.Combine(dir, "out.pdf")));
        }

        /// <summary>
        /// The source with a transparency group, an additional action and a file attachment
        /// annotation on its page, and an output intent without its subtype.
        /// </summary>
        private string SourceWithGroupAndAction()
        {
            return Stamped(Source(), "group.pdf", (reader, stamper) =>
            {
                PdfDictionary page = reader.GetPageN(1);
                var group = new PdfDictionary(PdfName.Group);
                group.Put(PdfName.S, PdfName.Transparency);
                page.Put(PdfName.Group, group);
                var aa = new PdfDictionary();
                // O is the page-open trigger, here holding a JavaScript action.
                aa.Put(PdfName.O, PdfAction.JavaScript("app.alert('open');", stamper.Writer));
                page.Put(PdfName.Aa, aa);
                var intent = new PdfDictionary(PdfName.Outputintent);
                intent.Put(PdfName.Outputconditionidentifier, new PdfString("Custom"));
                reader.Catalog.Put(PdfName.Outputintents, new PdfArray(intent));
                // The attachment is a one-byte embedded file on page 1.
                stamper.AddAnnotation(PdfAnnotation.CreateFileAttachment(stamper.Writer, new Rectangle(10, 10, 30, 30), "a file", new byte[] { 1 }, "a.txt", "a.txt"), 1);
            });
        }

        [Fact]
        public void FindingsAreCorrectedWhereTheOptionsAllowAndReportedWhereNot()
        {
            string source = SourceWithGroupAndAction();

            using (var converter = new PdfAConverter())
            {
                // The default options correct all four findings.
                Pdfs.ClosingWindows(() => converter.Convert(source, Path.Combine(dir, "mended.pdf")));
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.TransparencyGroup && e.Corrected);
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.PageAdditionalAction && e.Corrected);
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.AnnotProhibited && e.Corrected);
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.OutputIntentSubtype && e.Corrected);
            }
            var mended = new iTextSharp.text.pdf.PdfReader(Path.Combine(dir, "mended.pdf"));
            Assert.Null(mended.GetPageN(1).Get(PdfName.Group));
            Assert.Null(mended.GetPageN(1).Get(PdfName.Aa));
            // Annots may be gone entirely after the removal, hence the empty list when it is null.
            Assert.DoesNotContain(mended.GetPageN(1).GetAsArray(PdfName.Annots)?.ArrayList ?? new System.Collections.Generic.List<PdfObject>(),
                a => PdfName.Fileattachment.Equals(((PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(a)).GetAsName(PdfName.Subtype)));
            mended.Close();

            using (var converter = new PdfAConverter())
            {
                // Turning these two removals off leaves their findings reported but uncorrected.
                converter.ConverterOptions.OtherOptions.RemoveTransparency = false;
                converter.ConverterOptions.OtherOptions.RemoveAdditionalActions = false;
                Pdfs.ClosingWindows(() => converter.Convert(source, Path.Combine(dir, "kept.pdf")));
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.TransparencyGroup && !e.Corrected);
                Assert.Contains(converter.Errors, e => e.Error == PdfAError.PageAdditionalAction && !e.Corrected);
            }
        }
    }
}

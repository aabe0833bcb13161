/*
 * Tests layers (optional content) drawn into an opened PdfDocument and saved. A layer is added for
 * one page, and drawing calls are accepted only between BeginLayer and EndLayer. After saving, the
 * tests read the catalog's optional content properties, page content, annotations and structure
 * tree directly with iTextSharp. Further tests cover link actions that switch layers, shared link
 * destinations on a rotated page, and renaming, describing and relating embedded files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfNET.Tests
{
    public class LayerTests
    {
        private readonly string dir = Pdfs.TempDir();

        /// <summary>
        /// A solid green 40 x 20 bitmap used as the image for layer drawing calls.
        /// </summary>
        private static Bitmap Picture()
        {
            var bmp = new Bitmap(40, 20);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(Color.Green);
            return bmp;
        }

        [Fact]
        public void LayersHoldTheirDrawingAndAreSavedAsOptionalContent()
        {
            string source = Pdfs.Write(Path.Combine(dir, "source.pdf"), new[] { "First", "Second" });
            string guest = Pdfs.Write(Path.Combine(dir, "guest.pdf"), new[] { "Guest page" });
            string output = Path.Combine(dir, "layers.pdf");

            using (PdfDocument doc = PdfDocument.Open(source, false))
            using (PdfDocument guestDoc = PdfDocument.Open(guest, true))
            {
                // The page number given to AddLayer decides where the drawing lands: Notes on page
                // 1, Pages on page 2, as the page content checks confirm.
                Layer notes = doc.AddLayer("Notes", 1);
                // Setting LayerOn keeps Notes out of the default configuration's OFF array; Pages
                // is left unset and is the only entry there.
                notes.LayerOn = true;
                notes.BeginLayer();
                notes.AddText("Layer text", new TextOptions("Arial", 14) { X = 20, Y = 40 });
                // These calls between them give page 1 Text, Popup, Widget and Link annotations,
                // all asserted below.
                notes.AddImage(Picture(), new RectangleF(20, 50, 40, 20), "A green box");
                notes.AddImage(Picture(), new RectangleF(20, 80, 40, 20), new Tooltip { Title = "Box", Description = "Green" });
                notes.AddLine(new PointF(10, 10), new PointF(100, 10), Color.Blue);
                notes.AddRectangle(new RectangleF(20, 120, 30, 10), Color.Red, 0.5f, new Action { PageNr = 2 });
                notes.EndLayer();

                Layer pages = doc.AddLayer("Pages", 2);
                pages.BeginLayer();
                // The guest page is added once by path and once from the open document, giving two
                // Do operators plus one for the picture, so page 2 has three.
                pages.AddDocument(guest, 1);
                pages.AddDocument(guestDoc, 1);
                pages.AddImage(Picture(), new RectangleF(60, 50, 40, 20), "A second box");
                pages.AddLinkToLayer("Show notes", new LayerLinkOptions { X = 10, Y = 20, Width = 30, Height = 8 }, new[] { pages }, new[] { notes });
                pages.EndLayer();

                doc.Save(output);
            }

            var reader = new iTextSharp.text.pdf.PdfReader(output);
            PdfDictionary ocProperties = reader.Catalog.GetAsDict(PdfName.Ocproperties);
            var ocgs = ocProperties.GetAsArray(PdfName.Ocgs).ArrayList.Select(o => (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(o)).ToArray();
            Assert.Equal(new[] { "Notes", "Pages" }, ocgs.Select(o => o.GetAsString(PdfName.Name).ToUnicodeString()).OrderBy(n => n));
            // A layer is on unless listed as OFF: Notes was set on, Pages was left off.
            var off = ocProperties.GetAsDict(PdfName.D).GetAsArray(new PdfName("OFF")).ArrayList;
            Assert.Equal(new[] { "Pages" }, off.Select(o => ((PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(o)).GetAsString(PdfName.Name).ToUnicodeString()));

            string page1 = Encoding.ASCII.GetString(reader.GetPageContent(1));
            // The layer's drawing is wrapped in a marked-content sequence tagged with its OC, so
            // viewers can hide it with the layer.
            Assert.Matches(@"/OC /\w+ BDC[\s\S]*Do[\s\S]*EMC", page1);
            Assert.Contains("Layer text", Pdfs.PageTexts(output)[0]);
            string[] subtypes = reader.GetPageN(1).GetAsArray(PdfName.Annots).ArrayList
                .Select(a => ((PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(a)).GetAsName(PdfName.Subtype).ToString()).ToArray();
            Assert.Contains("/Text", subtypes);
            Assert.Contains("/Popup", subtypes);
            Assert.Contains("/Widget", subtypes);
            Assert.Contains("/Link", subtypes);
            string page2 = Encoding.ASCII.GetString(reader.GetPageContent(2));
            // The guest page twice and the picture.
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(page2, @"/\w+ Do").Count);

            // Each picture with a text is a tagged span, found through its page's parent tree entry.
            Assert.Equal("true", reader.Catalog.GetAsDict(PdfName.Markinfo).Get(PdfName.Marked).ToString());
            // Nums alternates keys and values. Each page's StructParents value is looked up as a
            // key, and its value's first element is the span for that picture.
            PdfArray nums = reader.Catalog.GetAsDict(PdfName.Structtreeroot).GetAsDict(PdfName.Parenttree).GetAsArray(PdfName.Nums);
            foreach (var (pageNr, text) in new[] { (1, "A green box"), (2, "A second box") })
            {
                int key = reader.GetPageN(pageNr).GetAsNumber(PdfName.Structparents).IntValue;
                // Single also checks that each page's key appears exactly once in the parent tree.
                int at = Enumerable.Range(0, nums.Size / 2).Single(i => nums.GetAsNumber(2 * i).IntValue == key);
                var span = (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(nums.GetAsArray(2 * at + 1)[0]);
                // The span's K 0 is the picture's marked-content id. Its Alt and ActualText both
                // carry the text given to AddImage, and Pg points back to the same page object.
                Assert.Equal(0, span.GetAsNumber(PdfName.K).IntValue);
                Assert.Equal(text, span.GetAsString(PdfName.Alt).ToUnicodeString());
                Assert.Equal(text, span.GetAsString(new PdfName("ActualText")).ToUnicodeString());
                Assert.Equal(reader.GetPageOrigRef(pageNr).Number, span.GetAsIndirectObject(PdfName.Pg).Number);
                Assert.Equal("/Part", span.GetAsDict(PdfName.P).GetAsName(PdfName.S).ToString());
            }
            reader.Close();
        }

        [Fact]
        public void ALinkHidesTheLayersTheDocumentAlreadyHas()
        {
            // A form field whose name starts like a link's, without an action.
            string source = Path.Combine(dir, "source.pdf");
            using (var fs = new FileStream(source, FileMode.Create))
            {
                var document = new iTextSharp.text.Document();
                var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, fs);
                document.Open();
                document.Add(new iTextSharp.text.Paragraph("First"));
                // The field named "fldNote" has no action, so the Single below on annotations with
                // /A finds only the link's widget.
                writer.AddAnnotation(new TextField(writer, new iTextSharp.text.Rectangle(10, 10, 100, 30), "fldNote").GetTextField());
                document.Close();
            }
            string once = Path.Combine(dir, "once.pdf");
            string twice = Path.Combine(dir, "twice.pdf");
            using (PdfDocument doc = PdfDocument.Open(source, false))
            {
                Layer old = doc.AddLayer("Old", 1);
                old.BeginLayer();
                old.AddText("old", new TextOptions());
                old.EndLayer();
                doc.Save(once);
            }

            using (PdfDocument doc = PdfDocument.Open(once, false))
            {
                Layer fresh = doc.AddLayer("New", 1);
                fresh.BeginLayer();
                // Null layer arrays: the expected state shows the link turns its own layer on and
                // every layer already in the document off.
                fresh.AddLinkToLayer("Show new", new LayerLinkOptions { X = 10, Y = 50, Width = 30, Height = 8 }, null, null);
                fresh.EndLayer();
                doc.Save(twice);
            }

            var reader = new iTextSharp.text.pdf.PdfReader(twice);
            var widget = reader.GetPageN(1).GetAsArray(PdfName.Annots).ArrayList
                .Select(a => (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(a)).Single(a => a.Contains(PdfName.A));
            // The state array mixes the names /ON and /OFF with layer dictionaries; dictionaries
            // are turned into their layer names so the sequence can be compared.
            var state = widget.GetAsDict(PdfName.A).GetAsArray(PdfName.State).ArrayList
                .Select(o => iTextSharp.text.pdf.PdfReader.GetPdfObject(o)).Select(o => o is PdfDictionary d ? d.GetAsString(PdfName.Name).ToUnicodeString() : o.ToString()).ToArray();
            reader.Close();
            // On: this layer; off: the layers the document already had.
            Assert.Equal(new[] { "/ON", "New", "/OFF", "Old" }, state);
        }

        [Fact]
        public void OneActionToARotatedPageGivesEachRectangleTheSameDestination()
        {
            // A rotated A4 page, where a destination's coordinates would depend on how the
            // rotation is handled.
            string source = Pdfs.Write(Path.Combine(dir, "landscape.pdf"), iTextSharp.text.PageSize.A4.Rotate(), new[] { "First", "Second" });
            string output = Path.Combine(dir, "links.pdf");
            var action = new Action { PageNr = 2, Dest = new Destination { Type = DestinationType.FitR, Left = 10, Top = 20, Right = 50, Bottom = 40 } };
            using (PdfDocument doc = PdfDocument.Open(source, false))
            {
                Layer layer = doc.AddLayer("Links", 1);
                layer.BeginLayer();
                layer.AddRectangle(new RectangleF(20, 20, 30, 10), Color.Red, 0.5f, action);
                layer.AddRectangle(new RectangleF(20, 60, 30, 10), Color.Red, 0.5f, action);
                layer.EndLayer();
                doc.Save(output);
            }

            var reader = new iTextSharp.text.pdf.PdfReader(output);
            // The first element of each destination array is the page reference; the rest (FitR
            // and its four coordinates) must match for both rectangles sharing one Action.
            string[] dests = reader.GetPageN(1).GetAsArray(PdfName.Annots).ArrayList
                .Select(a => ((PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(a)).GetAsDict(PdfName.A).GetAsArray(PdfName.D).ArrayList)
                .Select(d => string.Join(" ", d.Skip(1))).ToArray();
            reader.Close();
            Assert.Equal(2, dests.Length);
            Assert.Equal(dests[0], dests[1]);
        }

        [Fact]
        public void DrawingBeforeBeginLayerIsRefused()
        {
            string source = Pdfs.Write(Path.Combine(dir, "source.pdf"), new[] { "First" });
            using (PdfDocument doc = PdfDocument.Open(source, false))
            {
                Layer layer = doc.AddLayer("Late", 1);
                // The layer exists but BeginLayer was never called, so text and document drawing
                // both throw.
                Assert.Throws<InvalidOperationException>(() => layer.AddText("x", new TextOptions()));
                Assert.Throws<InvalidOperationException>(() => layer.AddDocument(source, 1));
            }
        }

        [Fact]
        public void AttachmentsAreRenamedDescribedAndRelated()
        {
            // The non-ASCII attachment name checks name keys outside PDFDocEncoding; b.txt checks
            // that untouched files survive the rename.
            string source = Pdfs.Write(Path.Combine(dir, "invoice.pdf"), new[] { "Invoice" },
                ("a.xml", Encoding.UTF8.GetBytes("<a/>")), ("账单.xml", Encoding.UTF8.GetBytes("<c/>")), ("b.txt", Encoding.UTF8.GetBytes("b")));
            string output = Path.Combine(dir, "changed.pdf");

            using (PdfDocument doc = PdfDocument.Open(source, false))
            {
                EmbeddedFile file = doc.GetEmbeddedFiles().Single(f => f.Name == "a.xml");
                Assert.Equal("text/xml", file.MimeType);
                file.ChangeName("factur-x.xml");
                file.ChangeDesc("The invoice data");
                file.ChangeAFRelationship(AFRelationship.Alternative);
                doc.Save(output);
            }

            using (PdfDocument doc = PdfDocument.Open(output, true))
            {
                var files = doc.GetEmbeddedFiles();
                // A key outside PDFDocEncoding is written as UTF-16 text.
                Assert.Equal(new[] { "b.txt", "factur-x.xml", "账单.xml" }, files.Select(f => f.Name).OrderBy(n => n, System.StringComparer.Ordinal));
                // Content is kept through the save, both for the renamed file and for the
                // non-ASCII one.
                Assert.Equal(Encoding.UTF8.GetBytes("<c/>"), files.Single(f => f.Name == "账单.xml").GetStreamBytes());
                EmbeddedFile file = files.Single(f => f.Name == "factur-x.xml");
                Assert.Equal(Encoding.UTF8.GetBytes("<a/>"), file.GetStreamBytes());
            }
            var reader = new iTextSharp.text.pdf.PdfReader(output);
            var names = reader.Catalog.GetAsDict(PdfName.Names).GetAsDict(PdfName.Embeddedfiles).GetAsArray(PdfName.Names);
            // The Names array alternates string keys and file specifications, so strings are
            // skipped and the spec whose F is "factur-x.xml" is taken.
            var spec = (PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(names.ArrayList.First(o => !o.IsString() && ((PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObject(o)).GetAsString(PdfName.F).ToUnicodeString() == "factur-x.xml"));
            Assert.Equal("The invoice data", spec.GetAsString(PdfName.Desc).ToUnicodeString());
            Assert.Equal("factur-x.xml", spec.GetAsString(PdfName.Uf).ToUnicodeString());
            // The relationship is written as the name /Alternative, and Desc and UF hold the new
            // description and name.
            Assert.Equal("/Alternative", spec.Get(new PdfName("AFRelationship")).ToString());
            reader.Close();
        }
    }
}

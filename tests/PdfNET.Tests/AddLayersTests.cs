/*
 * Tests the AddLayers command-line program by calling its entry point in-process. Standard error
 * is captured so each run's exit code and message can be checked. Each test writes a three-page A4
 * host and a two-page A6 guest. Each output is then read back page by page: the regex finds the
 * placement matrix before a form XObject, and the form's stream gives the guest text drawn. The
 * assertions cover page selection, alignment, offsets, scaling and the exact error messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfNET.Tests
{
    public class AddLayersTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own directory and
        /// freshly written input PDFs.
        /// </summary>
        private readonly string dir = Pdfs.TempDir();
        private readonly string main;
        private readonly string small;

        public AddLayersTests()
        {
            // Host pages read "Host 1" to "Host 3" and guest pages "Guest 1" and "Guest 2", so the
            // text found in a layer shows which guest page was used.
            main = Pdfs.Write(Path.Combine(dir, "main.pdf"), PageSize.A4, new[] { "Host 1", "Host 2", "Host 3" });
            small = Pdfs.Write(Path.Combine(dir, "small.pdf"), PageSize.A6, new[] { "Guest 1", "Guest 2" });
        }

        /// <summary>
        /// Runs AddLayers.exe's entry point; gives its exit code and what it printed on standard error.
        /// </summary>
        private static (int code, string error) Run(params string[] args)
        {
            var error = new StringWriter();
            TextWriter old = Console.Error;
            // Console.Error is process-wide, so it is swapped for a StringWriter only for this
            // call and restored in the finally even if Main throws.
            Console.SetError(error);
            try
            {
                // Main returns int, which Invoke hands back boxed; the args array is wrapped once
                // more because Invoke takes the parameter list.
                int code = (int)Assembly.Load("AddLayers").EntryPoint.Invoke(null, new object[] { args });
                return (code, error.ToString().Trim());
            }
            finally
            {
                Console.SetError(old);
            }
        }

        /// <summary>
        /// For each page of the output, the guest text its layer shows and the layer's placement
        /// matrix ("a b c d e f" of the cm before the form is drawn), or null where no layer is drawn.
        /// </summary>
        private static (string text, string cm)[] Layers(string pdf)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            try
            {
                return Enumerable.Range(1, reader.NumberOfPages).Select(page =>
                {
                    string content = Encoding.ASCII.GetString(reader.GetPageContent(page));
                    // Only the first "cm ... /Name Do" pair in the page content is taken, which
                    // assumes at most one layer is drawn per page.
                    Match m = Regex.Match(content, @"([-\d. ]+) cm\s*/(\w+) Do");
                    if (!m.Success)
                        return ((string)null, (string)null);
                    var xobjects = reader.GetPageN(page).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
                    // The XObject name from the content stream is resolved through the page's
                    // resources to reach the form whose stream holds the guest text.
                    var form = (PrStream)iTextSharp.text.pdf.PdfReader.GetPdfObject(xobjects.Get(new PdfName(m.Groups[2].Value)));
                    string formContent = Encoding.ASCII.GetString(iTextSharp.text.pdf.PdfReader.GetStreamBytes(form));
                    return (Regex.Match(formContent, @"\((Guest \d)\)").Groups[1].Value, m.Groups[1].Value.Trim());
                }).ToArray();
            }
            finally
            {
                reader.Close();
            }
        }

        [Fact]
        public void OnePageAllPageOverlayLaysTheGuestPageOverEveryPage()
        {
            string output = Path.Combine(dir, "out.pdf");

            // Guest page 2 is centered with zero offsets: (595 - 297) / 2 = 149 across and (842 -
            // 420) / 2 = 211 up. The last check looks for a graphics state operator (gs) in page
            // 1's content.
            var (code, error) = Run("OnePageAllPageOverlay", main, small, output, "2", "Middle", "Center", "0", "0", "0.5");

            Assert.Equal("", error);
            Assert.Equal(0, code);
            // A6 (297 x 420) in the middle of A4 (595 x 842).
            Assert.All(Layers(output), l => Assert.Equal(("Guest 2", "1 0 0 1 149 211"), l));
            // The host text must survive on every page, so the overlay adds to the page rather
            // than replacing it.
            Assert.Equal(new[] { "Host 1", "Host 2", "Host 3" }, Pdfs.PageTexts(output));
            string content = Encoding.ASCII.GetString(new iTextSharp.text.pdf.PdfReader(output).GetPageContent(1));
            Assert.Matches(@"/\w+ gs", content);
        }

        /// <summary>
        /// Each row gives the guest pages passed and the guest text expected on host pages 1 to 3,
        /// or null where nothing is drawn. For example, OnePageOddOverlay with page 2 puts Guest 2
        /// on pages 1 and 3 only.
        /// </summary>
        [Theory]
        [InlineData("OnePageFirstPageUnderlay", new[] { "1" }, "Guest 1", null, null)]
        [InlineData("OnePageOddOverlay", new[] { "2" }, "Guest 2", null, "Guest 2")]
        [InlineData("OnePageEvenUnderlay", new[] { "1" }, null, "Guest 1", null)]
        [InlineData("TwoPageFirstPageOverlay", new[] { "1", "2" }, "Guest 1", "Guest 2", "Guest 2")]
        [InlineData("TwoPageOddEvenUnderlay", new[] { "2", "1" }, "Guest 2", "Guest 1", "Guest 2")]
        public void EachMethodPicksItsPages(string method, string[] guestPages, string page1, string page2, string page3)
        {
            string output = Path.Combine(dir, method + ".pdf");
            bool over = method.EndsWith("Overlay");
            // Overlay methods take one more argument than underlay methods, so "1" is appended
            // only for them; otherwise Program's parameter count check would reject the call.
            var args = new[] { method, main, small, output }.Concat(guestPages).Concat(new[] { "Top", "Left", "0", "0" })
                .Concat(over ? new[] { "1" } : new string[0]).ToArray();

            Assert.Equal((0, ""), Run(args));

            Assert.Equal(new[] { page1, page2, page3 }, Layers(output).Select(l => l.text));
        }

        [Fact]
        public void AddOverlayAndAddUnderlayLayOnePageWithTheirAlignmentAndOffsets()
        {
            string over = Path.Combine(dir, "over.pdf");
            string under = Path.Combine(dir, "under.pdf");

            // Page 2 gets guest 1 aligned top right, then shifted: x = 595 - 297 + 10 = 308 and y
            // = 842 - 420 - 20 = 402, the matrix checked below. Page 3 gets guest 2 at the bottom
            // left plus (5, 5).
            Assert.Equal((0, ""), Run("AddOverlay", main, small, over, "2", "1", "Top", "Right", "10", "-20", "1"));
            Assert.Equal((0, ""), Run("AddUnderlay", main, small, under, "3", "2", "Bottom", "Left", "5", "5"));

            Assert.Equal(new[] { null, "Guest 1", null }, Layers(over).Select(l => l.text));
            Assert.Equal("1 0 0 1 308 402", Layers(over)[1].cm);
            Assert.Equal(("Guest 2", "1 0 0 1 5 5"), Layers(under)[2]);
        }

        [Fact]
        public void ALargerGuestIsScaledDownToTheHost()
        {
            string large = Pdfs.Write(Path.Combine(dir, "large.pdf"), new Rectangle(1190, 1000), new[] { "Guest 1" });
            string wide = Pdfs.Write(Path.Combine(dir, "wide.pdf"), new Rectangle(918, 600), new[] { "Guest 1" });
            string tall = Pdfs.Write(Path.Combine(dir, "tall.pdf"), new Rectangle(300, 1000), new[] { "Guest 1" });

            // Alignment uses the scaled size. For the wide guest, Top gives y = 842 - 388.89 =
            // 453.11. For the tall guest, Center gives x = (595 - 252.6) / 2 = 171.2.
            Assert.Equal((0, ""), Run("AddOverlay", main, large, Path.Combine(dir, "o1.pdf"), "1", "1", "Bottom", "Left", "0", "0", "1"));
            Assert.Equal((0, ""), Run("AddOverlay", main, wide, Path.Combine(dir, "o2.pdf"), "1", "1", "Top", "Left", "0", "0", "1"));
            Assert.Equal((0, ""), Run("AddOverlay", main, tall, Path.Combine(dir, "o3.pdf"), "1", "1", "Bottom", "Center", "0", "0", "1"));

            // Both sides larger: each side scaled to the host's, 1190 x 1000 gives 595 x 842.
            Assert.Equal("0.5 0 0 0.842 0 0", Layers(Path.Combine(dir, "o1.pdf"))[0].cm);
            // Only the width larger: scaled to the host's width, 918 x 600 gives 595 x 388.89.
            Assert.Equal("0.64815 0 0 0.64815 0 453.11", Layers(Path.Combine(dir, "o2.pdf"))[0].cm);
            // Only the height larger: scaled to the host's height, 300 x 1000 gives 252.6 x 842.
            Assert.Equal("0.842 0 0 0.842 171.2 0", Layers(Path.Combine(dir, "o3.pdf"))[0].cm);
        }

        [Theory]
        [InlineData("0", "1", "Invalid page number in main Pdf. Page count starts from 1")]
        [InlineData("4", "1", "Invalid page number in main Pdf")]
        [InlineData("1", "0", "Invalid page number in Overlay Pdf. Page count starts from 1")]
        [InlineData("1", "3", "Invalid page number in Overlay Pdf")]
        public void PageNumbersOutsideEitherPdfFail(string mainPage, string guestPage, string message)
        {
            // Main page 0 or 4 is outside the three host pages, and guest page 0 or 3 is outside
            // the two guest pages. The message is compared exactly because Program prints only the
            // unwrapped exception message.
            var (code, error) = Run("AddOverlay", main, small, Path.Combine(dir, "bad.pdf"), mainPage, guestPage, "Top", "Left", "0", "0", "1");

            Assert.NotEqual(0, code);
            Assert.Equal(message, error);
        }
    }
}

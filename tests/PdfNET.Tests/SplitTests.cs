/*
 * Tests how PdfSplit cuts a ten-page PDF into parts. Each listed page number starts a new part,
 * and the pages before the first listed number form a part of their own. Each test writes a source
 * whose pages read "Page 1" to "Page 10", so page order can be checked by text. The tests then
 * check file names, folders, page counts, metadata, PDF/A output and the error codes for bad
 * input.
 */
using System.IO;
using System.Linq;
using PdfNET.Interop;
using Xunit;

namespace PdfNET.Tests
{
    public class SplitTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary folder
        /// and a fresh copy of the source.
        /// </summary>
        private readonly string dir = Pdfs.TempDir();
        private readonly string tenPages;

        public SplitTests()
        {
            tenPages = Pdfs.Write(Path.Combine(dir, "report.pdf"), Enumerable.Range(1, 10).Select(i => "Page " + i).ToArray());
        }

        /// <summary>
        /// Runs a split with no destination folder, asserts success, and returns the result paths
        /// in index order 0 to ResultFilesCount-1.
        /// </summary>
        private string[] Split(string pageNumbers)
        {
            var split = new PdfSplit { FilePath = tenPages, PageNumbers = pageNumbers };
            Assert.True(split.Process(false));
            Assert.Equal(PdfSplitError.NoError, split.LastError);
            return Enumerable.Range(0, split.ResultFilesCount).Select(split.GetResultFile).ToArray();
        }

        [Fact]
        public void SplitsAtTheListedPagesWithTheMetadataAndTheDemoStamp()
        {
            string outDir = Directory.CreateDirectory(Path.Combine(dir, "parts")).FullName;
            var split = new PdfSplit
            {
                FilePath = tenPages,
                PageNumbers = "3,7",
                DestinationFolder = outDir,
                DestinationFileName = "part.pdf",
                Title = "Report",
                Subject = "Split",
                Author = "Me",
                Keywords = "a b"
            };

            Assert.True(split.Process(false));

            // Two listed pages give three parts: pages 1-2, 3-6 and 7-10.
            Assert.Equal(3, split.ResultFilesCount);
            // Each name is the destination name with the part's first page number added as a
            // suffix.
            Assert.Equal(new[] { "part_1.pdf", "part_3.pdf", "part_7.pdf" }, Enumerable.Range(0, 3).Select(i => Path.GetFileName(split.GetResultFile(i))));
            Assert.Equal(outDir, Path.GetDirectoryName(split.GetResultFile(0)));
            string[][] texts = Enumerable.Range(0, 3).Select(i => Pdfs.PageTexts(split.GetResultFile(i))).ToArray();
            // The page counts 2, 4 and 4 match the ranges 1-2, 3-6 and 7-10.
            Assert.Equal(new[] { 2, 4, 4 }, texts.Select(t => t.Length));
            Assert.StartsWith("Page 3", texts[1][0]);
            // The fourth page of the last part is page 10, so the last part runs to the end of the
            // source.
            Assert.StartsWith("Page 10", texts[2][3]);
            // Every page of every part must carry the demo text.
            Assert.All(texts.SelectMany(t => t), t => Assert.Contains(License.GetDemoText(), t));
            var reader = new iTextSharp.text.pdf.PdfReader(split.GetResultFile(1));
            Assert.Equal("Report", reader.Info["Title"]);
            Assert.Equal("Split", reader.Info["Subject"]);
            Assert.Equal("Me", reader.Info["Author"]);
            Assert.Equal("a b", reader.Info["Keywords"]);
            reader.Close();
            // An index outside 0..ResultFilesCount-1 returns an empty string rather than throwing.
            Assert.Equal("", split.GetResultFile(3));
            Assert.Equal("", split.GetResultFile(-1));
        }

        [Fact]
        public void TheFirstAndTheLastPageAreBoundariesToo()
        {
            // "1": one part with every page, beside the source, under its name.
            string[] one = Split("1");
            // With no destination folder, the part is written beside the source and named after
            // it.
            Assert.Equal(new[] { Path.Combine(dir, "report_1.pdf") }, one);
            Assert.Equal(10, Pdfs.PageTexts(one[0]).Length);

            // "10": pages 1-9, then the last page alone.
            string[] last = Split("10");
            Assert.Equal(new[] { "report_1.pdf", "report_10.pdf" }, last.Select(Path.GetFileName));
            Assert.Equal(new[] { 9, 1 }, last.Select(f => Pdfs.PageTexts(f).Length));
        }

        [Fact]
        public void ProcessWithPdfAConvertsEachPart()
        {
            var split = new PdfSplit { FilePath = tenPages, PageNumbers = "6" };

            // Two windows are expected to close, matching the two parts that get converted.
            Assert.Equal(2, Pdfs.ClosingWindows(() => Assert.True(split.Process(true))));

            Assert.Equal(2, split.ResultFilesCount);
            var reader = new iTextSharp.text.pdf.PdfReader(split.GetResultFile(1));
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", System.Text.Encoding.UTF8.GetString(reader.Metadata));
            // The second part starts at page 6, so it holds pages 6-10.
            Assert.Equal(5, reader.NumberOfPages);
            reader.Close();
        }

        [Theory]
        [InlineData("missing.pdf", "3", null, PdfSplitError.InvalidInputFile)]
        [InlineData(null, "", null, PdfSplitError.InvalidPageNumbers)]
        [InlineData(null, "0", null, PdfSplitError.InvalidPageNumbers)]
        [InlineData(null, "5,2", null, PdfSplitError.InvalidPageNumbers)]
        [InlineData(null, "3,3", null, PdfSplitError.InvalidPageNumbers)]
        [InlineData(null, "11", null, PdfSplitError.InvalidPageNumbers)]
        [InlineData(null, "3,x", null, PdfSplitError.InvalidPageNumbers)]
        [InlineData(null, "3", "no-such-folder", PdfSplitError.InvalidDestinationFolder)]
        public void InvalidInputIsReportedInLastError(string file, string pageNumbers, string folder, PdfSplitError error)
        {
            var split = new PdfSplit
            {
                FilePath = file == null ? tenPages : Path.Combine(dir, file),
                PageNumbers = pageNumbers,
                DestinationFolder = folder == null ? "" : Path.Combine(dir, folder)
            };

            Assert.False(split.Process(false));

            Assert.Equal(error, split.LastError);
            // A failed run must leave no result files.
            Assert.Equal(0, split.ResultFilesCount);
        }
    }
}

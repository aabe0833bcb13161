/*
 * Exercises PdfMerge end to end. Small PDFs are written to a temporary folder and merged, and the
 * output is read back with iTextSharp to compare page texts, the outline tree, document info and
 * the events raised. Outlines and Format flatten the outlines into a "Title@page[children]"
 * string, and Tree does the same for BookmarkTreeBuilder results, so each expected structure fits
 * in one assertion. The last test covers the interop wrapper, which reports failure through return
 * values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.util;
using iTextSharp.text.pdf;
using Xunit;

namespace PdfNET.Tests
{
    public class MergeTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TempDir runs once per test.
        /// </summary>
        private readonly string dir = Pdfs.TempDir();

        private string Pdf(string name, bool outlines, params string[] pages)
        {
            // The flag says whether the written file gets outlines of its own, as the nested
            // entries expected for a.pdf and c.pdf in the first merge test show.
            return Pdfs.Write(Path.Combine(dir, name), pages, outlines);
        }

        /// <summary>
        /// The outlines as "Title@page", children in brackets.
        /// </summary>
        private static string Outlines(string pdf)
        {
            var reader = new iTextSharp.text.pdf.PdfReader(pdf);
            try
            {
                return Format(SimpleBookmark.GetBookmark(reader));
            }
            finally
            {
                reader.Close();
            }
        }

        private static string Format(IList<INullValueDictionary<string, object>> items)
        {
            if (items == null)
                return "";
            // Page holds an iTextSharp destination string whose first word is the page number, so
            // "3 Fit" gives 3. Kids, when present, are formatted recursively inside brackets, and
            // a null list yields an empty string.
            return string.Join(",", items.Select(i => i["Title"] + "@" + ((string)i["Page"]).Split(' ')[0] +
                (i["Kids"] is IList<INullValueDictionary<string, object>> kids ? "[" + Format(kids) + "]" : "")));
        }

        [Fact]
        public void ProcessMergesThePagesInOrderUnderAnOutlineForEachTitledFile()
        {
            var merge = new PdfMerge();
            merge.Add(new PdfMergeFile("First", Pdf("a.pdf", true, "A1", "A2")));
            merge.Add(new PdfMergeFile("Second", Pdf("b.pdf", false, "B1")));
            merge.Add(new PdfMergeFile("Third", Pdf("c.pdf", true, "C1", "C2")));
            string dest = Path.Combine(dir, "merged.pdf");

            merge.Process(dest);

            string[] texts = Pdfs.PageTexts(dest);
            Assert.Equal(5, texts.Length);
            string[] expected = { "A1", "A2", "B1", "C1", "C2" };
            for (int i = 0; i < 5; i++)
            {
                Assert.StartsWith(expected[i], texts[i]);
                Assert.Contains(License.GetDemoText(), texts[i]);
            }
            // Each titled file gets an entry at its first merged page. The outlines inside a and c
            // are nested under that entry with their pages shifted, so C1 moves from 1 to 4 after
            // the three earlier pages; b adds no children.
            Assert.Equal("First@1[A1@1,A2@2],Second@3,Third@4[C1@4,C2@5]", Outlines(dest));
        }

        [Fact]
        public void ProcessWithATreeBuildsFolderAndFileOutlines()
        {
            Directory.CreateDirectory(Path.Combine(dir, "reports"));
            string a = Pdf("reports/a.pdf", true, "A1");
            string b = Pdf("reports/b.pdf", false, "B1");
            string c = Pdf("c.pdf", false, "C1");
            var merge = new PdfMerge();
            foreach (string f in new[] { a, b, c })
                merge.Add(new PdfMergeFile(f));
            // A file without a title still has its node in the tree.
            merge[1].Bookmark = "";
            var builder = new BookmarkTreeBuilder(new[] { a, b, c }, dir, '/')
            {
                // Maps c's PDF to another source file, whose name without extension becomes its
                // title.
                PdfToOrig = new Dictionary<string, string> { { c, "/in/Original.docx" } }
            };
            string dest = Path.Combine(dir, "tree.pdf");

            merge.Process(dest, builder);

            // The reports folder takes the page of its first file, and a.pdf keeps its own outline
            // as a child. c is titled from its mapped original rather than from its file name.
            Assert.Equal("reports@1[a.pdf@1[A1@1],b.pdf@2],Original@3", Outlines(dest));
        }

        private static string Tree(BookmarkTreeNode[] nodes)
        {
            return string.Join(",", nodes.Select(n => n.Text + (n.Nodes.Count > 0 ? "[" + Tree(n.Nodes.ToArray()) + "]" : "")));
        }

        [Fact]
        public void TheBuilderTitlesEachFolderByItsOwnPathAndTakesAnEmptyRoot()
        {
            var titles = new Dictionary<string, string> { { @"C:\R\A", "Folder A" }, { @"C:\R\A\B", "Folder B" }, { @"C:\R\A\B\c.pdf", "File C" } };

            // Titles are looked up by full path for folders and files alike. d.pdf has no entry
            // and keeps its file name, and the root C:\R itself adds no node.
            Assert.Equal("Folder A[Folder B[File C]],d.pdf", Tree(new BookmarkTreeBuilder(new[] { @"C:\R\A\B\c.pdf", @"C:\R\d.pdf" }, @"C:\R", titles).Build()));
            // With the root "/" and relative paths, a.pdf stays at the top and x becomes a folder
            // holding b.pdf.
            Assert.Equal("a.pdf,x[b.pdf]", Tree(new BookmarkTreeBuilder(new[] { "a.pdf", "x/b.pdf" }, "/", '/').Build()));
        }

        [Fact]
        public void ProcessExAndProcessEx2CollectTheOutlinesOfUntitledFiles()
        {
            string a = Pdf("a.pdf", true, "A1");
            string b = Pdf("b.pdf", true, "B1", "B2");
            string c = Pdf("c.pdf", true, "C1");
            // A factory gives each process call a fresh PdfMerge holding the same three files.
            Func<PdfMerge> files = () =>
            {
                var m = new PdfMerge();
                m.Add(new PdfMergeFile("", a) { Bookmark = "" });
                m.Add(new PdfMergeFile("Folder", b));
                m.Add(new PdfMergeFile("", c) { Bookmark = "" });
                return m;
            };

            files().ProcessEx(Path.Combine(dir, "ex.pdf"));
            files().ProcessEx2(Path.Combine(dir, "ex2.pdf"));

            // ProcessEx puts the outlines of the untitled files a and c at the top level and gives
            // the titled file one entry without children.
            Assert.Equal("A1@1,Folder@2,C1@4", Outlines(Path.Combine(dir, "ex.pdf")));
            // ProcessEx2 instead nests C1 under the preceding titled entry. The four pages are 1
            // from a, 2 from b and 1 from c.
            Assert.Equal("A1@1,Folder@2[C1@4]", Outlines(Path.Combine(dir, "ex2.pdf")));
            Assert.Equal(4, Pdfs.PageTexts(Path.Combine(dir, "ex2.pdf")).Length);
        }

        [Fact]
        public void ExportSettingsReachTheOutputsInfoAndVersion()
        {
            var merge = new PdfMerge();
            merge.Add(new PdfMergeFile(Pdf("a.pdf", false, "A1")));
            merge.PdfExportSettings.Version = PdfVersion.Pdf16;
            var meta = merge.PdfExportSettings.Metadata;
            meta.Title = "The title";
            meta.Subject = "The subject";
            meta.Author = "The author";
            meta.Keywords = "one two";
            meta.Creator = "The creator";
            meta.Producer = "The producer";
            string dest = Path.Combine(dir, "meta.pdf");

            merge.Process(dest);

            var reader = new iTextSharp.text.pdf.PdfReader(dest);
            Assert.Equal("The title", reader.Info["Title"]);
            Assert.Equal("The subject", reader.Info["Subject"]);
            Assert.Equal("The author", reader.Info["Author"]);
            Assert.Equal("one two", reader.Info["Keywords"]);
            Assert.Equal("The creator", reader.Info["Creator"]);
            // Producer is compared only by its start, leaving room for text appended after it.
            Assert.StartsWith("The producer", reader.Info["Producer"]);
            Assert.Equal("/1.6", reader.Catalog.Get(PdfName.Version).ToString());
            reader.Close();
        }

        [Fact]
        public void ProcessingReportsStartEachFileAndEndAlsoOnFailure()
        {
            string a = Pdf("a.pdf", false, "A1");
            string b = Pdf("b.pdf", false, "B1");
            var merge = new PdfMerge();
            merge.Add(new PdfMergeFile(a));
            merge.Add(new PdfMergeFile(b));
            var events = new List<string>();
            // Each event is recorded as its type plus, when the event has a current file, that
            // file's name.
            merge.Processing += (s, e) => events.Add(e.Type + (e.Current == null ? "" : ":" + Path.GetFileName(e.Current.FilePath)));

            merge.Process(Path.Combine(dir, "ok.pdf"));
            Assert.Equal(new[] { "Start", "ProcessFile:a.pdf", "ProcessFile:b.pdf", "End" }, events);

            events.Clear();
            File.Delete(b);
            string dest = Path.Combine(dir, "failed.pdf");
            // With b deleted, processing fails on b, yet ProcessFile for b is still raised, End
            // still follows and no output file remains.
            Assert.Throws<PdfMergeException>(() => merge.Process(dest));
            Assert.Equal(new[] { "Start", "ProcessFile:a.pdf", "ProcessFile:b.pdf", "End" }, events);
            Assert.False(File.Exists(dest));
        }

        [Fact]
        public void ProcessWithoutFilesIsRefused()
        {
            Assert.Throws<InvalidOperationException>(() => new PdfMerge().Process(Path.Combine(dir, "none.pdf")));
        }

        [Fact]
        public void InteropMergeReportsIndexesAndFailuresInsteadOfThrowing()
        {
            var merge = new PdfNET.Interop.PdfMerge();
            // AddFile returns the new file's index, or -1 for a file that can't be added, without
            // throwing.
            Assert.Equal(0, merge.AddFile("A", Pdf("a.pdf", false, "A1")));
            Assert.Equal(1, merge.AddFile("B", Pdf("b.pdf", false, "B1")));
            Assert.Equal(-1, merge.AddFile("Missing", Path.Combine(dir, "missing.pdf")));
            merge.Remove(0);
            // An index out of range is ignored, so removing index 7 leaves the one remaining file
            // in place.
            merge.Remove(7);
            Assert.Equal(1, merge.Count);

            Assert.True(merge.Process(Path.Combine(dir, "interop.pdf")));
            Assert.Equal("B@1", Outlines(Path.Combine(dir, "interop.pdf")));

            merge.Clear();
            Assert.Equal(0, merge.Count);
            // With no files left, Process reports failure by returning false rather than throwing.
            Assert.False(merge.Process(Path.Combine(dir, "empty.pdf")));
        }
    }
}

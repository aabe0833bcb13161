using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using iTextSharp.text;
using iTextSharp.text.pdf;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PdfNET.Tests
{
    /// <summary>
    /// Writes the PDFs that the tests read, with the served iTextSharp.
    /// </summary>
    internal static class Pdfs
    {
        /// <summary>
        /// Each page's text, read back with the library's own reader PdfLL.
        /// </summary>
        public static string[] PageTexts(string path)
        {
            using (var reader = new PdfLL.PdfReader(path))
            {
                return reader.GetPages().Select(p => p.Contents.ExtractText(PdfLL.DecodeOptions.Default).RawText.ToString().Trim()).ToArray();
            }
        }

        /// <summary>
        /// Runs the action while closing, from a timer on this thread, every window it opens (the
        /// demo message box); gives how many were closed.
        /// </summary>
        public static int ClosingWindows(System.Action action)
        {
            int closed = 0;
            using (var timer = new Timer { Interval = 200 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        form.Close();
                        closed++;
                    }
                };
                timer.Start();
                action();
            }
            return closed;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pdfnet-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// One page of Helvetica text for each entry of <paramref name="pages"/>, with the given attachments.
        /// </summary>
        public static string Write(string path, string[] pages, params (string name, byte[] data)[] attachments)
        {
            return Write(path, pages, false, attachments);
        }

        /// <summary>
        /// With <paramref name="outlines"/>, each page also gets a top-level outline titled with its text.
        /// </summary>
        public static string Write(string path, string[] pages, bool outlines, params (string name, byte[] data)[] attachments)
        {
            return Write(path, PageSize.A4, pages, outlines, attachments);
        }

        public static string Write(string path, Rectangle size, string[] pages, bool outlines = false, params (string name, byte[] data)[] attachments)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var doc = new Document(size);
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                foreach (var (name, data) in attachments)
                {
                    writer.AddFileAttachment(name, PdfFileSpecification.FileEmbedded(writer, name, name, data, "text/xml", null, 9));
                }
                for (int i = 0; i < pages.Length; i++)
                {
                    if (i > 0)
                    {
                        doc.NewPage();
                    }
                    doc.Add(new Paragraph(pages[i]));
                    if (outlines)
                    {
                        new PdfOutline(writer.DirectContent.RootOutline, new PdfDestination(PdfDestination.FIT), pages[i]);
                    }
                }
                doc.Close();
            }
            return path;
        }
    }
}

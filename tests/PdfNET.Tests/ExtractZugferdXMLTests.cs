/*
 * Runs the ExtractZugferdXML program in-process on PDFs that carry file attachments. It checks
 * that only an attachment named exactly "ZUGFeRD-invoice.xml" is written. The file goes next to
 * the PDF, with the PDF's name and an .xml extension.
 */
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace PdfNET.Tests
{
    public class ExtractZugferdXMLTests
    {
        private static void RunProgram(params string[] args)
        {
            // The entry point gets the argument array wrapped as Invoke's single parameter; its
            // return value is not checked.
            Assembly.Load("ExtractZugferdXML").EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void WritesTheInvoiceAttachmentBesideThePdf()
        {
            byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><Invoice>4711</Invoice>");
            // The other attachment comes first, so the program has to pick the invoice by name,
            // and the bytes written must be the attachment's exactly.
            string pdf = Pdfs.Write(Path.Combine(Pdfs.TempDir(), "invoice.pdf"), new[] { "Invoice" },
                ("readme.txt", Encoding.UTF8.GetBytes("other")), ("ZUGFeRD-invoice.xml", xml));

            RunProgram(pdf);

            Assert.Equal(xml, File.ReadAllBytes(Path.ChangeExtension(pdf, ".xml")));
        }

        [Fact]
        public void WritesNothingWithoutTheInvoiceAttachment()
        {
            // The name differs from the expected one only in case, and nothing is written, so the
            // match is case-sensitive.
            string pdf = Pdfs.Write(Path.Combine(Pdfs.TempDir(), "other.pdf"), new[] { "Other" },
                ("zugferd-invoice.xml", Encoding.UTF8.GetBytes("<x/>")));

            RunProgram(pdf);

            Assert.False(File.Exists(Path.ChangeExtension(pdf, ".xml")));
        }
    }
}

// Stands in for the iTextSharp 4 XmpWriter(Stream, info, conformance) that PdfNET calls: the served
// iTextSharp.LGPLv2.Core writes the info, and the PDF/A identification (part 1 to 3, conformance A
// or B, for the conformance values 3 to 8 that PdfNET sets) is added here. CreatePdfAXmpMetadata
// stands in for the writer's CreateXmpMetadata, whose served version identifies PDF/A-1 only.
using System.IO;
using System.util;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.xmp;

namespace PdfNET
{
    internal class XmpWriter : iTextSharp.text.xml.xmp.XmpWriter
    {
        public XmpWriter(Stream os, INullValueDictionary<string, string> info, int conformance)
            : base(os, info)
        {
            AddPdfAIdentification(conformance);
        }

        /// <summary>
        /// The served writer identifies the PDF/A-1 levels (3 and 4) itself.
        /// </summary>
        public XmpWriter(Stream os, PdfDictionary info, int conformance)
            : base(os, info, conformance)
        {
            if (conformance > 4)
            {
                AddPdfAIdentification(conformance);
            }
        }

        private void AddPdfAIdentification(int conformance)
        {
            if (conformance >= 3 && conformance <= 8)
            {
                PdfA1Schema pdfa = new PdfA1Schema();
                pdfa.AddPart(((conformance - 1) / 2).ToString());
                pdfa.AddConformance(conformance % 2 == 1 ? "A" : "B");
                AddRdfDescription(pdfa);
            }
        }
    }

    internal static class XmpWriterNames
    {
        extension(PdfWriter writer)
        {
            public void CreatePdfAXmpMetadata()
            {
                MemoryStream os = new MemoryStream();
                new XmpWriter(os, writer.Info, writer.PdfxConformance).Close();
                writer.XmpMetadata = os.ToArray();
            }
        }
    }
}

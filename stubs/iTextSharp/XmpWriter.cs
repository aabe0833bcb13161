// Stands in for the iTextSharp 4 XmpWriter(Stream, info table, conformance) that PdfNET calls: the
// served iTextSharp.LGPLv2.Core writes the info table, and the PDF/A identification (part 1 to 3,
// conformance A or B, for the conformance values 3 to 8 that PdfNET sets) is added here.
using System.IO;
using System.util;
using iTextSharp.text.xml.xmp;

namespace PdfNET
{
    internal class XmpWriter : iTextSharp.text.xml.xmp.XmpWriter
    {
        public XmpWriter(Stream os, INullValueDictionary<string, string> info, int conformance)
            : base(os, info)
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
}

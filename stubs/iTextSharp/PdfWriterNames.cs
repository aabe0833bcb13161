// Stands in for the iTextSharp 4 names of PdfWriter that PdfNET calls, over the renamed members of
// the served iTextSharp.LGPLv2.Core: the version constants (names there, chars in version 4) and
// PDFXConformance.
namespace iTextSharp.text.pdf
{
    internal static class PdfWriterNames
    {
        extension(PdfWriter writer)
        {
            public static PdfName PDF_VERSION_1_4 => PdfWriter.PdfVersion14;
            public static PdfName PDF_VERSION_1_5 => PdfWriter.PdfVersion15;
            public static PdfName PDF_VERSION_1_6 => PdfWriter.PdfVersion16;
            public static PdfName PDF_VERSION_1_7 => PdfWriter.PdfVersion17;

            public int PDFXConformance
            {
                get => writer.PdfxConformance;
                set => writer.PdfxConformance = value;
            }
        }
    }
}

// Stands in for the iTextSharp 4 UPPER_CASE names of PdfName that PdfNET calls, over the renamed
// members of the served iTextSharp.LGPLv2.Core.
namespace iTextSharp.text.pdf
{
    internal static class PdfNameNames
    {
        extension(PdfName)
        {
            public static PdfName DESC => PdfName.Desc;
        }
    }
}

// Stands in for the iTextSharp 4 Color that PdfNET builds from a System.Drawing colour; the served
// iTextSharp.LGPLv2.Core names it BaseColor.
namespace iTextSharp.text
{
    internal class Color : BaseColor
    {
        public Color(System.Drawing.Color color) : base(color)
        {
        }
    }
}

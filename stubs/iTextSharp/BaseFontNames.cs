// Stands in for the iTextSharp 4 names of BaseFont and its TrueTypeFont that PdfNET calls and the
// served iTextSharp.LGPLv2.Core keeps internal: each hands on to the port's own member.
using System.Reflection;

namespace iTextSharp.text.pdf
{
    internal static class BaseFontNames
    {
        extension(BaseFont font)
        {
            /// <summary>
            /// TrueTypeFont.CreateFontDescriptor, named GetFontDescriptor in the port.
            /// </summary>
            public PdfDictionary CreateFontDescriptor(PdfIndirectReference fontStream, string subsetPrefix, PdfIndirectReference cidset)
            {
                MethodInfo method = font.GetType().GetMethod("GetFontDescriptor", BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new[] { typeof(PdfIndirectReference), typeof(string), typeof(PdfIndirectReference) }, null);
                return (PdfDictionary)method.Invoke(font, new object[] { fontStream, subsetPrefix, cidset });
            }
        }
    }
}

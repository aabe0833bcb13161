// Stands in for the iTextSharp 4 names of BaseFont, its TrueTypeFont and PdfWriter that PdfNET
// calls and the served iTextSharp.LGPLv2.Core keeps internal or protected: each hands on to the
// port's own member.
using System.Reflection;
using System.util;

namespace iTextSharp.text.pdf
{
    internal static class BaseFontNames
    {
        extension(BaseFont font)
        {
            public static NullValueDictionary<string, PdfName> BuiltinFonts14 =>
                (NullValueDictionary<string, PdfName>)typeof(BaseFont).GetField("BuiltinFonts14", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            public byte[] ConvertToBytes(string text)
            {
                MethodInfo method = font.GetType().GetMethod("ConvertToBytes", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null);
                return (byte[])method.Invoke(font, new object[] { text });
            }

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

        extension(PdfWriter writer)
        {
            public FontDetails AddSimple(BaseFont font)
            {
                MethodInfo method = typeof(PdfWriter).GetMethod("AddSimple", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(BaseFont) }, null);
                return (FontDetails)method.Invoke(writer, new object[] { font });
            }
        }
    }
}

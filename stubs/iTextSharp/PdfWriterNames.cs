// Stands in for the iTextSharp 4 names of PdfWriter, PdfAction and AcroFields that PdfNET calls,
// over the renamed, protected or internal members of the served iTextSharp.LGPLv2.Core: the version
// constants, PDFXConformance, SetTagged2 (tagging switched on after the document is open),
// AddAnnotation on a page, SetOCGstate and the widgets of a field.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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

            public void SetTagged2()
            {
                typeof(PdfWriter).GetField("Tagged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(writer, true);
            }

            public void AddAnnotation(PdfAnnotation annotation, int page)
            {
                typeof(PdfWriter).GetMethod("AddAnnotation", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(PdfAnnotation), typeof(int) }, null)
                    .Invoke(writer, new object[] { annotation, page });
            }
        }

        extension(PdfAction)
        {
            public static PdfAction SetOCGstate(ArrayList state, bool preserveRB) => PdfAction.SetOcGstate(state.Cast<object>().ToList(), preserveRB);
        }

        extension(AcroFields.Item item)
        {
            public List<PdfDictionary> widgets => item.Widgets;
        }
    }
}

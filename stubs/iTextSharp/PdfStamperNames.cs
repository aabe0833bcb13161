// Stands in for the iTextSharp 4 names that PdfNET calls and the served iTextSharp.LGPLv2.Core lacks:
// PdfStamper.MarkUsedByCyvebex / MarkUsedByZforis, members of a modified build, hand on to the
// stamper's own MarkUsed, which marks an edited object for writing.
using System.Reflection;

namespace iTextSharp.text.pdf
{
    internal static class PdfStamperNames
    {
        extension(PdfStamper stamper)
        {
            public void MarkUsedByCyvebex(PdfObject obj)
            {
                object imp = typeof(PdfStamper).GetField("Stamper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stamper);
                typeof(PdfStamperImp).GetMethod("MarkUsed", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(PdfObject) }, null).Invoke(imp, new object[] { obj });
            }

            public void MarkUsedByZforis(PdfObject obj) => stamper.MarkUsedByCyvebex(obj);
        }
    }
}

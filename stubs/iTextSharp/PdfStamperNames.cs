// Stands in for the iTextSharp 4 names that PdfNET calls and the served iTextSharp.LGPLv2.Core lacks:
// PdfStamper.MarkUsedByCyvebex / MarkUsedByZforis, members of a modified build, hand on to the
// stamper's own MarkUsed, which marks an edited object for writing. SetCurrentPage and
// WriteStructureTree give a stamper what a tagged (SetTagged2) writer does for its own pages: the
// served stamper takes the page of a mark from a writer page that it never moves, and does not
// write the structure tree on Close.
using System.Reflection;
using System.util;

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

            /// <summary>
            /// Marked content drawn next is on this page: its /Pg, its parent tree key and the next
            /// free marked-content id of the page.
            /// </summary>
            public void SetCurrentPage(int pageNr)
            {
                const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
                PdfWriter writer = stamper.Writer;
                typeof(PdfWriter).GetField("currentPageNumber", flags).SetValue(writer, pageNr);
                PdfDocument pdf = (PdfDocument)typeof(PdfWriter).GetField("Pdf", flags).GetValue(writer);
                pdf.PageCount = pageNr;
                PdfArray marks = writer.IsTagged() ? (PdfArray)ParentTree(writer.StructureTreeRoot)[pageNr - 1] : null;
                typeof(PdfDocument).GetField("MarkPoint", flags).SetValue(pdf, marks == null ? 0 : marks.Size);
            }

            /// <summary>
            /// For a tagged writer: the structure tree with its parent tree, /StructTreeRoot and
            /// /MarkInfo in the catalog, and /StructParents on each page that holds marks.
            /// </summary>
            public void WriteStructureTree()
            {
                PdfWriter writer = stamper.Writer;
                if (!writer.IsTagged())
                {
                    return;
                }
                PdfStructureTreeRoot root = writer.StructureTreeRoot;
                foreach (int key in ParentTree(root).Keys)
                {
                    PdfDictionary page = stamper.Reader.GetPageN(key + 1);
                    page.Put(PdfName.Structparents, new PdfNumber(key));
                    stamper.MarkUsedByCyvebex(page);
                }
                typeof(PdfStructureTreeRoot).GetMethod("BuildTree", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(root, null);
                PdfDictionary markInfo = new PdfDictionary();
                markInfo.Put(PdfName.Marked, PdfBoolean.Pdftrue);
                PdfDictionary catalog = stamper.Reader.Catalog;
                catalog.Put(PdfName.Markinfo, markInfo);
                catalog.Put(PdfName.Structtreeroot, root.Reference);
                stamper.MarkUsedByCyvebex(catalog);
            }
        }

        private static INullValueDictionary<int, PdfObject> ParentTree(PdfStructureTreeRoot root)
        {
            return (INullValueDictionary<int, PdfObject>)typeof(PdfStructureTreeRoot).GetField("_parentTree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(root);
        }
    }
}

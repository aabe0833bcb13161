using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using iTextSharp.text.pdf;

namespace PdfNET
{
    /// <summary>
    /// An open PDF document.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private PdfReader reader;
        private PdfStamper stamper;

        private PdfDocument(PdfReader reader)
        {
            this.reader = reader;
        }

        public static PdfDocument Open(string path, bool readOnly)
        {
            return new PdfDocument(new PdfReader(path));
        }

        /// <summary>
        /// Reads the files of the document's EmbeddedFiles name tree, in the tree's order.
        /// </summary>
        public List<EmbeddedFile> GetEmbeddedFiles()
        {
            List<EmbeddedFile> files = new List<EmbeddedFile>();
            PdfDictionary names = reader.Catalog.GetAsDict(PdfName.Names);
            if (names != null)
            {
                AddEmbeddedFiles(names.GetAsDict(PdfName.Embeddedfiles), files);
            }
            return files;
        }

        private void AddEmbeddedFiles(PdfDictionary node, List<EmbeddedFile> files)
        {
            if (node == null)
            {
                return;
            }

            PdfArray ar = node.GetAsArray(PdfName.Names);
            for (int i = 0; ar != null && i + 1 < ar.Size; i += 2)
            {
                PdfDictionary spec = (PdfDictionary)PdfReader.GetPdfObject(ar[i + 1]);
                PdfDictionary ef = spec.GetAsDict(PdfName.EF);
                PrStream stream = ef == null ? null : (PrStream)PdfReader.GetPdfObject(ef.Get(PdfName.F) ?? ef.Get(PdfName.Uf));
                PdfObject mime = stream == null ? null : stream.Get(PdfName.Subtype);
                files.Add(new EmbeddedFile(PdfReader.GetPdfObject(ar[i]), spec, stream == null ? new byte[0] : PdfReader.GetStreamBytes(stream),
                    stamper, ar, i, mime == null ? null : mime.ToString()));
            }

            PdfArray kids = node.GetAsArray(PdfName.Kids);
            for (int i = 0; kids != null && i < kids.Size; i++)
            {
                AddEmbeddedFiles(kids.GetAsDict(i), files);
            }
        }

        /// <summary>
        /// Stamps every page of the file in place with the demo text, when the licence does not
        /// grant the features.
        /// </summary>
        internal static void StampIfNeeded(string file, Features features)
        {
            if (!PdfDemo.ShouldAddStamp(features))
            {
                return;
            }

            PdfReader pdfReader = new PdfReader(file);
            MemoryStream stamped = new MemoryStream();
            PdfStamper pdfStamper = new PdfStamper(pdfReader, stamped);
            for (int page = 1; page <= pdfReader.NumberOfPages; page++)
            {
                iTextSharp.text.Rectangle size = pdfReader.GetPageSizeWithRotation(page);
                PdfDemo.CreateDemo(features, pdfStamper.GetOverContent(page), new SizeF(size.Width, size.Height)).Apply();
            }
            pdfStamper.Close();
            pdfReader.Close();
            File.WriteAllBytes(file, stamped.ToArray());
        }

        public void Dispose()
        {
            reader.Close();
        }
    }
}

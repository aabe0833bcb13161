using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.util;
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
        private PdfTempStream changed;

        /// <summary>
        /// The document's own optional content groups, by name; null when read only.
        /// </summary>
        internal INullValueDictionary<string, PdfLayer> existingLayers;

        private PdfDocument(PdfReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Opens the file to read, or, unless read only, to change and Save.
        /// </summary>
        public static PdfDocument Open(string path, bool readOnly)
        {
            PdfDocument doc = new PdfDocument(new PdfReader(path));
            if (!readOnly)
            {
                doc.changed = new PdfTempStream();
                doc.stamper = new PdfStamper(doc.reader, doc.changed);
                doc.existingLayers = doc.stamper.GetPdfLayers();
            }
            return doc;
        }

        /// <summary>
        /// Writes the changed document; the document is done with after that.
        /// </summary>
        public void Save(string path)
        {
            stamper.WriteStructureTree();
            stamper.Writer.CloseStream = false;
            stamper.Close();
            changed.CopyTo(path);
        }

        /// <summary>
        /// A new layer on the page; see Layer.BeginLayer.
        /// </summary>
        public Layer AddLayer(string title, int pageNr)
        {
            return new Layer(title, this, pageNr);
        }

        internal PdfReader GetReader()
        {
            return reader;
        }

        internal PdfWriter GetWriter()
        {
            return stamper == null ? null : stamper.Writer;
        }

        internal PdfStamper GetStamper()
        {
            return stamper;
        }

        internal PdfContentByte GetDirectContent(int pageNr)
        {
            stamper.SetCurrentPage(pageNr);
            return stamper.GetOverContent(pageNr);
        }

        internal SizeF GetPageSize(int pageNr, bool withRotation)
        {
            iTextSharp.text.Rectangle size = withRotation ? reader.GetPageSizeWithRotation(pageNr) : reader.GetPageSize(pageNr);
            return new SizeF(size.Width, size.Height);
        }

        internal SizeF GetPageSizeMM(int pageNr, bool withRotation)
        {
            SizeF size = GetPageSize(pageNr, withRotation);
            return new SizeF(size.Width / 72 * 25.4f, size.Height / 72 * 25.4f);
        }

        internal int GetPageRotation(int pageNr)
        {
            return reader.GetPageRotation(pageNr);
        }

        /// <summary>
        /// The page of the reader as a template of the writer; rotate tells that the page is turned
        /// a quarter, landscape that it shows wider than high.
        /// </summary>
        internal static PdfTemplate CreateTemplateFromFile(PdfReader reader, PdfWriter writer, int pageNr, out bool rotate, out bool landscape)
        {
            rotate = reader.GetPageRotation(pageNr) % 180 != 0;
            iTextSharp.text.Rectangle size = reader.GetPageSizeWithRotation(pageNr);
            landscape = size.Width > size.Height;
            return writer.GetImportedPage(reader, pageNr);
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

        public static float MmToPoint(float mm)
        {
            return mm / 25.4f * 72;
        }

        /// <summary>
        /// Draws the text at the options' position, in mm from the page's top left corner, with its
        /// font, size, alignment, colours, opacity, rotation and matrix; the font is embedded,
        /// as a subset when <paramref name="subset"/> is set. The text's width, in mm, goes back
        /// into the options.
        /// </summary>
        internal static void AddText(PdfContentByte cb, string text, TextOptions opt, float pageHeight, bool subset)
        {
            int style = (opt.Bold ? iTextSharp.text.Font.BOLD : 0) | (opt.Italic ? iTextSharp.text.Font.ITALIC : 0);
            BaseFont font = FontCache.GetFont(opt.FontName, opt.UseWinansiEncoding ? BaseFont.CP1252 : BaseFont.IDENTITY_H, style).BaseFont;
            font.Subset = subset;

            float width = font.GetWidthPoint(text, opt.FontSize);
            float ascent = font.GetAscentPoint(text, opt.FontSize);
            float descent = font.GetDescentPoint(text, opt.FontSize);
            opt.TextWidth = width / 72 * 25.4f;

            float x = MmToPoint(opt.X);
            float y = pageHeight - MmToPoint(opt.Y);
            if (opt.AlignV == TextAlignV.Top)
            {
                y -= ascent;
            }
            else if (opt.AlignV == TextAlignV.Bottom)
            {
                y -= descent;
            }

            int align = opt.Align == TextAlign.Center ? PdfContentByte.ALIGN_CENTER : opt.Align == TextAlign.Right ? PdfContentByte.ALIGN_RIGHT : PdfContentByte.ALIGN_LEFT;
            float left = opt.Align == TextAlign.Center ? -width / 2 : opt.Align == TextAlign.Right ? -width : 0;

            cb.SaveState();
            if (opt.Opacity < 1)
            {
                PdfGState state = new PdfGState();
                state.FillOpacity = opt.Opacity;
                state.StrokeOpacity = opt.Opacity;
                cb.SetGState(state);
            }
            if (!opt.TM.IsEmpty)
            {
                cb.ConcatCtm(opt.TM.A, opt.TM.B, opt.TM.C, opt.TM.D, opt.TM.E, opt.TM.F);
            }

            // The background and the text turn together about the anchor point.
            double angle = opt.Degree * Math.PI / 180;
            float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
            cb.ConcatCtm(cos, sin, -sin, cos, x, y);
            if (opt.FillBackColor.HasValue)
            {
                cb.SetColorFill(new iTextSharp.text.BaseColor(opt.FillBackColor.Value.ToArgb()));
                cb.Rectangle(left, descent, width, ascent - descent);
                cb.Fill();
            }

            cb.BeginText();
            cb.SetFontAndSize(font, opt.FontSize);
            cb.SetColorFill(new iTextSharp.text.BaseColor(opt.FillColor.ToArgb()));
            if (opt.Outline)
            {
                cb.SetTextRenderingMode(PdfContentByte.TEXT_RENDER_MODE_FILL_STROKE);
                cb.SetColorStroke(iTextSharp.text.BaseColor.Black);
            }
            cb.ShowTextAligned(align, text, 0, 0, 0);
            cb.EndText();
            cb.RestoreState();
        }

        internal static void AddTexts(PdfContentByte cb, string[] texts, TextOptions[] opts, float pageHeight, bool subset)
        {
            for (int i = 0; i < texts.Length; i++)
            {
                AddText(cb, texts[i], opts[i], pageHeight, subset);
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
            if (changed != null)
            {
                changed.Dispose();
            }
        }
    }
}

/*
 * Pairs a font dictionary with a PDF name, both plain settable properties.
 */
using iTextSharp.text.pdf;

namespace PdfNET.Pdfa {
    internal class FontInfo {
        public PdfDictionary FontDict { get; set; }
        public PdfName ResourceName { get; set; }
    }
}

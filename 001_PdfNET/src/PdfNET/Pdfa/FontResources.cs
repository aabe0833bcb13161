/*
 * Turns a PDF font resource dictionary into a list of FontInfo entries, one per resource key, all
 * tagged with the same page number. TextInfo holds text drawn with a named font resource.
 */
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;

namespace PdfNET.Pdfa {
    /// <summary>
    /// /Font dictionary in page/resources or Xobject/resources
    /// </summary>
    internal class FontResources {
        public int PageNr { get; private set; }

        public IList<FontInfo> FontInfos { get; private set; }

        public FontResources(PdfDictionary fonts, int pageNr) {
            this.FontInfos = new List<FontInfo>();
            this.PageNr = pageNr;

            foreach (PdfName key in fonts.Keys) {
                // Indirect references are resolved here; if the entry is not a dictionary,
                // FontDict becomes null but the entry is still added.
                PdfDictionary fontDict = PdfReader.GetPdfObjectRelease(fonts.Get(key)) as PdfDictionary;

                FontInfo info = new FontInfo() { ResourceName = key, FontDict = fontDict };
                FontInfos.Add(info);
            }
        }
    }

    /// <summary>
    /// /F1 24 Tf
    /// </summary>
    internal class TextInfo {      
        public int PageNr { get; set; }

        /// <summary>
        /// Font resource name
        /// </summary>
        public PdfName ResourceName { get; set; }

        /// <summary>
        /// Actual text with char code
        /// </summary>
        public StringBuilder Text { get; private set; }        

        public PdfObject ContentStreamObj { get; set; }

        public TextInfo() {
            // Starting with an empty builder lets callers append character codes without a null
            // check.
            Text = new StringBuilder();
        }
    }
}

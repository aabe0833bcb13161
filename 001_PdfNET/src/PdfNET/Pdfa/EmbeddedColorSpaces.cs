/*
 * Embeds ICC-based colour spaces into the output PDF through the converter's stamper. It writes at
 * most one indirect object per colour space type and returns the cached object on later requests.
 * It also records whether CMYK was ever requested.
 */
using System.Collections.Generic;
using PdfNET.Pdfa;

namespace PdfNET.Pdfa
{
    internal class EmbeddedColorSpaces
    {
        private Dictionary<CSType, iTextSharp.text.pdf.PdfIndirectObject> _embeddedColorSpaces = new Dictionary<CSType, iTextSharp.text.pdf.PdfIndirectObject>();
        private PdfAConverter _converter;

        private bool _hasCmyk;
        public bool HasCMYK
        {
            get
            {
                return ((this._hasCmyk));
            }
        }

        public EmbeddedColorSpaces(PdfAConverter converter)
        {
            _converter = converter;
        }

        public iTextSharp.text.pdf.PdfIndirectObject Embed(CSType cstype)
        {
            // The flag is set before embedding, so it stays true even if the embed call throws.
            if (cstype == CSType.CMYK)
                _hasCmyk = true;

            if (!_embeddedColorSpaces.ContainsKey(cstype))
            {
                // The cache entry is written only after EmbedColorSpace returns, so a failed embed
                // leaves nothing cached and a later call tries again.
                _embeddedColorSpaces[cstype] = EmbedColorSpace(_converter.stamper.Writer, cstype);
            }

            return _embeddedColorSpaces[cstype];
        }

        internal static iTextSharp.text.pdf.PdfIndirectObject EmbedColorSpace(iTextSharp.text.pdf.PdfWriter writer, CSType cstype)
        {
            iTextSharp.text.pdf.ICC_Profile icc = null;

            // Only RGB and CMYK have a bundled profile resource; any other type throws
            // NotSupportedException before anything is added to the writer.
            switch (cstype)
            {
                case CSType.RGB:
                    icc = iTextSharp.text.pdf.ICC_Profile.GetInstance(Properties.Resources.sRGB_Color_Space_Profile);
                    break;
                case CSType.CMYK:
                    icc = iTextSharp.text.pdf.ICC_Profile.GetInstance(Properties.Resources.EuropeISOCoatedFOGRA27);
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            var pdfobj = new iTextSharp.text.pdf.PdfICCBased(icc);

            // AddToBody writes the ICC stream into the PDF body and returns its indirect object,
            // which callers can reference from colour space entries.
            return writer.AddToBody(pdfobj);
        }
    }

}

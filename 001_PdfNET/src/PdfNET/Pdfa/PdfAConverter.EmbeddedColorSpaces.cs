/*
 * Embeds ICC-based color spaces in the output through the converter's stamper writer and caches
 * one indirect object per color space type, so later requests for the same type reuse the first
 * object instead of writing the profile again. Embed is the cached entry point and also records
 * whether CMYK was ever requested. EmbedColorSpace chooses the bundled profile and writes it;
 * called directly, it bypasses the cache and writes a new object each time.
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using PdfNET;
using iTextSharp.text;

namespace PdfNET.Pdfa
{
    /// <summary>
    /// Embed required colors spaces
    /// </summary>
    internal class EmbeddedColorSpaces
    {
        private PdfAConverter converter;
        /// <summary>
        /// Becomes true on the first CMYK request and is never reset.
        /// </summary>
        private bool hasCMYK = false;

        /// <summary>
        /// COntains CMYK?
        /// </summary>
        public bool HasCMYK
        {
            get
            {
                return hasCMYK;
            }
        }

        /// <summary>
        /// Filled lazily by Embed, so each profile is written to the body at most once per
        /// instance.
        /// </summary>
        private Dictionary<CSType, PdfIndirectObject> embeddedColorSpaces = new Dictionary<CSType, PdfIndirectObject>();

        /// <summary>
        /// Create EmbeddedColorSpaces object
        /// </summary>
        /// <param name="converter">Converter</param>
        public EmbeddedColorSpaces(PdfAConverter converter)
        {
            this.converter = converter;
        }

        /// <summary>
        /// Embed color space
        /// </summary>
        /// <param name="cstype">Color space</param>
        /// <returns>Icc base object</returns>
        public PdfIndirectObject Embed(CSType cstype)
        {
            // The flag is raised before the cache check, so it is set even when the CMYK object is
            // already cached.
            if (cstype == CSType.CMYK)
            {
                hasCMYK = true;
            }

            if (!embeddedColorSpaces.ContainsKey(cstype))
            {
                // The converter's stamper must already exist here, because its writer receives the
                // profile on first use.
                embeddedColorSpaces[cstype] = EmbedColorSpace(converter.stamper.Writer, cstype);
            }

            return embeddedColorSpaces[cstype];
        }

        /// <summary>
        /// Embed color space in the document
        /// </summary>
        /// <param name="writer">PdfWriter</param>
        /// <param name="cstype">Color Space type</param>
        /// <returns>Icc base object</returns>
        internal static PdfIndirectObject EmbedColorSpace(PdfWriter writer, CSType cstype)
        {
            ICC_Profile icc = null;

            switch (cstype)
            {
                case CSType.RGB:
                    icc = ICC_Profile.GetInstance(Properties.Resources.sRGB_Color_Space_Profile);
                    break;
                case CSType.CMYK:
                    icc = ICC_Profile.GetInstance(Properties.Resources.EuropeISOCoatedFOGRA27);
                    break;
                case CSType.Gray:
                    icc = ICC_Profile.GetInstance(Properties.Resources.sGray);
                    break;
                default:
                    // An unsupported type throws before anything is added to the body, so Embed's
                    // cache is left unchanged.
                    throw new NotSupportedException();
            }

            PdfICCBased ip = new PdfICCBased(icc);
            // AddToBody writes the ICC stream right away and returns the indirect object that
            // Embed caches.
            return writer.AddToBody(ip);
        }
    }
}

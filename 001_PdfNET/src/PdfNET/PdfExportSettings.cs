/*
 * Holds the choices for an output PDF (metadata, target version, and whether to keep the source's
 * metadata) and applies them to iText. CopyFrom fills the metadata from a PdfReader's Info
 * dictionary. Apply pushes the metadata and then the version and conformance settings into a
 * PdfWriter or into a stamper's writer. ApplyPdfa adds an OutputIntent with an embedded ICC
 * profile for PDF/A targets. Clone copies the metadata and the version into a new instance.
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using PdfNET.Properties;
using iTextSharp.text;

namespace PdfNET
{
    /// <summary>
    /// Represents the settings of resulted PDF document.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PdfExportSettings : ICloneable
    {
        private PdfVersion pdfVersion;
        private Metadata metadata = new Metadata();
        private bool keep = true;

        internal PdfExportSettings()
        {
        }

        /// <summary>
        /// Gets or sets Metadata propertie(s) of resulted PDF document.
        /// </summary>
        public virtual Metadata Metadata
        {
            get { return metadata; }
            set
            {
                // Null is rejected, so Apply and CopyFrom can use metadata without checking it.
                if (value == null)
                {
                    throw new ArgumentNullException("Metadata");
                }

                metadata = value;
            }
        }

        /// <summary>
        /// Gets or sets PDF version
        /// </summary>
        public virtual PdfVersion Version
        {
            get { return pdfVersion; }
            set { pdfVersion = value; }
        }

        /// <summary>
        /// Gets or sets flag specifying whether or not original metadata should be copyed.
        /// </summary>
        public bool KeepOriginalMetadata
        {
            get { return keep; }
            set { keep = value; }
        }

        internal string GetMetadataString(PdfReader r, string key)
        {
            try
            {
                // A missing key gives "". Any failure, such as a null Info or an entry that isn't
                // a string and so fails the cast, also gives "", so CopyFrom never throws because
                // of one bad entry.
                if (r.Info.ContainsKey(key))
                {
                    return (string)r.Info[key];
                }

                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        internal void CopyFrom(PdfReader r)
        {
            metadata.Title = GetMetadataString(r, "Title");
            metadata.Subject = GetMetadataString(r, "Subject");
            metadata.Author = GetMetadataString(r, "Author");
            // Keywords are split on CR and LF with empty pieces dropped, then joined with single
            // "\n" characters.
            metadata.Keywords = AdjustKeywords(GetMetadataString(r, "Keywords"));
            metadata.Producer = GetMetadataString(r, "Producer");
            metadata.Creator = GetMetadataString(r, "Creator");
        }

        private string AdjustKeywords(string x)
        {
            string res = "";
            // For example, "a\r\nb\r\n\r\nc" becomes the parts a, b, c and the result "a\nb\nc".
            // An empty input gives "".
            string[] parts = x.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                res += parts[i];
                if (i < parts.Length - 1)
                {
                    res += "\n";
                }
            }
            return res;
        }

        internal void Apply(PdfWriter writer)
        {
            metadata.Apply(writer);

            // Metadata goes in first, then the version. Only the enum values listed here change
            // the writer; any other Version leaves its defaults. Each PDF/A case sets the header
            // to 1.4 and sets PDFXConformance, and the A variants also call SetTagged. Cases 5 to
            // 8 are raw integers, so this switch and the stamper overload must stay in sync.
            switch (Version)
            {
                case PdfVersion.Pdf14:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        break;
                    }
                case PdfVersion.Pdf15:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_5);
                        break;
                    }
                case PdfVersion.Pdf16:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_6);
                        break;
                    }
                case PdfVersion.Pdf17:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_7);
                        break;
                    }
                case PdfVersion.PdfA1B:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        writer.PDFXConformance = PdfWriter.PDFA1B;
                        break;
                    }
                case PdfVersion.PdfA1A:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        writer.PDFXConformance = PdfWriter.PDFA1A;
                        writer.SetTagged();
                        break;
                    }
                case PdfVersion.PdfA2B:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        writer.PDFXConformance = 6;
                        break;
                    }
                case PdfVersion.PdfA2A:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        writer.PDFXConformance = 5;
                        writer.SetTagged();
                        break;
                    }
                case PdfVersion.PdfA3B:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        writer.PDFXConformance = 8;
                        break;
                    }
                case PdfVersion.PdfA3A:
                    {
                        writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        writer.PDFXConformance = 7;
                        writer.SetTagged();
                        break;
                    }
            }
        }

        internal void Apply(PdfStamper stamper)
        {
            metadata.Apply(stamper);

            // Same mapping as the PdfWriter overload, but it goes through stamper.Writer and calls
            // SetTagged2 for the tagged variants. A change to one switch must be matched in the
            // other.
            switch (Version)
            {
                case PdfVersion.Pdf14:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        break;
                    }
                case PdfVersion.Pdf15:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_5);
                        break;
                    }
                case PdfVersion.Pdf16:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_6);
                        break;
                    }
                case PdfVersion.Pdf17:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_7);
                        break;
                    }
                case PdfVersion.PdfA1A:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        stamper.Writer.PDFXConformance = PdfWriter.PDFA1A;
                        stamper.Writer.SetTagged2();
                        break;
                    }
                case PdfVersion.PdfA1B:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        stamper.Writer.PDFXConformance = PdfWriter.PDFA1B;
                        break;
                    }
                case PdfVersion.PdfA2A:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        stamper.Writer.PDFXConformance = 5;
                        stamper.Writer.SetTagged2();
                        break;
                    }
                case PdfVersion.PdfA2B:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        stamper.Writer.PDFXConformance = 6;
                        break;
                    }
                case PdfVersion.PdfA3A:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        stamper.Writer.PDFXConformance = 7;
                        stamper.Writer.SetTagged2();
                        break;
                    }
                case PdfVersion.PdfA3B:
                    {
                        stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                        stamper.Writer.PDFXConformance = 8;
                        break;
                    }
            }
        }

        internal void ApplyPdfa(PdfWriter writer)
        {
            // Every PdfVersion value declared before PdfA1A returns without adding anything, so
            // this check depends on the enum's declaration order.
            if (Version < PdfVersion.PdfA1A)
            {
                return;
            }

            PdfDictionary outDic = new PdfDictionary(PdfName.OUTPUTINTENT);
            outDic.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("sRGB IEC61966-2.1"));
            outDic.Put(PdfName.INFO, new PdfString("sRGB IEC61966-2.1"));
            outDic.Put(PdfName.S, PdfName.GTS_PDFA1);
            // Loads the sRGB profile from resources, drops its Alternate entry, writes it as an
            // indirect object and references it from the OutputIntent.
            PdfICCBased iccProfile = new PdfICCBased(ICC_Profile.GetInstance(Resources.srgb));
            iccProfile.Remove(PdfName.ALTERNATE);
            outDic.Put(PdfName.DESTOUTPUTPROFILE, writer.AddToBody(iccProfile).IndirectReference);
            // This overload replaces any OutputIntents array already in ExtraCatalog.
            writer.ExtraCatalog.Put(PdfName.OUTPUTINTENTS, new PdfArray(outDic));
        }

        internal void ApplyPdfa(PdfWriter writer, bool rgb)
        {
            if (Version < PdfVersion.PdfA1A)
            {
                return;
            }

            PdfDictionary outDic = new PdfDictionary(PdfName.OUTPUTINTENT);
            // rgb chooses both the identifier strings and the ICC profile resource; false selects
            // the FOGRA27 profile.
            if (rgb)
            {
                outDic.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("sRGB IEC61966-2.1"));
                outDic.Put(PdfName.INFO, new PdfString("sRGB IEC61966-2.1"));
            }
            else
            {
                outDic.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("Europe ISO Coated FOGRA27"));
                outDic.Put(PdfName.INFO, new PdfString("Europe ISO Coated FOGRA27"));
            }

            outDic.Put(PdfName.S, PdfName.GTS_PDFA1);
            PdfICCBased iccProfile = null;
            if (rgb)
            {
                iccProfile = new PdfICCBased(ICC_Profile.GetInstance(Resources.sRGB_Color_Space_Profile));
            }
            else
            {
                iccProfile = new PdfICCBased(ICC_Profile.GetInstance(Resources.EuropeISOCoatedFOGRA27));
            }
            iccProfile.Remove(PdfName.ALTERNATE);
            outDic.Put(PdfName.DESTOUTPUTPROFILE, writer.AddToBody(iccProfile).IndirectReference);

            // Unlike the one-argument overload, this appends to an existing OutputIntents array,
            // so two calls leave two intents.
            var ar = writer.ExtraCatalog.GetAsArray(PdfName.OUTPUTINTENTS);
            if (ar != null)
            {
                ar.Add(outDic);
            }
            else
            {
                writer.ExtraCatalog.Put(PdfName.OUTPUTINTENTS, new PdfArray(outDic));
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            // The metadata is cloned, so later edits to the copy don't reach the original's
            // Metadata object.
            return new PdfExportSettings() { metadata = (Metadata)this.metadata.Clone(), pdfVersion = this.pdfVersion };
        }
        #endregion
    }
}

/*
 * Represents one PDF/A conformance problem as an exception. The error code and conformance level
 * are fixed at construction, while details such as the additional text, ISO section, solvability
 * and correction state can be set afterwards. GetMessage supplies the base text for the code. The
 * Message override appends the other parts on every read, so the text reflects the current state.
 * Only the four-argument constructor can mark an instance as a warning.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa
{
    /// <summary>
    /// PDF/A Converter Error
    /// </summary>
    [ComVisible(false)]
    public class PdfAException : Exception
    {
        /// <summary>
        /// Assigned only by the public constructors; the serialization constructor leaves both
        /// fields at their type defaults.
        /// </summary>
        private PdfAError error;
        private Conformance c;
        /// <summary>
        /// Field initializers run in every constructor, including the serialization one. So each
        /// instance starts as a solvable, uncorrected, non-warning error with empty strings.
        /// </summary>
        private bool warning = false;
        private bool corrected = false;
        private string isoSection = "";
        private string additionalMessage = "";
        private bool solvable = true;

        /// <summary>
        /// Not part of the Message text; it stays empty until internal code sets it.
        /// </summary>
        internal string BaseFontName = ""; 

        #region Constructors

        /// <summary>
        /// Create new exception
        /// </summary>
        /// <param name="info">SerilizationInfo</param>
        /// <param name="context">StreamingContext</param>
        protected PdfAException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

         /// <summary>
        /// Create new exceptoin
        /// </summary>
        /// <param name="error">Error type</param>
        /// <param name="c">Conformance of PDF/A (A or B)</param>
        public PdfAException(PdfAError error, Conformance c)
            : base(GetMessage(error))
        {
            // The base text is fixed by base(GetMessage(error)). The code itself cannot change
            // later, because Error has only a getter.
            this.error = error;
            this.c = c;
        }

        /// <summary>
        /// Create new exceptoin
        /// </summary>
        /// <param name="error">Error type</param>
        /// <param name="c">Conformance of PDF/A (A or B)</param>
        /// <param name="innerException">the exception that is the cause of the current exception.</param>
        public PdfAException(PdfAError error, Conformance c, Exception innerException)
            : base(GetMessage(error), innerException)
        {
            this.error = error;
            this.c = c;
        }

        /// <summary>
        /// Create new exception
        /// </summary>
        /// <param name="error">Error type</param>
        /// <param name="c">Conformance of PDF/A (A or B)</param>
        /// <param name="warning">Is warning?</param>
        /// <param name="innerException">the exception that is the cause of the current exception.</param>
        public PdfAException(PdfAError error, Conformance c, bool warning, Exception innerException)
            : this(error, c, innerException)
        {
            // Chains to the three-argument constructor first, so error, conformance and the inner
            // exception are set before the warning flag.
            this.warning = warning;
        }

        #endregion

        /// <summary>
        /// Gets message
        /// </summary>
        public override string Message
        {
            // Rebuilt on every read, so setting AdditionalMessage, ISO, CanCorrect or Corrected
            // changes what later reads return.
            get
            {
                string message = base.Message;

                // Null and empty values both leave their part out.
                if (!string.IsNullOrEmpty(additionalMessage))
                {
                    message += " - " + additionalMessage;
                }

                if (!string.IsNullOrEmpty(isoSection))
                {
                    // Example: FontNotEmbedded with AdditionalMessage "/arial", no ISO section,
                    // and solvable and corrected gives "The font is not embedded - /arial -
                    // fixable - corrected".
                    message += " - ISO 19005:2005/" + isoSection;
                }

                // Every message ends with exactly one of " - fixable" or " - unfixable", followed
                // by " - corrected" only when that applies.
                message += solvable ? " - fixable" : " - unfixable";

                // Correction is shown only for solvable errors; a corrected but unsolvable
                // instance shows just " - unfixable".
                if (solvable && corrected)
                {
                    message += " - corrected";
                }

                return message;
            }
        }

        /// <summary>
        /// Convert error to message
        /// </summary>
        /// <param name="error">Error</param>
        /// <returns>Message</returns>
        private static string GetMessage(PdfAError error)
        {
            // Maps each code to fixed English text; it is used only to build the base message in
            // the constructors.
            switch (error)
            {
                case PdfAError.ConversionError:
                    return "Conversion error";
                case PdfAError.NotImplemented:
                    return "Not implemented";
                case PdfAError.TrailerEncrypted:
                    return "The PDF is encrypted";
                case PdfAError.TrailerIDMissing:
                    return "Document ID missing";
                case PdfAError.CatalogAdditionalActions:
                    return "The catalog contains additional actions.";
                case PdfAError.CatalogLangMissing:
                    return "Document language specification missing";
                case PdfAError.CatalogMetadata:
                    return "XMP metadata is missing";
                case PdfAError.CatalogNamesEmbeddedFiles:
                    return "The document contains embedded files";
                case PdfAError.CatalogNamesJavaScript:
                    return "The document contains JavaScript";
                case PdfAError.CatalogOptionalContent:
                    return "The document catalog contains optional content";
                case PdfAError.CatalogOutputIntentsMissing:
                    return "The output intent is not specified";
                case PdfAError.OutputIntentSubtype:
                    return "The output intent is not GTS_PDFA1";
                case PdfAError.OutputConditionIdentifierMissing:
                    return "The output condition identifier missing";
                case PdfAError.OutputConditionIdentifierInfoMissing:
                    return "The output condition identifier information missing";
                case PdfAError.OutputProfileMissing:
                    return "The output intent/profile missing";
                case PdfAError.ColorProfileNotClear:
                    return "More than one output intent is specified";
                case PdfAError.CatalogStructTreeRootMissing:
                    return "The document catalog does not contain the structure hierarchy";
                case PdfAError.FontDictionary:
                    return "Invalid font dictionary";
                case PdfAError.FontUnknown:
                    return "The document contains fonts that is not supported by PDF 1.4";
                case PdfAError.FontNotEmbedded:
                    return "The font is not embedded";
                case PdfAError.FontDescriptor:
                    return "Invalid font descriptor";
                case PdfAError.FontEmbeddedIncorrect:
                    return "The font is not embedded correctly";
                case PdfAError.AcroFormNeedAppearance:
                    return "AcroForm contains actions which are not allowed";
                case PdfAError.AcroFormFieldAA:
                    return "The AcroForm field contains additional actions";
                case PdfAError.AnnotDictionary:
                    return "The annotation dictionary is invalid";
                case PdfAError.AnnotNotSupported:
                    return "The annotation type is not defined in the PDF 1.4";
                case PdfAError.AnnotProhibited:
                    return "The annotation is prohibited";
                case PdfAError.AnnotAdditionalAction:
                    return "The annotation contains additional actions";
                case PdfAError.AnnotTransparency:
                    return "The annotation contains transparency";
                case PdfAError.AnnotFlag:
                    return "The annotation flag is invalid or is not specified";
                case PdfAError.AnnotContents:
                    return "The does not contain contents";
                case PdfAError.AnnotIC:
                    return "The annotation color is not clear specified";
                case PdfAError.ActionDictionary:
                    return "The action dictionary is invalid";
                case PdfAError.ActionNotSupported:
                    return "The action is not supported";
                case PdfAError.ActionProhibited:
                    return "The action is prohibited";
                case PdfAError.OutlineDictionary:
                    return "Invalid outline dictionary";
                case PdfAError.ExtGState:
                    return "Invalid ExtGState";
                case PdfAError.XObject:
                    return "Invalid XObject/form";
                case PdfAError.RenderingIntent:
                    return "Invalid rendering intent";
                case PdfAError.ContentStreamOperator:
                    return "The content stream operator is not supported";
                case PdfAError.ContentStreamDictionary:
                    return "Invalid content stream dictionary";
                case PdfAError.XObjectImage:
                    return "XObject/image contains prohibited parameters";
                case PdfAError.FilterNotSupported:
                    return "Compression method is not supported";
                case PdfAError.TransparencyGroup:
                    return "The document contains transparency";
                case PdfAError.PageAdditionalAction:
                    return "The page contains additional actions.";
                case PdfAError.FontToUnicode:
                    return "The font's ToUnicode CMap is not valid";
                case PdfAError.ColorInfoNotClear:
                    return "Color information not clear";
                case PdfAError.CIDSetMissing:
                    return "CIDSet missing";
                case PdfAError.CIDToGIDMapMissing:
                    return "CIDToGIDMap missing";
                case PdfAError.FontWidthsMissing:
                    return "Font widths missing";
                case PdfAError.CharSetMissing:
                    return "CharSet/CIDSet missing";
                // A code without a case gets an empty base text, so Message then consists only of
                // the appended parts.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Gets or sets additional message
        /// </summary>
        public string AdditionalMessage
        {
            get
            {
                return additionalMessage;
            }
            set
            {
                // No check is made; null behaves like an empty string in Message.
                additionalMessage = value;
            }
        }

        /// <summary>
        /// Gets or sets ISO section
        /// </summary>
        public string ISO
        {
            get
            {
                return isoSection;
            }
            set
            {
                // Message places this text after a fixed "ISO 19005:2005/" prefix.
                isoSection = value;
            }
        }

        /// <summary>
        /// Can be corrected or unsolvable
        /// </summary>
        internal bool CanCorrect
        {
            // Stored in the solvable field and true by default, so an instance counts as fixable
            // unless internal code clears it.
            get
            {
                return solvable;
            }
            set
            {
                solvable = value;
            }
        }

        /// <summary>
        /// Gets if the exception is corrected
        /// </summary>
        public bool Corrected
        {
            get
            {
                return corrected;
            }
            // Only code in this assembly can mark an error corrected, and Message shows that only
            // while CanCorrect is true.
            internal set
            {
                corrected = value;
            }
        }

        /// <summary>
        /// Gets if wxception is warning
        /// </summary>
        public bool Warning
        {
            get
            {
                // False unless the four-argument constructor was given true.
                return warning;
            }
        }

        /// <summary>
        /// Gets error
        /// </summary>
        public PdfAError Error
        {
            get
            {
                return error;
            }
        }

        /// <summary>
        /// Gets conformance
        /// </summary>
        public Conformance Conformance
        {
            get
            {
                return c;
            }
        }
    }
}

using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa {
    /// <summary>
    /// Represents PDF/A converter font options
    /// </summary>
    [ComVisible(false)]
    public class FontOptions {
        /// <summary>
        /// Both font options default to true.
        /// </summary>
        bool replaceStdType1 = true;
        bool embedTrueTypeFonts = true;

        /// <summary>
        /// Initialize instance with default values
        /// </summary>
        public FontOptions() {
            
        }

        /// <summary>
        /// Gets or sets whether standard 14 Type 1 fonts want to replace with TrueType which can be embedded
        /// </summary>
        [DisplayName("Replace / embed the standard 14 Type 1 fonts with TrueType fonts")]
        public bool ReplaceStdType1 {
            // Uses the field as it is; any value is allowed.
            get { return replaceStdType1; }
            set { replaceStdType1 = value; }
        }

        /// <summary>
        /// Gets or sets whether TrueType fonts, if possible, want to fix with embedding of new TrueType font
        /// </summary>
        [DisplayName("Adjust / embed TrueType fonts")]
        public bool EmbedTrueTypeFonts {
            get { return embedTrueTypeFonts; }
            set { embedTrueTypeFonts = value; }
        }
    }
}

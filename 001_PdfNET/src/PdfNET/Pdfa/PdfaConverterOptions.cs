using System;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa {
    /// <summary>
    /// Represents PDF/A converter options
    /// </summary>
    [ComVisible(false)]
    public class PdfAConverterOptions {
        /// <summary>
        /// Each group starts as a new default instance, so the getters never return null.
        /// </summary>
        FontOptions fontOptions = new FontOptions();
        ColorOptions colorOptions = new ColorOptions();
        OtherOptions otherOptions = new OtherOptions();

        /// <summary>
        /// Initialize instance with default values
        /// </summary>
        public PdfAConverterOptions() {
            
        }

        /// <summary>
        /// Gets or sets font options
        /// </summary>
        public FontOptions FontOptions {
            get {
                return fontOptions;
            }
            set {
                // Null is rejected, which keeps the getter non-null.
                if (value == null) throw new ArgumentNullException("FontOptions");
                fontOptions = value;
            }
        }

        /// <summary>
        /// Gets or sets color options
        /// </summary>
        public ColorOptions ColorOptions { 
            get {
                return colorOptions;
            }
            set {
                // Null is rejected, which keeps the getter non-null.
                if (value == null) throw new ArgumentNullException("ColorOptions");
                colorOptions = value;
            }
        }

        /// <summary>
        /// Gets or sets other options
        /// </summary>
        public OtherOptions OtherOptions { 
            get {
                return otherOptions;
            }
            set {
                // Null is rejected, which keeps the getter non-null.
                if (value == null) throw new ArgumentNullException("OtherOptions");
                otherOptions = value;
            }
        }
    }
}

using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa {
    
    /// <summary>
    /// Represents PDF/A converter color options
    /// </summary>
    [ComVisible(false)]
    public class ColorOptions {
        /// <summary>
        /// Defaults to true, so colour spaces are adjusted unless this is turned off.
        /// </summary>
        bool adjustColorSpaces = true;

        /// <summary>
        /// Initialize instance with default values
        /// </summary>
        public ColorOptions() {
         
        }

        /// <summary>
        /// Gets or sets if color space want to adjust
        /// </summary>
        [DisplayName("Adjust color space")]
        public bool AdjustColorSpace {
            get {
                return adjustColorSpaces;
            }
            set {
                adjustColorSpaces = value;
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa
{
    /// <summary>
    /// PDF/A export settings
    /// </summary>
    [ComVisible(false)]
    internal class PdfAExportSettings : PdfExportSettings
    {
        /// <summary>
        /// Create PDF/A export settings
        /// </summary>
        /// <param name="version"></param>
        public PdfAExportSettings(PdfVersion version)
        {
            // The setter's range check runs during construction too, so a version below 1.4 fails
            // here with an ArgumentException.
            this.Version = version;
        }

        /// <summary>
        /// Gets or sets PDF version
        /// </summary>
        public override PdfVersion Version
        {
            get
            {
                return base.Version;
            }
            set
            {
                // PDF/A-1 is based on PDF 1.4, so only 1.4 and later versions are accepted; the
                // base value is never set to anything lower.
                if (value < PdfVersion.Pdf14)
                {
                    throw new ArgumentException("The PDF version is not supported");
                }

                base.Version = value;
            }
        }
    }
}

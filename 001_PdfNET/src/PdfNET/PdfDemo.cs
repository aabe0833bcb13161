using System;
using System.Drawing;
using iTextSharp.text.pdf;

namespace PdfNET
{
    /// <summary>
    /// The licence check and the demo stamp: without a licence that grants a feature, the output of
    /// that feature carries the demo text on every page.
    /// </summary>
    internal class PdfDemo
    {
        /// <summary>
        /// Set by License.UnlockService; silences the PDF/A demo message box.
        /// </summary>
        internal static bool isService = false;

        /// <summary>
        /// Only read; nothing sets it.
        /// </summary>
        internal static bool dont = false;

        private static string demoText = "PdfNET DEMO";

        private PdfContentByte content;
        private SizeF size;
        private bool subset = true;

        private PdfDemo(PdfContentByte content, SizeF size)
        {
            this.content = content;
            this.size = size;
        }

        /// <summary>
        /// True unless the licence that License.Unlock set grants every asked feature; any failure
        /// of the check means a stamp.
        /// </summary>
        public static bool ShouldAddStamp(Features features)
        {
            try
            {
                using (PdfNETLicenseImpl license = (PdfNETLicenseImpl)new PdfNETLicenseProvider().GetLicense(null, typeof(PdfDemo), null, true))
                {
                    return !license.CheckFeature(features);
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        public static PdfDemo CreateDemo(Features features, PdfContentByte content, SizeF size)
        {
            return ShouldAddStamp(features) ? new PdfDemo(content, size) : null;
        }

        /// <summary>
        /// Only a name and token pair known to the library may run as a service; none is known.
        /// </summary>
        public static bool CheckFontMap(string name, string token)
        {
            return false;
        }

        public static string GetDemoText()
        {
            return demoText;
        }

        /// <summary>
        /// A blank or null text leaves the demo text as it is.
        /// </summary>
        public static void SetText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                demoText = text;
            }
        }

        public void EnableSubset()
        {
            subset = true;
        }

        public void DisableSubset()
        {
            subset = false;
        }

        public void Apply()
        {
            Apply(content, size);
        }

        /// <summary>
        /// Draws the demo text in grey across the page's diagonal, from corner to corner.
        /// </summary>
        public void Apply(PdfContentByte cb, SizeF pageSize)
        {
            BaseFont font = FontCache.GetFont("Arial", BaseFont.IDENTITY_H, iTextSharp.text.Font.BOLD).BaseFont;
            font.Subset = subset;

            float diagonal = (float)Math.Sqrt(pageSize.Width * pageSize.Width + pageSize.Height * pageSize.Height);
            float fontSize = 0.7f * diagonal / font.GetWidthPoint(demoText, 1);
            float angle = (float)(Math.Atan2(pageSize.Height, pageSize.Width) * 180 / Math.PI);

            cb.SaveState();
            cb.SetGrayFill(0.6f);
            cb.BeginText();
            cb.SetFontAndSize(font, fontSize);
            cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, demoText, pageSize.Width / 2, pageSize.Height / 2, angle);
            cb.EndText();
            cb.RestoreState();
        }
    }
}

/*
 * Holds mutable settings for drawing text: font, size, position, colours, horizontal and vertical
 * alignment, opacity, encoding, embedding, outline, angle and an optional background. The
 * measuring methods look up a font through FontCache using the current name, size, bold and italic
 * values. They then convert iText point measurements into millimetres.
 */
using System;
using iTextSharp.text.pdf;
using System.Drawing;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TextOptions
    {
        private string fontName = "Arial";
        private float fontSize = 12;

        /// <summary>
        /// Starts as TransformationMatrix.Empty; the TM setter never lets it become null.
        /// </summary>
        private TransformationMatrix tm = TransformationMatrix.Empty;

        private float posx;
        private float posy;

        private Color fillColor = Color.Black;

        private TextAlign align;
        private bool bold;
        private bool italic;
        /// <summary>
        /// Backing field for EmbedFonts.
        /// </summary>
        private bool embeed;

        private Color strokeColor = Color.Black;

        private TextAlignV alignV = TextAlignV.Baseline;

        /// <summary>
        /// Stored without any range check.
        /// </summary>
        private float opacity = 1;

        private bool useWinansiEncoding = true;

        public TextOptions()
        {
        }

        /// <summary>
        /// Every setting other than font name and size keeps its field default.
        /// </summary>
        public TextOptions(string fontName, float fontSize)
        {
            this.fontName = fontName;
            this.fontSize = fontSize;
        }

        public TextOptions(float x, float y, string fontName, float fontSize)
            : this(fontName, fontSize)
        {
            posx = x;
            posy = y;
        }

        public float GetAscentMM(string text)
        {
            try
            {
                iTextSharp.text.pdf.BaseFont bf = FontCache.GetFont(fontName, fontSize, bold, italic).BaseFont;
                // Points become millimetres by dividing by 72 and multiplying by 25.4; for
                // example, 10 pt gives about 3.53 mm. Math.Abs makes a descent below the baseline
                // come back positive. Any failure, such as an unknown font, returns 0, which looks
                // the same as text with no height.
                return (float)Math.Abs(bf.GetAscentPoint(text, fontSize)) / 72 * 25.4f;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public float GetDescentMM(string text)
        {
            try
            {
                iTextSharp.text.pdf.BaseFont bf = FontCache.GetFont(fontName, fontSize, bold, italic).BaseFont;
                return (float)Math.Abs(bf.GetDescentPoint(text, fontSize)) / 72 * 25.4f;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public float GetTextWidthMM(string text)
        {
            try
            {
                iTextSharp.text.pdf.BaseFont bf = FontCache.GetFont(fontName, fontSize, bold, italic).BaseFont;
                // Same conversion as the ascent, with the width measured at fontSize. The result
                // depends on the Bold and Italic values at the time of the call.
                return (float)Math.Abs(bf.GetWidthPoint(text, fontSize)) / 72 * 25.4f;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public string FontName
        {
            get { return this.fontName; }
            set { this.fontName = value; }
        }

        public float FontSize
        {
            get { return this.fontSize; }
            set { this.fontSize = value; }
        }

        public TransformationMatrix TM
        {
            get { return this.tm; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("TM");
                }
                this.tm = value;
            }
        }

        /// <summary>
        /// Point coordinates
        /// </summary>
        public float X
        {
            get { return posx; }
            set { posx = value; }
        }

        /// <summary>
        /// Point coordinates
        /// </summary>
        public float Y
        {
            get { return posy; }
            set { posy = value; }
        }

        public Color FillColor
        {
            get { return this.fillColor; }
            set { this.fillColor = value; }
        }

        public TextAlign Align
        {
            get { return align; }
            set { align = value; }
        }
        public bool Bold
        {
            get { return bold; }
            set { bold = value; }
        }
        public bool Italic
        {
            get { return italic; }
            set { italic = value; }
        }

        public TextAlignV AlignV
        {
            get { return alignV; }
            set { alignV = value; }
        }

        public float Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public bool UseWinansiEncoding
        {
            get { return this.useWinansiEncoding; }
            set { this.useWinansiEncoding = value; }
        }

        public bool EmbedFonts
        {
            get { return embeed; }
            set { embeed = value; }
        }

        /// <summary>
        /// Width of the text - is set after the stamping.
        /// </summary>
        public float TextWidth
        {
            // Not filled in by GetTextWidthMM, which measures on its own and stores nothing.
            get;
            set;
        }

        #region Background color jobs

        /// <summary>
        /// Null means no background; FillWithBackColor(null) clears a colour set earlier.
        /// </summary>
        private Color? backColor;

        /// <summary>
        /// Create backgound with color for stamp. Only for pdf->pdf filters.
        /// </summary>
        public void FillWithBackColor(Color? backColor)
        {
            this.backColor = backColor;
        }

        internal Color? FillBackColor
        {
            get { return backColor; }
        }

        #endregion

        #region Activating outline

        private bool outline;

        public bool Outline
        {
            get { return outline; }
            set { outline = value; }
        }

        #endregion

        #region Watermarks

        /// <summary>
        /// Stored as given, with no range check or normalising; it defaults to 0.
        /// </summary>
        private float degree;
        public float Degree
        {
            get { return degree; }
            set { degree = value; }
        }

        #endregion
    }
}

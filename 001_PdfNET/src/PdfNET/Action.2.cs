/*
 * Describes a clickable jump to a page and turns it into iTextSharp objects. An Action holds the
 * target page and a Destination, and CreateAction asks the Destination for a PdfDestination to
 * wrap in a go-to-page action. Destination stores edges in millimetres measured down from the
 * page's top edge. It converts them to PDF points measured up from the bottom, using the page
 * height it is given. For a target page rotated by 90 a rotated copy supplies the coordinates, and
 * CreatePdfDestinationForHash renders the same values as text with the same branches and
 * arithmetic.
 */
using System;

using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Globalization;

namespace PdfNET
{
    public class Action
    {
        //Part of link annotations attached to page
        public int PageNr { get; set; }
        public ActionType Type { get; set; }
        /// <summary>
        /// Destination of action, jump by click
        /// </summary>
        public Destination Dest { get; set; }

        /// <summary>
        /// Defaults give a go-to-page action on page 1 with an XYZ destination at zoom 1 and all
        /// edges at 0.
        /// </summary>
        public Action()
        {
            Type = ActionType.GotoLocalPage;
            PageNr = 1;
            Dest = new Destination();
        }

        internal PdfAction CreateAction(float pageWidth, float pageHeight, int rotate, PdfWriter writer)
        {
            // Only GotoLocalPage is handled; any other Type leaves ac null and the caller gets
            // null back.
            PdfAction ac = null;
            if (Type == ActionType.GotoLocalPage)
            {
                // PageNr picks the target page and Dest says where on it the view lands.
                ac = PdfAction.GotoLocalPage(PageNr, this.Dest.CreatePdfDestination( pageWidth, pageHeight, rotate), writer);
            }
            return ac;
        }
    }

    public class Destination 
    {
        //jump destination on the specified page after raise GotoLocalPage action
        /// <summary>
        /// Destination type after clicking 
        /// </summary>
        public DestinationType Type { get; set; }
        /// <summary>
        /// Left position after clicking.
        /// </summary>
        public float Left { get; set; }
        /// <summary>
        /// Top position after clicking.
        /// </summary>
        public float Top { get; set; }
        /// <summary>
        /// Right position after clicking. (Rectangle)
        /// </summary>
        public float Right { get; set; }
        /// <summary>
        /// Bottom position after clicking. (Rectangle)
        /// </summary>
        public float Bottom { get; set; }
        /// <summary>
        /// Zoom factor after clicking
        /// </summary>
        public float Zoom { get; set; }

        public Destination()
        {
            Type = DestinationType.XYZ;
            Zoom = 1;
        }

        internal static string ToStrInvariant(float f)
        {
            // N2 gives two decimals with comma group separators in the invariant culture, and
            // removing the commas leaves a plain number: 1234.5f becomes "1,234.50" and then
            // "1234.50".
            return f.ToString("N2", System.Globalization.CultureInfo.InvariantCulture).Replace(",","");
        }

        internal string CreatePdfDestinationForHash(float pageWidth, float pageHeight, int rotate)
        {
            switch (Type)
            {
                case DestinationType.XYZ:
                    // Only a rotation of exactly 90 uses the rotated copy; 0, 180 or 270 take the
                    // unrotated formula.
                    if (rotate == 90)
                    {
                        // A copy is rotated, so this object keeps its edges for the next call.
                        Destination d = (Destination)MemberwiseClone();
                        d.RotateLeft(); //horizontal page, mirror vertical edges
						// After RotateLeft, d.Left holds the original Top and d.Bottom the
						// original Left, and no page-height flip is applied; Zoom is written as
						// is, not converted to points.
						return string.Format("XYZ {0} {1} {2}",
							ToStrInvariant(PdfDocument.MmToPoint(d.Left)), 
							ToStrInvariant(PdfDocument.MmToPoint(d.Bottom)),
							ToStrInvariant(Zoom)); 
                    }
                    else
                    {
						// Top is measured down from the top edge, so pageHeight - Top is the
						// distance from the bottom: pageHeight 297 and Top 20 give 277 mm before
						// conversion.
						return string.Format("XYZ {0} {1} {2}",
                            ToStrInvariant(PdfDocument.MmToPoint(Left)), 
                            ToStrInvariant(PdfDocument.MmToPoint(pageHeight - Top)),
                            ToStrInvariant(Zoom));
                    }
                case DestinationType.FitR:
                    if (rotate == 90)
                    {
                        Destination d = (Destination)MemberwiseClone();
                        d.RotateLeft(); //horizontal page, mirror vertical edges
						// Edges are written as left, bottom, right, top, all taken from the
						// rotated copy.
						return string.Format("FitR {0} {1} {2} {3}", 
                            ToStrInvariant(PdfDocument.MmToPoint(d.Left)), 
                            ToStrInvariant(PdfDocument.MmToPoint(d.Bottom)),
                            ToStrInvariant(PdfDocument.MmToPoint(d.Right)), 
                            ToStrInvariant(PdfDocument.MmToPoint(d.Top))
					        );
                    }
                    else
                    {
						// Bottom and Top are flipped against pageHeight exactly as in
						// CreatePdfDestination, so the text carries that object's numbers.
						return string.Format("FitR {0} {1} {2} {3}",
                            ToStrInvariant(PdfDocument.MmToPoint(Left)), 
                            ToStrInvariant( PdfDocument.MmToPoint(pageHeight - Bottom)),
                            ToStrInvariant(PdfDocument.MmToPoint(Right)), 
                            ToStrInvariant(PdfDocument.MmToPoint(pageHeight - Top)));
                    }
                // Types other than XYZ and FitR yield an empty string.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Shifts the four edges one place: Left 10, Top 20, Right 30, Bottom 40 become Left 20,
        /// Top 30, Right 40, Bottom 10. It is only called on clones, so the caller's Destination
        /// keeps its values.
        /// </summary>
        private void RotateLeft()
        {
            //rotate rectangle clock wise
            float left = Top;
            float top = Right;
            float right = Bottom;
            float bottom = Left;
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        internal PdfDestination CreatePdfDestination(float pageWidth, float pageHeight, int rotate)
        {
            // Stays null for any Type other than XYZ and FitR.
            PdfDestination pdfDest = null;
            switch (Type)
            {
                case DestinationType.XYZ:
                    if (rotate == 90)
                    {
                        Destination d = (Destination)MemberwiseClone();
                        d.RotateLeft(); //horizontal page, mirror vertical edges
                        pdfDest = new PdfDestination(PdfDestination.XYZ,
                            PdfDocument.MmToPoint(d.Left), 
                            PdfDocument.MmToPoint(d.Bottom),
                            Zoom);

                    }
                    else
                    {
                        pdfDest = new PdfDestination(PdfDestination.XYZ,
                            PdfDocument.MmToPoint(Left), 
                            PdfDocument.MmToPoint(pageHeight - Top),
                            Zoom);
                    }
                    break;
                case DestinationType.FitR:
                    // Built from the unrotated formula first and replaced below when the target
                    // page is rotated by 90.
                    Rectangle rect = new Rectangle(
                        PdfDocument.MmToPoint(Left), 
                        PdfDocument.MmToPoint(pageHeight - Bottom),
                        PdfDocument.MmToPoint(Right), 
                        PdfDocument.MmToPoint(pageHeight - Top));
                    if (rotate == 90)
                    {
                        Destination d = (Destination)MemberwiseClone();
                        d.RotateLeft(); //horizontal page, mirror vertical edges
                        rect = new Rectangle(
                            PdfDocument.MmToPoint(d.Left), 
                            PdfDocument.MmToPoint(d.Bottom),
                            PdfDocument.MmToPoint(d.Right), 
                            PdfDocument.MmToPoint(d.Top));
                    }
                    // GetLeft(0) and the other getters read the rectangle's edges with no margin
                    // added.
                    pdfDest = new PdfDestination(PdfDestination.FITR,
                        rect.GetLeft(0),
                        rect.GetBottom(0),
                        rect.GetRight(0),
                        rect.GetTop(0));
                    break;
            }
            return pdfDest;
        }
    }
}

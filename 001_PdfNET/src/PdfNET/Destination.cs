/*
 * Holds a page view target as four edges and a zoom, and converts it to a PDF destination, either
 * as an iTextSharp PdfDestination or as a text string of the same numbers. The edges are measured
 * from the top of the page, so the unrotated paths subtract them from pageHeight before MmToPoint.
 * That means pageHeight must be in the same units as the edges. When rotate is 90, a copy is
 * turned with RotateLeft and its edges are used without flipping; any other rotate value takes the
 * unrotated path.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET
{
	public class Destination
	{
		public DestinationType Type { get; set; }
		public float Left    {get; set;}
		public float Top     {get; set;}
		public float Right   {get; set;}
		public float Bottom  {get; set;}
		public float Zoom	 {get; set;}

		public Destination()
		{
			this.Type = DestinationType.XYZ;
			this.Zoom = 1.0f;
		}//Destination

		/// <summary>
		/// N2 in the invariant culture gives two decimals with a comma group separator, which is
		/// then stripped so the text reads as one number: 1234.5 becomes 1,234.50 and then 1234.50.
		/// </summary>
		internal static string ToStrInvariant(float f)
		{
			return f.ToString("N2", System.Globalization.CultureInfo.InvariantCulture).Replace(",", "");
		}//ToStrInvariant

		/// <summary>
		/// Builds the same values as CreatePdfDestination but as text, XYZ left top zoom or FitR
		/// left bottom right top, with every coordinate passed through MmToPoint and
		/// ToStrInvariant; the zoom is written unconverted.
		/// </summary>
		internal string CreatePdfDestinationForHash(float pageWidth, float pageHeight, int rotate)
		{
			switch (this.Type)
			{
				case DestinationType.XYZ :
					{
						if (rotate == 90)
						{
							// A copy is rotated, so this object keeps its edges. With rotate 90,
							// Bottom after rotation (the old Left) is used directly as y, with no flip.
							var d = (Destination)MemberwiseClone();
							d.RotateLeft();
							return string.Format("XYZ {0} {1} {2}", ToStrInvariant(PdfDocument.MmToPoint(d.Left)), ToStrInvariant(PdfDocument.MmToPoint(d.Bottom)), ToStrInvariant(this.Zoom));
						}
						else
						{
							// Example: pageHeight 297 and Top 20 give a y of 277 before MmToPoint,
							// because PDF y grows upward from the page bottom.
							return string.Format("XYZ {0} {1} {2}", ToStrInvariant(PdfDocument.MmToPoint(this.Left)), ToStrInvariant(PdfDocument.MmToPoint(pageHeight - this.Top)), ToStrInvariant(this.Zoom));
						}
					}//XYZ

				case DestinationType.FitR :
					{
						if (rotate == 90)
						{
							var d = (Destination)MemberwiseClone();
							// With Left 10, Top 20, Right 50 and Bottom 40, the turned copy has
							// Left 20, Top 50, Right 40 and Bottom 10, so the string lists 20, 10,
							// 40, 50 before conversion.
							d.RotateLeft();
							return string.Format("FitR {0} {1} {2} {3}", ToStrInvariant(PdfDocument.MmToPoint(d.Left)), ToStrInvariant(PdfDocument.MmToPoint(d.Bottom)),
																		  ToStrInvariant(PdfDocument.MmToPoint(d.Right)), ToStrInvariant(PdfDocument.MmToPoint(d.Top)));
						}
						else
						{
							return string.Format("FitR {0} {1} {2} {3}", ToStrInvariant(PdfDocument.MmToPoint(this.Left)), ToStrInvariant(PdfDocument.MmToPoint(pageHeight - this.Bottom)),
																		  ToStrInvariant(PdfDocument.MmToPoint(this.Right)), ToStrInvariant(PdfDocument.MmToPoint(pageHeight - this.Top)));
						}
					}//FitR
				// Any other type yields an empty string here, while CreatePdfDestination yields
				// null for it.
				default : return "";
			}//switch
		}//CreatePdfDestinationForHash

		private void	RotateRight()
		{
			var oldLeft   = this.Bottom;
			var oldTop    = this.Left;
			var oldRight  = oldTop;
			var oldBottom = oldRight;
						  
			this.Left   = oldLeft;
			this.Top    = oldTop;
			this.Right  = oldRight;
			this.Bottom = oldBottom;			
		}//RotateRight

		/// <summary>
		/// Cycles the four edges in place: Left takes Top, Top takes Right, Right takes Bottom,
		/// Bottom takes Left. The destinations turn a copy, never this object.
		/// </summary>
		private void	RotateLeft()
		{
			var oldLeft   = this.Top;
			var oldTop    = this.Right;
			var oldRight  = this.Bottom;
			var oldBottom = this.Left;
						  
			this.Left   = oldLeft;
			this.Top    = oldTop;
			this.Right  = oldRight;
			this.Bottom = oldBottom;						
		}//RotateLeft

		private iTextSharp.text.Rectangle RotateLeft(iTextSharp.text.Rectangle r)
		{
			var oldLeft   = r.Top;
			var oldTop    = r.Right;
			var oldRight  = r.Bottom;
			var oldBottom = r.Left;

			return new Rectangle(oldLeft, oldBottom, oldRight, oldTop);
		}

		/// <summary>
		/// Returns null when Type is neither XYZ nor FitR; Zoom is passed to iTextSharp as stored,
		/// without conversion.
		/// </summary>
		internal iTextSharp.text.pdf.PdfDestination CreatePdfDestination(float pageWidth, float pageHeight, int rotate)
		{
			PdfDestination destination = null;

			switch (this.Type)
			{
				case DestinationType.XYZ:
					{						
						if (rotate == 90)
						{
							var d = (Destination)MemberwiseClone();
							d.RotateLeft();
							destination = new PdfDestination(PdfDestination.XYZ, PdfDocument.MmToPoint(d.Left), PdfDocument.MmToPoint(d.Bottom), this.Zoom);
						}
						else
						{
							destination = new PdfDestination(PdfDestination.XYZ, PdfDocument.MmToPoint(this.Left), PdfDocument.MmToPoint(pageHeight - this.Top), this.Zoom);
						}

						break;
					}//XYZ
				case DestinationType.FitR:
					{
						// The unrotated rectangle is always built and is replaced when rotate is
						// 90; only this one flips edges by pageHeight, while the rotated one uses
						// the turned copy's edges directly.
						iTextSharp.text.Rectangle rect = new Rectangle(PdfDocument.MmToPoint(this.Left), PdfDocument.MmToPoint(pageHeight - this.Bottom), PdfDocument.MmToPoint(this.Right), PdfDocument.MmToPoint(pageHeight - this.Top));
						
						if (rotate == 90)
						{
							var d = (Destination)MemberwiseClone();
							d.RotateLeft();
							rect = new Rectangle(PdfDocument.MmToPoint(d.Left), PdfDocument.MmToPoint(d.Bottom), PdfDocument.MmToPoint(d.Right), PdfDocument.MmToPoint(d.Top));
						}
						// GetLeft(0) and its siblings read each edge with no margin added.
						destination = new PdfDestination(PdfDestination.FITR, rect.GetLeft(0),
																			   rect.GetBottom(0),
																			   rect.GetRight(0),
																			   rect.GetTop(0));
						break;
					}//FitR

			}//switch (this.Type)
			return destination;
		}//CreatePdfDestination			
	}//Destination
}//end of namespace PdfNET

/*
 * Describes a link target as a page number plus a Destination and turns it into an iTextSharp
 * action. Only the GotoLocalPage type is built, so any other Type value makes CreateAction return
 * null.
 */
using System;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET
{
	/// <summary>
	/// Action class; only GotoLocalPage suported
	/// </summary>
	public class Action
	{
		public int		PageNr { get; set; }
		public ActionType	 Type { get; set; }
		public Destination Dest { get; set; }

		public Action()
		{
			Type = ActionType.GotoLocalPage;
			PageNr = 1;
			Dest = new Destination();
		}

		internal iTextSharp.text.pdf.PdfAction CreateAction(float pageWidth, float pageHeight, int rotate, iTextSharp.text.pdf.PdfWriter writer)
		{
			PdfAction action = null;

			switch (Type)
			{
				case ActionType.GotoLocalPage:
					{
						// The page size and rotation are handed to the Destination, which uses
						// them to flip or turn its edges.
						action = iTextSharp.text.pdf.PdfAction.GotoLocalPage(this.PageNr, Dest.CreatePdfDestination(pageWidth, pageHeight, rotate), writer);
						break;
					}//GotoLocalPage
			}//switch

			return action;
		}//CreateAction		 
	}//Action

}

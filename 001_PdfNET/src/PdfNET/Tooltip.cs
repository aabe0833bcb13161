using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET
{
	/// <summary>
	/// Class which represents a tooltip
	/// </summary>
	public class Tooltip
	{		
		/// <summary>
		/// Title of tooltip which will be rendered in pdf client
		/// </summary>
		public string Title 
		{
			get;set;
		}
		
		/// <summary>
		/// Description of tooltip which will be rendered in pdf client - when user "hovers" associating object
		/// </summary>
		public string Description
		{
			get;set;
		}
		
		/// <summary>
		/// Constructor
		/// </summary>		
		public Tooltip()
		{
			// Both default to empty because AddImage reads their Length to size the popup.
			Title = Description = "";			
		}		

		/// <summary>
		/// Used internaly in toop tip names
		/// </summary>
		internal static int Counter = 0;
		/// <summary>
		/// Counter is shared by all tooltips and never reset, so each call gives a new ID, starting
		/// at 1.
		/// </summary>
		internal int GetID() 
		{			
			return ++Counter;
		}//GetID
	}//Tooltip	
}//end of namespace PdfNET

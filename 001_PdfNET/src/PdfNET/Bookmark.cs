using System;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;


namespace PdfNET
{
	/// <summary>
	/// This class represents a bookmark which could have children
	/// </summary>
	public class Bookmark
	{	
		/// <summary>
		/// Title of bookmark which will be rendered in pdf client.
		/// </summary>
		public string Title { get; set; }	
		/// <summary>
		/// Defaults to an Action that jumps to page 1.
		/// </summary>
		public Action Action { get; set; }

		private List<Bookmark> children = new List<Bookmark>();
		
		internal Bookmark[] _GetChildren()
		{
			// Returns a copy, so callers cannot change the child list through it.
			return children.ToArray();
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public Bookmark() 
		{
			this.Action = new Action();
		}
	
		/// <summary>
		/// This method appends a chold bookmark to this bookmark
		/// </summary>
		/// <param name="bm">Bookmark to be appended of type PdfNET.Bookmark</param>
		public void AppendChild(Bookmark bm)
		{
			// Children keep the order they were appended in.
			children.Add(bm);
		}//AppendChild
	}//Bookmark


}

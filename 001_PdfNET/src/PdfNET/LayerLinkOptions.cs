using System.Drawing;
using System.Windows.Forms;


namespace PdfNET
{
	/// <summary>
	/// This class specifies formatting of link which is necessary in some cases.
	/// </summary>
	public class LayerLinkOptions
	{				
		public string FontName { get; set; }
		public float FontSize { get; set; }
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public bool EmbedFont { get; set; }
		public float BorderWidth { get; set; }		
		
		public Color TextColor { get; set; }
		public Color BackColor { get; set; }
		public Color BorderColor { get; set; }


		/// <summary>
		/// Position and size are in millimetres and FontSize is in points. Width and Height default
		/// to 0, so a button stays zero-sized unless they are set.
		/// </summary>
		public LayerLinkOptions()
		{
			FontName = "Arial";
			FontSize = 12f;
			Bold = true;
			Italic = false;

			X = 0;
			Y = 0;
			Width = 0;
			Height = 0;
			EmbedFont = false;
			BorderWidth = 0;

			TextColor = Color.Black;
			BackColor = Color.White;
			BorderColor = Color.Gray;			
		}//LayerLinkOptions
		
	}//LayerLinkOptions	
}//end of namespace PdfNET

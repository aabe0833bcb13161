using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary> Stamping text alignment relative the anchor point.
	/// </summary>
	[ComVisible(false)]
	public enum TextAlign
	{
		/// <summary>
		/// The left aligment
		/// </summary>
		Left, 
		/// <summary>
		/// The center aligment
		/// </summary>
		Center, 
		/// <summary>
		/// The right aligment
		/// </summary>
		Right 
	}
}

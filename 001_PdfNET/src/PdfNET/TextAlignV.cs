using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// The vertical aligment of text.
	/// </summary>
	[ComVisible(false)]
	public enum TextAlignV
	{
		/// <summary>
		/// Align to the top
		/// </summary>
		Top, 
		/// <summary>
		/// Align to the baseline
		/// </summary>
		Baseline, 
		/// <summary>
		/// Align to the bottom
		/// </summary>
		Bottom
	}
}

using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// The positioning of the stamping text and PDF templates.
	/// </summary>
	[ComVisible(false)]
	public enum PositionMode
	{
		/// <summary>
		/// The default option used for text stamping
		/// </summary>
		None,
		/// <summary>
		/// The PDF page will be stretched to page size minus offset (the default value)
		/// </summary>
		Stretch,
		/// <summary>
		/// The source zone of the PDF page will be located in the target without any stretching
		/// </summary>
		Fit,
		/// <summary>
		/// Similar to the <b>Stretch</b>, but a proportion is conserved
		/// </summary>
		FitWidth,
		/// <summary>
		/// Similar to the <b>Stretch</b>, but a proportion is conserved
		/// </summary>
		FitHeight
	}
}

using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// The version of the output document.
	/// </summary>
	[ComVisible(false)]
	public enum PdfVersion
	{
		/// <summary>
		/// Pdf 1.4
		/// </summary>
		Pdf14,
		/// <summary>
		/// Pdf 1.5
		/// </summary>
		Pdf15,
		/// <summary>
		/// Pdf 1.6
		/// </summary>
		Pdf16,
		/// <summary>
		/// Pdf 1.7
		/// </summary>
		Pdf17,
		/// <summary>
		/// Pdf/A1-a standart of the PDF file
		/// </summary>
		PdfA1A,
		/// <summary>
		/// Pdf/A1-b standart of the PDF file
		/// </summary>
		PdfA1B,
		/// <summary>
		/// Pdf/A2-a standart of the PDF file
		/// </summary>
		PdfA2A,
		/// <summary>
		/// Pdf/A2-b standart of the PDF file
		/// </summary>
		PdfA2B,
		/// <summary>
		/// Pdf/A3-a standart of the PDF file
		/// </summary>
		PdfA3A,
		/// <summary>
		/// Pdf/A3-b standart of the PDF file
		/// </summary>
		PdfA3B
	}
}

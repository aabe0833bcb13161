using System.Runtime.InteropServices;

namespace PdfNET.Pdfa
{
	/// <summary> PDF/A-1 conformance level</summary>
	[ComVisible(false)]
	public enum Conformance
	{
		/// <summary>
		/// Generic PDF to PDF/A-1b Conversion.
		/// </summary>
		PdfA,
		/// <summary>
		/// PDFA 1-A is the strictest compliance level.
		/// </summary>
		PdfA1A,
		/// <summary>
		/// PDFA 1-B requires that all the visual elements of the document are 
		/// reliably represented.
		/// </summary>
		PdfA1B,
		/// <summary>
		/// PDFA 2-A is the strictest compliance level.
		/// </summary>
		PdfA2A,
		/// <summary>
		/// PDFA 2-B requires that all the visual elements of the document are 
		/// reliably represented.
		/// </summary>
		PdfA2B,
		/// <summary>
		/// PDFA 3-A is the strictest compliance level.
		/// </summary>
		PdfA3A,
		/// <summary>
		/// PDFA 3-B requires that all the visual elements of the document are 
		/// reliably represented.
		/// </summary>
		PdfA3B
	}
}

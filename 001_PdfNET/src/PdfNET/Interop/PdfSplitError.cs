using System.Runtime.InteropServices;

namespace PdfNET.Interop
{
	/// <summary>
	/// Errors
	/// </summary>
	[ComVisible(true)]
	public enum PdfSplitError
	{
		/// <summary>
		/// No error
		/// </summary>
		NoError = 0,
		/// <summary>
		/// Input file is not a valid PDF file
		/// </summary>
		InvalidInputFile,
		/// <summary>
		/// Some page numbers are less 1 or greater page count of the input PDF
		/// </summary>
		InvalidPageNumbers,
		/// <summary>
		/// It's failed to open PDF file
		/// </summary>
		FailedToOpenPdf,
		/// <summary>
		/// Invalid destination folder
		/// </summary>
		InvalidDestinationFolder,
		/// <summary>
		/// Failed to extract pages
		/// </summary>
		FailedToExtractPages,
		/// <summary>
		/// Failed to write destination file
		/// </summary>
		FailedToWriteDestinationFile,
		/// <summary>
		/// PDF/A 1-B optimization failed
		/// </summary>
		PdfaConversionFailed
	};
}

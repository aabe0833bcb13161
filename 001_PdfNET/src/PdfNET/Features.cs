using System;
using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// A set of flags used to determine availability of the PDF-NET SDK methods.
	/// </summary>
	[ComVisible(false), Flags]
  public enum Features : uint
  {
    /// <summary>
    /// Any file format to the PDF files conversion
    /// </summary>
    ImageToPdf = 0x0001,

    /// <summary>
    /// Any file format to the PDFA files conversion
    /// </summary>
    ImageToPdfA = 0x0002,

    /// <summary>
    /// PDF files processing using graphic algorythms
    /// </summary>
    Graphics = 0x0004,

    /// <summary>
    /// Any PDF files to the PDF/A files conversion
    /// </summary>
    Pdf2PdfA = 0x0008,

    /// <summary>
    /// Merge of the PDF files to PDF files
    /// </summary>
    MergeFiles = 0x0010,

    /// <summary>
    /// Export and Redaction of bookmarks, nameddestination and embeddedfiles
    /// </summary>
    PdfExport = 0x0020,

    /// <summary>
    /// Conversion of Office files to PDF files and to the PDF/A1-B compliant files
    /// </summary>
    Office2Pdf = 0x0040,

    /// <summary>
    /// Pdf to rasterized pdf compliant files
    /// </summary>
    Flattening = 0x0080,
	
    /// <summary>
    /// Each feature is a separate bit, so features can be combined with OR; TextExtraction is bit
    /// 0x0100, and a new feature needs the next unused power of two.
    /// </summary>
    TextExtraction = 0x0100
	}
}

using System.Runtime.InteropServices;

namespace PdfNET
{
/// <summary> Pdf merge processing type</summary>
	[ComVisible(false)]
public enum PdfMergeProcessingType
		{
		/// <summary>Processing is started</summary>
		Start, 
		/// <summary>Average processing</summary>
		ProcessFile,
		/// <summary>Processing is over</summary>
		End
		};
	}

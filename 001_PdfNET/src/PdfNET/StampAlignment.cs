using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	///  Library stamp alignment relatively page.
	/// </summary>
	[ComVisible(false)]
	public enum StampAlignment
	{
		/// <summary>
		/// Top left anchor point
		/// </summary>
		TopLeft,
		/// <summary>
		/// Top right anchor point
		/// </summary>
		TopRight, 
		/// <summary>
		/// Bottom left anchor point
		/// </summary>
		BottomLeft, 
		/// <summary>
		/// Bottom right anchor point
		/// </summary>
		BottomRigth, 
		/// <summary>
		/// Center anchor point
		/// </summary>
		Center
		}
	}

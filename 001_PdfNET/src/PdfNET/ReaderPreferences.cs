using System;

namespace PdfNET
{
	/// <summary>
	/// The Flag is used as a value of the method Sdk.SetReaderPreferences(ReaderPreference[] options)
	/// </summary>
	[Flags]
	public enum ReaderPreferences
	{
		/// <summary>
		/// Not set
		/// </summary>
		NotSet = 0x00, 
		/// <summary>
		/// Hide reader tollbar
		/// </summary>
		HideToolbar = 0x01,
		/// <summary>
		/// Hide reader menubat
		/// </summary>
		HideMenubar = 0x02,
		/// <summary>
		/// Hide reader user interface
		/// </summary>
		HideWindowUI = 0x04,
		/// <summary>
		/// Fit document window to the window
		/// </summary>
		FitWindow = 0x08,
		/// <summary>
		/// center document window
		/// </summary>
		CenterWindow = 0x10,
		/// <summary>
		/// Show document title
		/// </summary>
		DisplayDocTitle = 0x020
	}
}

namespace PdfNET
{
	/// <summary>
	/// The encryption settings that allowes to print the document.
	/// </summary>
	public enum EncryptionPrint
	{
		/// <summary>
		/// None print mode
		/// </summary>
		None,
		/// <summary>
		/// Prints the document in bitmap format
		/// </summary>
		LowRes, 
		/// <summary>
		/// Print the document in the native format
		/// </summary>
		HighRes
	}
}

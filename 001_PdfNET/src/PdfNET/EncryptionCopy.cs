namespace PdfNET
{
	/// <summary>
	/// The encryption settings that allows to copy the content
	/// </summary>
	public enum EncryptionCopy
	{
		/// <summary>
		/// None content extraction are allowed
		/// </summary>
		None, 
		/// <summary>
		/// Content extraction only for accessibility are allowed
		/// </summary>
		Accessibility,
		/// <summary>
		/// Content extraction are allowed
		/// </summary>
		Full
	}
}

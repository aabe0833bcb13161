namespace PdfNET
{
	/// <summary>
	/// The encryption settings that allowes to modify the document.
	/// </summary>
	public enum EncryptionChanges
	{
		/// <summary>
		/// None modification are allowed
		/// </summary>
		None, 
		/// <summary>
		/// To insert and rotate pages is allowed
		/// </summary>
		InsertDeleteRotatePages, 
		/// <summary>
		/// To insert and rotate pages and fill form fields is allowed
		/// </summary>
		FillingFormFieldsSigning, 
		/// <summary>
		///  To insert and rotate pages, fill form fields and comment is allowed
		/// </summary>
		CommentingFillingFormFieldsSigning, 
		/// <summary>
		/// Any changes exept the page extraction are alloowed
		/// </summary>
		AnyExpectExtrPages
	}
}

namespace PdfNET
{
	/// <summary>
	/// Actions that are supported by the stamper
	/// </summary>
	public enum ActionType
	{
		/// <summary>
		/// No action
		/// </summary>
		NoAction,
		/// <summary>
		/// Goto a page in the current document
		/// </summary>
		GotoLocalPage,
	}
}

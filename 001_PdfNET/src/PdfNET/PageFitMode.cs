namespace PdfNET
{
	/// <summary>
	/// Page fit mode
	/// </summary>
	public enum PageFitMode
	{
		/// <summary>
		/// Not set
		/// </summary>
		NotSet,
		/// <summary>
		/// Fit the page width
		/// </summary>
		FitWidth,
		/// <summary>
		/// Fit the page height
		/// </summary>
		FitHeight,
		/// <summary>
		/// Fit the whole page
		/// </summary>
		BestFit
	}
}

namespace PdfNET
{
	/// <summary>
	/// Page layout mode
	/// </summary>
	public enum PageLayoutMode
	{
		/// <summary>
		/// Not set
		/// </summary>
		NotSet,
		/// <summary>
		/// One page at a time
		/// </summary>
		SinglePage,
		/// <summary>
		/// Pages in one column
		/// </summary>
		OneColumn,
		/// <summary>
		/// Pages in two columns, odd pages on the left
		/// </summary>
		TwoColumnLeft,
		/// <summary>
		/// Pages in two columns, odd pages on the right
		/// </summary>
		TwoColumnRight,
		/// <summary>
		/// Two pages at a time, odd pages on the left
		/// </summary>
		TwoPageLeft,
		/// <summary>
		/// Two pages at a time, odd pages on the right
		/// </summary>
		TwoPageRight
	}
}

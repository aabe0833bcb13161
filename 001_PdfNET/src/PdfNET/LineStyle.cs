namespace PdfNET
{
	/// <summary>
	/// Line style
	/// </summary>
	public enum LineStyle
	{
		/// <summary>
		/// Solid
		/// </summary>
		Solid,
		/// <summary>
		/// Dotted
		/// </summary>
		Dotted,
		/// <summary>
		/// Dashed
		/// </summary>
		Dashed
	}
}

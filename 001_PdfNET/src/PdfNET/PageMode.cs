namespace PdfNET
{
	/// <summary>
	/// Page mode
	/// </summary>
	public enum PageMode
	{
		/// <summary>
		/// Not set
		/// </summary>
		NotSet,
		/// <summary>
		/// Neither outlines nor thumbnails visible
		/// </summary>
		UseNone,
		/// <summary>
		/// Outlines visible
		/// </summary>
		UseOutlines,
		/// <summary>
		/// Thumbnails visible
		/// </summary>
		UseThumbs,
		/// <summary>
		/// Full screen mode
		/// </summary>
		FullScreen,
		/// <summary>
		/// Layers visible
		/// </summary>
		UseLayers,
		/// <summary>
		/// Attachments visible
		/// </summary>
		UseAttachments
	}
}

namespace PdfNET.Pdfa
{
	/// <summary> Color space type</summary>
	internal enum CSType
	{
		/// <summary> RGB</summary>
		RGB,
		/// <summary> CMYK</summary>
		CMYK,
		/// <summary> Gray</summary>
		Gray
	}
}

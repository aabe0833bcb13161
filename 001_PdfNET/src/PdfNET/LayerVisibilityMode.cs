/*
 * Two layer visibility choices, VisiblePages and AllPages, as values 0 and 1.
 */
namespace PdfNET
{
	public enum LayerVisibilityMode
	{
		VisiblePages,
		AllPages,
	}
}

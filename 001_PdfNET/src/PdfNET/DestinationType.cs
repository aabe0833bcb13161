/*
 * Names two PDF destination kinds, XYZ and FitR, as values 0 and 1.
 */
namespace PdfNET
{
	public enum DestinationType
	{
		XYZ,
		FitR,
	}
}

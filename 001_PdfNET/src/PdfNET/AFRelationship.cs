/*
 * Five relationship kinds for an associated file, numbered 0 through 4.
 */
namespace PdfNET
{
	public enum AFRelationship
	{
		/*0*/ Source, 
		/*1*/ Data,
		/*2*/ Alternative,
		/*3*/ Supplement,
		/*4*/ Unspecified 
	}
}

/*
 * Exception type for PDF errors whose three constructors pass the message and inner exception
 * straight to Exception.
 */
using System;

namespace PdfLL
{
	public class PdfException: Exception
	{
		public PdfException ()
			: base()
		{

		}
		public PdfException (String message)
			: base (message)
		{

		}
		public PdfException (String message, Exception innerException) 
			: base (message, innerException)
		{

		}
	}
}

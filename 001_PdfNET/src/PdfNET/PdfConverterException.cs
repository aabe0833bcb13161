using System;
using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// Represents errors that occur during PDF converting.
	/// </summary>
	[ComVisible(false)]
	public class PdfConverterException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfConverterException"/> class.
		/// </summary>
		public PdfConverterException()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfConverterException"/> class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public PdfConverterException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfConverterException"/> class
		/// with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference (Nothing in Visual Basic), the current exception is raised in a catch block that handles the inner exception.</param>
		public PdfConverterException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}

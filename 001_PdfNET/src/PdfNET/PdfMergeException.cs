using System;
using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// Provides exceptions that occur during PDF merging.
	/// </summary>
	[ComVisible(false)]
	public sealed class PdfMergeException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMergeException"/> class.
		/// </summary>
		public PdfMergeException(): base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMergeException"/> class
		/// with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public PdfMergeException(string message): base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMergeException"/> class
		/// with a specified error message
		/// and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference (Nothing in Visual Basic), the current exception is raised in a catch block that handles the inner exception.</param>
		public PdfMergeException (string message, Exception innerException): base(message, innerException)
		{
		}
	}
}

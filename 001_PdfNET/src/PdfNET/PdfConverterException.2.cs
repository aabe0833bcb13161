/*
 * Defines the exception type for conversion failures. Its three standard constructors pass the
 * message and the inner exception on to System.Exception.
 */
using System;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PdfConverterException : System.Exception
    {
        public PdfConverterException() { }
        public PdfConverterException(string message) : base(message) { }
        public PdfConverterException(string message, Exception innerException) : base(message, innerException) { }
    }
}

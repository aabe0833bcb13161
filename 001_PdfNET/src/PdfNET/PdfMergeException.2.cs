/*
 * Sealed exception type that the merge methods throw for failures during a run, carrying the
 * original error as its inner exception.
 */
using System;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class PdfMergeException : System.Exception
    {
        public PdfMergeException() { }
        public PdfMergeException(string message) : base(message) { }
        public PdfMergeException(string message, Exception innerException) : base(message, innerException) { }
    }
}

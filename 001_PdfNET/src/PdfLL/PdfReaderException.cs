/*
 * Signals page read failures, such as unusable page contents, as a PdfException subtype with the
 * usual three constructors.
 */
using System;

namespace PdfLL
{
    public class PdfReaderException : PdfException
    {
        public PdfReaderException()
            : base()
        {

        }
        public PdfReaderException(string message)
            : base(message)
        {

        }
        public PdfReaderException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

    }
}

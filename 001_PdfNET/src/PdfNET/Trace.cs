/*
 * Formats a message with String.Format and writes it to System.Diagnostics.Trace, naming that
 * class in full because this class shares its short name.
 */
using System;
using System.Diagnostics;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    internal static class Trace
    {
        public static void WriteLine(string format, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(String.Format(format, args));
        }
    }
}

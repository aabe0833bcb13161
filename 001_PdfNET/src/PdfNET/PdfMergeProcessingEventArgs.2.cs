/*
 * Carries one Processing event from PdfMerge: the stage reached and, for a ProcessFile stage, the
 * file about to be read. PdfMerge passes null as the file for Start and End, and the internal
 * constructor keeps creation inside the library.
 */
using System;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class PdfMergeProcessingEventArgs : EventArgs
    {
        private PdfMergeProcessingType type;
        private PdfMergeFile currentFile;

        internal PdfMergeProcessingEventArgs(PdfMergeProcessingType type, PdfMergeFile current)
        {
            this.type = type;
            this.currentFile = current;
        }

        public PdfMergeProcessingType Type
        {
            get { return this.type; }
        }
        public PdfMergeFile Current
        {
            get { return this.currentFile; }
        }
    }
}

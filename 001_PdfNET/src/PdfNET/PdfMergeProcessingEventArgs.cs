using System;
using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// Provides data for the Processing event.
	/// </summary>
	[ComVisible(false)]
	public sealed class PdfMergeProcessingEventArgs : EventArgs
	{
		/// <summary>
		/// Start and End events carry no file. Only ProcessFile events set the current file, which
		/// is raised once per file before it is read.
		/// </summary>
		private PdfMergeProcessingType type;
		private PdfMergeFile currentFile;

		/// <summary>
		/// A PdfMergeProcessingEventArgs
		/// that records events in the process of PDF merging.
		/// </summary>
		/// <param name="type">The PdfMergeProcessingType.</param>
		/// <param name="current">The File to merge that is being processed.</param>
		internal PdfMergeProcessingEventArgs(PdfMergeProcessingType type, PdfMergeFile current)
		{
			this.type = type;
			currentFile = current;
		}

		/// <summary>
		/// Gets <see cref="PdfMergeProcessingType"/>.
		/// </summary>
		public PdfMergeProcessingType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Gets the File to merge that is being processed.
		/// </summary>
		public PdfMergeFile Current
		{
			get { return currentFile; }
		}
	}
}

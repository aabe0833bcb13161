using System;
using iTextSharp.text.pdf;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfNET
{
	/// <summary>
	/// Represents a file merged by PdfMerge.
	/// </summary>
	[ComVisible(false)]
	public class PdfMergeFile
	{
		private bool keepBookmarks = false;

		private string bookmark = "";
		private string filePath = ""; 

		private PdfMergeFile(string bookmark, string filePath, bool keepBookmarks)
		{
			this.bookmark = bookmark;
			this.filePath = filePath;
			this.keepBookmarks = keepBookmarks;

			// An empty bookmark falls back to the file name without extension, so every file gets
			// a title unless Bookmark is later set to empty. The constructor does not trim, unlike
			// the Bookmark setter.
			if (string.IsNullOrEmpty(this.bookmark))
			{
				this.bookmark = Path.GetFileNameWithoutExtension(filePath);
			}

			// The file must exist when the object is built, so the bookmark default above never
			// rests on a missing file.
			if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
			{
				throw new FileNotFoundException(filePath);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMergeFile"/> class with the specified
		/// bookmark and file path.
		/// </summary>
		/// <param name="bookmark">A string that represents a bookmark.</param>
		/// <param name="filePath">A path to the PDF file.</param>
		public PdfMergeFile(string bookmark, string filePath)
			: this(bookmark, filePath, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMergeFile"/> class with the specified file path.
		/// </summary>
		/// <param name="filePath">A path to the PDF file.</param>
		public PdfMergeFile(string filePath)
			: this("", filePath)
		{
		}

		/// <summary>
		/// The bookmark.
		/// </summary>
		public string Bookmark
		{
			get { return bookmark; }
			set { bookmark = string.IsNullOrEmpty(value) ? "" : value.Trim(); }
		}

		/// <summary>
		/// The PDF file path.
		/// </summary>
		public string FilePath
		{
			get { return filePath; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("FilePath");
				}
				else if (!File.Exists(value))
				{
					throw new FileNotFoundException("filePath");
				}
				else
				{
					filePath = value;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether PdfMerge should try to preserve bookmarks from the original file.
		/// </summary>
		public bool KeepBookmarks
		{
			get { return keepBookmarks; }
		}

		/// <summary>
		/// The value indicating whether the file is encrypted.
		/// </summary>
		public bool IsEncrypted
		{
			// The file is opened and closed on every read.
			get
			{
				try
				{
					PdfReader pdfReader = new PdfReader(filePath);
					try
					{
						return pdfReader.IsEncrypted();
					}
					finally
					{
						pdfReader.Close();
					}
				}
				catch (System.IO.IOException ae)
				{
					// A reader that cannot open the file for lack of a user password still counts
					// as encrypted. Any other failure reports false rather than throwing.
					if (ae.Message == "Bad user password")
						return true;

					return false;
				}
				catch
				{
					return false;
				}
			}
		}
	}
}

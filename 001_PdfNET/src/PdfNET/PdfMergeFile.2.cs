/*
 * Describes one input file for a merge: its path, which must exist when it is set, and the title
 * its outline entry gets. The title defaults to the file name without extension. IsEncrypted opens
 * the file with iTextSharp to report whether it is password protected.
 */
using System;
using System.IO;

using iTextSharp.text.pdf;

namespace PdfNET
{
    /// <summary>
    /// Represents a PDF file used in the Merge process
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PdfMergeFile
    {
        /// <summary>
        /// Fields are set directly, so the Bookmark setter's trimming does not apply here. A
        /// missing or empty path is rejected after the fields are set, with the path wrapped in
        /// -&gt;&gt; and &lt;&lt;- markers in the message.
        /// </summary>
        private PdfMergeFile(string bookmark, string filePath, bool keepBookmarks)
        {
            this.bookmark = bookmark;
            this.filePath = filePath;
            this.keepBookmarks = keepBookmarks;
			// An empty title becomes the file name without extension, for example doc1 for
			// C:\in\doc1.pdf. Such a file therefore counts as titled in the merge methods unless
			// Bookmark is later cleared.
			if (String.IsNullOrEmpty(this.bookmark))
				this.bookmark = Path.GetFileNameWithoutExtension(filePath);

            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                throw new FileNotFoundException("->>" + filePath + "<<-"); 
        }

        public PdfMergeFile(string bookmark, string filePath) : this(bookmark, filePath, false) { }
        public PdfMergeFile(string filePath) : this("", filePath) { }

        private bool keepBookmarks;
        private string bookmark = "";
        private string filePath = "";

        /// <summary>
        /// Gets or sets the support for Bookmarks
        /// </summary>
        public string Bookmark
        {
            get { return bookmark; }
            // Null or empty becomes an empty string, and any other value is trimmed. An empty
            // title makes the merge methods treat the file as untitled.
            set { bookmark = (String.IsNullOrEmpty(value) ? "" : value.Trim()); }
        }

        /// <summary>
        /// Gets or sets the path for the file
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                // The path is checked for existence only at assignment time; a file removed later
                // fails when the merge opens it.
                if (String.IsNullOrEmpty(value)) 
                    throw new ArgumentNullException("FilePath");
                if (!File.Exists(value))
                    throw new FileNotFoundException("filePath");
                filePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the support for file bookmarks, currently not implemented
        /// </summary>
        public bool KeepBookmarks
        {
            get { return keepBookmarks; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Opens and closes the file on every read of the property.
        /// </summary>
        public bool IsEncrypted
        {
            get 
            {
                try
                {
                    PdfReader reader = new PdfReader(this.filePath);
                    try
                    {
                        return reader.IsEncrypted();
                    }
                    finally
                    {
                        reader.Close();
                    }
                }
                catch(System.IO.IOException ex)
                {
                    // A reader failure with the message Bad user password counts as encrypted. Any
                    // other failure, including a missing file, reports false.
                    if (ex.Message == "Bad user password")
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

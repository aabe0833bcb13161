/*
 * Splits a PDF into several files at the pages listed in PageNumbers, and serves COM callers
 * through an auto-dual class interface. Process checks the input file, the page list and the
 * destination folder. InternalSplit then opens the PDF with iTextSharp, copies each page range
 * into a temporary file via ExtractPages, and copies or converts each temp file to
 * "<name>_<startPage>.pdf" in the destination folder. Results come back through the return value,
 * LastError, and the ResultFilesCount and GetResultFile pair; ResultFiles is filled only after
 * every output file was written. Set FilePath, PageNumbers and any destination or metadata
 * properties before calling Process.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using System.Windows.Forms;
using PdfNET;

namespace PdfNET.Interop
{
    /// <summary>
    /// Interop support
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
#pragma warning restore 1591
    public class PdfSplit
    {
        /// <summary>
        /// Initializes an instance of PdfSplit class
        /// </summary>
        public PdfSplit()
        {
            // Unset properties read as empty strings; the later checks use IsNullOrEmpty, so a
            // null assigned afterwards is treated the same way.
            FilePath = "";
            ResultFiles = new string[0];
            DestinationFolder = "";
            DestinationFileName = "";

            

            #region metadata
            Title = "";
            Subject = "";
            Author = "";
            Keywords = "";
            #endregion

            // v.1.2.1.71
            PageNumbers = "";

        }

        #region metadata
        /// <summary>
        /// Sets the title for the extracted PDF
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Sets the subject for the extracted PDF
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// Sets the author for the extracted PDF
        /// </summary>
        public string Author { get; set; }
        /// <summary>
        /// Sets the keywords for the extracted PDF
        /// </summary>
        public string Keywords { get; set; }
        #endregion

        /// <summary>
        /// Path to file to be splitted
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Page numbers
        /// </summary>
        public string PageNumbers { get; set; }
        /// <summary>
        /// Last error returned by Process
        /// </summary>
        public PdfSplitError LastError { get; set; }
        /// <summary>
        /// Path to directory where resulting files will be put into
        /// </summary>
        public string DestinationFolder { get; set; }
        /// <summary>
        /// Name of resulting files (actual name will be extended with from-to information)
        /// </summary>
        public string DestinationFileName { get; set; }
        /// <summary>
        /// Paths to resulting files
        /// </summary>
        private string[] ResultFiles { get; set; }

        private void ResetLastError(PdfSplitError error)
        {
            LastError = error;
        }
        private void ResetLastError()
        {
            ResetLastError(PdfSplitError.NoError);
        }

        private bool ValidateFile()
        {
            try
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return false;
                }
                if (!File.Exists(FilePath))
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private int[] ParsePageNumbers()
        {
            // An empty list gives an empty array and a bad entry gives null; ValidatePageNumbers
            // rejects both.
            if (string.IsNullOrEmpty(this.PageNumbers))
            {
                return new int[0];
            }

            var result = new List<int>();
            // Commas and semicolons both separate numbers, and empty entries are dropped, e.g. "3,
            // 7;;10" gives 3, 7, 10. A non-numeric or too large entry gives null.
            var split = this.PageNumbers.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in split)
            {
                int pageNr;
                // Trim allows spaces around entries, e.g. " 4 ". Zero and negative values parse
                // here and are rejected later by ValidatePageNumbers.
                if (!int.TryParse(s.Trim(), out pageNr))
                    return null;
                result.Add(pageNr);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Checks only that the list parses, is not empty and holds values of 1 or more. Order and
        /// the upper bound need the page count, so ValidatePageNumbersAscending checks them once
        /// the PDF is open.
        /// </summary>
        private bool ValidatePageNumbers()
        {
            var pageNumbers = ParsePageNumbers();
            if (pageNumbers == null || pageNumbers.Length == 0)
            {
                return false;
            }
            foreach (var i in pageNumbers)
            {
                if (i < 1)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Requires strictly increasing numbers not above the page count, e.g. "3,3" or "5,2" fail.
        /// It assumes the list is not empty, which ValidatePageNumbers has already checked.
        /// </summary>
        private bool ValidatePageNumbersAscending(int max)
        {
            var pageNumbers = ParsePageNumbers();
            // The loop below starts at the second entry, so the first entry is tested against the
            // page count on its own.
            if (pageNumbers[0] > max)
            {
                return false;
            }
            for (int j = 1; j < pageNumbers.Length; j++)
            {
                if (pageNumbers[j] <= pageNumbers[j - 1] || pageNumbers[j] > max)
                {
                    return false;
                }
            }
            return true;
        }

        private string ExtractPages(int startPage, int endPage, PdfReader reader)
        {
            // Each range is written into its own PdfTempStream and then into a fresh temp file;
            // the caller deletes that file after use.
            using (var stream = new PdfTempStream())
            {
                // The new document takes its page size, with rotation, from the first page of the
                // range; PdfCopy then imports the pages as they are.
                var document = new Document(reader.GetPageSizeWithRotation(startPage));
                var copy = new PdfCopy(document, stream);
                document.Open();
                for (int page = startPage; page <= endPage; page++)
                {
                    copy.AddPage(copy.GetImportedPage(reader, page));
                }

                // v.1.01.31
                new Metadata()
                {
                    Title = string.IsNullOrEmpty(this.Title) ? "" : this.Title,
                    Subject = string.IsNullOrEmpty(this.Subject) ? "" : this.Subject,
                    Author = string.IsNullOrEmpty(this.Author) ? "" : this.Author,
                    Keywords = string.IsNullOrEmpty(this.Keywords) ? "" : this.Keywords,
                }.Apply(copy);

                // Keeps the stream open when the document closes, so its content can still be
                // copied into the temp file below.
                copy.CloseStream = false;
                document.Close();

                var tempFile = TempFiles.GetTempFile();
                stream.CopyTo(tempFile);
                return tempFile;
            }
        }

        private bool IsPdfa(Pdfa.PdfAConverter c)
        {
            foreach (var ex in c.Errors)
            {
                // Conversion counts as successful when every reported issue is a warning or was
                // corrected; any other error fails it.
                if (!ex.Warning && !ex.Corrected)
                {
                    return false;
                }
            }
            return true;
        }
        private bool ConvertToPdfa(string file, string destinationFile)
        {
            using (var c = new Pdfa.PdfAConverter())
            {
                c.PdfExportSettings.KeepOriginalMetadata = true;
                // The converter writes straight to the destination path, so the PDF/A branch needs
                // no separate copy.
                c.Convert(file, destinationFile);
                return IsPdfa(c);
            }
        }

        private bool InternalSplit(bool pdfa)
        {
            var fileList = new List<string>();
            var pageList = new List<int>();

            try
            {
                // Any exception while opening the reader, or any later one not caught by the inner
                // handlers, lands in the outer catch as FailedToOpenPdf.
                var reader = new PdfReader(FilePath);
                try
                {
                    try
                    {
                        int numberOfPages = reader.NumberOfPages;
                        // Process checked only the lower bound. Now that the page count is known,
                        // values above it and unsorted or repeated values are rejected.
                        if (!ValidatePageNumbersAscending(numberOfPages))
                        {
                            ResetLastError(PdfSplitError.InvalidPageNumbers);
                            return false;
                        }

                        var pageNumbers = new List<int>(ParsePageNumbers());
                        // Page 1 and the last page are added as boundaries when missing, so the
                        // list spans the whole document. addedLastPage records whether the last
                        // page was added here rather than given by the user, which decides how the
                        // final range ends.
                        if (pageNumbers[0] != 1)
                        {
                            pageNumbers.Insert(0, 1);
                        }
                        bool addedLastPage = false;
                        if (pageNumbers[pageNumbers.Count - 1] != numberOfPages)
                        {
                            pageNumbers.Add(numberOfPages);
                            addedLastPage = true;
                        }

                        // Each pair of boundaries gives one range that stops before the next
                        // boundary, except that the final range keeps the last page when that page
                        // was added here. With 10 pages and "4,7", the list becomes 1,4,7,10 and
                        // the ranges are 1-3, 4-6 and 7-10. With "4,10", it becomes 1,4,10, the
                        // ranges are 1-3 and 4-9, and page 10 is extracted on its own below.
                        for (int i = 0; i < pageNumbers.Count - 1; i++)
                        {
                            var startPage = pageNumbers[i];
                            var endPage = pageNumbers[i + 1];
                            if (endPage != numberOfPages)
                            {
                                endPage -= 1;
                            }
                            else if (!addedLastPage)
                            {
                                endPage -= 1;
                            }
                            var tempFile = ExtractPages(startPage, endPage, reader);
                            fileList.Add(tempFile);
                            pageList.Add(startPage);
                        }

                        // A last page given by the user starts its own one-page file. With a
                        // single-page PDF and "1", the loop runs zero times and this block yields
                        // the only output.
                        if (!addedLastPage)
                        {
                            // posledni stranka
                            var tempFile = ExtractPages(numberOfPages, numberOfPages, reader);
                            fileList.Add(tempFile);
                            pageList.Add(numberOfPages);
                        }
                    }
                    catch
                    {
                        ResetLastError(PdfSplitError.FailedToExtractPages);
                        return false;
                    }
                }
                finally
                {
                    reader.Close();
                }


                // Output goes next to the source file unless DestinationFolder is set, and uses
                // the source file name unless DestinationFileName is set. The extension is
                // dropped, so "out.pdf" becomes "out_4.pdf" for a range starting at page 4.
                var destFolder = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(DestinationFolder))
                {
                    destFolder = DestinationFolder;
                }
                var destFilename = Path.GetFileNameWithoutExtension(FilePath);
                if (!string.IsNullOrEmpty(DestinationFileName))
                {
                    destFilename = Path.GetFileNameWithoutExtension(DestinationFileName);
                }

                var resultFiles = new List<string>();
                for (int i = 0; i < fileList.Count; i++)
                {
                    // Files are named by the first page of their range, e.g. "report_1.pdf" and
                    // "report_4.pdf".
                    var s = string.Format("{0}_{1}.pdf", destFilename, pageList[i]);
                    s = Path.Combine(destFolder, s);

                    if (pdfa)
                    {
                        // A PDF/A failure stops at this file; outputs already written stay in
                        // place and ResultFiles stays empty.
                        if (!ConvertToPdfa(fileList[i], s))
                        {
                            ResetLastError(PdfSplitError.PdfaConversionFailed);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        { 
							// v.1.02.37
							PdfNET.PdfDocument.StampIfNeeded(fileList[i], Features.PdfExport);

                            // Overwrites any existing file with the same name.
                            File.Copy(fileList[i], s, true);
                        }
                        catch
                        {
                            ResetLastError(PdfSplitError.FailedToWriteDestinationFile);
                            return false;
                        }
                    }

                    resultFiles.Add(s);
                }

                // This is reached only once every range was written, so this path never stores a
                // partial list.
                ResultFiles = resultFiles.ToArray();
                ResetLastError(PdfSplitError.NoError);
                return true;
            }
            catch
            {
                ResetLastError(PdfSplitError.FailedToOpenPdf);
                return false;
            }
            finally
            {
                // Runs on success and failure alike. The temp files are not needed once copied or
                // converted, and a file that cannot be deleted is left behind.
                foreach (var f in fileList)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
        }

        /// <summary>
        /// Splits the PDF
        /// </summary>
        public bool Process(bool convertToPdfa)
        {
            // Clears the previous outcome first, so LastError and the result list describe only
            // this call.
            ResetLastError();
            ResultFiles = new string[0];

            if (!ValidateFile())
            {
                ResetLastError(PdfSplitError.InvalidInputFile);
                return false;
            }
            if (!ValidatePageNumbers())
            {
                ResetLastError(PdfSplitError.InvalidPageNumbers);
                return false;
            }
            // An empty DestinationFolder skips this check and means the source file's folder.
            if (!string.IsNullOrEmpty(DestinationFolder))
            {
                if (!Directory.Exists(DestinationFolder))
                {
                    ResetLastError(PdfSplitError.InvalidDestinationFolder);
                    return false;
                }
            }
            return InternalSplit(convertToPdfa);
        }

        /// <summary>
        /// Unlock PdfNET license
        /// </summary>
        public void Unlock(int licID, string licKey)
        {
            // The ID is cast to uint for License.Unlock, because COM callers pass it as a signed
            // int.
            License.Unlock((uint)licID, licKey);
        }

        /// <summary>
        /// Gets the number of processed files
        /// </summary>
        public int ResultFilesCount
        {
            get
            {
                if (ResultFiles == null)
                {
                    return 0;
                }
                else
                {
                    return ResultFiles.Length;
                }
            }
        }
        /// <summary>
        /// Gets the path of the file at the selected index
        /// </summary>
        public string GetResultFile(int i)
        {
            if (ResultFiles == null)
            {
                return "";
            }
            // An out-of-range index gives an empty string instead of an exception, so COM clients
            // can loop from 0 to ResultFilesCount - 1 without error handling.
            if (i < 0 || i >= ResultFiles.Length)
            {
                return "";
            }
            return ResultFiles[i];
        }


    }
}

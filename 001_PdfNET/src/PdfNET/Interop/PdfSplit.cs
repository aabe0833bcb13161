/*
 * Splits one PDF into several PDFs at page numbers the caller lists, and is exposed to COM. A
 * caller sets FilePath, PageNumbers and, optionally, the destination and metadata, then calls
 * Process, which validates the input and hands off to InternalSplit. Each listed page starts a new
 * part. Each part is copied through PdfCopy into a temporary file with the metadata applied, then
 * either converted to PDF/A or stamped and copied to "<name>_<startPage>.pdf". The outcome is read
 * back through LastError, ResultFilesCount and GetResultFile, and temporary files are deleted on
 * every exit path.
 */
using PdfNET.Pdfa;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET.Interop
{
    [ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class PdfSplit
    {
        /// <summary>
        /// Strings start as "" so that reading a property before setting it gives an empty string
        /// rather than null.
        /// </summary>
        public PdfSplit()
        {
            FilePath = "";
            ResultFiles = new string[] { };
            DestinationFolder = "";
            DestinationFileName = "";

            Title = "";
            Subject = "";
            Author = "";
            Keywords = "";

            PageNumbers = "";
            
        }

        //Metadata

        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string Keywords { get; set; }

        public string FilePath { get; set; }
        public string PageNumbers { get; set; }                
        
        /// <summary>
        /// Overwritten on every Process call, and NoError after a full success.
        /// </summary>
        public PdfSplitError LastError { get; set; }

        public string DestinationFolder { get; set; }
        public string DestinationFileName { get; set; }
        /// <summary>
        /// Assigned only after all parts are written, so a failed run leaves it empty.
        /// </summary>
        private string[] ResultFiles { get; set; }
        
        #region Utilities

        private void ResetLastError(PdfSplitError error)
        {
            LastError = error;
        }

        private void ResetLastError()
        {
            ResetLastError(PdfSplitError.NoError);
        }

        /// <summary>
        /// Only checks that the path is set and exists; an unreadable or non-PDF file shows up
        /// later as FailedToOpenPdf.
        /// </summary>
        private bool ValidateFile()
        {
            try
            {
                if (string.IsNullOrEmpty(FilePath))
                    return false;

                if (!File.Exists(FilePath))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Entries are separated by ',' or ';', empty entries are skipped and spaces trimmed; "3;
        /// 5," gives [3, 5]. A non-numeric or too large entry gives null.
        /// </summary>
        private int[] ParsePageNumbers()
        {
            if (string.IsNullOrEmpty(PageNumbers))            
                return new int[] { };
            
            var list = new List<int>();
            // Input such as ",;" splits into no entries and yields an empty array, which
            // ValidatePageNumbers then rejects.
            foreach(var pageNrStr in PageNumbers.Split(new char[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                int pageNr;
                // TryParse also accepts signs, so "-2" parses here and is left for
                // ValidatePageNumbers to reject.
                if (!int.TryParse(pageNrStr.Trim(), out pageNr))
                    return null;
                list.Add(pageNr);
            }
            return list.ToArray();
        }

        private bool ValidatePageNumbers()
        {
            var parsedNumbers = ParsePageNumbers();
            // Null means a bad entry, and an empty array means nothing was listed; both count as
            // invalid.
            if (parsedNumbers == null || parsedNumbers.Length == 0)
                return false;
                       
            foreach(var parsedNumber in parsedNumbers)
            {
                if (parsedNumber < 1)
                    return false;
            }
            return true;            
        }

        /// <summary>
        /// Needs a non-empty list, which ValidatePageNumbers guarantees beforehand. Numbers must
        /// rise strictly and not exceed max, so duplicates are rejected.
        /// </summary>
        private bool ValidatePageNumbersAscending(int max)
        {
            var parsedNumbers = ParsePageNumbers();

            if (parsedNumbers[0] > max)
                return false;

            for(int i=1; i < parsedNumbers.Length; i++)
            {
                if(parsedNumbers[i] <= parsedNumbers[i-1] || parsedNumbers[i] > max)
                {
                    return false;
                }
            }
            return true;            
        }

        /// <summary>
        /// Copies pages startPage..endPage (inclusive, 1-based) of the open reader into a new
        /// temporary PDF and returns that file's path.
        /// </summary>
        private string ExtractPages(int startPage, int endPage, PdfReader reader)
        {
            using (var tmpFile = new PdfTempStream())
            {
                // The whole part takes its page size and rotation from its first page.
                var rect = reader.GetPageSizeWithRotation(startPage);
                Document document = new Document(rect);
                PdfCopy copy = new PdfCopy(document, tmpFile);
                document.Open();
                for (int i = startPage; i <= endPage; i++)
                {
                    copy.AddPage(copy.GetImportedPage(reader, i));
                }

                // Null or empty properties are written as "".
                new Metadata()
                {
                    Title = string.IsNullOrEmpty(Title) ? "" : Title,
                    Subject = string.IsNullOrEmpty(Subject) ? "" : Subject,
                    Author = string.IsNullOrEmpty(Author) ? "" : Author,
                    Keywords = string.IsNullOrEmpty(Keywords) ? "" : Keywords
                }.Apply(copy);

                // Keeps document.Close from closing tmpFile, which must stay open for CopyTo
                // below.
                copy.CloseStream = false;
                document.Close();

                var tmpFileName = TempFiles.GetTempFile();
                tmpFile.CopyTo(tmpFileName);
                return tmpFileName;
            }
        }

        
        /// <summary>
        /// Conversion counts as success when every reported problem is a warning or was corrected;
        /// an empty Errors list counts as success.
        /// </summary>
        private bool IsPdfa(PdfAConverter c)
        {
            foreach (PdfAException e in c.Errors)
            {
                if (!(e.Warning || e.Corrected))
                {
                    return false;
                }
            }
            return true;
        }


        private bool ConvertToPdfa(string file, string destinationFile)
        {
            using (var converter = new PdfAConverter())
            {
                // Asks the converter to keep the input's metadata, so the Title, Subject and other
                // fields that ExtractPages wrote are not replaced.
                converter.PdfExportSettings.KeepOriginalMetadata = true;
                converter.Convert(file, destinationFile);
                return IsPdfa(converter);
            }
        }

        private bool InternalSplit(bool pdfa)
        {
            List<string> tmpFiles = new List<string>();
            List<int> tmpStartPageNr = new List<int>();

            try
            {
                // An exception here, such as an unreadable file, is caught by the outer catch and
                // reported as FailedToOpenPdf.
                var reader = new PdfReader(FilePath);
                try
                {
                    int numberOfPages = reader.NumberOfPages;

                    // Checking against the real page count can only happen once the file is open,
                    // so this check is separate from the one in Process.
                    if (!ValidatePageNumbersAscending(numberOfPages))
                    {
                        ResetLastError(PdfSplitError.InvalidPageNumbers);
                        return false;
                    }

                    var parsedNumbers = new List<int>(ParsePageNumbers());

                    // Page 1 is always a start, so pages before the first listed number form their
                    // own part: "4,7" becomes [1,4,7].
                    if(parsedNumbers[0] != 1)
                    {
                        parsedNumbers.Insert(0, 1);
                    }

                    bool lastNumberIsPdfLength = false;
                    // Appending the page count closes the last range. For 10 pages, [1,4,7]
                    // becomes [1,4,7,10] with the flag set.
                    if (parsedNumbers[parsedNumbers.Count - 1] != numberOfPages)
                    {
                        parsedNumbers.Add(numberOfPages);
                        lastNumberIsPdfLength = true;
                    }
                                       

                    // Each pair gives a range ending one page before the next start. Traced for 10
                    // pages with "4,7": 1-3, 4-6, then 7-10, because the final 10 was appended and
                    // is kept inclusive.
                    for (int i = 0; i < parsedNumbers.Count-1; i++)
                    {
                        var startPageNr = parsedNumbers[i];
                        var endPageNr = parsedNumbers[i+1];
                        if(endPageNr != numberOfPages)
                        {
                            endPageNr--;
                        }
                        else
                        {
                            // When the user listed the last page itself, for example "4,10", the
                            // range before it stops at 9 and page 10 becomes its own part below.
                            if (!lastNumberIsPdfLength)
                                endPageNr--;
                        }

                        var tmpFile =  ExtractPages(startPageNr, endPageNr, reader);
                        tmpFiles.Add(tmpFile);
                        tmpStartPageNr.Add(startPageNr);
                    }
                    
                    if (!lastNumberIsPdfLength)
                    {
                        // Page count 1 with "1" also lands here: the loop runs zero times and this
                        // single-page part is the only one.
                        var tmpFile = ExtractPages(numberOfPages, numberOfPages, reader);
                        tmpFiles.Add(tmpFile);
                        tmpStartPageNr.Add(numberOfPages);
                    }
                }
                catch
                {
                    ResetLastError(PdfSplitError.FailedToExtractPages);
                    return false;
                }
                finally
                {
                    reader.Close();
                }

                // Output goes beside the source file unless DestinationFolder is set.
                var destinationFolder = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(DestinationFolder))
                {
                    destinationFolder = DestinationFolder;
                }
                var fileName = Path.GetFileNameWithoutExtension(FilePath);
                if (!string.IsNullOrEmpty(DestinationFileName))
                {
                    // Any extension is dropped, so "out.pdf" with start page 4 yields "out_4.pdf".
                    fileName = Path.GetFileNameWithoutExtension(DestinationFileName);
                }

                var resultAsList = new List<string>();

                for (int i = 0; i < tmpFiles.Count; i++)
                {
                    var newPdfName = string.Format("{0}_{1}.pdf", fileName, tmpStartPageNr[i]);
                    newPdfName = Path.Combine(destinationFolder, newPdfName);

                    if (pdfa)
                    {
                        if (!ConvertToPdfa(tmpFiles[i], newPdfName))
                        {
                            ResetLastError(PdfSplitError.PdfaConversionFailed);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Runs on the temporary file, so the copy made below carries whatever
                            // it writes.
                            PdfDocument.StampIfNeeded(tmpFiles[i], Features.PdfExport);
                            
                            // Overwrites an existing file of the same name. If a later part fails,
                            // parts already copied stay on disk, but ResultFiles stays empty.
                            File.Copy(tmpFiles[i], newPdfName, true);
                        }
                        catch
                        {
                            ResetLastError(PdfSplitError.FailedToWriteDestinationFile);
                            return false;
                        }
                    }
                    resultAsList.Add(newPdfName);
                }
                
                ResultFiles = resultAsList.ToArray();

                ResetLastError(PdfSplitError.NoError);
                return true;
            }
            catch
            {
                // Any exception not handled above, including ones from PDF/A conversion or from
                // building destination paths, is also reported as FailedToOpenPdf.
                ResetLastError(PdfSplitError.FailedToOpenPdf);
                return false;
            }
            finally
            {
                // Runs on every exit path; a failed delete is ignored so cleanup never replaces
                // the result or throws.
                foreach(var f in tmpFiles)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                        //silence is gold
                    }
                }
            }
        }
        #endregion

        public bool Process(bool convertToPdfa)
        {
            // Clearing the results first means a failed run cannot expose files from an earlier
            // run.
            ResetLastError();
            ResultFiles = new string[] { };

            // Checks run in this order, so with several faults LastError names the first one
            // found.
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

            // An empty DestinationFolder is allowed and means the source file's folder.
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

        public void Unlock(int licID, string licKey)
        {
            // The signed ID is cast to uint, so in the default unchecked context a negative value
            // wraps around; for example, -1 becomes 4294967295.
            License.Unlock((uint)licID, licKey);
        }

       

        public int ResultFilesCount
        {
            get
            {
                if (ResultFiles == null)
                    return 0;
                return ResultFiles.Length;
            }
        }

        /// <summary>
        /// Returns "" rather than throwing when there are no results or i is outside
        /// 0..ResultFilesCount-1.
        /// </summary>
        public string GetResultFile(int i)
        {
            if (ResultFiles == null)
                return "";
            if (i < 0 || i >= ResultFiles.Length)
                return "";
            return ResultFiles[i];
        }



    }
}

/*
 * Merges an ordered list of PDF files into one output file with iTextSharp, copies every page of
 * each file and builds an outline for the result. The class is itself the list. The three Process
 * methods walk it by index, and two running counters track where each file's pages land. Process
 * titles each file at its first page or, when given a BookmarkTreeBuilder, lays out a tree through
 * BuildBookmarks. ProcessEx and ProcessEx2 gather SimpleBookmark dictionaries and assign them in
 * one step. Each run raises Processing events and reopens the finished file for a per-page
 * stamping pass; on failure it deletes the destination and throws PdfMergeException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.util;

using iTextSharp.text;
using iTextSharp.text.pdf;
using Rectangle = iTextSharp.text.Rectangle;

namespace PdfNET
{
    /// <summary>
    /// Represents a PDF merge processing class 
    /// </summary>
    /// <example>The following code shows how to merge two PDF files using this library.
    /// 
    /// PdfMerge m = new PdfMerge();
    /// m.Add(new PdfMergeFile("doc1.pdf"));
    /// m.Add(new PdfMergeFile("doc2.pdf"));
    /// m.Process(@"c:\out\test-merge.pdf");
    /// 
    /// The execution of the Merge method can be monitored using the Processing event.
    /// </example>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class PdfMerge : Collection<PdfMergeFile>
    {
        /// <summary>
        /// Export settings applied to each new writer. The field starts non-null and the property
        /// setter rejects null, so Apply always has an instance to call.
        /// </summary>
        private PdfExportSettings pex = new PdfExportSettings();

        public PdfMerge() { }

        #region Protected Methods
        protected override void ClearItems()
        {
            base.ClearItems();
        }
        /// <summary>
        /// Rejecting null here and in SetItem lets the Process methods read this[n].FilePath and
        /// this[n].Bookmark without a null check.
        /// </summary>
        protected override void InsertItem(int index, PdfMergeFile item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            base.InsertItem(index, item);
        }
        /// <summary>
        /// An index outside 0 to Count-1 fails with ArgumentOutOfRangeException before the base
        /// collection is touched.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (index < 0 || index >= this.Count)
                throw new ArgumentOutOfRangeException("index");
            base.RemoveItem(index);
        }
        protected override void SetItem(int index, PdfMergeFile item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            base.SetItem(index, item);
        }
        #endregion Protected Methods
        #region Public Properties
        public PdfExportSettings PdfExportSettings 
        {
            get { return this.pex; }
            set
            {
                if(value == null)
                    throw new ArgumentNullException("PdfExportSettings");
                this.pex = value;
            }
        }
        #endregion Public
        #region Private Methods
        /// <summary>
        /// Walks the tree from the builder and adds one outline per node, with each node linked to
        /// the first page of its file. A key is the builder root joined by the builder's separator
        /// to the node path minus its leading separator. The key must match a path recorded in
        /// fileToPage, or the indexer throws KeyNotFoundException.
        /// </summary>
        private void BuildBookmarks(
            PdfWriter writer, 
            PdfOutline parentOutl, 
            string root, 
            IList<BookmarkTreeNode> bookmarks, 
            Dictionary<string, int> fileToPage, 
            Dictionary<string, IList<INullValueDictionary<string, object>>> fileToBookmark,
            BookmarkTreeBuilder bld
            )
        {
            // Each node becomes one outline item under parentOutl, and the recursive call at the
            // end adds its children under that item. The outline therefore mirrors the tree, depth
            // first.
            foreach (BookmarkTreeNode node in bookmarks)
            {
                // Example: root C:\docs with a backslash separator and node path \a\b.pdf gives
                // the key C:\docs\a\b.pdf, which must equal a FilePath recorded by Process.
                string key = root + bld.Separator + node.Path.TrimStart(bld.Separator);
                int targetPage = fileToPage[key];

                // Every tree item opens its target page with the FIT destination, which shows the
                // whole page.
                PdfDestination dest = new PdfDestination(PdfDestination.FIT);
                PdfAction action = PdfAction.GotoLocalPage(targetPage, dest, writer);

                string title = String.IsNullOrEmpty(node.Text) ? Path.GetFileNameWithoutExtension(node.Path) : node.Text;

                //for files, use the original file name without extension
                if (bld != null && bld.PdfToOrig != null && bld.PdfToOrig.ContainsKey(key) && !node.IsFolder)
                {
                    title = Path.GetFileNameWithoutExtension(bld.PdfToOrig[key]);
                    // A name that is only an extension, such as .docx, yields an empty title, so
                    // the title becomes _.docx instead.
                    if (String.IsNullOrEmpty(title))
                        title = "_" + Path.GetExtension(bld.PdfToOrig[key]); 
                }
                    
                PdfOutline newItem = new PdfOutline(parentOutl, action, title);
               
                // A recorded value is null when SimpleBookmark found no bookmarks in that file,
                // and the check below handles that case.
                IList<INullValueDictionary<string, object>> fileBookmarks = fileToBookmark[key];

                // A file's own bookmarks are attached only to a node without children, so they
                // never mix with the tree's sub-items.
                if (fileBookmarks != null && node.Nodes.Count == 0)
                {
                    BuildSimpleOutlines(writer, newItem, fileBookmarks);
                }

                // For a leaf, node.Nodes is empty and this call returns at once.
                BuildBookmarks(writer, newItem, root, node.Nodes, fileToPage, fileToBookmark, bld);
            }
        }

        /// <summary>
        /// Rebuilds outlines from the dictionary list that SimpleBookmark produces. The entries are
        /// expected to have their pages already shifted into the merged document.
        /// </summary>
        internal void BuildSimpleOutlines(PdfWriter writer, PdfOutline parentOutline, IList<INullValueDictionary<string, object>> simpleOutlines)
        {
            // Each top-level entry is handled on its own; an entry that BuildSimpleOutline skips
            // simply leaves no item.
            foreach (INullValueDictionary<string, object> hash in simpleOutlines)
            {
                BuildSimpleOutline(writer, parentOutline, hash);
            }
        }
        private void BuildSimpleOutline(PdfWriter writer, PdfOutline parentOutline, INullValueDictionary<string, object> hash)
        {
            // Only GoTo entries become outline items. An entry with any other action is dropped
            // together with all of its children.
            if ("GoTo".Equals(hash["Action"]))
            {
                // Page holds the page number followed by the destination type, as in 12 FitH 700.
                // A value that is not a string yields null and is skipped.
                string pageString = hash["Page"] as string;

                if (!String.IsNullOrEmpty(pageString))
                {
                    pageString = pageString.Trim();

                    int pageSpaceIndex = pageString.IndexOf(' ');

                    // A page string with no space, such as a bare 12, is skipped along with its
                    // title and kids.
                    if (pageSpaceIndex > 0)
                    {
                        // For 12 FitH 700 the space is at index 2, so the target is page 12. A
                        // non-numeric first token makes int.Parse throw FormatException, and that
                        // exception ends the whole merge.
                        int targetPage = int.Parse(pageString.Substring(0, pageSpaceIndex).Trim());

                        // The destination type in the string is not carried over; every rebuilt
                        // item uses FIT.
                        PdfDestination dest = new PdfDestination(PdfDestination.FIT);
                        string title = hash["Title"] as string;

                        // An entry with an empty title is dropped, and so are its Kids, because
                        // the recursion runs only inside this branch.
                        if (!String.IsNullOrEmpty(title))
                        {
                            PdfAction action = PdfAction.GotoLocalPage(targetPage, dest, writer);
                            PdfOutline newItem = new PdfOutline(parentOutline, action, title);

                            // Kids holds nested entries of the same shape, so the recursion
                            // rebuilds any depth.
                            IList<INullValueDictionary<string, object>> kids = hash["Kids"] as IList<INullValueDictionary<string, object>>;
                            if (kids != null)
                            {
                                BuildSimpleOutlines(writer, newItem, kids);
                            }
                        }
                    }
                }
            }
        }
        #endregion Private Methods
        #region Public Methods
        /// <summary>
        /// Merge the PDF Files by the order the files are added to the collection
        /// Hirarchical bookmarks (from a BookmarkTree) can be preserved
        /// </summary>
        /// <param name="destPdfFile">The destination pdf file path</param>
        /// <param name="builder">Optional BookmarkTreeBuilder, which specifies the hierarchical bookmark structure, otherwise the files are flat.</param>
        public void Process(string destPdfFile)
        {
            // Passes a null builder, which selects the flat outline with one item per titled file.
            this.Process(destPdfFile, null);
        }
        public void Process(string destPdfFile, BookmarkTreeBuilder builder)
        {
            // Validation runs before the Start event, so an empty list or a missing path raises no
            // Processing events and is not wrapped in PdfMergeException.
            if (Count == 0)
                throw new InvalidOperationException("At least one file should be added to the merge process");
            if (String.IsNullOrEmpty(destPdfFile))
                throw new ArgumentNullException("destPdfFile"); 

            // Both maps are keyed by each file's FilePath and are filled only when a builder is
            // given. BuildBookmarks reads them after all pages have been copied.
            Dictionary<string, int> fileToPage = new Dictionary<string, int>();
            Dictionary<string, IList<INullValueDictionary<string, object>>> fileToBookmark = new Dictionary<string, IList<INullValueDictionary<string, object>>>();

            // Start is raised outside the try and End in the outer finally, so End follows Start
            // on success and on failure.
            OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.Start, null));
            try
            {
                // These objects are created for the first file and shared across the loop. The
                // inner catch uses them to close whatever was opened.
                Document document = null;
                FileStream fs = null;
                PdfCopy writer = null;
                PdfDemo dm = null;

                try
                {
                    // acumulativePageNumber is the 1-based merged page where the current file
                    // starts. acumulativePageOffset is the count of pages already copied, always
                    // one less. Example: with files of 3 and 5 pages, the second file starts at
                    // page 4 and its bookmarks are shifted by 3.
                    int acumulativePageNumber = 1;
                    int acumulativePageOffset = 0;
                    for (int n = 0; n < this.Count; n++)
                    {
                        // FilePath is also the key under which the builder branch records the
                        // file.
                        string file = this[n].FilePath;
                        string bookmark = this[n].Bookmark;

                        OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.ProcessFile, this[n]));

                        PdfReader reader = new PdfReader(file);

                        // Captured before the reader is closed, because the counters are advanced
                        // after the finally block.
                        int numberOfPages = reader.NumberOfPages;

                        try
                        {
                            // Turns the file's named destinations into explicit ones before its
                            // pages are copied.
                            reader.ConsolidateNamedDestinations();

                            // The output is opened lazily on the first file, so the Document takes
                            // that file's first-page size with rotation.
                            if (document == null)
                            {
                                document = new Document(reader.GetPageSizeWithRotation(1));
                                fs = new FileStream(destPdfFile, FileMode.Create);
                                writer = new PdfCopy(document, fs);

                                // Export settings are applied once, to the single writer that
                                // receives every file.
                                pex.Apply(writer);

                                document.Open();

                                // The returned object is kept for the stamping pass after the
                                // merged file is closed. When it is null, that pass is skipped.
                                dm = PdfDemo.CreateDemo(Features.MergeFiles, writer.DirectContent, new SizeF(600, 600));
                            }
                            // Pages are appended in file order using 1-based indexes, so merged
                            // page numbers match the counters above.
                            for (int page = 1; page <= reader.NumberOfPages; page++)
                            {
                                PdfImportedPage importedPage = writer.GetImportedPage(reader, page);

                                writer.AddPage(importedPage);
                            }

                            // Form fields are copied only from files that have an AcroForm.
                            if (reader.AcroForm != null)
                            {
                                writer.CopyAcroForm(reader);
                            }
                        }
                        finally
                        {
                            // The reader is closed even when copying fails, before the exception
                            // reaches the inner catch.
                            reader.Close();
                        }

                        //build bookmarks
                        if (!String.IsNullOrEmpty(bookmark) || builder != null)
                        {
                            if (builder == null)
                            {
                                PdfDestination dest = new PdfDestination(PdfDestination.FIT);
                                // The file's item points at its first merged page, for example
                                // page 4 for a second file that follows a 3-page first file.
                                PdfAction action = PdfAction.GotoLocalPage(acumulativePageNumber, dest, writer);
                                PdfOutline item = new PdfOutline(writer.RootOutline, action, bookmark);

                                // The file's own bookmarks still number pages from 1 within that
                                // file. They are therefore shifted by the pages copied before it
                                // and nested under the file's item.
                                IList<INullValueDictionary<string, object>> bookmarks = SimpleBookmark.GetBookmark(reader);
                                if (bookmarks != null)
                                {
                                    // No shift is needed for the first file, whose offset is 0.
                                    if (acumulativePageOffset != 0)
                                    {
                                        SimpleBookmark.ShiftPageNumbers(bookmarks, acumulativePageOffset, null);
                                    }
                                    this.BuildSimpleOutlines(writer, item, bookmarks);
                                }
                            }
                            else
                            {
                                // Every file is recorded, titled or not, since the tree has a node
                                // for each path.
                                fileToPage[file] = acumulativePageNumber;

                                // Shifted for the same reason as in the flat branch. A null list
                                // is stored as it is and later skipped by BuildBookmarks.
                                IList<INullValueDictionary<string, object>> bookmarks = SimpleBookmark.GetBookmark(reader);
                                if (bookmarks != null && acumulativePageOffset != 0)
                                    SimpleBookmark.ShiftPageNumbers(bookmarks, acumulativePageOffset, null);
                                fileToBookmark[file] = bookmarks;
                            }
                        }

                        // Both counters advance by the file's page count whether or not a bookmark
                        // was made.
                        acumulativePageNumber += numberOfPages;
                        acumulativePageOffset += numberOfPages;
                    }

                    if (builder != null)
                    {
                        // The tree is laid out only after every file has been copied, because
                        // BuildBookmarks needs all start pages and bookmark lists.
                        var bookmarks = new List<BookmarkTreeNode>(builder.Build());
                        this.BuildBookmarks(writer, writer.RootOutline, builder.Root, bookmarks, fileToPage, fileToBookmark, builder);
                    }

                    // Closing the document completes the merged file, including the outline added
                    // above. This must happen before the stamping pass rereads the file.
                    if (document != null)
                        document.Close();
                    // The served iTextSharp leaves the output stream open when the document closes.
                    if (fs != null)
                        fs.Close();
                    if (dm != null)
                    {
                        // The stamped copy goes into a PdfTempStream rather than into the
                        // destination file, which this reader is still reading.
                        PdfReader rd = new PdfReader(destPdfFile);

                        try
                        {
                            using (PdfTempStream stream = new PdfTempStream())
                            {
                                PdfStamper stamper = new PdfStamper(rd, stream);

                                for (int page = 1; page <= rd.NumberOfPages; page++)
                                {
                                    Rectangle rec = rd.GetPageSizeWithRotation(page);
                                    var size = new SizeF(rec.Width, rec.Height);

                                    dm.EnableSubset();
                                    // Each page gets its own call with that page's size after
                                    // rotation, so pages of different sizes are each handled at
                                    // their own dimensions.
                                    dm.Apply(stamper.GetOverContent(page), size);
                               }

                                // CloseStream set to false keeps the temp stream open after
                                // stamper.Close, so its content can still be copied out.
                                stamper.Writer.CloseStream = false;
                                stamper.Close();
                                // The reader is closed before the destination is recreated.
                                // Setting it to null stops the finally block from closing it
                                // again.
                                rd.Close();
                                rd = null;

                                // FileMode.Create truncates the merged file, whose content is then
                                // replaced by the stamped output.
                                using (System.IO.FileStream fout = new FileStream(destPdfFile, FileMode.Create))
                                {
                                    stream.CopyTo(fout);
                                }
                            }
                        }
                        catch(Exception ex)
                        {
                            // This wrapped error still passes through the inner catch and is
                            // wrapped again by the outer one.
                            throw new PdfMergeException("Failed to merge", ex);
                        }
                        finally
                        {
                            if(rd != null)  
                                rd.Close();
                        }
                        
                    }
                }
                catch (Exception ex)
                {
                    // Each close sits in its own try, so a failing close does not stop the others.
                    // The original exception is rethrown afterwards.
                    try
                    {
                        if (document != null)
                            document.Close();
                    }
                    catch { }
                    document = null;

                    try
                    {
                        if (writer != null)
                            writer.Close();
                    }
                    catch { }
                    writer = null;

                    try
                    {
                        if (fs != null)
                            fs.Close();
                    }
                    catch { }
                    fs = null;

                    throw ex;
                }
            }
            catch (Exception ex)
            {                
                try
                {
                    // A failed run leaves no output file: the destination is deleted if it exists,
                    // and a failed delete is only logged.
                    if (!String.IsNullOrEmpty(destPdfFile) && File.Exists(destPdfFile))
                        File.Delete(destPdfFile);
                }
                catch (Exception err)
                {
                    DebugLog.Append("Failed to delete the temp file #07 " + destPdfFile, err);
                }

                // Every failure after validation surfaces as PdfMergeException, with the original
                // error as its inner exception.
                throw new PdfMergeException("The PDF merge process failed.", ex);
            }
            finally
            {
                OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.End, null));
            }
        }
        /// <summary>
        /// A variant that collects bookmarks as SimpleBookmark dictionaries and assigns them all at
        /// once through writer.Outlines. A titled file adds a single GoTo entry for its first page,
        /// and the file's own bookmarks are not added to it.
        /// </summary>
        public void ProcessEx(string destPdfFile)
        {
            // Checks, events, page copying, stamping and cleanup follow Process; only the outline
            // step differs.
            if (Count == 0)
                throw new InvalidOperationException("At least one file should be added to the merge process");
            if (String.IsNullOrEmpty(destPdfFile))
                throw new ArgumentNullException("destPdfFile");

            OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.Start, null));
            try
            {
                Document document = null;
                FileStream fs = null;
                PdfCopy writer = null;
                PdfDemo dm = null;

                // Collects the top-level SimpleBookmark entries. After the loop they replace the
                // writer's outline in one assignment.
                List<INullValueDictionary<string, object>> bookmarkMain = new List<INullValueDictionary<string, object>>();
                try
                {
                    int acumulativePageNumber = 1;
                    int acumulativePageOffset = 0;
                    for (int n = 0; n < this.Count; n++)
                    {
                        string file = this[n].FilePath;
                        string bookmark = this[n].Bookmark;

                        OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.ProcessFile, this[n]));

                        PdfReader reader = new PdfReader(file);

                        // Read before the reader closes so that the counter update after the
                        // finally block can use it.
                        int numberOfPages = reader.NumberOfPages;

                        try
                        {
                            reader.ConsolidateNamedDestinations();

                            if (document == null)
                            {
                                document = new Document(reader.GetPageSizeWithRotation(1));

                                fs = new FileStream(destPdfFile, FileMode.Create);
                                writer = new PdfCopy(document, fs);

                                pex.Apply(writer);

                                document.Open();

                                dm = PdfDemo.CreateDemo(Features.MergeFiles, writer.DirectContent, new SizeF(600, 600));
                            }
                            for (int page = 1; page <= reader.NumberOfPages; page++)
                            {
                                PdfImportedPage importedPage = writer.GetImportedPage(reader, page);
                                writer.AddPage(importedPage);
                            }

                            if (reader.AcroForm != null)
                            {
                                writer.CopyAcroForm(reader);
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }
                        
                        //build bookmarks
                        if (!String.IsNullOrEmpty(bookmark))
                        {
                            // Example: a titled second file that follows a 3-page first file gives
                            // Page 4 Fit with Open false, so the entry starts collapsed.
                            NullValueDictionary<string, object> bm = new NullValueDictionary<string, object>();
                            bm["Action"] = "GoTo";
                            bm["Page"] = (acumulativePageNumber).ToString() + " Fit";
                            bm["Open"] = "false";
                            bm["Title"] = bookmark;

                            bookmarkMain.Add(bm);
                        }
                        else
                        {
                            //bookmark pointer to page
                            PdfDestination dest = new PdfDestination(PdfDestination.FIT);
                            // For an untitled file, an outline item with the empty title is added
                            // under RootOutline, and the file's shifted bookmarks are rebuilt
                            // beneath it.
                            PdfAction action = PdfAction.GotoLocalPage(acumulativePageNumber, dest, writer);
                            PdfOutline item = new PdfOutline(writer.RootOutline, action, bookmark);

                            IList<INullValueDictionary<string, object>> bookmarks = SimpleBookmark.GetBookmark(reader);
                            if (bookmarks != null)
                            {
                                if (acumulativePageOffset != 0)
                                {
                                    SimpleBookmark.ShiftPageNumbers(bookmarks, acumulativePageOffset, null);
                                }

                                this.BuildSimpleOutlines(writer, item, bookmarks);

                                // The same shifted entries also become top-level entries of
                                // bookmarkMain.
                                bookmarkMain.AddRange(bookmarks);
                            }
                        }

                        acumulativePageNumber += numberOfPages;
                        acumulativePageOffset += numberOfPages;
                    }

                    // Assigned once every file's entry has been collected.
                    writer.Outlines = bookmarkMain;

                    if (document != null)
                        document.Close();

                    // The served iTextSharp leaves the output stream open when the document closes.
                    if (fs != null)
                        fs.Close();

                    if (dm != null)
                    {
                        // Same stamping pass as in Process.
                        PdfReader rd = new PdfReader(destPdfFile);

                        try
                        {
                            using (PdfTempStream stream = new PdfTempStream())
                            {
                                PdfStamper stamper = new PdfStamper(rd, stream);

                                for (int page = 1; page <= rd.NumberOfPages; page++)
                                {
                                    Rectangle rec = rd.GetPageSizeWithRotation(page);
                                    var size = new SizeF(rec.Width, rec.Height);

                                    dm.EnableSubset();
                                    dm.Apply(stamper.GetOverContent(page), size);
                                }

                                stamper.Writer.CloseStream = false;
                                stamper.Close();
                                rd.Close();
                                rd = null;

                                using (System.IO.FileStream fout = new FileStream(destPdfFile, FileMode.Create))
                                {
                                    stream.CopyTo(fout);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new PdfMergeException("Failed to merge", ex);
                        }
                        finally
                        {
                            if (rd != null)
                                rd.Close();
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Same cleanup as in Process: each close runs in isolation, then the original
                    // exception is rethrown.
                    try
                    {
                        if (document != null)
                            document.Close();
                    }
                    catch { }
                    document = null;

                    try
                    {
                        if (writer != null)
                            writer.Close();
                    }
                    catch { }
                    writer = null;

                    try
                    {
                        if (fs != null)
                            fs.Close();
                    }
                    catch { }
                    fs = null;

                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Deletes the partial destination before wrapping the error, as Process does.
                try
                {
                    if (!String.IsNullOrEmpty(destPdfFile) && File.Exists(destPdfFile))
                        File.Delete(destPdfFile);
                }
                catch (Exception err)
                {
                    DebugLog.Append("Failed to delete the temp file #07 " + destPdfFile, err);
                }

                throw new PdfMergeException("The PDF merge process failed.", ex);
            }
            finally
            {
                OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.End, null));
            }
        }
        /// <summary>
        /// Works like ProcessEx, except that bookmarks of untitled files that come after a titled
        /// file are nested under the most recent titled entry instead of sitting at the top level.
        /// </summary>
        public void ProcessEx2(string destPdfFile)
        {
            if (Count == 0)
                throw new InvalidOperationException("At least one file should be added to the merge process");
            if (String.IsNullOrEmpty(destPdfFile))
                throw new ArgumentNullException("destPdfFile");

            OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.Start, null));
            try
            {
                Document document = null;
                FileStream fs = null;
                PdfCopy writer = null;
                PdfDemo dm = null;

                // folderBookmark holds the latest titled entry. bookmarkAux collects the bookmarks
                // of untitled files seen after any titled file.
                NullValueDictionary<string, object> folderBookmark = null;
                List<INullValueDictionary<string, object>> bookmarkMain = new List<INullValueDictionary<string, object>>();
                List<INullValueDictionary<string, object>> bookmarkAux = new List<INullValueDictionary<string, object>>();
                try
                {
                    int acumulativePageNumber = 1;
                    int acumulativePageOffset = 0;
                    for (int n = 0; n < this.Count; n++)
                    {
                        string file = this[n].FilePath;
                        string bookmark = this[n].Bookmark;

                        OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.ProcessFile, this[n]));

                        PdfReader reader = new PdfReader(file);

                        int numberOfPages = reader.NumberOfPages;

                        try
                        {
                            reader.ConsolidateNamedDestinations();

                            if (document == null)
                            {
                                document = new Document(reader.GetPageSizeWithRotation(1));

                                fs = new FileStream(destPdfFile, FileMode.Create);
                                writer = new PdfCopy(document, fs);

                                pex.Apply(writer);

                                document.Open();

                                dm = PdfDemo.CreateDemo(Features.MergeFiles, writer.DirectContent, new SizeF(600, 600));
                            }
                            for (int page = 1; page <= reader.NumberOfPages; page++)
                            {
                                PdfImportedPage importedPage = writer.GetImportedPage(reader, page);
                                writer.AddPage(importedPage);
                            }

                            if (reader.AcroForm != null)
                            {
                                writer.CopyAcroForm(reader);
                            }
                        }
                        finally
                        {
                            reader.Close();
                        }

                        //build bookmarks
                        if (!String.IsNullOrEmpty(bookmark))
                        {
                            NullValueDictionary<string, object> bm = new NullValueDictionary<string, object>();
                            bm["Action"] = "GoTo";
                            bm["Page"] = (acumulativePageNumber).ToString() + " Fit";
                            bm["Open"] = "false";
                            bm["Title"] = bookmark;

                            bookmarkMain.Add(bm);
                            // Each titled file replaces folderBookmark, so only the last titled
                            // entry can receive kids.
                            folderBookmark = bm;
                        }
                        else 
                        {
                            //bookmark pointer to page
                            PdfDestination dest = new PdfDestination(PdfDestination.FIT);
                            PdfAction action = PdfAction.GotoLocalPage(acumulativePageNumber, dest, writer);
                            PdfOutline item = new PdfOutline(writer.RootOutline, action, bookmark);

                            IList<INullValueDictionary<string, object>> bookmarks = SimpleBookmark.GetBookmark(reader);
                            if (bookmarks != null)
                            {
                                if (acumulativePageOffset != 0)
                                {
                                    SimpleBookmark.ShiftPageNumbers(bookmarks, acumulativePageOffset, null);
                                }

                                this.BuildSimpleOutlines(writer, item, bookmarks);

                                // Before any titled file, bookmarks stay at the top level; after
                                // one, they go to bookmarkAux.
                                if(folderBookmark == null)
                                    bookmarkMain.AddRange(bookmarks);
                                else
                                    bookmarkAux.AddRange(bookmarks);
                            }
                        }

                        acumulativePageNumber += numberOfPages;
                        acumulativePageOffset += numberOfPages;
                    }

                    // Example: files A titled Intro, B untitled, C titled Appendix and D untitled
                    // give Intro and Appendix at the top level, with the bookmarks of both B and D
                    // as Appendix's kids.
                    if (folderBookmark != null && bookmarkAux.Count > 0)
                    {
                        folderBookmark["Kids"] = bookmarkAux;
                    }

                    // Kids are attached before this assignment, so the writer receives the
                    // finished nesting.
                    writer.Outlines = bookmarkMain;

                    if (document != null)
                        document.Close();

                    // The served iTextSharp leaves the output stream open when the document closes.
                    if (fs != null)
                        fs.Close();

                    if (dm != null)
                    {
                        // Same stamping pass as in Process.
                        PdfReader rd = new PdfReader(destPdfFile);

                        try
                        {
                            using (PdfTempStream stream = new PdfTempStream())
                            {
                                PdfStamper stamper = new PdfStamper(rd, stream);

                                for (int page = 1; page <= rd.NumberOfPages; page++)
                                {
                                    Rectangle rec = rd.GetPageSizeWithRotation(page);
                                    var size = new SizeF(rec.Width, rec.Height);

                                    dm.EnableSubset();
                                    dm.Apply(stamper.GetOverContent(page), size);
                                }

                                stamper.Writer.CloseStream = false;
                                stamper.Close();
                                rd.Close();
                                rd = null;

                                using (System.IO.FileStream fout = new FileStream(destPdfFile, FileMode.Create))
                                {
                                    stream.CopyTo(fout);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new PdfMergeException("Failed to merge", ex);
                        }
                        finally
                        {
                            if (rd != null)
                                rd.Close();
                        }

                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        if (document != null)
                            document.Close();
                    }
                    catch { }
                    document = null;

                    try
                    {
                        if (writer != null)
                            writer.Close();
                    }
                    catch { }
                    writer = null;

                    try
                    {
                        if (fs != null)
                            fs.Close();
                    }
                    catch { }
                    fs = null;

                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Deletes the partial destination and wraps the error, as in Process.
                try
                {
                    if (!String.IsNullOrEmpty(destPdfFile) && File.Exists(destPdfFile))
                        File.Delete(destPdfFile);
                }
                catch (Exception err)
                {
                    DebugLog.Append("Failed to delete the temp file #07 " + destPdfFile, err);
                }

                throw new PdfMergeException("The PDF merge process failed.", ex);
            }
            finally
            {
                OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.End, null));
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Raised with Start, then one ProcessFile for each file just before it is opened, then
        /// End.
        /// </summary>
        public event EventHandler<PdfMergeProcessingEventArgs> Processing;
        protected virtual void OnProcessing(PdfMergeProcessingEventArgs e)
        {
            // Exceptions thrown by handlers are swallowed, so a handler can neither stop nor fail
            // a merge.
            try
            {
                if (Processing != null)
                    Processing(this, e);
            }
            catch { }
        }
        #endregion
    }
}

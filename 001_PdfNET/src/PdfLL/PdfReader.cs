/*
 * Opens a PDF from a path, a byte array or a stream, and reads its structure on demand. Open
 * checks the header, then finds startxref from the file end. ReadXref walks that cross-reference
 * section and every earlier one linked by Prev, filling the shared PdfXref and merging each
 * trailer dictionary into one PdfTrailer. Objects are parsed from their offsets when GetPdfObject
 * first meets them and are cached on the matching PdfIndirectObject. GetPages follows the trailer
 * Root to the catalog and its Pages tree. The parser, xref and trailer all hold this reader and
 * move the one position of its stream.
 */
using System;
using System.IO;
using System.Drawing;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;
using PdfLL.Utils;
using System.Threading;

namespace PdfLL {
    public class PdfReader : IDisposable {
        private PdfVersion version;

        private Parser parser;

        /// <summary>
        /// Set only by the path constructor, whose MemoryStream this reader creates itself. Dispose
        /// closes the stream only when this is true.
        /// </summary>
        private bool isInternalStm = false;

        private Stream stm;

        private PdfTrailer trailer;

        private PdfXref xref;

        private List<PdfPage> pages;

        /// <summary>
        /// Offsets of every xref section already read, so a Prev chain that points back to an
        /// earlier section raises an error instead of recursing forever.
        /// </summary>
        private readonly List<long> xrefOffsets = new List<long>();

        /// <summary>
        /// Collects the PdfPage's found under the specified page tree node.
        /// </summary>
        /// <param name="parent">A page tree node (Pages or Page dictionary).</param>
        /// <param name="result">A list of PdfPage's</param>
        private void ReadPages(PdfDictionary parent, List<PdfPage> result)
        {
            // An empty dictionary contributes no pages and ends this branch.
            if (parent.Count == 0) return;

            if (parent[PdfName.Type].Equals(PdfName.Page)) { //It means that there is a reference to a specific page
                result.Add(new PdfPage(parent, this));
                return;
            }
            if (parent.ContainsKey(PdfName.Kids)) { //It contains indirect (direct) references.
                // Kids may be given directly or by reference, and each kid is resolved the same
                // way. The recursive call then handles an intermediate Pages node and a leaf Page
                // alike, so pages are added in tree order.
                foreach (PdfObject obj in GetPdfObject(parent[PdfName.Kids]) as PdfArray) {
                    PdfDictionary kid = GetPdfObject(obj) as PdfDictionary;

                    ReadPages(kid, result);
                }
                return;
            }
        }

        /// <summary>
        /// The parser, xref and trailer must exist before reading, because header and xref parsing
        /// go through them.
        /// </summary>
        private void Open(Stream stm) {
            if (stm == null) throw new ArgumentNullException("stm");
            this.stm = stm;
            parser = new Parser(this);
            xref = new PdfXref(this);
            trailer = new PdfTrailer(this);
            // Every failure is rewrapped as a PdfReaderException. The last catch takes all
            // exceptions, so a PdfReaderException thrown by the parsing code is wrapped again with
            // the message Unknown.
            try {
                long xrefOff = ReadFileHeader();

                ReadXref(xrefOff);

                // Runs only after all xref sections are in, because resolving an indirect Encrypt
                // entry goes through GetPdfObject and the xref lists.
                trailer.FinalizeRead();
            } catch (EndOfStreamException e) {
                throw new PdfReaderException("End of file", e);
            } catch (PdfVersionException e) {
                throw new PdfReaderException("Invalid version", e);
            } catch (System.IO.IOException e) {
                throw new PdfReaderException("IO error", e);
            } catch (Exception e) {
                throw new PdfReaderException("Unknown", e);
            }
        }

        private void ReadXref(long offset) {
            if (xrefOffsets.Contains(offset)) throw new PdfReaderException("Circular xref chain");
            xrefOffsets.Add(offset);

            stm.Seek(offset, SeekOrigin.Begin);

            // The section must begin with the xref keyword exactly at the given offset.
            string xrefKey = parser.ReadStringToWhiteSpace(true);
            //At this point, the position in file should be after "xref"
            if (!PdfKeywords.xref.Equals(xrefKey)) throw new PdfReaderException("xref was not found");

            #region Reading Xref
            while (true)
            {
                long xrefPos = stm.Position;
                // Reads no more characters than trailer has. Anything else is an entry or
                // subsection line, so the position is restored before the numbers are parsed.
                string trailerKey = parser.ReadStringToWhiteSpace(true, PdfKeywords.trailer.Length);
                if (PdfKeywords.trailer.Equals(trailerKey)) {
                    parser.ReadWhiteSpaces();
                    break;
                }
                stm.Position = xrefPos;

                parser.ReadWhiteSpaces();

                // On an entry line, num is the byte offset and gen the generation, matching the
                // order of the PdfXrefEntry constructor.
                PdfNumber num = parser.ReadNumber();
                parser.ReadWhiteSpaces();

                PdfNumber gen = parser.ReadNumber();
                parser.ReadWhiteSpaces();

                char type = parser.CurrentChar();

                // A subsection header such as 0 3 has two numbers and no f or n, so CurrentChar is
                // already the first digit of the next line. The continue resumes there and reads
                // that line as an entry.
                if (type != 'f' && type != 'n') continue;

                parser.Forward(1);
                parser.ReadWhiteSpaces();
                // Free entries get only an xref record. In-use entries also have their object
                // parsed at once from that offset, and a parse failure does not stop the table
                // from being read.
                xref.Entries.Add(new PdfXrefEntry(num.IntegerValue, gen.IntegerValue, type == 'f'));
                try {
                    if (type != 'f') {
                        PdfIndirectObject dic = parser.ReadIndirectObjectFrom(num.IntegerValue, false);
                        xref.IndirectObjects.Add(dic);
                    }
                } catch {
                }
            }
            #endregion

            #region Trailer Size and Prev
            // Recorded before the merge, so a Prev that arrives only with this section can be
            // removed from the combined trailer afterwards.
            bool hasPrev = trailer.ContainsKey(PdfName.Prev);
            PdfDictionary dicTrailer = parser.ReadDictionary();

            // Copy it to the actual trailer
            trailer.CopyFrom(dicTrailer, true, false);

            if (dicTrailer.ContainsKey(PdfName.Size))
                dicTrailer.AddTo(PdfName.Size, dicTrailer[PdfName.Size]);

            if (!hasPrev && dicTrailer.ContainsKey(PdfName.Prev))
                trailer.Remove(PdfName.Prev);
            #endregion           

            // Sections are chained newest first. Recursion reads each older section at its Prev
            // offset, and xrefOffsets stops a loop.
            if (dicTrailer.ContainsKey(PdfName.Prev)) { //Reading multiple xref table's
                PdfNumber prev = dicTrailer[PdfName.Prev] as PdfNumber;

                ReadXref(prev.IntegerValue);
                return;
            }
        }

        /// <summary>
        /// Compares a window of key.Length ASCII bytes with the keyword and returns the stream
        /// position just past the match, leaving the stream there. A short read, or any stream
        /// error while moving the window, ends in a PdfReaderException.
        /// </summary>
        private long FindKeyword(PdfKeyword key, bool back, SeekOrigin origin) {
            if (back && (origin == SeekOrigin.End || origin == SeekOrigin.Current))
                stm.Seek(-key.Length, SeekOrigin.End);

            byte[] buffer = new byte[key.Length];
            try {
                while (true) {
                    if (stm.Read(buffer, 0, key.Length) < key.Length)
                        throw new PdfReaderException(String.Format("{0} cannot be found", key));

                    if (key.Equals(Encoding.ASCII.GetString(buffer)))
                        return stm.Position;

                    // Going backward, the window restarts one byte before its last start, because
                    // the read already advanced by the key length. With a 5-byte key read at 100,
                    // the read ends at 105 and the next try starts at 99.
                    if (back)
                        stm.Position -= key.Length + 1;
                    else
                        stm.Position++;
                }
            } catch (PdfReaderException) {
                throw;
            } catch (Exception e) {
                throw new PdfReaderException(String.Format("{0} cannot be found", key), e);
            }
        }

        private long ReadFileHeader() {
            if (parser.ReadWhiteSpaces() == -1) throw new EndOfStreamException();

            if (parser.CurrentChar() != '%') throw new PdfReaderException();
            parser.Forward(1);

            // The seven characters after % must look like PDF-1.4. PdfVersion turns the 4 into its
            // Compatibility value.
            string header = parser.ReadStringToWhiteSpace(true, 7);
            if (String.IsNullOrEmpty(header) || header.Length != 7) throw new PdfReaderException();
            if (header.Substring(0, 4) != "PDF-") throw new PdfReaderException();

            version = new PdfVersion(header);

            // Both searches start from the end of the file, since Current is treated like End:
            // first %%EOF, then startxref. The stream is then just past startxref, and the next
            // token is the offset of the newest xref section.
            FindKeyword(PdfKeywords.eof, true, SeekOrigin.End);
            FindKeyword(PdfKeywords.startxref, true, SeekOrigin.Current);

            return long.Parse(parser.ReadStringToWhiteSpace(true));
        }

        internal Stream Stream {
            get { return stm; }
        }

        public PdfReader(string filePath) {
            if (String.IsNullOrEmpty(filePath)) throw new ArgumentNullException("filePath");

            // The whole file is copied into memory in 64 MB chunks, so parsing can seek freely and
            // the file is closed before Open runs.
            MemoryStream ms = new MemoryStream();
            const int READ_BUFFER = 67108864; //64 MB
            byte[] buffer = new byte[READ_BUFFER];
            int read = 0;

            using (FileStream stm = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                while ((read = stm.Read(buffer, 0, READ_BUFFER)) > 0) {
                    ms.Write(buffer, 0, read);
                    Thread.Sleep(0); //In case of large files.. delete this for performance.
                }
            }
            ms.Seek(0, SeekOrigin.Begin);

            Open(ms);
            // Set after Open, so Dispose will close this internally created stream.
            isInternalStm = true;
        }

        public PdfReader(byte[] data) {
            if (data == null || data.Length == 0) throw new ArgumentNullException();

            Open(new MemoryStream(data));
        }

        public PdfReader(Stream stmIn) {
            // A null stream is rejected by Open before its try block, so the ArgumentNullException
            // is not rewrapped. The stream must support seeking, because reading jumps to offsets.
            Open(stmIn);
        }

        public void Dispose() {
            // A stream handed in by the caller stays the caller's to close.
            if (stm != null && isInternalStm)
                stm.Dispose();
            // Clearing the field means any later use of Stream or the parser meets null instead of
            // a closed stream.
            stm = null;
        }

        public void ReadAllObjects()
        {
            // Parses every in-use entry that has a nonzero offset. The parsed value is stored on
            // the matching PdfIndirectObject only where nothing is cached yet, so values
            // GetPdfObject already cached are kept.
            foreach (PdfXrefEntry entry in xref.Entries)
            {
                if (!entry.IsFree && entry.Offset != 0)
                {
                    PdfIndirectObject ptmp = parser.ReadIndirectObjectFrom(entry.Offset, true);
                    // Each object read is kept where GetPdfObject looks for it.
                    int index = xref.IndirectObjects.IndexOf(ptmp);
                    if (index >= 0 && xref.IndirectObjects[index].Direct == null)
                        xref.IndirectObjects[index].Direct = ptmp.Direct;
                }
            }
        }

        public PdfObject GetPdfObject(PdfObject obj)
        {
            // Types are compared exactly, so only PdfIndirectObject and PdfIndirectReference are
            // resolved, and any other object is returned unchanged. obj must not be null, because
            // GetType is called on it.
            if (obj.GetType() == typeof(PdfIndirectObject)) {
                int index = xref.IndirectObjects.IndexOf(obj as PdfIndirectObject);
                // An object the xref does not hold, or that failed to parse, is null.
                if (index < 0) return null;
                PdfIndirectObject tmp = xref.IndirectObjects[index];
                if (tmp.Direct != null) return tmp.Direct;
                // The first access parses the object at its xref offset and caches it in Direct,
                // so later lookups skip the parse.
                PdfIndirectObject read = parser.ReadIndirectObjectFrom(tmp.Offset, true);
                tmp.Direct = read.Direct;
                return read.Direct;
            }
            if (obj.GetType() == typeof(PdfIndirectReference)) {
                PdfIndirectReference tmp = obj as PdfIndirectReference;
                //object to use as a search key for IndirectObjects List
                PdfIndirectObject tmpSearch = new PdfIndirectObject(tmp.Number, tmp.Generation);

                // The lookup finds the stored object by number and generation. Its offset comes
                // from the xref list, not from the reference.
                int index = xref.IndirectObjects.IndexOf(tmpSearch);
                if (index < 0) return null;
                PdfIndirectObject indirect = xref.IndirectObjects[index];
                if (indirect.Direct != null) return indirect.Direct;

                tmpSearch = parser.ReadIndirectObjectFrom(indirect.Offset, true);
                indirect.Direct = tmpSearch.Direct;
                return tmpSearch.Direct;
            }
            
            return obj;
        }

        public PdfPage[] GetPages() {
            // Pages are collected once. Each call returns a fresh array copied from the cached
            // list.
            if (pages != null) return pages.ToArray();
            pages = new List<PdfPage>();

            // Follows the trailer Root to the catalog, then the catalog's Pages entry to the root
            // of the page tree.
            PdfDictionary catalog = GetPdfObject(trailer[PdfName.Root]) as PdfDictionary;
            PdfDictionary pagesParent = GetPdfObject(catalog[PdfName.Pages]) as PdfDictionary;
            ReadPages(pagesParent, pages);

            return pages.ToArray();
        }

        public PdfTrailer Trailer {
            get { return trailer; }
        }

        public PdfDictionary GetCatalog() {
            PdfDictionary catalog = GetPdfObject(trailer[PdfName.Root]) as PdfDictionary;
            return catalog;
        }
    }
}

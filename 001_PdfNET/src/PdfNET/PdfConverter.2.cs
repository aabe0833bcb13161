/*
 * Turns raster images into PDF pages with iTextSharp and reworks existing PDFs toward PDF/A. It
 * sizes page boxes from image pixels and DPI, rewrites annotations, actions, outlines and fonts,
 * copies pages and embedded files into a fresh PdfCopy, and adds stamp text or metadata through a
 * PdfStamper. In both image conversions, each frame goes through AddImageToWriter, which sizes the
 * page and draws the image at the origin. The first frame also creates the Document and writer,
 * applies PdfExportSettings around Open and sets up a PdfDemo overlay. A static conformance value,
 * set through SetConformance, is shared by every instance and picks the PDF/A version in
 * FixIncorrectPages, MakePDFA and the stamping path. ConvertToPDFA strips content with a stamper,
 * then hands its output to MakePDFA, which rebuilds the file through a temp copy and overwrites
 * it.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;

namespace PdfNET {
    /// <summary>
    /// ComVisible(false) keeps this class out of the COM type library even if the assembly itself
    /// is exposed to COM.
    /// </summary>
    [ComVisible(false)]
    public class PdfConverter {

        /// <summary>
        /// Owned by this converter instance and reused by every conversion it runs. Its Version
        /// decides whether the PDF/A branches (ImageToPdfA feature, font subset off, XMP metadata)
        /// are taken.
        /// </summary>
        PdfExportSettings pdfExportSettings = new PdfExportSettings();

        /// <summary>
        /// The ReadOnly attribute only affects designers such as property grids. The getter hands
        /// out the same instance each time, so callers change settings by mutating the returned
        /// object, not by replacing it.
        /// </summary>
        [ReadOnly(true)]
        public PdfExportSettings PdfExportSettings {
            get {
                return pdfExportSettings;
            }
        }

        /// <summary>
        /// Converts pixels to points as pixels / dpi * 72. For example, 1200 px at 300 dpi gives
        /// 1200 / 300 * 72 = 288 pt, or 4 inches. A resolution of 1 or less is treated as 72, so
        /// each pixel becomes one point. Any exception is turned into false, and callers turn false
        /// into an exception that names the page.
        /// </summary>
        bool AddImageToWriter(iTextSharp.text.Image img, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document doc, float resX, float resY, bool newPage) {
            try {
                if (resX <= 1)
                {
                    resX = 72;
                }
                if (resY <= 1)
                {
                    resY = 72;
                }

                float width = img.Width / resX * 72;
                float height = img.Height / resY * 72;

                // The size is set before NewPage so that the page opened next gets these
                // dimensions. For the first page, newPage is false and the Document was already
                // created with the same size.
                doc.SetPageSize(new iTextSharp.text.Rectangle(width, height));
                if (newPage) {
                    doc.NewPage();
                }

                // Placed at the origin and scaled to exactly the page size, the image covers the
                // whole page with no margin.
                img.SetAbsolutePosition(0, 0);
                img.ScaleAbsolute(width, height);
                writer.DirectContent.AddImage(img);

                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Wraps a System.Drawing image for iTextSharp, passing its RawFormat so the image keeps
        /// its source format. Any failure in the wrap or the add is reported as false.
        /// </summary>
        bool AddImageToWriter(System.Drawing.Image image, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document doc, float resX, float resY, bool newPage) {
            try {
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(image, image.RawFormat);
                return AddImageToWriter(img, writer, doc, resX, resY, newPage);
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Loads the file through System.Drawing and disposes the image once the add returns. A
        /// missing or unreadable file yields false, not an exception.
        /// </summary>
        bool AddImageToWriter(string fileName, iTextSharp.text.pdf.PdfWriter writer, iTextSharp.text.Document doc, float resX, float resY, bool newPage) {
            try {
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName)) {
                    return AddImageToWriter(image, writer, doc, resX, resY, newPage);
                }
            }
            catch {

                return false;
            }
        }

        /// <summary>
        /// Static, so one value is shared by all instances and static methods. Callers that pass
        /// numbers 5 to 8 get the later PDF/A versions mapped in FixIncorrectPages and MakePDFA;
        /// any unmapped value falls back to PdfA1B there.
        /// </summary>
        static int conformance = iTextSharp.text.pdf.PdfWriter.PDFA1B;

        /// <summary>
        /// The field is static, so this call changes the conformance for every converter in the
        /// process, not just this instance.
        /// </summary>
        public void SetConformance(int conf)
        {
          conformance = conf;
        }


        /// <summary>
        /// Writes every page-frame of the input image to stmOut as one PDF page. The Document is
        /// created lazily from the first frame's size. The argument checks sit inside the outer
        /// try, so even they surface as PdfConverterException with the argument exception as the
        /// inner exception.
        /// </summary>
        public void ImageToPdf(System.IO.Stream stmImage, System.IO.Stream stmOut) {
          try {
            if (stmImage == null || !stmImage.CanRead) {
                throw new System.ArgumentNullException("The input stream is invalid.");
            }

            if (stmOut == null || !stmOut.CanWrite) {
                throw new System.ArgumentException("The output stream is invalid.");
            }

            iTextSharp.text.Document doc = null;
            iTextSharp.text.pdf.PdfWriter writer = null;
            PdfDemo demo = null;
            try {
                
                using (System.Drawing.Image image = System.Drawing.Image.FromStream(stmImage)) {
                    // A multipage TIFF reports one frame per page, while most single images report
                    // 1. SelectActiveFrame is only called when there is more than one frame.
                    int pages = image.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);

                    for (int idx = 0; idx < pages; ++idx) {
                        if (pages > 1) {
                            image.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, idx);
                        }

                        // The same fallback to 72 as in AddImageToWriter, repeated here because
                        // the page size for the Document is computed before that method runs.
                        float resX = (image.HorizontalResolution <= 1)? 72 : image.HorizontalResolution;
                        float resY = (image.VerticalResolution <= 1)? 72 : image.VerticalResolution;

                        bool newPage = false;
                        if (doc == null) {
                            float width = image.Width / resX*72;
                            float height = image.Height / resY*72;
                            // Only the first frame sizes the Document at construction. Later
                            // frames resize their own page through SetPageSize in
                            // AddImageToWriter, so mixed-size TIFF pages each keep their own size.
                            doc = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(0, 0, width, height));
                            writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, stmOut);
                            // Settings are applied in two steps around Open: Apply on the writer
                            // before the document opens, and ApplyPdfa after. Every writer set up
                            // in this class follows this order.
                            pdfExportSettings.Apply(writer);
                            doc.Open();
                            pdfExportSettings.ApplyPdfa(writer);
                            // The ImageToPdfA flag is added for PdfA1B and any version ordered
                            // after it in the PdfVersion enum.
                            Features features = Features.ImageToPdf;
                            if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                features |= Features.ImageToPdfA;
                            // The overlay is built once, on the writer's direct content, with the
                            // first page's size in points.
                            demo = PdfDemo.CreateDemo(features, writer.DirectContent, new System.Drawing.SizeF(width, height));
                        }
                        else {
                            newPage = true;
                        }

                        if (!AddImageToWriter(image, writer, doc, resX, resY, newPage)) {
                            throw new System.Exception("Failed to convert page " + (idx + 1));
                        }
                        // For PDF/A output, subsetting is turned off on the overlay; otherwise it
                        // is turned on. This is set again on every page.
                        if (demo != null) {
                            if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                demo.DisableSubset();
                            else
                                demo.EnableSubset();
                        }
                        demo.Apply();
                    }

                }
            }
            finally {
                // Runs on success and on failure. XMP metadata is created only for PDF/A versions,
                // and always before Close, which finishes writing the PDF to stmOut.
                if (doc != null) {
                    if (pdfExportSettings.Version >= PdfVersion.PdfA1B)
                        writer.CreateXmpMetadata();
                    doc.Close();
                }
            }
          }
          catch (System.Exception ex) {
            // Every failure, including invalid arguments and unreadable images, reaches the caller
            // as PdfConverterException with the original as InnerException.
            throw new PdfConverterException("Conversion failed.", ex);
          }
        }

        // -- pdf/tiff

        public void ImagesToPdf(string[] imageFilePaths, string pdfFilePath) {
          // Delegates with a null stamp.
          ImagesToPdf(imageFilePaths, pdfFilePath, null);
        }

        /// <summary>
        /// Appends every page of every listed image into one PDF at pdfFilePath. TIFF files
        /// contribute one page per TIFF page, and other formats one page each. The first page of
        /// the first file creates the output file and fixes the initial Document size.
        /// </summary>
        public void ImagesToPdf(string[] imageFilePaths, string pdfFilePath, Stamp stamp) {
          // Set once this call creates the output, the only file that a failure deletes.
          bool created = false;
          try {
            // These checks run inside the outer try, so they reach the caller wrapped in
            // PdfConverterException. Because created is still false at this point, no file is
            // deleted.
            if (imageFilePaths == null || imageFilePaths.Length == 0) {
                throw new System.ArgumentException("No input image documents");
            }

            if (string.IsNullOrEmpty(pdfFilePath)) {
                throw new System.ArgumentNullException(pdfFilePath);
            }

            iTextSharp.text.Document doc = null;
            iTextSharp.text.pdf.PdfWriter writer = null;
            PdfDemo demo = null;

            try {
                foreach (string imageFilePath in imageFilePaths) {
                    // Normalises the extension so that case and the leading dot do not matter. For
                    // example, "Scan.TIF" gives "tif", which selects the TiffImage reader below.
                    string ext = System.IO.Path.GetExtension(imageFilePath).ToLower().TrimStart('.');
                    bool isTiff = ext == "tif" || ext == "tiff";

                    // use ITextSharp "native" function for performance
                    bool done = false;
                    // Reset for each file. It is only assigned when the Document is created, so
                    // the overlay code below runs only for pages of the first file.
                    demo = null;
                    try {
                      System.Drawing.Image im = System.Drawing.Image.FromFile(imageFilePath);
                      done = true;
                      try {
                        throw new System.Exception();
                      }
                      finally {
                        if (im != null) {
                          im.Dispose();
                        }
                      }
                    }
                    catch {
                      done = false;
                    }
                    if (!done) {
                      try {
                          iTextSharp.text.pdf.RandomAccessFileOrArray raf = null;
                          int pages = 1;

                          try {
                              if (isTiff) {
                                  raf = new iTextSharp.text.pdf.RandomAccessFileOrArray(imageFilePath);
                                  // For TIFF input, the page count is read first and the file is
                                  // closed again. Each page is then read through a fresh
                                  // RandomAccessFileOrArray. Other formats keep pages = 1.
                                  pages = iTextSharp.text.pdf.codec.TiffImage.GetNumberOfPages(raf);
                                  raf.Close();
                              }

                              for (int idx = 0; idx < pages; ++idx) {
                                  iTextSharp.text.Image image = null;
                                  if (isTiff) {
                                      raf = new iTextSharp.text.pdf.RandomAccessFileOrArray(imageFilePath);
                                      // GetTiffImage numbers pages from 1, hence idx + 1.
                                      image = iTextSharp.text.pdf.codec.TiffImage.GetTiffImage(raf, idx + 1);
                                      raf.Close();
                                  }
                                  else {
                                      image = iTextSharp.text.Image.GetInstance(imageFilePath);
                                  }

                                  // DpiX and DpiY are integers here. A value of 1 or less falls
                                  // back to 72. For example, a 2550 x 3300 px page at 300 dpi
                                  // gives 2550 / 300 * 72 = 612 by 792 pt.
                                  int resX = (image.DpiX <= 1)? 72 : image.DpiX;
                                  int resY = (image.DpiY <= 1)? 72 : image.DpiY;

                                  bool newPage = false;

                                  if (doc == null) {
                                      float width = image.Width / resX*72;
                                      float height = image.Height / resY*72;
                                      doc = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(0, 0, width, height));
                                      // FileMode.Create truncates any existing file at
                                      // pdfFilePath. The flag is set right after, so a later
                                      // failure deletes this output.
                                      writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, new System.IO.FileStream(pdfFilePath, System.IO.FileMode.Create));
                                      created = true;
                                      pdfExportSettings.Apply(writer);
                                      doc.Open();
                                      pdfExportSettings.ApplyPdfa(writer);
				                              // Builds the overlay features just as the
				                              // stream-based ImageToPdf does: ImageToPdfA is added
				                              // for PdfA1B and later versions.
				                              Features features = Features.ImageToPdf;
				                              if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
						                              features |= Features.ImageToPdfA;
                                      demo = PdfDemo.CreateDemo(features, writer.DirectContent, new System.Drawing.SizeF(width, height));
                                  }
                                  else {
                                      newPage = true;
                                  }

                                  if (!AddImageToWriter(image, writer, doc, resX, resY, newPage))
                                      throw new System.Exception("Failed to convert page " + (idx + 1));
                                  if (demo != null) {
                                      demo.DisableSubset();
                                      if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                          demo.DisableSubset();
                                      else
                                          demo.EnableSubset();
                                      // The overlay is applied to the direct content with a fixed
                                      // 600 by 600 size, not with the page size computed above.
                                      demo.Apply(writer.DirectContent, new System.Drawing.SizeF(600, 600));
                                  }
                              }
                          }
                          finally {
                              // Errors from closing the TIFF reader are swallowed, so they cannot
                              // replace an exception already propagating from the loop.
                              try {
                                  if (raf != null) {
                                      raf.Close();
                                  }
                              }
                              catch {
                              }
                          }
                      }
                      catch (System.Exception ex) {
                          throw ex;
                      }
                    }
                }
            }
            finally {
                // Also runs when a page fails. It finishes the document (with XMP for PDF/A) so
                // the file is complete before the outer catch may delete it.
                if (doc != null) {
                    if (pdfExportSettings.Version >= PdfVersion.PdfA1B)
                        writer.CreateXmpMetadata();
                    doc.Close();
                }
            }
          }
          catch (System.Exception ex) {
            // A failed delete is only logged. The caller still gets PdfConverterException wrapping
            // the conversion error, not the delete error.
            try {
              if (created)
                System.IO.File.Delete(pdfFilePath);
            }
            catch (System.Exception exx) {
                DebugLog.Append("Failed to delete the temp file #05 " + pdfFilePath, exx);
            }
            throw new PdfConverterException("Conversion failed", ex);
          }
        }

        /// <summary>
        /// A single-file shortcut. A multipage TIFF still becomes a multipage PDF.
        /// </summary>
        public void ImageToPdf(string imageFilePath, string pdfFilePath) {
            ImagesToPdf(new string[] { imageFilePath }, pdfFilePath);
        }


        /// <summary>
        /// Rewrites the TrimBox and MediaBox of pages whose image does not fit the declared page
        /// size. When anything changed, it writes the result as name_fixed.pdf beside the input.
        /// Returns 1 when that copy was written, 0 when nothing changed, and -1 on any exception.
        /// Numbers of adjusted pages (from 1) are appended to fixedPages, which must be non-null
        /// when any page is adjusted.
        /// </summary>
        public int FixIncorrectPages(string pdfFilePath, PdfExportSettings pex, System.Collections.Generic.List<int> fixedPages) {
            int result = 0;
            try {
                bool somethingWrong = false;

                // export settings
	              if (pex == null) {
		                pex = new PdfExportSettings();
		                PdfVersion v = PdfVersion.PdfA1B;
		                if (conformance == iTextSharp.text.pdf.PdfWriter.PDFA1A)
		                    v = PdfVersion.PdfA1A;
		                if (conformance == iTextSharp.text.pdf.PdfWriter.PDFA1B)
		                    v = PdfVersion.PdfA1B;
		                if (conformance == 5)
		                    v = PdfVersion.PdfA2A;
		                if (conformance == 6)
		                    v = PdfVersion.PdfA2B;
		                if (conformance == 7)
		                    v = PdfVersion.PdfA3A;
		                if (conformance == 8)
		                    v = PdfVersion.PdfA3B;
		                pex.Version = v;
	              }

                // The copy goes into a PdfTempStream and reaches disk only if some box was
                // changed. The Document starts with page 1's size, rotation included.
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfFilePath);
                try {
                    using (PdfTempStream ms = new PdfTempStream()) {
                        iTextSharp.text.Document doc = new iTextSharp.text.Document(reader.GetPageSizeWithRotation(1));
                        try {
                            iTextSharp.text.pdf.PdfCopy copy = new iTextSharp.text.pdf.PdfCopy(doc, ms);
                            pex.Apply(copy);
                            doc.Open();

                            pex.ApplyPdfa(copy);

                            for (int p = 1; p <= reader.NumberOfPages; ++p) {
                                // Takes the first XObject found on the page, or null. Pages
                                // without an image are copied unchanged.
                                iTextSharp.text.Image image = GetPageImage(reader, copy, p);
                                if (image != null) {
                                    iTextSharp.text.Rectangle r1 = reader.GetPageSize(p);
                                    // The page size is turned into inches, then into the image DPI
                                    // along each axis. Example: a 612 x 792 pt page with a 2550 x
                                    // 3300 px image gives 8.5 in and 300 dpi, and 11 in and 300
                                    // dpi.
                                    float realDpi = r1.Width/72;
                                    float oldDpi = image.Width/realDpi;
                                    float realDpi1 = r1.Height/72;
                                    float oldDpi1 = image.Height/realDpi1;

                                    // Each side is recomputed using the other axis's DPI. With
                                    // 2550 x 3300 px on a 612 x 612 pt page: oldDpi = 300 and
                                    // oldDpi1 ≈ 388.2, so w1 ≈ 473 and h1 = 3300 / 300 * 72 = 792.
                                    float w1 = image.Width / oldDpi1 * 72;
                                    float h1 = image.Height / oldDpi * 72;

                                    // Rounding to whole points keeps fractional differences from
                                    // triggering a change.
                                    w1 = (float)System.Math.Round(w1);
                                    h1 = (float)System.Math.Round(h1);

                                    float pw = (float)System.Math.Round(r1.Width);
                                    float ph = (float)System.Math.Round(r1.Height);

                                    iTextSharp.text.pdf.PdfDictionary pp = reader.GetPageN(p);
                                    // Height is checked first, and at most one side is changed per
                                    // page. In a PDF rectangle [llx lly urx ury], index 3 is the
                                    // upper y and index 2 the upper x. In the 612 x 612 example,
                                    // h1 = 792 > 612, so both boxes get 792 as their top. A page
                                    // is listed even if neither box is stored directly on it as an
                                    // array.
                                    if (h1 > ph) {
                                        // fix the wrong component of the page size
                                        iTextSharp.text.pdf.PdfArray box = pp.GetAsArray(iTextSharp.text.pdf.PdfName.TRIMBOX);
                                        if (box != null) {
                                            box.ArrayList[3] = new iTextSharp.text.pdf.PdfNumber(h1);
                                            somethingWrong = true;
                                        }
                                        box = pp.GetAsArray(iTextSharp.text.pdf.PdfName.MEDIABOX);
                                        if (box != null) {
                                            box.ArrayList[3] = new iTextSharp.text.pdf.PdfNumber(h1);
                                            somethingWrong = true;
                                        }
                                        fixedPages.Add(p);
                                    }
                                    else if (w1 > pw) {
                                        // fix the wrong component of the page size
                                        iTextSharp.text.pdf.PdfArray box = pp.GetAsArray(iTextSharp.text.pdf.PdfName.TRIMBOX);
                                        if (box != null) {
                                            box.ArrayList[2] = new iTextSharp.text.pdf.PdfNumber(w1);
                                            somethingWrong = true;
                                        }
                                        box = pp.GetAsArray(iTextSharp.text.pdf.PdfName.MEDIABOX);
                                        if (box != null) {
                                            box.ArrayList[2] = new iTextSharp.text.pdf.PdfNumber(w1);
                                            somethingWrong = true;
                                        }
                                        fixedPages.Add(p);
                                    }
                                }
                                // Every page is copied, fixed or not. The box edits above were
                                // made on the reader's own page dictionary before import, so the
                                // imported page carries them.
                                iTextSharp.text.pdf.PdfImportedPage page = copy.GetImportedPage(reader, p);
                                copy.AddPage(page);
                            }
                            // CloseStream is set to false before doc.Close runs in the finally, so
                            // closing the document leaves ms open for CopyTo.
                            copy.Flush();
                            copy.CreateXmpMetadata();
                            copy.CloseStream = false;
                        }
                        finally {
                            doc.Close();
                            // The output name is built from the input path. For example, scan.pdf
                            // gives scan_fixed.pdf in the same folder. The variable dir ends up
                            // holding this full path.
                            string dir = System.IO.Path.GetDirectoryName(pdfFilePath);
                            string fn = System.IO.Path.GetFileNameWithoutExtension(pdfFilePath) + "_fixed.pdf";
                            dir = System.IO.Path.Combine(dir, fn);
                            // The file is written and the result set to 1 only when at least one
                            // box entry was actually replaced.
                            if (somethingWrong) {
                                ms.CopyTo(dir);
                                result = 1;
                            }
                        }
                    }
                }
                finally {
                    reader.Close();
                }
            }
            catch {
              result = -1;
            }
            return result;
        }

        /// <summary>
        /// Resolves the page's Resources and then its XObject dictionary, and builds an image from
        /// the first PdfName key in enumeration order. The XObject's subtype is not checked. A
        /// missing dictionary, no keys or any exception while building the image all give null.
        /// </summary>
        private iTextSharp.text.Image GetPageImage(iTextSharp.text.pdf.PdfReader reader, iTextSharp.text.pdf.PdfCopy copy, int pageNumber) {
          try {
            // getPageResources
            iTextSharp.text.pdf.PdfDictionary resources = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(reader.GetPageN(pageNumber).Get(iTextSharp.text.pdf.PdfName.RESOURCES)) as iTextSharp.text.pdf.PdfDictionary;
            if (resources == null) {
              return null;
            }

            // Get the XObject dictionary
            resources = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(resources.Get(iTextSharp.text.pdf.PdfName.XOBJECT)) as iTextSharp.text.pdf.PdfDictionary;
            if (resources == null) {
              return null;
            }

            // Iterate each XObject name ...
            foreach (object xObjectKey in resources.Keys) {
              if (!(xObjectKey is iTextSharp.text.pdf.PdfName)) {
                continue;
              }

              // iTextSharp.text.Image
              return iTextSharp.text.Image.GetInstance(resources.Get((iTextSharp.text.pdf.PdfName)(xObjectKey)) as iTextSharp.text.pdf.PRIndirectReference);
            }
            return null;
          }
          catch {
            return null;
          }
        }

        /// <summary>
        /// Tokenises each page's raw content stream and writes every string operand to Trace, one
        /// line per token. The reader is closed only when no exception occurs.
        /// </summary>
        void ExtractText(string pdfFilePath, System.IO.TextWriter w) {
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdfFilePath);
            for (int page = 1; page <= reader.NumberOfPages; ++page) {
                byte[] pageContent = reader.GetPageContent(page);
                string d = System.Text.Encoding.ASCII.GetString(pageContent);
                iTextSharp.text.pdf.PRTokeniser tokenizer = new iTextSharp.text.pdf.PRTokeniser(pageContent);
                while (tokenizer.NextToken()) {
                    switch (tokenizer.TokenType) {
                        case iTextSharp.text.pdf.PRTokeniser.TK_STRING:
                            Trace.WriteLine(tokenizer.StringValue);
                            break;
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Copies src to dst through a PdfStamper at PDF 1.4 (version char '4'), removing or
        /// rewriting parts in the reader's object tree before the stamper writes them. MakePDFA
        /// then rebuilds dst in place. A missing src throws FileNotFoundException before any output
        /// is created.
        /// </summary>
        string[] ConvertToPDFA(string src, string dst) {
            System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();

          if (string.IsNullOrEmpty(src)) {
            throw new System.ArgumentNullException("src");
          }

          if (string.IsNullOrEmpty(dst)) {
            throw new System.ArgumentNullException("dst");
          }

          if (!System.IO.File.Exists(src)) {
            throw new System.IO.FileNotFoundException(src);
          }

          try {
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(src);
            // FileMode.Create truncates any existing dst. The stamper writes the reader's objects,
            // including the edits below, when it is closed.
            iTextSharp.text.pdf.PdfStamper stp = new iTextSharp.text.pdf.PdfStamper(reader, new System.IO.FileStream(dst, System.IO.FileMode.Create), '4');
            try {
              // remove all the actions
              if (reader.Catalog.Contains(iTextSharp.text.pdf.PdfName.AA)) {
                reader.Catalog.Remove(iTextSharp.text.pdf.PdfName.AA);
              }

              if (reader.Catalog.Contains(iTextSharp.text.pdf.PdfName.OCPROPERTIES)) {
                reader.Catalog.Remove(iTextSharp.text.pdf.PdfName.OCPROPERTIES);
              }

              for (int p = 1; p <= reader.NumberOfPages; p++) {
                  iTextSharp.text.pdf.PdfObject piref = reader.GetPageN(p).Get(iTextSharp.text.pdf.PdfName.ANNOTS);

                  if (piref != null) {
                    piref = iTextSharp.text.pdf.PdfReader.GetPdfObject(piref);
                    iTextSharp.text.pdf.PdfArray annots = piref as iTextSharp.text.pdf.PdfArray;

                    // Iterates backwards so that RemoveAt only shifts entries already visited.
                    // Removing index 2 of 5 leaves indexes 0 and 1, still to come, where they
                    // were.
                    for (int aidx = annots.ArrayList.Count - 1; aidx >= 0; --aidx) {
                      iTextSharp.text.pdf.PdfDictionary annot = iTextSharp.text.pdf.PdfReader.GetPdfObject((annots.ArrayList[aidx] as iTextSharp.text.pdf.PdfObject)) as iTextSharp.text.pdf.PdfDictionary;
                      iTextSharp.text.pdf.PdfName subtype = annot.GetAsName(iTextSharp.text.pdf.PdfName.SUBTYPE);

                      // FileAttachment, Sound and Movie annotations are dropped entirely. All
                      // other subtypes are kept but edited in place below.
                      if (subtype.Equals(iTextSharp.text.pdf.PdfName.FILEATTACHMENT) || subtype.Equals(new iTextSharp.text.pdf.PdfName("Sound")) || subtype.Equals(new iTextSharp.text.pdf.PdfName("Movie"))) {
                        // remove disallowed annotations subtype
                        annots.ArrayList.RemoveAt(aidx);
                      }
                      else {
                        // CA, the annotation's constant opacity, is removed.
                        if (annot.Contains(iTextSharp.text.pdf.PdfName.CA)) {
                          annot.Remove(iTextSharp.text.pdf.PdfName.CA);
                        }

                        if (annot.Contains(iTextSharp.text.pdf.PdfName.F)) {
                          // Clears the Invisible (1), Hidden (2) and NoView (32) bits and sets
                          // Print (4). Text annotations also get NoZoom (8) and NoRotate (16). For
                          // example, F = 34 becomes 0, then 4, or 28 for a Text annotation.
                          int flags = annot.GetAsNumber(iTextSharp.text.pdf.PdfName.F).IntValue;
                          // remove hidden, invisible, noview flags
                          flags &= ~iTextSharp.text.pdf.PdfAnnotation.FLAGS_HIDDEN;
                          flags &= ~iTextSharp.text.pdf.PdfAnnotation.FLAGS_INVISIBLE;
                          flags &= ~iTextSharp.text.pdf.PdfAnnotation.FLAGS_NOVIEW;
                          // add print FLAGS_PRINT
                          flags |= iTextSharp.text.pdf.PdfAnnotation.FLAGS_PRINT;
                          // for text annotations add noconceal flags
                          if (subtype.Equals(iTextSharp.text.pdf.PdfName.TEXT)) {
                            flags |= iTextSharp.text.pdf.PdfAnnotation.FLAGS_NOZOOM;
                            flags |= iTextSharp.text.pdf.PdfAnnotation.FLAGS_NOROTATE;
                          }

                          annot.Put(iTextSharp.text.pdf.PdfName.F,  new iTextSharp.text.pdf.PdfNumber(flags));
                        }
                        else {
                          // Without an F entry, the flags start from 0: Print for all annotations,
                          // plus NoZoom and NoRotate for Text.
                          int flags = 0;
                          flags |= iTextSharp.text.pdf.PdfAnnotation.FLAGS_PRINT;
                          // for text annotations add noconceal flags
                          if (subtype.Equals(iTextSharp.text.pdf.PdfName.TEXT)) {
                            flags |= iTextSharp.text.pdf.PdfAnnotation.FLAGS_NOZOOM;
                            flags |= iTextSharp.text.pdf.PdfAnnotation.FLAGS_NOROTATE;
                          }
                          annot.Put(iTextSharp.text.pdf.PdfName.F, new iTextSharp.text.pdf.PdfNumber(flags));
                        }

                        // The border colour (C), interior colour (IC) and appearance streams (AP)
                        // are removed from every remaining annotation.
                        if (annot.Contains(iTextSharp.text.pdf.PdfName.C)) {
                          annot.Remove(iTextSharp.text.pdf.PdfName.C);
                        }
                        if (annot.Contains(new iTextSharp.text.pdf.PdfName("IC"))) {
                          annot.Remove(new iTextSharp.text.pdf.PdfName("IC"));
                        }

                        if (annot.Contains(iTextSharp.text.pdf.PdfName.AP)) {
                          annot.Remove(iTextSharp.text.pdf.PdfName.AP);
                        }

	                      // remove disallowed annots actions
		                    if (annot.Contains(iTextSharp.text.pdf.PdfName.A)) {
			                    // An annotation's action is kept only when IsAllowedAction accepts
			                    // it. Additional actions (AA) are removed unconditionally.
			                    iTextSharp.text.pdf.PdfDictionary dictAct = annot.GetAsDict(iTextSharp.text.pdf.PdfName.A);
			                    if (!IsAllowedAction(dictAct))
				                    annot.Remove(iTextSharp.text.pdf.PdfName.A);
		                    }
		                    if (annot.Contains(iTextSharp.text.pdf.PdfName.AA)) {
			                    annot.Remove(iTextSharp.text.pdf.PdfName.AA);
		                    }
		                  }
                    }
                  }

                  reader.ReleasePage(p);
              }
              // Drops objects no longer referenced after the removals above, such as the targets
              // of deleted attachment annotations.
              reader.RemoveUnusedObjects();

              // Bookmarks are filtered with the same action rules, then Type1 fonts are
              // redirected, all before the stamper is closed.
              AdjustBookmarks(reader);

              AdjustFonts(reader, stp);
            }
            finally {
	            // The stamper is closed before the reader, and both run even on failure. Closing
	            // the stamper is what writes dst.
	            stp.Close();
	            reader.Close();
            }
          } catch (System.Exception exx) {
            errors.Add(exx.Message);
            throw exx;
          }

          // Runs only if the stamping succeeded. It rebuilds dst as PDF/A with rgb set and no
          // settings, so the version comes from the static conformance field.
          MakePDFA(dst, true, null);

	        return errors.ToArray();
        }

        /// <summary>
        /// For each font GetDocumentFonts reports (a pair of name and indirect reference), a Type1
        /// font dictionary is switched to TrueType. Its BaseFont is taken from the cached Times New
        /// Roman, and its descriptor points at a new Flate-compressed font stream read from the
        /// Times.ttf path below. Length1 records the uncompressed byte count, as TrueType font file
        /// streams require. Fonts of other subtypes are left untouched.
        /// </summary>
        void AdjustFonts(iTextSharp.text.pdf.PdfReader r, iTextSharp.text.pdf.PdfStamper stp)
        {
          object[] fonts = iTextSharp.text.pdf.BaseFont.GetDocumentFonts(r);
          foreach (object o in fonts)
          {
            string fontName = (string)((object[]) o)[0];
            iTextSharp.text.pdf.PRIndirectReference fontRef = (iTextSharp.text.pdf.PRIndirectReference)((object[])o)[1];
            iTextSharp.text.pdf.PdfDictionary font = iTextSharp.text.pdf.PdfReader.GetPdfObject(fontRef) as iTextSharp.text.pdf.PdfDictionary;
            iTextSharp.text.pdf.BaseFont bf = iTextSharp.text.pdf.BaseFont.CreateFont(fontRef);
            if (((iTextSharp.text.pdf.PdfName)font.GetAsName(iTextSharp.text.pdf.PdfName.SUBTYPE)).Equals(iTextSharp.text.pdf.PdfName.TYPE1))
            {
              iTextSharp.text.Font f = FontCache.GetFont("Times New Roman");
              f.BaseFont.Subset = true;
              font.Put(iTextSharp.text.pdf.PdfName.SUBTYPE, iTextSharp.text.pdf.PdfName.TRUETYPE);
              font.Put(iTextSharp.text.pdf.PdfName.BASEFONT, new iTextSharp.text.pdf.PdfName(f.BaseFont.PostscriptFontName));
              byte[] ba = System.IO.File.ReadAllBytes(@"C:\Windows\Fonts\Times.ttf");
              iTextSharp.text.pdf.PdfStream stream = new iTextSharp.text.pdf.PdfStream(ba);
              stream.FlateCompress();
              stream.Put(iTextSharp.text.pdf.PdfName.LENGTH1, new iTextSharp.text.pdf.PdfNumber(ba.Length));
              iTextSharp.text.pdf.PdfIndirectReference fontStreamRef = stp.Writer.AddToBody(stream).IndirectReference;
              iTextSharp.text.pdf.TrueTypeFont ttf = ((iTextSharp.text.pdf.TrueTypeFont)f.BaseFont); 
              iTextSharp.text.pdf.PdfDictionary fd = ttf.CreateFontDescriptor(fontStreamRef, "", null);
              font.Put(iTextSharp.text.pdf.PdfName.FONTDESCRIPTOR, fd);
            }
          }
        }


	      /// <summary>
	      /// Returns false for Launch, Sound, Movie, ResetForm, ImportData, JavaScript, URI and
	      /// GoToR actions. A Named action passes only for FirstPage, LastPage, NextPage or
	      /// PrevPage. Any other type, such as GoTo, returns true. dictAct must be non-null and
	      /// carry an S name.
	      /// </summary>
	      bool IsAllowedAction(iTextSharp.text.pdf.PdfDictionary dictAct)
	      {
		        iTextSharp.text.pdf.PdfName tpe = dictAct.GetAsName(iTextSharp.text.pdf.PdfName.S);
		        if (tpe.Equals(iTextSharp.text.pdf.PdfName.LAUNCH) || tpe.Equals(new iTextSharp.text.pdf.PdfName("Sound")) || tpe.Equals(new iTextSharp.text.pdf.PdfName("Movie")) || tpe.Equals(new iTextSharp.text.pdf.PdfName("ResetForm")) || tpe.Equals(new iTextSharp.text.pdf.PdfName("ImportData")) || tpe.Equals(new iTextSharp.text.pdf.PdfName("JavaScript")) || tpe.Equals(iTextSharp.text.pdf.PdfName.URI) || tpe.Equals(iTextSharp.text.pdf.PdfName.GOTOR))
			      {
				        return false;
		        }
		        else if (tpe.Equals(iTextSharp.text.pdf.PdfName.NAMED))
		        {
			        iTextSharp.text.pdf.PdfName name = dictAct.GetAsName(iTextSharp.text.pdf.PdfName.N);
			        if (!name.Equals(iTextSharp.text.pdf.PdfName.FIRSTPAGE) && !name.Equals(iTextSharp.text.pdf.PdfName.LASTPAGE) && !name.Equals(iTextSharp.text.pdf.PdfName.NEXTPAGE) && !name.Equals(iTextSharp.text.pdf.PdfName.PREVPAGE))
				        return false;
		        }
		        return true;
	      }

        /// <summary>
        /// Starts at the catalog's Outlines dictionary and returns quietly when there is none. The
        /// walk itself begins at the outline's First item, which may be null.
        /// </summary>
        void AdjustBookmarks(iTextSharp.text.pdf.PdfReader r)
        {
          iTextSharp.text.pdf.PdfObject o = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(r.Catalog.Get(iTextSharp.text.pdf.PdfName.OUTLINES));
          if (o == null || !o.IsDictionary())
            return;

          iTextSharp.text.pdf.PdfDictionary outlines = (iTextSharp.text.pdf.PdfDictionary)o;
          iTextSharp.text.pdf.PdfDictionary first = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(outlines.Get(iTextSharp.text.pdf.PdfName.FIRST));

          AdjustBookmarkNodes(first);
        }

        /// <summary>
        /// Walks siblings through Next in a loop and children through First by recursion, so
        /// recursion depth equals the bookmark nesting depth. A null start does nothing.
        /// </summary>
        void AdjustBookmarkNodes(iTextSharp.text.pdf.PdfDictionary outline)
        {
          while (outline != null) {
            // disallow destinations
            if (outline.Contains(iTextSharp.text.pdf.PdfName.DEST)) {
                // An item carrying both Dest and A keeps only Dest, so the action check below
                // never sees it.
                outline.Remove(iTextSharp.text.pdf.PdfName.A);
            }

            // get action and remove it when it is not allowed
            if (outline.Contains(iTextSharp.text.pdf.PdfName.A)) {
              iTextSharp.text.pdf.PdfDictionary act = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(outline.Get(iTextSharp.text.pdf.PdfName.A));
              // Items whose action is rejected lose it, but stay in the outline.
              if (!IsAllowedAction(act)) {
                outline.Remove(iTextSharp.text.pdf.PdfName.A);
              }
            }

            // adjust childrens
            iTextSharp.text.pdf.PdfDictionary first = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(outline.Get(iTextSharp.text.pdf.PdfName.FIRST));
            if (first != null) {
              AdjustBookmarkNodes(first);
            }

            // next child
            outline = (iTextSharp.text.pdf.PdfDictionary)iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(outline.Get(iTextSharp.text.pdf.PdfName.NEXT));
          }

        }

        /// <summary>
        /// Reads the catalog's EmbeddedFiles name tree and re-embeds each file specification into
        /// copy, keeping its F file name, stream subtype and Params. Returns quietly when the
        /// catalog has no Names or EmbeddedFiles dictionary.
        /// </summary>
        static void CopyEmbeddedFiles(iTextSharp.text.pdf.PdfCopy copy, iTextSharp.text.pdf.PdfReader reader)
        {
          iTextSharp.text.pdf.PdfDictionary catalog = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(reader.Catalog.Get(iTextSharp.text.pdf.PdfName.NAMES)) as iTextSharp.text.pdf.PdfDictionary;
          if (catalog == null) {
            return;
          }
          iTextSharp.text.pdf.PdfDictionary embFiles = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(catalog.Get(iTextSharp.text.pdf.PdfName.EMBEDDEDFILES)) as iTextSharp.text.pdf.PdfDictionary;
          if (embFiles == null) {
            return;
          }
          // process the names, from the tree's Names array or from its Kids
          foreach (iTextSharp.text.pdf.PdfObject value in iTextSharp.text.pdf.PdfNameTree.ReadTree(embFiles).Values) {
            iTextSharp.text.pdf.PdfDictionary fileArray = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(value) as iTextSharp.text.pdf.PdfDictionary;

            string fileName = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(fileArray.GetAsString(iTextSharp.text.pdf.PdfName.F)).ToString();
            iTextSharp.text.pdf.PdfDictionary ef = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(fileArray.Get(iTextSharp.text.pdf.PdfName.EF)) as iTextSharp.text.pdf.PdfDictionary;
            iTextSharp.text.pdf.PdfDictionary fileDict = (iTextSharp.text.pdf.PdfDictionary)(iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(ef.Get(iTextSharp.text.pdf.PdfName.F)) as iTextSharp.text.pdf.PdfStream);
            iTextSharp.text.pdf.PdfName subtype = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(fileDict.Get(iTextSharp.text.pdf.PdfName.SUBTYPE)) as iTextSharp.text.pdf.PdfName;
            // GetStreamBytes returns the decoded file content. FileEmbedded is called with
            // compress set to true, so the bytes are compressed again in the new file.
            byte[] bytes = iTextSharp.text.pdf.PdfReader.GetStreamBytes(fileDict as iTextSharp.text.pdf.PRStream);
            iTextSharp.text.pdf.PdfDictionary param = iTextSharp.text.pdf.PdfReader.GetPdfObjectRelease(fileDict.Get(iTextSharp.text.pdf.PdfName.PARAMS)) as iTextSharp.text.pdf.PdfDictionary;

            iTextSharp.text.pdf.PdfFileSpecification spec = iTextSharp.text.pdf.PdfFileSpecification.FileEmbedded(copy, null, fileName, bytes, true, subtype != null ? subtype.ToString() : null, param);
            copy.AddFileAttachment(spec);
          }
        }

        /// <summary>
        /// Rebuilds src as PDF/A: all pages, bookmarks, form and embedded files go through a
        /// PdfCopy into a temp file, which then overwrites src. The version follows the static
        /// conformance field, with PdfA1B as the default. When pex asks to keep the original
        /// metadata, it is replaced by fresh settings of that version filled from the reader, so
        /// other values set on pex do not apply.
        /// </summary>
        internal static void MakePDFA(string src, bool rgb, PdfNET.Pdfa.PdfAExportSettings pex) {
          string dst = "";
          // Kept outside the try, so that a failure still closes them before dst is deleted.
          iTextSharp.text.pdf.PdfReader reader = null;
          System.IO.FileStream output = null;
          try {
            dst = TempFiles.GetTempFile();
            reader = new iTextSharp.text.pdf.PdfReader(src);
            iTextSharp.text.Document doc = new iTextSharp.text.Document();
            // output is assigned inline so that the finally block can close it even when a later
            // step fails.
            iTextSharp.text.pdf.PdfCopy copy = new iTextSharp.text.pdf.PdfCopy(doc, output = new System.IO.FileStream(dst, System.IO.FileMode.Create));

            // export settings
	          PdfVersion v = PdfVersion.PdfA1B;
            if (conformance == iTextSharp.text.pdf.PdfWriter.PDFA1A)
	            v = PdfVersion.PdfA1A;
            if (conformance == 5)
		            v = PdfVersion.PdfA2A;
            if (conformance == 6)
		            v = PdfVersion.PdfA2B;
            if (conformance == 7)
	            v = PdfVersion.PdfA3A;
            if (conformance == 8)
		            v = PdfVersion.PdfA3B;
	          if (pex == null) {
		            pex = new PdfNET.Pdfa.PdfAExportSettings(v);
	          }

            if (pex.KeepOriginalMetadata) {
              pex = new PdfNET.Pdfa.PdfAExportSettings(v);
              pex.CopyFrom(reader);
            }

            pex.Apply(copy);
            doc.Open();

            // rgb is passed on to ApplyPdfa. ConvertToPDFA always passes true.
            pex.ApplyPdfa(copy, rgb);

            for (int p = 1; p <= reader.NumberOfPages; ++p) {
              copy.AddPage(copy.GetImportedPage(reader, p));
            }
	          // Named destinations are replaced by explicit ones before the bookmarks are read, so
	          // the copied outlines point at pages in the new file.
	          reader.ConsolidateNamedDestinations();
            copy.Outlines = iTextSharp.text.pdf.SimpleBookmark.GetBookmark(reader);
            if (reader.AcroForm != null) {
              copy.CopyAcroForm(reader);
            }
            CopyEmbeddedFiles(copy, reader);
	          copy.CreateXmpMetadata();
            // Closing the document finishes the temp file. The reader is closed before File.Copy
            // so nothing still reads src when it is overwritten.
            doc.Close();

            reader.Close();

            System.IO.File.Copy(dst, src, true);
          }
	        finally {
            if (reader != null)
              reader.Close();
            if (output != null)
              output.Close();
            // Runs on success and failure. With dst still empty (GetTempFile failed),
            // DeleteTempFile returns at once.
            DeleteTempFile(dst);
	        }
        }

	      /// <summary>
	      /// Writes a copy of file to destFile with stampText drawn on every page, or on page 1
	      /// only. The Info dictionary is rebuilt from the source's metadata and the output is set
	      /// to PDF 1.4. When pdfa is true, the writer takes the static conformance value and
	      /// matching XMP metadata is added.
	      /// </summary>
	      public static void ApplyStampPDFAAware(string file, string destFile, string[] stampText, TextOptions[] opt, bool firstPageOnly, bool pdfa) {
		        iTextSharp.text.pdf.PdfReader read = new iTextSharp.text.pdf.PdfReader(file);

		        // The reader is closed on the error path too; the using closes the output.
		        try {
		        using (System.IO.FileStream fs = new System.IO.FileStream(destFile, System.IO.FileMode.Create)) {

			        iTextSharp.text.pdf.PdfStamper stp = new iTextSharp.text.pdf.PdfStamper(read, fs);

			        for (int p = 1; p <= read.NumberOfPages; ++p) {
				        // Each page's height, with rotation applied, is passed to AddTexts along
				        // with the texts and their options.
				        PdfDocument.AddTexts(stp.GetOverContent(p), stampText, opt, read.GetPageSizeWithRotation(p).Height, true);
				        if (firstPageOnly) {
					        break;
				        }
			        }

			        PdfExportSettings pex = new PdfExportSettings();
			        pex.CopyFrom(read);
			        Metadata md = pex.Metadata;
			        // A new Hashtable replaces the stamper's Info entries with the six metadata
			        // fields read from the source through PdfExportSettings.CopyFrom.
			        stp.MoreInfo = new System.Collections.Hashtable();
			        stp.MoreInfo.Add("Title", md.Title);
			        stp.MoreInfo.Add("Subject", md.Subject);
			        stp.MoreInfo.Add("Author", md.Author);
			        stp.MoreInfo.Add("Creator", md.Creator);
			        stp.MoreInfo.Add("Producer", md.Producer);
			        stp.MoreInfo.Add("Keywords", md.Keywords);

              stp.Writer.SetPdfVersion(iTextSharp.text.pdf.PdfWriter.PDF_VERSION_1_4);

			        if (pdfa) {
				        stp.Writer.PDFXConformance = conformance;
				        // The creation and modification dates are carried over from the source
				        // Info. The XMP packet is then built from the same table, so Info and XMP
				        // agree, as PDF/A requires.
				        stp.MoreInfo["CreationDate"] = stp.Reader.Info["CreationDate"];
				        stp.MoreInfo["ModDate"] = stp.Reader.Info["ModDate"];
				        System.IO.MemoryStream xmp = new System.IO.MemoryStream();
				        new iTextSharp.text.xml.xmp.XmpWriter(xmp, stp.MoreInfo, conformance).Close();
				        stp.XmpMetadata = xmp.ToArray();
			        }

			        // Closing the stamper writes destFile. The using block then disposes the file
			        // stream, and the outer finally closes the reader.
			        stp.Close();

		        }
		        }
		        finally {
		        read.Close();
		        }
	      }

      /// <summary>
      /// Writes a copy of file to destFile with its Info replaced by meta's six fields. The writer
      /// is marked PDFA1B and gets an XMP packet built from the same table, with the source's
      /// creation and modification dates kept.
      /// </summary>
      public static void ApplyMetadataPDFAAware(string file, string destFile, Metadata meta) {
		      iTextSharp.text.pdf.PdfReader read = new iTextSharp.text.pdf.PdfReader(file);

		      using (System.IO.FileStream fs = new System.IO.FileStream(destFile, System.IO.FileMode.Create)) {

			      iTextSharp.text.pdf.PdfStamper stp = new iTextSharp.text.pdf.PdfStamper(read, fs);

			      stp.MoreInfo = new System.Collections.Hashtable();
			      stp.MoreInfo.Add("Title", meta.Title);
			      stp.MoreInfo.Add("Subject", meta.Subject);
			      stp.MoreInfo.Add("Author", meta.Author);
			      stp.MoreInfo.Add("Creator", meta.Creator);
			      stp.MoreInfo.Add("Producer", meta.Producer);
			      stp.MoreInfo.Add("Keywords", meta.Keywords);

            stp.Writer.SetPdfVersion(iTextSharp.text.pdf.PdfWriter.PDF_VERSION_1_4);

		        stp.Writer.PDFXConformance = iTextSharp.text.pdf.PdfWriter.PDFA1B;
		        stp.MoreInfo["CreationDate"] = stp.Reader.Info["CreationDate"];
		        stp.MoreInfo["ModDate"] = stp.Reader.Info["ModDate"];
		        System.IO.MemoryStream xmp = new System.IO.MemoryStream();
		        new iTextSharp.text.xml.xmp.XmpWriter(xmp, stp.MoreInfo, conformance).Close();
		        stp.XmpMetadata = xmp.ToArray();

			      stp.Close();
		      }
		      read.Close();
	      }


	      /// <summary>
	      /// When PdfDemo.ShouldAddStamp is false for these features, it returns without writing
	      /// destFile at all. Otherwise it stamps exactly as the overload above.
	      /// </summary>
	      public static void ApplyStampPDFAAware(string file, string destFile, string[] stampText, TextOptions[] opt, bool firstPageOnly, bool pdfa, Features features) {
		      if (!PdfDemo.ShouldAddStamp(features)) {
			      return;
		      }
		      ApplyStampPDFAAware(file, destFile, stampText, opt, firstPageOnly, pdfa);
		      return;
	      }


      /// <summary>
      /// True exactly when PdfDemo.ShouldAddStamp returns false for the given features.
      /// </summary>
      public static bool HasLicense(Features features) {
        return !PdfDemo.ShouldAddStamp(features);
      }

      /// <summary>
      /// Never throws. Every problem is logged to DebugLog. A null or empty path returns silently,
      /// and a missing file is logged and skipped.
      /// </summary>
      internal static void DeleteTempFile(string filePath) {
        try {
          if (string.IsNullOrEmpty(filePath))
            return;

          if (!System.IO.File.Exists(filePath)) {
            DebugLog.Append("The temp file was not found");
            return;
          }

          // tries counts from 5 down to 0 inclusive, so up to six delete attempts are made. After
          // each failure it waits one second, so a locked file delays the caller by about six
          // seconds in the worst case.
          int tries = 5;
          bool deleted = false;

          while (tries >= 0) {
            try {
              System.IO.File.Delete(filePath);
              deleted = true;
              break;
            }
            catch (System.Exception ex) {
              DebugLog.Append("Failed to delete temp file. #06. TRY: " + tries.ToString(), ex);
              System.Threading.Thread.Sleep(1000);
            }
            --tries;
          }

	        if (!deleted) {
		        DebugLog.Append("The temp file was NOT deleted.");
	        }
        }
        catch (System.Exception ex) {
          DebugLog.Append("Unexpected error.", ex);
        }
      }
  }
}

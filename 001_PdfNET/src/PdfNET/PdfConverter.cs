/*
 * Turns raster images into PDF pages with iTextSharp, cleans existing PDFs toward PDF/A, and
 * stamps text or metadata onto existing PDFs. In the image paths, each image or frame is decoded
 * and its page size is worked out from pixels and DPI. AddImageToWriter then stretches it over a
 * whole page. The first image also creates the Document and writer, applies the export settings
 * around Open, and creates the PdfDemo helper. ConvertToPDFA strips disallowed annotations,
 * actions and Type 1 fonts, then MakePDFA rewrites the file through PdfCopy. A static conformance
 * number, shared by all instances, picks the PDF/A level.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.xml.xmp;
using iTextSharp.text.pdf.codec;
using System.Collections.Generic;
using System.ComponentModel;
using iTextSharp.text.pdf;
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using Image = iTextSharp.text.Image;
using Rectangle = iTextSharp.text.Rectangle;
using Font = iTextSharp.text.Font;

namespace PdfNET
{   
    /// <summary>
    /// COM cannot see this class because of the attribute. The image conversions follow the export
    /// settings held by each instance, while the conformance level is static, so all instances
    /// share it.
    /// </summary>
    [ComVisible(false)]
    public class PdfConverter
    {
   
        /// <summary>
        /// Adds an image to the writer on a page sized from the image's resolution.
        /// </summary>
        /// <param name="img">Image to scale to the next page of the PDF document. Should contain a valid resolution</param>
        /// <param name="writer">Output PDF writer</param>
        /// <param name="doc">The current document</param>
        /// <param name="resX">The X resolution of the TIFF image</param>
        /// <param name="resY">The Y resolution of the TIFF image</param>
        /// <param name="newPage">Flag specifying if a new page will be started</param>
        /// <returns>true if the image was added, otherwise false</returns>
        private bool AddImageToWriter(Image img, PdfWriter writer, Document doc, float resX, float resY, bool newPage)
        {
            // Any failure, including one thrown by the writer, comes back as false. The callers
            // turn false into an exception that names the page.
            try
            {   // additional error control
                // A resolution of 1 or less, including 0 and negative values, falls back to 72
                // DPI, so the page size below is never divided by zero or made negative.
                if (resX <= 1)
                {
                    resX = 72;
                }
                if (resY <= 1)
                {
                    resY = 72;
                }
 
                // compute scale factors
                float fitWidth = img.Width / resX * 72;
                // Pixels divided by DPI give inches, and inches times 72 give points. For example,
                // a 2480 x 3508 pixel image at 300 DPI gives a page of 595.2 x 841.9 points.
                float fitHeight = img.Height / resY * 72;
 
                // set a corresponding page size (must be called for every print page except for the first one)
                doc.SetPageSize(new Rectangle(fitWidth, fitHeight));

                // SetPageSize only takes effect at the next NewPage, so it must run before NewPage
                // for this image's page to get the computed size. The first image does not call
                // NewPage, but the callers built the Document with the same size.
                if (newPage)
                {   // create a new print page
                    doc.NewPage();
                }

                // add image to the printer
                // because of the current implementation this will always be added at (0,0) in the current doc's print page
                img.SetAbsolutePosition(0, 0);
                // scale the image to fit page dimensions
                img.ScaleAbsolute(fitWidth, fitHeight);
                // The image is placed at the bottom-left corner of the direct content and
                // stretched to exactly the page size, so each page holds one image covering it
                // completely.
                writer.DirectContent.AddImage(img);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts a System.Drawing image into an iTextSharp image in the same raw format and
        /// passes it to the overload above. A failed conversion also returns false.
        /// </summary>
        private bool AddImageToWriter(System.Drawing.Image image, PdfWriter writer, Document doc, float resX, float resY, bool newPage)
        {
            try
            {
                Image iImage = Image.GetInstance(image, image.RawFormat);

                return AddImageToWriter(iImage, writer, doc, resX, resY, newPage);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the file from disk, adds it, and disposes the bitmap once it has been handed on. A
        /// missing or unreadable file returns false instead of throwing.
        /// </summary>
        private bool AddImageToWriter(string fileName, PdfWriter writer, Document doc, float resX, float resY, bool newPage)
        {
            try
            {
                using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileName))
                {
                    return AddImageToWriter(image, writer, doc, resX, resY, newPage);                    
                }
            }
            catch        
            {
                return false;
            }
        }


        /// <summary>
        /// The attribute marks the property read-only for designers. The getter always returns the
        /// same settings object, so callers change its properties before converting instead of
        /// replacing it.
        /// </summary>
        [ReadOnly(true)]
        public PdfExportSettings PdfExportSettings
        {
            get { return pdfExportSettings; }
        }

        /// <summary>
        /// Each converter owns one settings object. Its Version decides whether the image
        /// conversions add the PDF/A feature flag, turn subsetting off and write XMP metadata.
        /// </summary>
        private PdfExportSettings pdfExportSettings = new PdfExportSettings();

        public PdfConverter()
        {
        }

        /// <summary>
        /// This value is static, so calling SetConformance on any converter changes it for every
        /// converter and for the static methods. The switches below map 3 to PDF/A-1a, 4 to 1b, 5
        /// to 2a, 6 to 2b, 7 to 3a and 8 to 3b; any other value leaves 1b.
        /// </summary>
        private static int conformance = 4;
        /// <summary>
        /// The value is stored without a range check. A value outside 3 to 8 still reaches
        /// PDFXConformance and XmpWriter unchanged in ApplyStampPDFAAware.
        /// </summary>
        public void SetConformance(int conf)
        {
            conformance = conf;
        }

        /// <summary>
        /// Writes one PDF page per image frame from stmImage into stmOut. The argument checks run
        /// inside the outer try, so they also reach the caller as PdfConverterException.
        /// </summary>
        public void ImageToPdf(Stream stmImage, Stream stmOut)
        {
            try
            {
                // A stream that cannot be read or written is rejected before anything is decoded.
                if (stmImage == null || !stmImage.CanRead)
                {
                    throw new ArgumentNullException("The input stream is invalid.");
                }

                if (stmOut == null || !stmOut.CanWrite)
                {
                    throw new ArgumentException("The output stream is invalid.");
                }

                // the main PDF utilities
                Document doc = null;
                // The writer and the demo helper are created when the first frame is handled. If
                // decoding fails first they stay null, and the finally block checks doc before
                // closing anything.
                PdfWriter writer = null;
                PdfDemo pdfDemo = null;

                try
                {
                    // GDI+ decodes the stream. The Page dimension counts TIFF pages, and a
                    // single-frame format reports a count of 1.
                    using (System.Drawing.Image imgTiff = System.Drawing.Image.FromStream(stmImage))
                    {
                        int numFrames = imgTiff.GetFrameCount(FrameDimension.Page);

                        for (int i = 0; i < numFrames; i++)
                        {
                            // Only images with more than one page switch frames; single-frame
                            // formats are read as they are.
                            if (numFrames > 1)
                            {
                                imgTiff.SelectActiveFrame(FrameDimension.Page, i);
                            }

                            // if the DPI are at least 1, set them; otherwise keep 72 DPI
                            float resX = imgTiff.HorizontalResolution <= 1
                                            ? 72   // if currXRes is NaN, 0, negative, or less than 1, set res = DEFAULT RES
                                            : imgTiff.HorizontalResolution;
                            // This is the same 72 DPI fallback as in AddImageToWriter. It is
                            // repeated here because the first frame's size becomes the document's
                            // first page size.
                            float resY = imgTiff.VerticalResolution <= 1
                                            ? 72   // if currYRes is NaN, 0, negative, or less than 1, set res = DEFAULT RES
                                            : imgTiff.VerticalResolution;

                            bool addNewPage = false;

                            // The first frame sets the first page size and creates the writer.
                            // Later frames only resize their own new page inside AddImageToWriter.
                            if (doc == null)
                            {
                               // document size should be based on the first image
                                float docWidth = imgTiff.Width / resX * 72;
                                // For example, a 1700 x 2200 pixel frame at 200 DPI gives 612 x
                                // 792 points, a US Letter page.
                                float docHeight = imgTiff.Height / resY * 72;
                                doc = new Document(new Rectangle(0, 0, docWidth, docHeight)); 

                                // Apply runs before doc.Open and ApplyPdfa after it. The image
                                // paths and FixIncorrectPages all keep this order, so new settings
                                // code should too.
                                writer = PdfWriter.GetInstance(doc, stmOut);
                                pdfExportSettings.Apply(writer);                                

                                doc.Open();

                                pdfExportSettings.ApplyPdfa(writer);

                                // Versions at or above PdfA1B in the enum add the PDF/A feature
                                // flag for the demo helper.
                                Features features = Features.ImageToPdf;
                                if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                {
                                    features |= Features.ImageToPdfA;
                                }

                               // The helper is created once, sized to the first page.
                               pdfDemo = PdfDemo.CreateDemo(features, writer.DirectContent, new SizeF(docWidth, docHeight));
                            }
                            else
                            {   // first image might have been processed, so add other images to new pages
                                // Every frame after the first goes on a new page.
                                addNewPage = true;
                            }

                            // A false result becomes an exception naming the page by its 1-based
                            // number. The outer catch then wraps it.
                            if (!AddImageToWriter(imgTiff, writer, doc, resX, resY, addNewPage))
                            {
                                throw new Exception("Failed to convert page " + (i + 1));
                            }

                            // Before each page's Apply, subsetting is turned off for PDF/A output
                            // and on otherwise.
                            if (pdfDemo != null)
                            {
                                if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                {
                                    pdfDemo.DisableSubset();
                                }
                                else
                                {
                                    pdfDemo.EnableSubset();
                                }
                            }

                            pdfDemo.Apply();
                        }
                    }
                }
                finally
                {
                    // This runs on both success and failure once a document exists. The PDF/A XMP
                    // metadata is created before Close, because Close finishes the document.
                    if (doc != null)
                    {
                        if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                        {
                            writer.CreatePdfAXmpMetadata();
                        }

                        doc.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the argument checks above, reaches the caller as
                // PdfConverterException, with the original exception as the inner one.
                throw new PdfConverterException("Conversion failed.", ex);
            }
        }
        /// <summary>
        /// Converts a set of PNG/BMP/GIF/JPEG/TIFF/TIFF images to a PDF document.
        /// For multi-image documents (e.g., TIFF), there will be an additinoal page per each image.
        /// </summary>
        /// <param name="imageFilePaths">All the full paths of the input image files</param>
        /// <param name="pdfFilePath">The full path of the output file</param>
        public void ImagesToPdf(string[] imageFilePaths, string pdfFilePath)
        {
            // Same conversion with no stamp drawn on the pages.
            ImagesToPdf(imageFilePaths, pdfFilePath, null);
        }


        /// <summary>
        /// Converts a set of PNG/BMP/GIF/JPEG/TIFF/TIFF images to a PDF document.
        /// For multi-image documents (e.g., TIFF), there will be an additinoal page per each image.
        /// </summary>
        /// <param name="imageFilePaths">All the full paths of the input image files</param>
        /// <param name="pdfFilePath">The full path of the output file</param>
        public void ImagesToPdf(string[] imageFilePaths, string pdfFilePath, Stamp stamp)
        {
            // Set once this call creates the output, the only file that a failure deletes.
            bool created = false;
            try
            {
                // A null or empty list is rejected before any file is touched, so created stays
                // false and nothing is deleted.
                if ((imageFilePaths == null) || imageFilePaths.Length == 0)
                {
                    throw new ArgumentException("No input image documents");
                }
                if (string.IsNullOrEmpty(pdfFilePath))
                {
                    throw new ArgumentNullException(pdfFilePath);
                }


                // the main PDF utilities
                Document doc = null;
                // These stay null until the first frame is read. The finally block uses doc being
                // non-null to decide whether XMP and Close are needed.
                PdfWriter writer = null;
                PdfDemo pdfDemo = null;                
                FileStream output = null;

                try
                {

                    // Files are handled in array order, and each one adds one page per frame to
                    // the same document.
                    foreach (string fileName in imageFilePaths)
                    {

                        // Only the extension decides whether a file is read as TIFF. For example,
                        // 'Scan.TIF' gives 'tif'. A TIFF with any other extension goes through
                        // Image.GetInstance as a single image.
                        string ext = Path.GetExtension(fileName).ToLower().TrimStart(new char[] { '.' });
                        bool tiffInput = ext == "tif" || ext == "tiff";

                        bool parseSuccess = false;

                        // try to open the image e.g., .BMP/.GIF/.JPEG/.PNG                    
                        try
                        {
                            // GDI+ opens the file only as a probe. If opening throws, the probe
                            // fails. If it succeeds, the explicit throw lands in the same catch.
                            // Either way parseSuccess ends false and the file is read through
                            // iTextSharp below.
                            using (System.Drawing.Image testImage = System.Drawing.Image.FromFile(fileName))
                            {
                                parseSuccess = true;
                                // every image is converted through iTextSharp below
                                throw new Exception();
                            }
                        }
                        catch (Exception)
                        {
                            parseSuccess = false;
                        }

                        // Always true after the probe above.
                        if (!parseSuccess)
                        {
                            // try to open the image using iTextSharp e.g., .TIFF
                            try
                            {
                                // Declared here so that the finally below can close a reader left
                                // open when GetNumberOfPages or GetTiffImage throws.
                                RandomAccessFileOrArray ra = null;
                                try
                                {
                                    int numFrames = 1;

                                    if (tiffInput)
                                    {
                                        // The page count uses its own reader, which is closed
                                        // straight away. Each frame below opens a fresh reader.
                                        ra = new RandomAccessFileOrArray(fileName);
                                        numFrames = TiffImage.GetNumberOfPages(ra);
                                        ra.Close();
                                    }
                                    // Files that are not TIFF run this loop once.
                                    for (int frameIndex = 0; frameIndex < numFrames; frameIndex++)
                                    {
                                        // get an iTextSharp.text.Image out of the ith frame
                                        // Note: The image's Raw format will be iTextSharp.text.Image.TIFF
                                        // not the System.Drawing.Imaging.ImageFormat.Tiff
                                        iTextSharp.text.Image iTiff = null;

                                        if (tiffInput)
                                        {
                                            ra = new RandomAccessFileOrArray(fileName);
                                            // TiffImage numbers pages from 1, so loop index 0
                                            // reads page 1.
                                            iTiff = TiffImage.GetTiffImage(ra, frameIndex + 1 /* it is 1-based */);
                                            ra.Close();
                                        }
                                        else
                                        {
                                            // Other formats load through iTextSharp from the path
                                            // as a single image.
                                            iTiff = iTextSharp.text.Image.GetInstance(fileName);
                                        }

                                        // if the DPI are at least 1, set them; otherwise keep 72 DPI
                                        float resX = iTiff.DpiX <= 1
                                                        ? 72   // if currXRes is NaN, 0, negative, or less than 1, set res = DEFAULT RES
                                                        : iTiff.DpiX;
                                        // A DPI of 1 or less, including 0, is replaced by 72,
                                        // exactly as in the stream overload.
                                        float resY = iTiff.DpiY <= 1
                                                        ? 72   // if currYRes is NaN, 0, negative, or less than 1, set res = DEFAULT RES
                                                        : iTiff.DpiY;

                                        bool addNewPage = false;

                                        // The first frame of the first file sets the first page
                                        // size. For example, 1000 x 500 pixels at 100 DPI gives
                                        // 720 x 360 points.
                                        if (doc == null)
                                        {
                                            // compute a "natural" dimensions for the Document, based on the
                                            // image size and its associated resolution
                                            float docWidth = iTiff.Width / resX * 72;
                                            float docHeight = iTiff.Height / resY * 72;

                                            doc = new Document(new Rectangle(0, 0, docWidth, docHeight));

                                            // The output file is created here and only here.
                                            // FileMode.Create overwrites any existing file, and
                                            // created is set straight afterwards so that a later
                                            // failure deletes the file.
                                            writer = PdfWriter.GetInstance(
                                                doc,
                                                output = new FileStream(pdfFilePath, FileMode.Create));
                                            created = true;

                                            // Apply runs before Open and ApplyPdfa after it, the
                                            // same order as the stream overload.
                                            pdfExportSettings.Apply(writer);

                                            doc.Open();

                                            pdfExportSettings.ApplyPdfa(writer);

                                            Features features = Features.ImageToPdf;
                                            // Versions at or above PdfA1B add the PDF/A feature
                                            // flag.
                                            if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                            {
                                                features |= Features.ImageToPdfA;
                                            }

                                            pdfDemo = PdfDemo.CreateDemo(features, writer.DirectContent, new SizeF(docWidth, docHeight));
                                        }
                                        else
                                        {   // first image might have been processed, so add another images to new pages
                                            // Every frame after the first, whether from this file
                                            // or a later one, goes on a new page.
                                            addNewPage = true;
                                        }

                                        // A false return stops the whole conversion with the
                                        // frame's 1-based number. The frame is not skipped.
                                        if (!AddImageToWriter(iTiff, writer, doc, resX, resY, addNewPage))
                                        {
                                            throw new Exception("Failed to convert page " + (frameIndex + 1));
                                        }

                                        if (pdfDemo != null)
                                        {
                                            // The version check after this call decides the final
                                            // state: subsetting is off for PDF/A and on otherwise.
                                            pdfDemo.DisableSubset();

                                            if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                                            {
                                                pdfDemo.DisableSubset();
                                            }
                                            else
                                            {
                                                pdfDemo.EnableSubset();
                                            }

                                            // Unlike the stream overload, this call passes the
                                            // direct content and a fixed 600 x 600 size instead of
                                            // the page size.
                                            pdfDemo.Apply(writer.DirectContent, new SizeF(600, 600));
                                        }

                                        // The stamp is drawn after the image, so it lies on top of
                                        // it, and it is drawn on every page of every file.
                                        if (stamp != null)
                                        {
                                            AddStamp(writer.DirectContent, stamp, doc.PageSize);
                                        }
                                    }
                                }
                                finally
                                {
                                    // An error from this last Close is swallowed, so it cannot
                                    // replace an exception already on its way out.
                                    try
                                    {
                                        if (ra != null)
                                        {
                                            ra.Close();
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }                            
                            catch (Exception ex)
                            {
                                throw ex;
                            }

                        }
                    }
                }
                finally
                {
                    // doc is null when the first file failed before the writer was created. In
                    // that case no XMP is written and no Close is attempted.
                    if (doc != null)
                    {
                        if (PdfExportSettings.Version >= PdfVersion.PdfA1B)
                        {
                            writer.CreatePdfAXmpMetadata();
                        }

                        doc.Close();
                    }
                    // The served iTextSharp leaves the output stream open when the document closes.
                    if (output != null)
                    {
                        output.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // may have been created and caused an error -> do clean up
                try
                {
                    // Only an output file this call created is removed. A failed argument check,
                    // or a failure before the first page, leaves any existing file at that path
                    // alone.
                    if (created)
                        File.Delete(pdfFilePath);
                }
                catch (Exception ex2)
                {                	
                    // A failed delete is only logged. The conversion error below is still thrown.
                    DebugLog.Append("Failed to delete the temp file #05 " + pdfFilePath, ex2);
                }

                // The caller always gets PdfConverterException, with the original failure as the
                // inner exception.
                throw new PdfConverterException("Conversion failed", ex);
            }
        }

        /// <summary>
        /// Draws the stamp's text RelativeX and RelativeY mm in from the page corner that its
        /// alignment names, or that far from the page's centre.
        /// </summary>
        private static void AddStamp(PdfContentByte cb, Stamp stamp, Rectangle page)
        {
            // Converts points to millimetres, the unit of RelativeX and RelativeY. For example, an
            // A4 page of 595 x 842 points gives about 209.9 x 297.0 mm.
            float width = page.Width / 72 * 25.4f;
            float height = page.Height / 72 * 25.4f;
            // Center is handled by itself below. Any other alignment that is not one of these
            // three leaves both flags false and is placed from the top-left.
            bool right = stamp.Align == StampAlignment.TopRight || stamp.Align == StampAlignment.BottomRigth;
            bool bottom = stamp.Align == StampAlignment.BottomLeft || stamp.Align == StampAlignment.BottomRigth;

            TextOptions opt = new TextOptions();
            if (stamp.Align == StampAlignment.Center)
            {
                // Center measures offsets from the middle of the page. On A4 with RelativeX 10, X
                // is 104.95 + 10 = 114.95 mm, and the text is centred on that point.
                opt.X = width / 2 + stamp.RelativeX;
                opt.Y = height / 2 + stamp.RelativeY;
                opt.Align = TextAlign.Center;
            }
            else
            {
                // Right and bottom alignments measure back from the far edge. For example,
                // TopRight with RelativeX 15 on A4 gives X = 209.9 - 15 = 194.9 mm, with the text
                // right-aligned so it ends at that point.
                opt.X = right ? width - stamp.RelativeX : stamp.RelativeX;
                opt.Y = bottom ? height - stamp.RelativeY : stamp.RelativeY;
                opt.Align = right ? TextAlign.Right : TextAlign.Left;
                opt.AlignV = bottom ? TextAlignV.Bottom : TextAlignV.Top;
            }
            // The page height in points is passed along with the options in millimetres.
            PdfDocument.AddText(cb, stamp.Text, opt, page.Height, true);
        }

/// <summary>
/// Single-file version with no stamp. A TIFF input still gives one page per frame.
/// </summary>
public void ImageToPdf(string imageFilePath, string pdfFilePath)
{
    ImagesToPdf(new string[] { imageFilePath }, pdfFilePath);
}

        /// <summary>
        /// Returns 1 when at least one page box was enlarged and a copy was saved as
        /// '&lt;name&gt;_fixed.pdf' beside the input, 0 when nothing changed and no file was
        /// written, and -1 on any exception. Fixed page numbers are added to fixedPages, which must
        /// be non-null once any page qualifies.
        /// </summary>
        public int FixIncorrectPages(string pdfFilePath, PdfExportSettings pex, List<int> fixedPages)
        {
            int res = 0;
            try
            {
                bool isModified = false;

                // A null pex is built from the shared conformance value, with PDF/A-1b as the
                // default.
                if (pex == null)
                {
                    pex = new PdfExportSettings();
                    PdfVersion v = PdfVersion.PdfA1B;
                    switch (conformance)
                    {
                        case 3:
                            v = PdfVersion.PdfA1A;
                            break;
                        case 4:
                            v = PdfVersion.PdfA1B;
                            break;
                        case 5:
                            v = PdfVersion.PdfA2A;
                            break;
                        case 6:
                            v = PdfVersion.PdfA2B;
                            break;
                        case 7:
                            v = PdfVersion.PdfA3A;
                            break;
                        case 8:
                            v = PdfVersion.PdfA3B;
                            break;
                    }
                    pex.Version = v;
                }
                
                PdfReader reader = new PdfReader(pdfFilePath);
                try
                {                    
                    // The copy is written to a temporary stream first and saved to disk only when
                    // a page was changed.
                    using (PdfTempStream bufStream = new PdfTempStream())
                    {
                        // The document starts at the rotated size of page 1.
                        Document doc = new Document(reader.GetPageSizeWithRotation(1));                        
                        try
                        {
                            // Apply runs before Open and ApplyPdfa after it, the same order as the
                            // image paths.
                            PdfCopy writer = new PdfCopy(doc, bufStream);                            

                            pex.Apply(writer);

                            doc.Open();

                            pex.ApplyPdfa(writer);

                            for (int i = 1; i <= reader.NumberOfPages; i++)
                            {
                                // Only the first XObject found in the page's resources is
                                // measured. Pages without one are copied without being checked.
                                Image img = GetPageImage(reader, null, i);
                                if (img != null)
                                {
                                    Rectangle vbr = reader.GetPageSize(i);
                                    float pageWidthInches = vbr.Width / 72.0f;
                                    // The DPI is worked out from how many pixels cover the page.
                                    // For example, a 2550 x 3000 pixel image on a 612 x 792 point
                                    // page gives 300 DPI across and about 272.7 DPI down.
                                    float dpiHorz = img.Width / pageWidthInches;

                                    float pageHeightInches = vbr.Height / 72.0f;
                                    float dpiVert = img.Height / pageHeightInches;

                                    float desWidth = img.Width / dpiVert * 72;
                                    // Each wanted size divides one side's pixel count by the other
                                    // side's DPI. With the numbers above, desWidth = 2550 / 272.7
                                    // * 72 ≈ 673 and desHeight = 3000 / 300 * 72 = 720. When both
                                    // DPIs are equal, the page keeps its size.
                                    float desHeight = img.Height / dpiHorz * 72;

                                    // Rounding both sides to whole points keeps differences
                                    // smaller than a point from counting as a mismatch.
                                    desWidth = (float)Math.Round(desWidth);
                                    desHeight = (float)Math.Round(desHeight);

                                    float currWidth = (float)Math.Round(vbr.Width);
                                    float currHeight = (float)Math.Round(vbr.Height);

                                    PdfDictionary dict = reader.GetPageN(i);
                                    // Height is checked first, and at most one side is enlarged
                                    // per page. In the example, 720 is not above 792, so the width
                                    // branch widens the page to 673.
                                    if (desHeight > currHeight)
                                    {
                                        // Index 3 is the upper-right y of the [llx lly urx ury]
                                        // box. The edit is made in the reader's page dictionary
                                        // before the page is imported, so the copy carries the new
                                        // value. A page with neither box array is still listed in
                                        // fixedPages but does not mark the file as modified.
                                        PdfArray arr = dict.GetAsArray(PdfName.TRIMBOX);
                                        if (arr != null)
                                        {
                                            arr.ArrayList[(3)] = new PdfNumber(desHeight);
                                            isModified = true;
                                        }

                                        arr = dict.GetAsArray(PdfName.MEDIABOX);
                                        if (arr != null)
                                        {
                                            arr.ArrayList[(3)] = new PdfNumber(desHeight);
                                            isModified = true;
                                        }

                                        fixedPages.Add(i);
                                    }
                                    else
                                    {
                                        if (desWidth > currWidth)
                                        {
                                            PdfArray arr = dict.GetAsArray(PdfName.TRIMBOX);
                                            if (arr != null)
                                            {
                                                // Index 2 is the upper-right x of the box.
                                                arr.ArrayList[(2)] = new PdfNumber(desWidth);
                                                isModified = true;
                                            }

                                            arr = dict.GetAsArray(PdfName.MEDIABOX);
                                            if (arr != null)
                                            {
                                                arr.ArrayList[(2)] = new PdfNumber(desWidth);
                                                isModified = true;
                                            }


                                            fixedPages.Add(i);
                                        }
                                    }
                                }
                                // Every page is imported, changed or not, so the saved copy has
                                // all the pages.
                                PdfImportedPage page = writer.GetImportedPage(reader, i);
                                writer.AddPage(page);
                            }

                            writer.Flush();
                            writer.CreatePdfAXmpMetadata();                            
                            // Keeps bufStream open when doc.Close runs, so the finally block below
                            // can still copy it.
                            writer.CloseStream = false;                            
                        }
                        finally
                        {
                            // The document is closed before its bytes are copied to disk. The
                            // target path sits beside the input, for example 'scan.pdf' becomes
                            // 'scan_fixed.pdf'.
                            doc.Close();
                            string dir = Path.GetDirectoryName(pdfFilePath);
                            string path = Path.GetFileNameWithoutExtension(pdfFilePath) + "_fixed.pdf";
                            dir = Path.Combine(dir, path);
                            if (isModified)
                            {
                                bufStream.CopyTo(dir);
                                res = 1;
                            }
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }                
            }
            catch
            {
                // Any error, such as an input that cannot be read, is reported as -1 instead of
                // being thrown.
                res = -1;
            }

            return res;
        }

        /// <summary>
        /// Returns the first XObject under the page's Resources as an image. It returns null when
        /// there is no Resources or XObject dictionary, no PdfName key, or the object cannot be
        /// read as an image.
        /// </summary>
        private iTextSharp.text.Image GetPageImage(PdfReader reader, PdfCopy copy, int pageNumber)
        {
            try
            {
                // get first image of the page
                PdfDictionary pdfDictionary = reader.GetPageN(pageNumber);
                // GetPdfObjectRelease resolves an indirect reference to the dictionary it points
                // to.
                PdfDictionary resourcesDictionary = PdfReader.GetPdfObjectRelease(pdfDictionary.Get(PdfName.RESOURCES)) as PdfDictionary;
                if (resourcesDictionary == null)
                {
                    return null;
                }

                resourcesDictionary = PdfReader.GetPdfObjectRelease(resourcesDictionary.Get(PdfName.XOBJECT)) as PdfDictionary;
                if (resourcesDictionary == null)
                {
                    return null;
                }

                // The loop returns on the first PdfName key, so at most one object is tried.
                foreach (object resourceKey in resourcesDictionary.Keys)
                {
                    if (resourceKey is PdfName == false)
                        continue;
                    return Image.GetInstance(resourcesDictionary.Get(resourceKey as PdfName) as PRIndirectReference);                    
                }

                return null;
            }            
            catch
            {}

            return null;
        }

        /// <summary>
        /// Reads each page's raw content stream and writes every string operand to Trace. The
        /// strings are the raw operand bytes, not decoded through the page's fonts.
        /// </summary>
        private void ExtractText(string pdfFilePath, TextWriter w)
        {
            PdfReader reader = new PdfReader(pdfFilePath);
            for (int page = 1; page <= reader.NumberOfPages; ++page)
            {                
                byte[] contentBytes = reader.GetPageContent(page);
                string content = System.Text.Encoding.ASCII.GetString(contentBytes);
                PRTokeniser parser = new PRTokeniser(contentBytes);
          
                while (parser.NextToken())
                {
                    if (parser.TokenType == PRTokeniser.TK_STRING)
                    {
                        Trace.WriteLine(parser.StringValue);
                    }
                }
            }

            reader.Close();
        }


        /// <summary>
        /// Writes a cleaned copy of src to dst, then converts dst in place to PDF/A through
        /// MakePDFA. Every failure is rethrown, so a normal return always gives an empty array.
        /// </summary>
        private string[] ConvertToPDFA(string src, string dst)
        {            
            List<string> errs = new List<string>();

            if (String.IsNullOrEmpty(src))
            {
                throw new ArgumentNullException("scr");
            }
            if (String.IsNullOrEmpty(dst))
            {
                throw new ArgumentNullException("dst");
            }
            if (!File.Exists(src))
            {
                throw new FileNotFoundException(src);
            }

            try
            {
                PdfReader reader = new PdfReader(src);
                // The char '4' sets the stamper's output to PDF version 1.4. dst is created or
                // overwritten at this point.
                PdfStamper stamper = new PdfStamper(reader, new FileStream(dst, FileMode.Create), '4');
                try
                {
                    // Remove AA from root
                    if (reader.Catalog.Contains(PdfName.AA))
                    {
                        // Document-level additional actions and the optional-content properties
                        // are removed from the catalog.
                        reader.Catalog.Remove(PdfName.AA);
                    }
                    // Remove Optional content
                    if (reader.Catalog.Contains(PdfName.OCPROPERTIES))
                    {
                        reader.Catalog.Remove(PdfName.OCPROPERTIES);
                    }

                    // Annotations are cleaned page by page.
                    for (int page = 1; page <= reader.NumberOfPages; page++)
                    {
                        // Remove annotations
                        PdfDictionary pageParams = reader.GetPageN(page);

                        PdfObject objAnnots = pageParams.Get(PdfName.ANNOTS);
                        if (objAnnots != null)
                        {
                            // An indirect Annots entry is resolved to its array.
                            objAnnots = PdfReader.GetPdfObject(objAnnots);

                            PdfArray arrAnnots = objAnnots as PdfArray;

                            // The loop runs backwards so that RemoveAt does not shift entries that
                            // have not been visited yet.
                            for (int i = arrAnnots.ArrayList.Count - 1; i >= 0; i--)
                            {
                                PdfObject objAnnot = arrAnnots.ArrayList[i] as PdfObject;

                                PdfDictionary annot = PdfReader.GetPdfObject(objAnnot) as PdfDictionary;

                                PdfName subtype = annot.GetAsName(PdfName.SUBTYPE);

                                // File attachment, sound and movie annotations are dropped
                                // outright. Every other kind is kept and adjusted.
                                if (subtype.Equals(PdfName.FILEATTACHMENT) || subtype.Equals(new PdfName("Sound")) || subtype.Equals(new PdfName("Movie")))
                                {
                                    // Remove attachments
                                    arrAnnots.ArrayList.RemoveAt(i);
                                }
                                else
                                {
                                    // Adjust F                               
                                    if (annot.Contains(PdfName.CA))
                                    {
                                        // The constant opacity entry is removed from each kept
                                        // annotation.
                                        annot.Remove(PdfName.CA);
                                    }

                                    if (annot.Contains(PdfName.F))
                                    {
                                        // Example, using the standard flag bits: F = 2 (Hidden)
                                        // loses Invisible, Hidden and NoView and gains Print,
                                        // giving 4. A Text annotation also gains NoZoom and
                                        // NoRotate, giving 28.
                                        int f = annot.GetAsNumber(PdfName.F).IntValue;
                                        f = f & (~PdfAnnotation.FLAGS_INVISIBLE);
                                        f = f & (~PdfAnnotation.FLAGS_HIDDEN);
                                        f = f & (~PdfAnnotation.FLAGS_NOVIEW);
                                        f = f | PdfAnnotation.FLAGS_PRINT;
                                        if (subtype.Equals(PdfName.TEXT))
                                        {
                                            f = f | PdfAnnotation.FLAGS_NOROTATE;
                                            f = f | PdfAnnotation.FLAGS_NOZOOM;
                                        }

                                        annot.Put(PdfName.F, new PdfNumber(f));
                                    }
                                    else
                                    {
                                        // An annotation without F gets Print only, which is 4, or
                                        // 28 for a Text annotation.
                                        int f = 0;
                                        f = f | PdfAnnotation.FLAGS_PRINT;
                                        if (subtype.Equals(PdfName.TEXT))
                                        {
                                            f = f | PdfAnnotation.FLAGS_NOROTATE;
                                            f = f | PdfAnnotation.FLAGS_NOZOOM;
                                        }

                                        annot.Put(PdfName.F, new PdfNumber(f));
                                    }

                                    // The colour arrays C and IC and the appearance streams in AP
                                    // are removed from every kept annotation.
                                    if (annot.Contains(PdfName.C))
                                    {
                                        annot.Remove(PdfName.C);
                                    }

                                    if (annot.Contains(new PdfName("IC")))
                                    {
                                        annot.Remove(new PdfName("IC"));
                                    }

                                    if (annot.Contains(PdfName.AP))
                                        annot.Remove(PdfName.AP);

                                    // Adjust actions
                                    if (annot.Contains(PdfName.A))
                                    {
                                        // Actions on kept annotations go through the same allow
                                        // list that is used for bookmarks.
                                        PdfDictionary dictAct = annot.GetAsDict(PdfName.A);
                                        // Remove non-valid actions
                                        if (!IsAllowedAction(dictAct))
                                        {
                                            annot.Remove(PdfName.A);
                                        }
                                    }

                                    // Additional actions on annotations are always removed.
                                    if (annot.Contains(PdfName.AA))
                                    {
                                        annot.Remove(PdfName.AA);
                                    }
                                }

                            }
                        }

                        // Frees the cached page before the next page is read.
                        reader.ReleasePage(page);
                    }

                    // Objects left without references by the removals above are dropped before the
                    // stamper writes the file.
                    reader.RemoveUnusedObjects();

                    AdjustBookmarks(reader);

                    // Needs the stamper because the font streams it adds go into the stamper's
                    // writer.
                    AdjustFonts(reader, stamper);
                }
                finally
                {
                    // Closing the stamper writes dst, and it runs even when an edit above throws;
                    // the reader is closed on both paths too.
                    stamper.Close();
                    reader.Close();
                }
            }
            catch(Exception ex)
            {
                // The message is recorded, but the exception is rethrown straight away.
                errs.Add(ex.Message);
                throw ex;
            }

            // Runs only after the stamper has closed and written dst, and rewrites dst in place
            // with rgb set to true.
            MakePDFA(dst, true, null);
            return errs.ToArray();
        }

        /// <summary>
        /// Rewrites each Type 1 font dictionary in place as TrueType, named after Times New Roman,
        /// with Times.ttf from the Windows fonts folder embedded. Other font types are left
        /// unchanged.
        /// </summary>
        private void AdjustFonts(PdfReader r, PdfStamper stp)
        {
            // Each entry gives the font name and an indirect reference to the font dictionary.
            foreach (object[] f in BaseFont.GetDocumentFonts(r))
            {
                string fn = (string)f[0];
                PRIndirectReference dict = (PRIndirectReference)f[1];
                PdfObject po = PdfReader.GetPdfObject(dict);
                PdfDictionary fontDict = po as PdfDictionary;

                BaseFont bf = BaseFont.CreateFont(dict);
                
                
                if (fontDict.GetAsName(PdfName.SUBTYPE).Equals(PdfName.TYPE1))
                {
                    Font fnt = FontCache.GetFont("Times New Roman");
                    fnt.BaseFont.Subset = true;
                    fontDict.Put(PdfName.SUBTYPE, PdfName.TRUETYPE);
                    fontDict.Put(PdfName.BASEFONT, new PdfName(fnt.BaseFont.PostscriptFontName));

                    // Length1 stores the uncompressed size of the TrueType data, which must stay
                    // correct after FlateCompress. For example, a 300000-byte file keeps Length1
                    // at 300000 whatever its compressed length.
                    byte[] fontFile = System.IO.File.ReadAllBytes(@"C:\Windows\Fonts\Times.ttf");
                    PdfStream fontStream = new PdfStream(fontFile);
                    fontStream.FlateCompress();
                    fontStream.Put(PdfName.LENGTH1, new PdfNumber(fontFile.Length));
                    // The stream is added to the output body through the stamper's writer, and the
                    // new descriptor points to it.
                    PdfIndirectReference fontStreamRef = stp.Writer.AddToBody(fontStream).IndirectReference;

                    PdfDictionary fontDescriptor = fnt.BaseFont.CreateFontDescriptor(fontStreamRef, "", null);
                    fontDict.Put(PdfName.FONTDESCRIPTOR, fontDescriptor);
                }
            }
        }        

        /// <summary>
        /// Refuses Launch, Sound, Movie, ResetForm, ImportData, JavaScript, URI and GoToR actions.
        /// Named actions pass only for FirstPage, LastPage, NextPage and PrevPage. Every other
        /// action type, such as GoTo, is allowed.
        /// </summary>
        private bool IsAllowedAction(PdfDictionary dictAct)
        {
            PdfName s = dictAct.GetAsName(PdfName.S);
            if (s.Equals(PdfName.LAUNCH) ||
                s.Equals(new PdfName("Sound")) ||
                s.Equals(new PdfName("Movie")) ||
                s.Equals(new PdfName("ResetForm")) ||
                s.Equals(new PdfName("ImportData")) ||
                s.Equals(new PdfName("JavaScript")) ||
                s.Equals(PdfName.URI)||
                s.Equals(PdfName.GOTOR))
            {
                    return false;            
            }
            else if (s.Equals(PdfName.NAMED))
            {
                PdfName named = dictAct.GetAsName(PdfName.N);
                if ( !( named.Equals(PdfName.FIRSTPAGE)||named.Equals(PdfName.LASTPAGE)||
                         named.Equals(PdfName.NEXTPAGE)||named.Equals(PdfName.PREVPAGE)
                      )
                   )
                {
                    return false;
                }
            }
             return true;
        }

        /// <summary>
        /// Starts at the First entry of the outline root. A document with no Outlines dictionary is
        /// left unchanged.
        /// </summary>
        private void AdjustBookmarks(PdfReader r)
        {
            PdfObject o = PdfReader.GetPdfObjectRelease(r.Catalog.Get(PdfName.OUTLINES));
            if (o == null || !o.IsDictionary() )
            {   //No bookmarks in document                
                return;
            }
            var outlines = (PdfDictionary)o;
            AdjustBookmarkNodes((PdfDictionary)PdfReader.GetPdfObjectRelease(outlines.Get(PdfName.FIRST)));
        }

        /// <summary>
        /// Walks siblings in a loop through Next and recurses into children through First, so the
        /// recursion depth equals the nesting depth of the outline.
        /// </summary>
        private void AdjustBookmarkNodes(PdfDictionary outline)
        {
             while (outline != null)
             {
                // A node that has a Dest keeps the destination and loses any A action, so it ends
                // with only one target.
                if (outline.Contains(PdfName.DEST))
                {
                    outline.Remove(PdfName.A);
                }

                 //Check actions in this node
                 if (outline.Contains(PdfName.A))
                 {
                     PdfDictionary dictAct = (PdfDictionary)PdfReader.GetPdfObjectRelease(outline.Get(PdfName.A));
                     if (!IsAllowedAction(dictAct))
                     {
                         outline.Remove(PdfName.A);
                     }
                 }

                 //Check actions in the lower nodes
                 PdfDictionary child = (PdfDictionary)PdfReader.GetPdfObjectRelease(outline.Get(PdfName.FIRST));
                 if (child != null)
                 {
                     AdjustBookmarkNodes(child);
                 }
                 //Check actions in the following nodes
                 outline = (PdfDictionary)PdfReader.GetPdfObjectRelease(outline.Get(PdfName.NEXT));                 
             }            
        }

        /// <summary>
        /// Re-embeds every file from the source's EmbeddedFiles name tree as a document attachment
        /// in the copy. The method returns without doing anything when the catalog has no Names or
        /// no EmbeddedFiles entry.
        /// </summary>
        private static void CopyEmbeddedFiles(PdfCopy copy, PdfReader reader)
        {
            PdfDictionary catalog = PdfReader.GetPdfObjectRelease(reader.Catalog.Get(PdfName.NAMES)) as PdfDictionary;
                if (catalog == null)
                {
                    return;
                }

            PdfDictionary dict = PdfReader.GetPdfObjectRelease(catalog.Get(PdfName.EMBEDDEDFILES)) as PdfDictionary;
            if (dict == null)
            {
                return;
            }

            // The name tree's values, from its Names array or from its Kids, are the file
            // specifications.
            foreach (PdfObject value in PdfNameTree.ReadTree(dict).Values)
            {
                // The file name comes from F, and the bytes from the stream under EF/F. The
                // stream's Subtype and Params are carried over when present.
                PdfDictionary fileDict = PdfReader.GetPdfObjectRelease(value) as PdfDictionary;
                string name = fileDict.GetAsString(PdfName.F).ToString();
                PdfDictionary refs = PdfReader.GetPdfObjectRelease(fileDict.Get(PdfName.EF)) as PdfDictionary;
                PdfStream refefence = PdfReader.GetPdfObjectRelease(refs.Get(PdfName.F)) as PdfStream;
                PdfName subtype = PdfReader.GetPdfObjectRelease(refefence.Get(PdfName.SUBTYPE)) as PdfName;
                byte[] fileComptent = PdfReader.GetStreamBytes(refefence as PRStream);
                PdfDictionary param = PdfReader.GetPdfObjectRelease(refefence.Get(PdfName.PARAMS)) as PdfDictionary;

                // The embedded bytes are compressed again in the copy.
                PdfFileSpecification fs = PdfFileSpecification.FileEmbedded(copy, null, name, fileComptent, true, subtype != null ? subtype.ToString() : null, param);
                copy.AddFileAttachment(fs);
            }
        }

        /// <summary>
        /// Rewrites src in place as PDF/A. Pages, bookmarks, form fields and embedded files go
        /// through PdfCopy into a temp file, which then replaces src.
        /// </summary>
        internal static void MakePDFA(string src, bool rgb, PdfNET.Pdfa.PdfAExportSettings pex)
        {
            string tmp = "";
            // Kept outside the try, so that a failure still closes them before the temp file is
            // deleted.
            PdfReader reader = null;
            FileStream output = null;
            try
            {
                tmp = TempFiles.GetTempFile();
                reader = new PdfReader(src);
                Document doc = new Document();

                PdfCopy writer = new PdfCopy(doc, output = new FileStream(tmp, FileMode.Create));
                PdfVersion v = PdfVersion.PdfA1B;

                // Same mapping as in FixIncorrectPages but without a case for 4, which falls to
                // the PDF/A-1b default anyway.
                switch (conformance)
                {
                    case 3:
                        v = PdfVersion.PdfA1A;
                        break;
                    case 5:
                        v = PdfVersion.PdfA2A;
                        break;
                    case 6:
                        v = PdfVersion.PdfA2B;
                        break;
                    case 7:
                        v = PdfVersion.PdfA3A;
                        break;
                    case 8:
                        v = PdfVersion.PdfA3B;
                        break;
                }

                // A null pex is built for the mapped version.
                if (pex == null)
                {
                    pex = new PdfNET.Pdfa.PdfAExportSettings(v);

                }
                
                // When the settings ask to keep the original metadata, they are replaced by fresh
                // settings for the mapped version filled from the source. Any other values in the
                // passed settings are then not used.
                if (pex.KeepOriginalMetadata)
                {
                    pex = new PdfNET.Pdfa.PdfAExportSettings(v);                    
                    pex.CopyFrom(reader);
                }


                // Apply runs before Open and ApplyPdfa after it, here with the rgb flag.
                pex.Apply(writer);                

                doc.Open();

                pex.ApplyPdfa(writer, rgb);

                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    PdfImportedPage importedPage = writer.GetImportedPage(reader, page);
                    writer.AddPage(importedPage);
                }

                // Named destinations are resolved before the bookmarks are read, so the outlines
                // copied to the writer point at explicit destinations.
                reader.ConsolidateNamedDestinations();
                writer.Outlines = SimpleBookmark.GetBookmark(reader);

                if (reader.AcroForm != null)
                {
                    writer.CopyAcroForm(reader);
                }

                CopyEmbeddedFiles(writer, reader);                 
                
                // The XMP metadata must be written before doc.Close finishes the file.
                writer.CreatePdfAXmpMetadata();
                doc.Close();
                reader.Close();

                // src is overwritten only after the temp file has been fully written and closed. A
                // failure before this point leaves src unchanged.
                File.Copy(tmp, src, true);
                                
            }
            finally
            {
                // These closes cover the failure path. The temp file is deleted in every case.
                if (reader != null)
                    reader.Close();
                if (output != null)
                    output.Close();
                DeleteTempFile(tmp);
            }
        }

        /// <summary>
        /// Draws the texts on every page, or only on page 1, and writes the result to destFile. The
        /// information dictionary is rebuilt from the source's metadata, and with pdfa set, XMP is
        /// added at the shared conformance level.
        /// </summary>
        public static void ApplyStampPDFAAware(string file, string destFile, string[] stampText, TextOptions[] opt, bool firstPageOnly, bool pdfa)
        {
            PdfReader reader = new PdfReader(file);
            // The reader is closed on the error path too; the using closes the output.
            try
            {
            // destFile is created or overwritten before any stamping starts.
            using (FileStream fs = new FileStream(destFile, FileMode.Create))
            {
                PdfStamper stp = new PdfStamper(reader, fs);

                int i = 0;

                for (i = 1; i <= reader.NumberOfPages; i++)
                {
                    // Texts go on the over content, on top of the existing page content, and use
                    // the height of the rotated page.
                    PdfDocument.AddTexts( stp.GetOverContent(i), stampText, opt, reader.GetPageSizeWithRotation(i).Height, true);

                    // With firstPageOnly, only page 1 is stamped.
                    if (firstPageOnly)
                    {
                        break;
                    }
                }


                // The source's metadata is read through the export settings so it can be written
                // back into the new information dictionary.
                PdfExportSettings pex = new PdfExportSettings();
                pex.CopyFrom(reader);
                Metadata meta = pex.Metadata;

                stp.MoreInfo = new System.util.NullValueDictionary<string, string>();
                stp.MoreInfo.Add("Title", meta.Title);
                stp.MoreInfo.Add("Subject", meta.Subject);
                stp.MoreInfo.Add("Author", meta.Author);
                stp.MoreInfo.Add("Creator", meta.Creator);
                stp.MoreInfo.Add("Producer", meta.Producer);
                stp.MoreInfo.Add("Keywords", meta.Keywords);                
                // The output version is set to PDF 1.4.
                stp.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);

                if (pdfa)
                {
                    // In PDF/A mode, the shared conformance is set on the writer, the original
                    // creation and modification dates are kept, and XMP is built from the same
                    // information values.
                    stp.Writer.PDFXConformance = conformance;
                    stp.MoreInfo["CreationDate"] = stp.Reader.Info["CreationDate"];
                    stp.MoreInfo["ModDate"] = stp.Reader.Info["ModDate"];

                    // The XMP packet is serialised into memory and attached to the stamper as
                    // bytes.
                    MemoryStream baos = new MemoryStream();
                    XmpWriter xmp = new XmpWriter(baos, stp.MoreInfo, conformance);
                    xmp.Close();
                    stp.XmpMetadata = baos.ToArray();
                }

                // Closing the stamper writes the output before the using block disposes the file
                // stream.
                stp.Close();
            }
            }
            finally
            {
                reader.Close();
            }
        }

        /// <summary>
        /// Replaces the title, subject, author, creator, producer and keywords in a copy of file
        /// and always adds XMP. The writer's conformance is set to 4 here, while the XMP is written
        /// with the shared conformance value.
        /// </summary>
        public static void ApplyMetadataPDFAAware(string file, string destFile, Metadata meta)
        {
            PdfReader reader = new PdfReader(file);
            using (FileStream fs = new FileStream(destFile, FileMode.Create))
            {
                PdfStamper stp = new PdfStamper(reader, fs);

                stp.MoreInfo = new System.util.NullValueDictionary<string, string>();
                stp.MoreInfo.Add("Title", meta.Title);
                stp.MoreInfo.Add("Subject", meta.Subject);
                stp.MoreInfo.Add("Author", meta.Author);
                stp.MoreInfo.Add("Creator", meta.Creator);
                stp.MoreInfo.Add("Producer", meta.Producer);
                stp.MoreInfo.Add("Keywords", meta.Keywords);
                stp.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);
                stp.Writer.PDFXConformance = 4;
                stp.MoreInfo["CreationDate"] = stp.Reader.Info["CreationDate"];
                stp.MoreInfo["ModDate"] = stp.Reader.Info["ModDate"];

                MemoryStream baos = new MemoryStream();
                XmpWriter xmp = new XmpWriter(baos, stp.MoreInfo, conformance);
                xmp.Close();
                stp.XmpMetadata = baos.ToArray();

                stp.Close();
            }

            reader.Close();
        }


        /// <summary>
        /// Returns without writing destFile when PdfDemo.ShouldAddStamp returns false for these
        /// features.
        /// </summary>
        public static void ApplyStampPDFAAware(string file, string destFile, string[] stampText, TextOptions[] opt, bool firstPageOnly, bool pdfa, Features features)
        {                        
            if (!PdfDemo.ShouldAddStamp(features))
            {
                return;
            }

            ApplyStampPDFAAware(file, destFile, stampText, opt, firstPageOnly, pdfa);                        
        }


        /// <summary>
        /// True exactly when ShouldAddStamp is false for the features.
        /// </summary>
        public static bool HasLicense(Features features)
        {
            return !PdfDemo.ShouldAddStamp(features);
        }

        /// <summary>
        /// Deletes a temp file with retries and never throws; every failure is only logged.
        /// </summary>
        internal static void DeleteTempFile(string filePath)
        {
            try
            {   
                if ( string.IsNullOrEmpty(filePath) )
                {   
                    // nothing to delete
                    return;
                }

                // A path that no longer exists is logged and treated as already done.
                if ( !File.Exists(filePath) )
                {
                    DebugLog.Append("The temp file was not found", null);
                    return;
                }

                // The counter runs from 5 down to 0, giving up to six attempts with a one-second
                // pause after each failed one, about six seconds at most before giving up.
                int numTries = 5;                
                bool isDeleted = false;
                while (numTries >= 0)
                {
                    try
                    {
                        File.Delete(filePath);
                        isDeleted = true;
                        break;
                    }
                    catch (Exception ex2)
                    {                        
                        DebugLog.Append("Failed to delete temp file. #06. TRY: " + numTries, ex2);

                        Thread.Sleep(1000);
                    }
                    numTries--;
                }

                if (!isDeleted)
                {
                    DebugLog.Append("The temp file was NOT deleted.", null);
                }
            }
            catch (Exception ex)
            {
                DebugLog.Append("Unexpected error.", ex);
            }
        }

    }
}

/*
 * Stamps a page of a second PDF over or under pages of a main PDF. It places that page by
 * horizontal and vertical alignment plus an offset, and shrinks it when it is larger than the
 * target page. Before any stamping call the caller assigns the main reader, the stamper built on
 * it, and an overlay or underlay reader through the internal properties; the class neither opens
 * nor closes them. The public methods choose which main pages get which guest page and loop
 * through AddOverlay or AddUnderlay, which check that the matching guest reader was assigned. Both
 * pass to AddOverUnderlay, which validates the pages, picks the stamper's over or under layer,
 * sets fill opacity, works out scale and lower-left position with GetCoordinates, and draws the
 * imported page as a template.
 */
using iTextSharp.text.pdf;
using System;

namespace AddLayers
{
    /// <summary>
    /// Horizontal placement read by GetCoordinates: Left puts the guest's left edge at x 0, Center
    /// centres it on the host, and Right pushes it against the host's right edge.
    /// </summary>
    public enum HAlign
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Vertical placement read by GetCoordinates: Bottom keeps y at 0, Middle centres the guest,
    /// and Top puts its top edge on the host's top edge, since PDF y grows upward from the bottom.
    /// </summary>
    public enum VAlign
    {
        Top,
        Middle,
        Bottom
    }

    public class BasicAddUnderOverLay                               //page count starts from 1
    {
        /// <summary>
        /// Reader of the main document; its page count bounds every page loop and every main page
        /// number.
        /// </summary>
        private PdfReader inputPdf;                                 //Original Pdf
        /// <summary>
        /// Source of the page drawn above the main content; assigning it through OverlayPdfReader
        /// also sets overlaySet.
        /// </summary>
        private PdfReader overlayPdf;
        /// <summary>
        /// Source of the page drawn beneath the main content; assigning it through
        /// UnderlayPdfReader also sets underlaySet.
        /// </summary>
        private PdfReader underlayPdf;
        /// <summary>
        /// Null until UnderlayPdfReader is assigned, and AddUnderlay refuses to run while it is
        /// null; no code here sets it back to null or false.
        /// </summary>
        private bool? underlaySet;
        private bool? overlaySet;
        /// <summary>
        /// Stamper writing into the main document; every guest page is imported through it and
        /// drawn on its per-page over or under content.
        /// </summary>
        private PdfStamper mainPdf;

        internal PdfReader MainPdfReader 
        {
            get { return inputPdf; }
            set { inputPdf = value; }
        }
        internal PdfReader OverlayPdfReader
        {
            get { return overlayPdf; }
            // The setter also raises overlaySet, the flag AddOverlay checks before stamping.
            set
            {
                overlayPdf = value;
                overlaySet = true;
            }
        }
        internal PdfReader UnderlayPdfReader
        {
            get { return underlayPdf; }
            set
            {
                underlayPdf = value;
                underlaySet = true;
            }
        }
        internal PdfStamper MainPdfStamper
        {
            get { return mainPdf; }
            set { mainPdf = value; }
        }

        //returns the co-ordinates of the lower left corner of the secondary pdf
        private PointInPdf GetCoordinates(float hostX, float hostY, float guestX, float guestY,
                                                            HAlign? h, VAlign? v)
        {
            // Starting at 0 means Left, Bottom or a null alignment leave the guest at the host's
            // origin.
            float x = 0;
            float y = 0;

            if (h != null)
            {
                switch (h)
                {
                    case HAlign.Left:
                        break;
                    case HAlign.Center:
                        // Example: host width 612 and guest width 300 give x = 306 - 150 = 156.
                        x = (hostX / 2) - (guestX / 2);
                        break;
                    case HAlign.Right:
                        x = hostX - guestX;
                        break;
                }
            }

            if (v != null)
            {
                switch (v)
                {
                    case VAlign.Bottom:
                        break;
                    case VAlign.Top:
                        // Example: host height 792 and guest height 200 give y = 592, so the
                        // guest's top touches the host's top.
                        y = hostY - guestY;
                        break;
                    case VAlign.Middle:
                        y = (hostY / 2) - (guestY / 2);
                        break;
                }
            }

            PointInPdf newPoint = new PointInPdf
            {
                X = x,
                Y = y
            };

            return newPoint;
        }

        /// <summary>
        /// Stamps only page 1 of the main document; the opacity argument is used only on the
        /// overlay path.
        /// </summary>
        private void OnePageFirstPage(int pageNumberGuest, bool underlay,
                                       VAlign? v, HAlign? h, float offsetX, float offsetY, float opacity)
        {
            try
            {
                if (!underlay)
                    AddOverlay(1, pageNumberGuest, v, h, offsetX, offsetY, opacity);
                else
                    AddUnderlay(1, pageNumberGuest, v, h, offsetX, offsetY);
            }
            catch
            {
                throw;
            }
        }

        public void OnePageFirstPageUnderlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY)
        {
            try
            {
                // Underlays are always drawn at full opacity, so 1 is passed just to fill the
                // shared parameter.
                OnePageFirstPage(pageNumberGuest, true, v, h, offsetX, offsetY, opacity: 1);
            }
            catch { throw; }
        }
        public void OnePageFirstPageOverlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY,float opacity)
        {
            try
            {
                OnePageFirstPage(pageNumberGuest, false, v, h, offsetX, offsetY, opacity);
            }
            catch { throw; }
        }

        private void OnePageAllPage(int pageNumberGuest, bool underlay, 
                                     VAlign? v, HAlign? h, float offsetX, float offsetY, float opacity)
        {
            // Pages are numbered from 1, so the bound NumberOfPages + 1 includes the last page; a
            // failure on one page ends the loop, and pages already stamped stay stamped.
            for (int i = 1; i < inputPdf.NumberOfPages + 1; i++)
            {
                try
                {
                    if (!underlay)
                        AddOverlay(i, pageNumberGuest, v, h, offsetX, offsetY, opacity);
                    else
                        AddUnderlay(i, pageNumberGuest, v, h, offsetX, offsetY);
                }
                catch
                {
                    throw;
                }
            }
        }

        public void OnePageAllPageUnderlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY)
        {
            try
            {
                OnePageAllPage(pageNumberGuest, true, v, h, offsetX, offsetY, opacity: 1);
            }
            catch
            {
                throw;
            }
        }
        public void OnePageAllPageOverlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY,float opacity)
        {
            try
            {
                OnePageAllPage(pageNumberGuest, false, v, h, offsetX, offsetY, opacity);
            }
            catch
            {
                throw;
            }
        }

        private void OnePageOdd(int pageNumberGuest, bool underlay, VAlign? v, HAlign? h, float offsetX, float offsetY,float opacity)
        {
            for (int i = 1; i < inputPdf.NumberOfPages + 1; i++)
            {
                // i % 2 != 0 selects pages 1, 3, 5 and so on.
                if (i % 2 != 0)
                {
                    try
                    {
                        if (!underlay)
                            AddOverlay(i, pageNumberGuest, v, h, offsetX, offsetY,opacity);
                        else
                            AddUnderlay(i, pageNumberGuest, v, h, offsetX, offsetY);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

        public void OnePageOddUnderlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY)
        {
            try
            {
                OnePageOdd(pageNumberGuest, true, v, h, offsetX, offsetY, opacity: 1);
            }
            catch
            {
                throw;
            }
        }
        public void OnePageOddOverlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY,float opacity)
        {
            try
            {
                OnePageOdd(pageNumberGuest, false, v, h, offsetX, offsetY,opacity);
            }
            catch
            {
                throw;
            }
        }

        private void OnePageEven(int pageNumberGuest, bool underlay,
                                      VAlign? v, HAlign? h, float offsetX, float offsetY,float opacity)
        {
            for (int i = 1; i < inputPdf.NumberOfPages + 1; i++)
            {
                // Selects pages 2, 4, 6 and so on; a one-page document gets nothing stamped.
                if (i % 2 == 0)
                {
                    if (!underlay)
                        AddOverlay(i, pageNumberGuest, v, h, offsetX, offsetY,opacity);
                    else
                        AddUnderlay(i, pageNumberGuest, v, h, offsetX, offsetY);
                }
            }
        }

        public void OnePageEvenUnderlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY)
        {
            try
            {
                OnePageEven(pageNumberGuest, true, v, h, offsetX, offsetY, opacity: 1);
            }
            catch
            {
                throw;
            }
        }
        public void OnePageEvenOverlay(int pageNumberGuest, VAlign? v, HAlign? h, float offsetX, float offsetY,float opacity)
        {
            try
            {
                OnePageEven(pageNumberGuest, false, v, h, offsetX, offsetY, opacity);
            }
            catch
            {
                throw;
            }
        }

        private void TwoPageFirstPage(int pageNumberOneGuest, int pageNumberTwoGuest, bool underlay,
                                     VAlign? v, HAlign? h, float offsetX, float offsetY, float opacity)
        {
            //for first page of pdf
            try
            {
                // Page 1 alone receives the first guest page.
                if (!underlay)
                    AddOverlay(1, pageNumberOneGuest, v, h, offsetX, offsetY, opacity);
                else
                    AddUnderlay(1, pageNumberOneGuest, v, h, offsetX, offsetY);

                // Starting at 2 gives every later page the second guest page; with a one-page main
                // document this loop does not run.
                for (int i = 2; i < inputPdf.NumberOfPages + 1; i++)
                {
                    if (!underlay)
                        AddOverlay(i, pageNumberTwoGuest, v, h, offsetX, offsetY, opacity);
                    else
                        AddUnderlay(i, pageNumberTwoGuest, v, h, offsetX, offsetY);
                }
            }
            catch 
            {
                throw;
            }
        }

        public void TwoPageFirstPageUnderlay(int pageNumberOneGuest, int pageNumberTwoGuest,
                                     VAlign? v, HAlign? h, float offsetX, float offsetY)
        {
            try
            {
                TwoPageFirstPage(pageNumberOneGuest, pageNumberTwoGuest, true, v, h, offsetX, offsetY,opacity: 1);
            }
            catch
            {
                throw;
            }
        }
        public void TwoPageFirstPageOverlay(int pageNumberOneGuest, int pageNumberTwoGuest,
                                     VAlign? v, HAlign? h, float offsetX, float offsetY, float opacity)
        {
            try
            {
                TwoPageFirstPage(pageNumberOneGuest, pageNumberTwoGuest, false, v, h, offsetX, offsetY, opacity);
            }
            catch
            {
                throw;
            }
        }

        private void TwoPageOddEven(int pageNumberOneGuest, int pageNumberTwoGuest, bool underlay, 
                                     VAlign? v, HAlign? h, float offsetX, float offsetY, float opacity)
        {
            try
            {
                for (int i = 1; i < inputPdf.NumberOfPages + 1; i++)
                {
                    // Odd main pages take pageNumberOneGuest and even ones pageNumberTwoGuest, so
                    // main pages 1, 2, 3 get guest pages one, two, one.
                    if (i % 2 != 0)
                    {
                        if (!underlay)
                            AddOverlay(i, pageNumberOneGuest, v, h, offsetX, offsetY, opacity);
                        else
                            AddUnderlay(i, pageNumberOneGuest, v, h, offsetX, offsetY);
                    }
                    else
                    {
                        if (!underlay)
                            AddOverlay(i, pageNumberTwoGuest, v, h, offsetX, offsetY, opacity);
                        else
                            AddUnderlay(i, pageNumberTwoGuest, v, h, offsetX, offsetY);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        public void TwoPageOddEvenUnderlay(int pageNumberOneGuest, int pageNumberTwoGuest,
                                     VAlign? v, HAlign? h, float offsetX, float offsetY)
        {
            try
            {
                TwoPageOddEven(pageNumberOneGuest, pageNumberTwoGuest, true, v, h, offsetX, offsetY, opacity: 1);
            }
            catch { throw; }
        }
        public void TwoPageOddEvenOverlay(int pageNumberOneGuest, int pageNumberTwoGuest,
                                     VAlign? v, HAlign? h, float offsetX, float offsetY, float opacity)
        {
            try
            {
                TwoPageOddEven(pageNumberOneGuest, pageNumberTwoGuest, false, v, h, offsetX, offsetY, opacity);
            }
            catch { throw; }
        }

        //add a page to specified location in pdf
        //raise exception upon error
        public void AddUnderlay(int pageNumberMainPdf, int pageNumberLayPdf, VAlign? v, HAlign? h,
                                                      float xOffset, float yOffset)
        {
            // Fails before AddOverUnderlay is reached when UnderlayPdfReader was never assigned.
            if (underlaySet == null)
                throw new InvalidOperationException("No reader found for Underlay Pdf");

            try
            {
                AddOverUnderlay(pageNumberMainPdf, pageNumberLayPdf, v, h, xOffset, yOffset,opacity: 1, under: true);
            }
            catch
            {
                throw;
            }
        }

        public void AddOverlay(int pageNumberMainPdf, int pageNumberLayPdf, VAlign? v, HAlign? h,
                                                      float xOffset, float yOffset, float opacity)
        {
            // Fails before AddOverUnderlay is reached when OverlayPdfReader was never assigned.
            if (overlaySet == null)
                throw new InvalidOperationException("No reader found for Overlay Pdf");
            try
            {
                AddOverUnderlay(pageNumberMainPdf, pageNumberLayPdf, v, h, xOffset, yOffset, opacity, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Does the drawing for both layers; all checks run before anything is imported, so a
        /// rejected call adds nothing to the stamper.
        /// </summary>
        internal void AddOverUnderlay(int pageNumberMainPdf, int pageNumberLayPdf, VAlign? v, HAlign? h,
                                        float xOffset, float yOffset, float opacity,bool under)
        {
            if (MainPdfReader == null)
                throw new InvalidOperationException("No reader found for Main Pdf");

            if (MainPdfStamper == null)
                throw new InvalidOperationException("No stamper found for Main Pdf");

            // The alignments are nullable in the signatures but required here; GetCoordinates by
            // itself would treat null as 0.
            if (v == null)
                throw new InvalidOperationException("V (vertical alignment) is not set correctly");

            if (h == null)
                throw new InvalidOperationException("H (horizontal alignment) is not set correctly");

            // Page 0 gets its own message pointing to 1-based numbering; negative numbers and
            // pages past the end get the general one.
            if (pageNumberMainPdf < 1 || pageNumberMainPdf > inputPdf.NumberOfPages)
            {
                if (pageNumberMainPdf == 0)
                    throw new InvalidOperationException("Invalid page number in main Pdf. Page count starts from 1");

                throw new InvalidOperationException("Invalid page number in main Pdf");
            }

            if (under)
            {
                // The guest page number is checked against the reader for the chosen layer, so
                // only that reader's page count matters.
                if (pageNumberLayPdf < 1 || pageNumberLayPdf > underlayPdf.NumberOfPages)
                {
                    if (pageNumberLayPdf == 0)
                        throw new InvalidOperationException("Invalid page number in Underlay Pdf. Page count starts from 1");

                    throw new InvalidOperationException("Invalid page number in Underlay Pdf");
                }
            }
            else if  (pageNumberLayPdf < 1 || pageNumberLayPdf > overlayPdf.NumberOfPages)
            {
                if (pageNumberLayPdf == 0)
                    throw new InvalidOperationException("Invalid page number in Overlay Pdf. Page count starts from 1");

                throw new InvalidOperationException("Invalid page number in Overlay Pdf");
            }

            try
            {
                //get the template to be inserted
                //peform simple calculations to determine the alignment
                //perform the overlay action
                PdfImportedPage main = mainPdf.GetImportedPage(inputPdf, pageNumberMainPdf);
                // main is imported only so its Width and Height can size and place the guest; it
                // is not drawn.
                PdfImportedPage sec;
                if (under)
                    sec = mainPdf.GetImportedPage(underlayPdf, pageNumberLayPdf);
                else
                    sec = mainPdf.GetImportedPage(overlayPdf, pageNumberLayPdf);

                PdfContentByte cb;
                // Under content is drawn before the page's existing content, so the original
                // covers it; over content is drawn after it and covers the original.
                if (under)
                    cb = mainPdf.GetUnderContent(pageNumberMainPdf);
                else
                    cb = mainPdf.GetOverContent(pageNumberMainPdf);

                // A new graphics state carries the fill opacity for this content layer; for
                // underlays it is always 1.
                PdfGState pdfGState = new PdfGState();
                pdfGState.FillOpacity = opacity;
                cb.SetGState(pdfGState);

                PointInPdf pip;

                //different scaling using scaling factor
                //at least one dimension is bigger in the secondary pdf
                //scaling down
                if (sec.Width > main.Width && sec.Height > main.Height)
                {
                    float secWidthScaleFactor = main.Width / sec.Width;
                    float secHeightScaleFactor = main.Height / sec.Height;

                    pip = GetCoordinates(main.Width, main.Height, sec.Width * secWidthScaleFactor, sec.Height * secHeightScaleFactor,
                                                                                                             h, v);

                    // The matrix arguments are x scale, two shear terms of 0, y scale, then the
                    // translation. The offsets are added after alignment, so they shift the guest
                    // from its aligned spot and can move it past the page edge.
                    cb.AddTemplate(sec, secWidthScaleFactor,0, 0, secHeightScaleFactor, pip.X + xOffset, pip.Y + yOffset);
                }
                else if (sec.Width > main.Width)
                {
                    // Only the width is larger, so one factor keeps the proportions. Example: host
                    // 612x792 and guest 918x400 give 0.667, a 612x266.7 guest, and Middle places
                    // it at y = 396 - 133.3 = 262.7.
                    float scaleFactor = main.Width / sec.Width;
                    pip = GetCoordinates(main.Width, main.Height, sec.Width * scaleFactor, sec.Height * scaleFactor, h, v);

                    cb.AddTemplate(sec, scaleFactor, 0, 0, scaleFactor, pip.X + xOffset, pip.Y + yOffset);
                }
                else if (sec.Height > main.Height)
                {
                    // Only the height is larger, so the factor comes from the heights and is
                    // applied to both axes.
                    float scaleFactor = main.Height / sec.Height;

                    pip = GetCoordinates(main.Width, main.Height, sec.Width * scaleFactor, sec.Height * scaleFactor,
                                                                                                             h, v);
                    cb.AddTemplate(sec, scaleFactor, 0, 0, scaleFactor, pip.X + xOffset, pip.Y + yOffset);
                }
                else
                {
                    //no extra scaling only set position
                    pip = GetCoordinates(main.Width, main.Height, sec.Width, sec.Height, h, v);
                    // The guest already fits, so it is only translated; the offsets apply as in
                    // the scaled cases.
                    cb.AddTemplate(sec, pip.X + xOffset, pip.Y + yOffset);
                }
            }
            catch 
            {
                throw;
            }
        }
    }
}

/*
 * Draws content into one optional-content layer on one page of a PdfDocument. The constructor
 * caches the page size; BeginLayer creates the PdfLayer and opens it on the page's direct content.
 * The Add methods draw into it, and EndLayer or Dispose closes it, so drawing belongs between the
 * two. Positions come in millimetres from the page's top-left corner and are converted to PDF
 * points from the bottom-left. Tooltips and layer links add annotations and fields through the
 * document's stamper or writer, tied together by generated names and by JavaScript or set-state
 * actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET
{
    [ComVisibleAttribute(false)]
    public class Layer: IDisposable
    {
        /// <summary>
        /// Non-null only between BeginLayer and EndLayer; the Add methods draw through it, and
        /// Begin and End use it as the open flag.
        /// </summary>
        private PdfContentByte cb;
        private int pageNr;
        private PdfLayer layer;
        /// <summary>
        /// Page size in points, used by AddText and AddLinkToLayer.
        /// </summary>
        private System.Drawing.SizeF pageSizeF = System.Drawing.SizeF.Empty;
        /// <summary>
        /// Page size in millimetres, used to flip top-based y values in the drawing methods and
        /// passed on to link destinations.
        /// </summary>
        private System.Drawing.SizeF pageSizeMMF = System.Drawing.SizeF.Empty;

        /// <summary>
        /// Null until BeginLayer has run, so every layer handed to AddLinkToLayer must have been
        /// begun.
        /// </summary>
        internal PdfLayer GetLayer()
        {
            return layer;
        }

        public String Title { get; set; }

        /// <summary>
        /// Read only in BeginLayer, so setting it afterwards does not change a PdfLayer that
        /// already exists.
        /// </summary>
        public bool LayerOn { get; set; }
        
        private PdfDocument Document { get; set; }        

        //Layer is created on specified doc
        internal Layer(String title, PdfDocument doc, int pageNr)
        {
            Title = title;
            Document = doc;
            this.pageNr = pageNr;
            pageSizeF = doc.GetPageSize(pageNr, true);
            pageSizeMMF = doc.GetPageSizeMM(pageNr, true);
            LayerOn = false;
        }

        #region "Layer task methods(Adding imager, document, text, annot, lines, rects)"
        /// <summary>
        /// Lets a using block close the layer; after EndLayer, calling it does nothing because cb
        /// is null.
        /// </summary>
        public void Dispose()
        {
            EndLayer();
        }

        public void EndLayer()
        {
            if (cb == null) return;
            // cb is cleared even if ending throws, so a later call does not end the layer a second
            // time.
            try
            {
                cb.EndLayer();
            }
            finally
            {
                cb = null;
            }
        }

        public void BeginLayer()
        {
            //copy all params from this object to class variables
            if (cb != null)
            {
                // Already open: a second call neither creates another PdfLayer nor nests
                // BeginLayer on the stream.
                return;                
            }
            PdfWriter writer = Document.GetWriter();
            // Each open after an EndLayer creates a new PdfLayer, and GetLayer then returns the
            // newest one.
            this.layer = new PdfLayer(Title, writer);
            this.layer.On = LayerOn;
            this.cb = Document.GetDirectContent(pageNr);
            cb.BeginLayer(layer);
        }

        public void AddDocument(PdfDocument doc, int pageNrToAdd)
        {
            if (cb == null) throw new InvalidOperationException("BeginLayer was not called.");
            float left = 0;
            float bottom = 0;
            bool horizPage = false, horizTemplate = false;
            PdfTemplate templ = PdfDocument.CreateTemplateFromFile(doc.GetReader(), Document.GetWriter(), pageNrToAdd, out horizPage, out horizTemplate);
            // With both flags set, the matrix (0,-1,1,0) maps a template point (x,y) to (y, H -
            // x). That is a quarter turn clockwise, with the template's origin moved to the page's
            // top-left corner; left and bottom are 0, so no further offset is added.
            if (horizPage & horizTemplate)
            {
                cb.AddTemplate(templ, 
                    0f, -1f, 
                    1f, 0f, 
                    PdfDocument.MmToPoint(left), Document.GetPageSize(pageNr, true).Height - PdfDocument.MmToPoint(bottom));                
            }
            else
                cb.AddTemplate(templ, PdfDocument.MmToPoint(left), Document.GetPageSize(pageNr, true).Height - PdfDocument.MmToPoint(left) - templ.Height);                
        }

        public void AddDocument(string pdfPath, int pageNrToAdd)
        {
            if (cb == null) throw new InvalidOperationException("BeginLayer was not called.");
            // The source document is disposed once its page has been added.
            using (var doc = PdfDocument.Open(pdfPath, true))
            {
                AddDocument(doc, pageNrToAdd);
            }
        }

        public void AddText(String text, TextOptions opt)
        {
            if (cb == null) throw new InvalidOperationException("BeginLayer was not called.");
            // Delegates with the page height in points and the inverse of opt.EmbedFonts.
            PdfDocument.AddText(cb, text, opt, pageSizeF.Height, !opt.EmbedFonts);
        }

        public void AddImage(System.Drawing.Image img, System.Drawing.RectangleF rect, String tt)
        {
            //conversion of size and position
            Image image = Image.GetInstance(img, null, false);
            // rect.Y is the top edge measured from the page top, so the lower-left corner sits at
            // pageHeight - Y - Height: a 297 mm page with Y 10 and Height 20 puts it 267 mm above
            // the bottom.
            image.SetAbsolutePosition(
                PdfDocument.MmToPoint(rect.X),
                PdfDocument.MmToPoint(pageSizeMMF.Height - rect.Y - rect.Height)
                );
            // ScaleToFit keeps the aspect ratio, so the image can end up narrower or shorter than
            // rect, anchored at its lower-left corner.
            image.ScaleToFit(
                PdfDocument.MmToPoint(rect.Width),
                PdfDocument.MmToPoint(rect.Height)
                );

            // Tags the writer and wraps the image in a marked-content sequence tied to a SPAN
            // under a new Part element, with tt as both Alt and ActualText. Each call adds another
            // Part under the structure tree root.
            cb.PdfWriter.SetTagged2();
            PdfStructureElement structureTreeRoot = new PdfStructureElement(cb.PdfWriter.StructureTreeRoot, new PdfName("Part"));
            structureTreeRoot.Put(PdfName.TYPE, new PdfName("StructElem"));
            PdfStructureElement structure = new PdfStructureElement(structureTreeRoot, PdfName.SPAN);
            structure.Put(PdfName.TYPE, new PdfName("StructElem"));
            structure.Put(PdfName.ALT, new PdfString(tt));
            structure.Put(new PdfName("ActualText"), new PdfString(tt));
            cb.BeginMarkedContentSequence(structure);
            cb.AddImage(image, false);
            cb.EndMarkedContentSequence();
            
        }

        public void AddImage(System.Drawing.Image img, System.Drawing.RectangleF rect, Tooltip tt)
        {
            Image image = Image.GetInstance(img, null, false);
            image.SetAbsolutePosition(
                PdfDocument.MmToPoint(rect.X),
                PdfDocument.MmToPoint(pageSizeMMF.Height - rect.Y - rect.Height)
                );
            image.ScaleToFit(
                PdfDocument.MmToPoint(rect.Width),
                PdfDocument.MmToPoint(rect.Height)
                );
            // The same box in points serves as the area of the note and the hover button and as
            // the anchor of the popup.
            Rectangle bsRect = new Rectangle(
                PdfDocument.MmToPoint(rect.X),
                PdfDocument.MmToPoint(pageSizeMMF.Height - rect.Y - rect.Height),
                PdfDocument.MmToPoint(rect.X + rect.Width),
                PdfDocument.MmToPoint(pageSizeMMF.Height - rect.Y)
                );

            cb.AddImage(image, false);

            // With no tooltip, only the image is drawn.
            if (tt == null) return;

            // Every call draws a fresh number from the shared counter, so one Tooltip used twice
            // gets two distinct names.
            string id = tt.GetID().ToString();

            // The note is named tta<id> and the button ttapb<id>, and the scripts below find both
            // by those names.
            PdfAnnotation annot = PdfAnnotation.CreateText(Document.GetWriter(), bsRect,
                tt.Title, tt.Description, false, "Note");
            annot.Name = "tta" + id;
            annot.Flags = 480;
            // The popup is 6 points wide per character of the longer text, with a minimum of 30
            // characters: short texts give 180 points and a 50-character description 300. It is 90
            // points high and sits right of and above the image's top-right corner.
            int l = Math.Max(tt.Description.Length, tt.Title.Length);
            l = Math.Max(l, 30);
            Rectangle pp = new Rectangle(bsRect.Right, bsRect.Top, bsRect.Right + (6 * l), bsRect.Top + 90);
            PdfAnnotation popUp = PdfAnnotation.CreatePopup(Document.GetWriter(), pp, "", false);
            popUp.Put(PdfName.M, new PdfString(" "));
            // Popup and note point at each other through Parent and Popup.
            popUp.Put(PdfName.PARENT, annot.IndirectReference);
            annot.Put(PdfName.M, new PdfString(" "));
            annot.Put(PdfName.POPUP, popUp.IndirectReference);

            Document.GetStamper().AddAnnotation(annot, pageNr);
            Document.GetStamper().AddAnnotation(popUp, pageNr);

            String js = String.Format(@"var t = this.getAnnot(this.pageNum, 'tta{0}'); t.popupOpen = true;var w = this.getField('ttapb{0}'); w.setFocus();", id);
            String js2 = String.Format(@"var t = this.getAnnot(this.pageNum, 'tta{0}'); t.popupOpen = false;var w = this.getField('ttapb{0}');", id);

            // A pushbutton over the image runs js when the cursor enters (E) and js2 when it
            // leaves (X), opening and then closing the note's popup.
            PdfAnnotation fld = new PushbuttonField(Document.GetWriter(), bsRect, "ttapb" + id).Field;
            fld.Put(PdfName.M, new PdfString(" "));
            PdfAction ac = PdfAction.JavaScript(js, Document.GetWriter());
            fld.SetAdditionalActions(PdfName.E, ac);
            PdfAction ac2 = PdfAction.JavaScript(js2, Document.GetWriter());
            fld.SetAdditionalActions(PdfName.X, ac2);

            // Added through the stamper to this layer's page, as the note and popup are.
            Document.GetStamper().AddAnnotation(fld, pageNr);
        }
        public void AddLine(System.Drawing.PointF p1, System.Drawing.PointF p2, System.Drawing.Color color)
        {
            iTextSharp.text.Color myColor = new iTextSharp.text.Color(color);
            cb.SetColorStroke(myColor);
            // Endpoints are top-based millimetres flipped against the page height: y 20 on a 297
            // mm page becomes 277 mm above the bottom.
            cb.MoveTo(PdfDocument.MmToPoint(p1.X), PdfDocument.MmToPoint(pageSizeMMF.Height - p1.Y));
            cb.LineTo(PdfDocument.MmToPoint(p2.X), PdfDocument.MmToPoint(pageSizeMMF.Height - p2.Y));
            cb.Stroke();
        }

        public void AddRectangle(System.Drawing.RectangleF rf, System.Drawing.Color color, float opacity, Action rectAction)
        {
            PdfGState playGState = new PdfGState();
            // SaveState and RestoreState keep this fill colour and opacity from carrying over into
            // later drawing on the same stream.
            cb.SaveState();
            try
            {
                cb.SetGState(playGState);
                playGState.FillOpacity = opacity;
                iTextSharp.text.Color myColor = new iTextSharp.text.Color(color);
                cb.SetColorFill(myColor);
                cb.Rectangle(
                    PdfDocument.MmToPoint(rf.X),
                    PdfDocument.MmToPoint(pageSizeMMF.Height - (rf.Y + rf.Height)),
                    PdfDocument.MmToPoint(rf.Width),
                    PdfDocument.MmToPoint(rf.Height));
                cb.Fill();
            }
            finally
            {
                cb.RestoreState();
            }

            // The link area is the filled rectangle. The destination uses the target page's
            // rotation and this page's size in millimetres, because Destination subtracts its
            // edges from that height before converting.
            if (rectAction != null)
            {
                PdfAction ac2 = rectAction.CreateAction(pageSizeMMF.Width, pageSizeMMF.Height, Document.GetPageRotation(rectAction.PageNr), Document.GetWriter());
                cb.SetAction(ac2,
                    PdfDocument.MmToPoint(rf.X),
                    PdfDocument.MmToPoint(pageSizeMMF.Height - (rf.Y + rf.Height)),
                    PdfDocument.MmToPoint(rf.X + rf.Width),
                    PdfDocument.MmToPoint(pageSizeMMF.Height - rf.Y));
            }
        }
        #endregion "End of layer task method"

        #region "Add link to layer string method"
        static int fldCounter = 0;

        /// <summary>
        /// Joins fld, the current date and time parts and a static counter, so two names made in
        /// the same millisecond still differ; the fld prefix is what AddLinkToLayer later matches.
        /// </summary>
        static string GetUniqueFldName()
        {
            DateTime now = DateTime.Now;
            return string.Format("fld{0}{1}{2}{3}{4}{5}{6}{7}",
                now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Millisecond, fldCounter++);
        }

        /// <summary>
        /// Adds a button that shows this layer and layersToShow and hides layersToHide plus every
        /// layer in Document.existingLayers.
        /// </summary>
        public void AddLinkToLayer(string text, LayerLinkOptions llo, Layer[] layersToHide, Layer[] layersToShow)
        {
            PdfWriter w = Document.GetWriter();
            PdfStamper s = Document.GetStamper();
            List<PdfLayer> layers = new List<PdfLayer>();
            if (layersToHide != null)
            {
                foreach (var x in layersToHide)
                    if (x != this) layers.Add(x.GetLayer());
            }
            if (Document.existingLayers != null)
            {
                foreach (var x in Document.existingLayers.Values)
                    layers.Add(x);
            }
            // SetOCGstate takes a flat list of "ON" and its layers, then "OFF" and its layers:
            // showing A and hiding B and C gives [ON, A, OFF, B, C]. OFF is added only when
            // something is to be hidden.
            var onList = new ArrayList();
            onList.Add("ON");
            onList.Add(this.GetLayer());
            if (layersToShow != null && layersToShow.Length > 0)
            {
                foreach (var x in layersToShow)
                    if (x != this) onList.Add(x.GetLayer());
            }
            if (layers.Count > 0)
            {
                onList.Add("OFF");
                foreach (var x in layers)
                    onList.Add(x);
            }
            PdfAction action = PdfAction.SetOCGstate(onList, true);

            float x1 = PdfDocument.MmToPoint(llo.X);
            // Here llo.Y is the button's lower edge measured from the top, and the button extends
            // Height upward: Y 50 and Height 10 on a 297 mm page span 247 to 257 mm above the
            // bottom.
            float y1 = this.pageSizeF.Height - PdfDocument.MmToPoint(llo.Y);
            float w1 = PdfDocument.MmToPoint(llo.Width);
            float h1 = PdfDocument.MmToPoint(llo.Height);

            Rectangle rect = new Rectangle(x1, y1, x1 + w1, y1 + h1);
            // Uses the stamper's writer when a stamper exists, otherwise the document's writer.
            PushbuttonField fld = new PushbuttonField(s == null ? w : s.Writer, rect, GetUniqueFldName());
            fld.BackgroundColor = new iTextSharp.text.Color(llo.BackColor);
            fld.TextColor = new iTextSharp.text.Color(llo.TextColor);
            fld.BorderColor = new iTextSharp.text.Color(llo.BorderColor);
            fld.Layout = PushbuttonField.LAYOUT_LABEL_ONLY;
            fld.Font = FontCache.GetFont(llo.FontName, llo.FontSize, llo.Bold, llo.Italic).BaseFont;
            fld.Text = text;

            PdfAnnotation annot = fld.Field;
            // Clicking the button runs the set-state action built above.
            annot.Action = action;

            if (s != null)
            {
                s.AddAnnotation(annot, this.pageNr);
            }
            else if (w != null)
            {
                w.AddAnnotation(annot, this.pageNr);
            }

            // Every field named "fld" with a single widget and a state action also gets this layer
            // added to the state array of its action.
            if (s != null)
                //mark annots, created by PdfStamper
                foreach (string fieldname in s.AcroFields.Fields.Keys)
                {
                    if (fieldname.StartsWith("fld"))
                    {
                        AcroFields.Item fitem = s.AcroFields.GetFieldItem(fieldname);
                        // Fields with more than one widget are skipped.
                        if (fitem.widgets.Count == 1)
                        {
                            PdfDictionary ap = (PdfDictionary)fitem.widgets[0];
                            PdfDictionary normalN = (PdfDictionary)PdfReader.GetPdfObjectRelease(ap.Get(PdfName.A));
                            PdfArray a = normalN == null ? null : (PdfArray)PdfReader.GetPdfObjectRelease(normalN.Get(PdfName.STATE));
                            if (a != null)
                            {
                                // The layer goes at the end of the state array, so it joins
                                // whichever group, ON or OFF, comes last there; for buttons that
                                // hide layers, clicking them now hides this one too.
                                a.Add(this.GetLayer().Ref);
                                s.MarkUsedByCyvebex(ap);
                            }
                        }
                    }
                }
        }
        #endregion "Layer add link string method"
    }
}

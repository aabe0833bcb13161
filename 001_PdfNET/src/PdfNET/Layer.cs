/*
 * Draws onto one page of a PdfDocument inside an iTextSharp optional content layer, so the viewer
 * can show or hide that content. BeginLayer creates the PdfLayer and opens it on the page's direct
 * content. The Add methods draw through that content or add annotations and form buttons through
 * the document's stamper, and EndLayer or Dispose closes the layer. AddDocument and AddText throw
 * unless BeginLayer ran first; the other drawing methods use the content without that check.
 * Positions come in with y measured from the page top and are flipped against a stored page
 * height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Drawing;

namespace PdfNET
{
	/// <summary>
	/// This class represents a layer related operations which can be used in pdf
	/// </summary>
	[ComVisible(false)]
	public class Layer : IDisposable
	{
		/// <summary>
		/// Non-null only between BeginLayer and EndLayer, so it doubles as the flag for whether the
		/// layer is open.
		/// </summary>
		private PdfContentByte cb = null;
		private int pageNr;
		
		private PdfLayer layer = null;
		
		internal PdfLayer GetLayer()
		{
			return this.layer;
		}

		/// <summary>
		/// Shared by all instances and never reset, so names from GetUniqueFldName keep differing
		/// within one process.
		/// </summary>
		private static int fldCounter = 0;

		/// <summary>
		/// Title of Layer; will be rendered in pdf client
		/// </summary>
		public string Title		{ get; set; }
		public bool LayerOn { get; set; }

		/// <summary>
		/// Container of this layer
		/// </summary>
		private PdfDocument Document {		get; set;	}	

		/// <summary>
		/// Both sizes are read once in the constructor. pageSizeF.Height is combined with values
		/// already passed through MmToPoint, while pageSizeMMF.Height is combined with values
		/// before that conversion.
		/// </summary>
		private SizeF pageSizeF = SizeF.Empty;
		private SizeF pageSizeMMF = SizeF.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="title">Title of this layer; will be rendered in pdf client layer list</param>
		/// <param name="doc">Container of this layer</param>
		/// <param name="pageNr">Page number of page; pass result if function "AddLayer" of PdfDocument class</param>
		internal Layer(string title, PdfDocument doc, int pageNr)
		{
			Title = title;
			Document = doc;
			this.pageNr = pageNr;

			this.pageSizeF = doc.GetPageSize(pageNr, true);
			this.pageSizeMMF = doc.GetPageSizeMM(pageNr, true);
			// Layers start hidden unless LayerOn is set before BeginLayer, which copies it to the
			// PdfLayer.
			LayerOn = false;
		}	
	
		public void Dispose()
		{
			EndLayer();						
		}

		public void EndLayer()
		{
			if (cb == null)
				return;

			try
			{
				// The finally clears cb even if EndLayer throws, so a repeated call or Dispose
				// does nothing and BeginLayer can open a new layer.
				cb.EndLayer();
			}
			finally
			{
				cb = null;
			}
		}

		public void BeginLayer()
		{			
			// A second call while the layer is open is ignored rather than nesting layers.
			if (cb != null)
				return;

			var w = this.Document.GetWriter();
			// Each opening makes a fresh PdfLayer, so after EndLayer and a new BeginLayer,
			// GetLayer returns the new one rather than the first.
			layer = new PdfLayer(this.Title, w);
			layer.On = this.LayerOn;
			cb = Document.GetDirectContent(this.pageNr);
			cb.BeginLayer(layer);
		}


		public void AddDocument(PdfDocument doc, int pageNrToAdd)
		{			
			if (cb == null)
				throw new InvalidOperationException("BeginLayer was not called.");

			var offsetXMM = 0f;
			var offsetYMM = 0f;

			bool rotate = false, landscape = false;

			// The source page is copied as a template into this document's writer, with rotate and
			// landscape set by CreateTemplateFromFile.
			var tpl = PdfDocument.CreateTemplateFromFile(doc.GetReader(),  this.Document.GetWriter(), pageNrToAdd, out rotate, out landscape);
			
			// The matrix 0, -1, 1, 0 maps a template point (x, y) to (y, -x) plus the offset, a
			// quarter turn clockwise with its origin pinned at the page top. Otherwise the
			// template sits unturned with its top edge on the page top; an 842-point page and an
			// 842-point template give y 0. Both offsets stay zero, so either way the page lands at
			// the top-left corner.
			if (rotate == true && landscape == true)
				cb.AddTemplate(tpl, 0, -1, 1, 0, PdfDocument.MmToPoint(offsetXMM), this.Document.GetPageSize(pageNr, true).Height - PdfDocument.MmToPoint(offsetYMM));
			else
				cb.AddTemplate(tpl, PdfDocument.MmToPoint(offsetXMM), this.Document.GetPageSize(pageNr, true).Height - PdfDocument.MmToPoint(offsetXMM) - tpl.Height);

		}//AddDocument

		public void AddDocument(string pdfPath, int pageNrToAdd)
		{
			if (cb == null)
				throw new InvalidOperationException("BeginLayer was not called.");

			// The source document is opened only after the cb check passes, and it is disposed
			// once its page is copied.
			using (var doc = PdfDocument.Open(pdfPath, true))
			{
				AddDocument(doc, pageNrToAdd);
			}//using

		}//AddDocument

		public void AddText(string text, TextOptions opt)
		{		
			if (cb == null)
				throw new InvalidOperationException("BeginLayer was not called.");

			// Positioning is left to PdfDocument.AddText, which gets the page height from
			// pageSizeF, not from pageSizeMMF.
			PdfDocument.AddText(cb, text, opt, this.pageSizeF.Height, !opt.EmbedFonts);
		}//AddText
	

		public void AddImage(System.Drawing.Image img, RectangleF rect, string tt)
		{
			iTextSharp.text.Image itextImg = iTextSharp.text.Image.GetInstance(img, null, false);
			// The image's lower-left corner is the rect bottom flipped against the page height:
			// height 297, Y 10 and Height 20 give 267 before MmToPoint. ScaleToFit keeps the
			// aspect ratio, so the image may not fill the whole box.
			itextImg.SetAbsolutePosition(PdfDocument.MmToPoint(rect.X), PdfDocument.MmToPoint(this.pageSizeMMF.Height - (rect.Y + rect.Height)));
			itextImg.ScaleToFit(PdfDocument.MmToPoint(rect.Width), PdfDocument.MmToPoint(rect.Height));

			iTextSharp.text.Rectangle position = new iTextSharp.text.Rectangle(PdfDocument.MmToPoint(rect.X), PdfDocument.MmToPoint(this.pageSizeMMF.Height-(rect.Y + rect.Height)),
								PdfDocument.MmToPoint(rect.X+rect.Width), PdfDocument.MmToPoint(this.pageSizeMMF.Height - rect.Y));
			
			PdfWriter wr = cb.PdfWriter;
			// The image is wrapped in a Part and a Span structure element whose Alt and ActualText
			// carry tt, giving structure-aware readers a text alternative. Each call adds a new
			// Part under the root.
			wr.SetTagged2();
			PdfStructureTreeRoot root = wr.StructureTreeRoot;
			PdfStructureElement part = new PdfStructureElement(root, new PdfName("Part"));
			part.Put(PdfName.TYPE, new PdfName("StructElem"));
			PdfStructureElement span = new PdfStructureElement(part, PdfName.SPAN);
			span.Put(PdfName.TYPE, new PdfName("StructElem"));
			span.Put(PdfName.ALT, new PdfString(tt));
			span.Put(new PdfName("ActualText"), new PdfString(tt));
			// The marked-content sequence ties the drawn image to the span, so the begin and end
			// calls must pair around AddImage.
			cb.BeginMarkedContentSequence(span);
			cb.AddImage(itextImg, false);
			cb.EndMarkedContentSequence();
		}//AddImage

		public void AddImage(System.Drawing.Image img, RectangleF rect, Tooltip tt)
		{
			iTextSharp.text.Image itextImg = iTextSharp.text.Image.GetInstance(img, null, false);
			itextImg.SetAbsolutePosition(PdfDocument.MmToPoint(rect.X), PdfDocument.MmToPoint(this.pageSizeMMF.Height - (rect.Y + rect.Height)));
			itextImg.ScaleToFit(PdfDocument.MmToPoint(rect.Width), PdfDocument.MmToPoint(rect.Height));
						
			iTextSharp.text.Rectangle position = new iTextSharp.text.Rectangle(PdfDocument.MmToPoint(rect.X), PdfDocument.MmToPoint(this.pageSizeMMF.Height-(rect.Y + rect.Height)),
								PdfDocument.MmToPoint(rect.X+rect.Width), PdfDocument.MmToPoint(this.pageSizeMMF.Height - rect.Y));
			
			// The image is drawn even when tt is null; only the tooltip is skipped.
			cb.AddImage(itextImg, false);

			if(tt == null)
				return;

			// GetID bumps a static counter, so each call gets a new id. The annotation name tta
			// plus id and the button name ttapb plus id must match the names the JavaScript below
			// looks up.
			string strID = tt.GetID().ToString();

			PdfAnnotation tooltip = PdfAnnotation.CreateText(Document.GetWriter(), position, tt.Title, tt.Description, false, "Note");
			tooltip.Name = "tta"+ strID; 
			tooltip.Flags = 480;

			int i = Math.Max(tt.Description.Length, tt.Title.Length);
			i = Math.Max(i, 30);
			// The popup starts at the image's top-right corner. It is 90 high and 6 per character
			// wide, counting at least 30 characters; a 10-character title and a 50-character
			// description give a width of 300.
			iTextSharp.text.Rectangle popup = new iTextSharp.text.Rectangle(position.Right, position.Top, position.Right + 6 * i, position.Top + 90);			

			PdfAnnotation popp = PdfAnnotation.CreatePopup(Document.GetWriter(), popup, "", false);
			popp.Put(PdfName.M, new PdfString(" "));
			// Parent and Popup point the two annotations at each other. Both are added to the page
			// through the stamper, not through cb.
			popp.Put(PdfName.PARENT, tooltip.IndirectReference);
			
			tooltip.Put(PdfName.M, new PdfString(" "));
			tooltip.Put(PdfName.POPUP, popp.IndirectReference);

			Document.GetStamper().AddAnnotation(tooltip, pageNr);
			Document.GetStamper().AddAnnotation(popp, pageNr);
			
			//Using a PushButton to get around Acrobat ignoring Mouse Enter-Exit events on annotations not in the AcroForm dictionary.

			string javascript = String.Format("var t = this.getAnnot(this.pageNum, 'tta{0}'); t.popupOpen = true;var w = this.getField('ttapb{0}'); w.setFocus();", strID);		   			
			string javascript2 = String.Format("var t = this.getAnnot(this.pageNum, 'tta{0}'); t.popupOpen = false;var w = this.getField('ttapb{0}');", strID);		   			
			   
			// The button covers the same rectangle as the image. Its E entry action opens the
			// popup and focuses the button, and its X exit action closes the popup again.
			PushbuttonField swallow = new PushbuttonField(Document.GetWriter(), position, "ttapb" + strID);

			PdfFormField pushButton = swallow.Field;			
			pushButton.Put(PdfName.M, new PdfString(" "));

			PdfAction jsAction = PdfAction.JavaScript(javascript, Document.GetWriter());			
			pushButton.SetAdditionalActions(PdfName.E, jsAction);

			PdfAction jsAction2 = PdfAction.JavaScript(javascript2, Document.GetWriter());						
			pushButton.SetAdditionalActions(PdfName.X, jsAction2);

			Document.GetStamper().AddAnnotation(pushButton, pageNr);
        }//AddImage

		public void AddLine(PointF p1, PointF p2, System.Drawing.Color color)
		{
			iTextSharp.text.Color itextColor = new iTextSharp.text.Color(color);
			// The stroke colour is set without SaveState, so it stays in effect for later drawing
			// on cb.
			cb.SetColorStroke(itextColor);

			// Both ends are flipped against the pageSizeMMF height before MmToPoint, like the
			// image and rectangle positions.
			cb.MoveTo(PdfDocument.MmToPoint(p1.X), PdfDocument.MmToPoint(this.pageSizeMMF.Height - p1.Y));
			cb.LineTo(PdfDocument.MmToPoint(p2.X), PdfDocument.MmToPoint(this.pageSizeMMF.Height-p2.Y));
			cb.Stroke();
		}//AddLine

		public void AddRectangle(RectangleF rf, System.Drawing.Color color, float opacity, Action rectAction)
		{
			PdfGState gs1 = new PdfGState();
			// SaveState and RestoreState in try/finally keep the graphics state and fill colour
			// from carrying into later drawing, even if drawing fails.
			cb.SaveState();
			try
			{
				cb.SetGState(gs1);
				gs1.FillOpacity = opacity;

			    iTextSharp.text.Color itextColor = new  iTextSharp.text.Color(color);
			    cb.SetColorFill(itextColor);
			    // Rectangle takes the lower-left corner plus width and height, so only y needs
			    // flipping: height 297, Y 10 and Height 20 put the bottom at 267 before MmToPoint.
			    cb.Rectangle(PdfDocument.MmToPoint(rf.X), PdfDocument.MmToPoint(pageSizeMMF.Height - (rf.Y + rf.Height)), PdfDocument.MmToPoint(rf.Width), PdfDocument.MmToPoint(rf.Height));
			    cb.Fill();
		}
			finally
		{
				cb.RestoreState();
			}

			if (rectAction != null)
			{
				// The rotation comes from the target page, not this layer's page, so the
				// destination is turned for where it lands. The size passed is this page's, in the
				// same units as rf.
				PdfAction act = rectAction.CreateAction(this.pageSizeMMF.Width, this.pageSizeMMF.Height, this.Document.GetPageRotation(rectAction.PageNr), Document.GetWriter());

				// The clickable area is the same rectangle, given as its lower-left and
				// upper-right corners.
				cb.SetAction(act, PdfDocument.MmToPoint(rf.X),
					PdfDocument.MmToPoint(pageSizeMMF.Height - (rf.Y + rf.Height)),
					PdfDocument.MmToPoint(rf.X + rf.Width),
					PdfDocument.MmToPoint(pageSizeMMF.Height - rf.Y));
			}
		}

		private static string GetUniqueFldName()
		{
			// Year through millisecond plus the counter keeps names distinct even within one
			// millisecond. Every name starts with fld, the prefix AddLinkToLayer scans for.
			var n = DateTime.Now;
			string fld = string.Format("fld{0}{1}{2}{3}{4}{5}{6}{7}", n.Year, n.Month, n.Day, n.Hour, n.Minute, n.Second, n.Millisecond, Layer.fldCounter++);
			return fld;
		}//GetUniqueFldName
		
		/// <summary>
		/// This method adds a link with embeded javascript to visiblity layers
		/// </summary>
		/// <param name="text">Text of link</param>
		/// <param name="llo">Link formatting</param>
		/// <param name="layersToHide">Layers which will be hidden by clicking this link</param>
		/// <param name="layersToShow">Layers which will be shown by clicking this link</param>
		public void AddLinkToLayer(string text, LayerLinkOptions llo, Layer[] layersToHide, Layer[] layersToShow)
		{
			var wr = Document.GetWriter();
			var stamper = Document.GetStamper();

			List<PdfLayer> olayers2Hide = new List<PdfLayer>();
		
			//layers to hide
			if (layersToHide != null)
			{
				foreach (var l in layersToHide)
				{
					// This layer is never put on the hide list, so clicking its own link cannot
					// hide it.
					if (l != this)
						olayers2Hide.Add(l.GetLayer());
				}
			}


			//let us hide all existing layers
			if (Document.existingLayers != null)
				foreach (var l in Document.existingLayers.Values)
				{
					olayers2Hide.Add(l);
				}
				
			// The state array lists ON followed by the layers to switch on, then OFF followed by
			// the layers to switch off. This layer always comes first after ON, and every entry of
			// Document.existingLayers lands in the off list.
			ArrayList arrUnSet = new ArrayList();
			arrUnSet.Add("ON");
			arrUnSet.Add(GetLayer());
			
			//layers to show
			if (layersToShow != null && layersToShow.Length > 0)
			{
				foreach (var l in layersToShow)
				{
					if (l != this)
						arrUnSet.Add(l.GetLayer());
				}
			}

			// OFF is written only when there is something to hide, so an empty OFF group is left
			// out.
			if (olayers2Hide.Count > 0)
			{
				arrUnSet.Add("OFF");

				foreach (var l in olayers2Hide)					
					arrUnSet.Add(l);				
			}			

			// The second argument is iTextSharp's preserveRB flag, so radio-button grouping of the
			// layers is kept.
			PdfAction a = PdfAction.SetOCGstate(arrUnSet, true);

			float x = PdfDocument.MmToPoint(llo.X);
			// Y gives the button's bottom edge measured from the page top, and the rectangle grows
			// upward by h. On an 842-point page, a Y that converts to 100 points puts the bottom
			// at 742.
			float y = this.pageSizeF.Height - PdfDocument.MmToPoint(llo.Y);
			float w = PdfDocument.MmToPoint(llo.Width);
			float h = PdfDocument.MmToPoint(llo.Height);

			iTextSharp.text.Rectangle rect = new iTextSharp.text.Rectangle(x, y, x + w, y + h);

			// When the document has a stamper, both the field and its annotation go through it;
			// otherwise the writer is used.
			PushbuttonField button = new PushbuttonField(stamper != null ? stamper.Writer : wr, rect, GetUniqueFldName());
			button.BackgroundColor = new iTextSharp.text.Color(llo.BackColor);
			button.TextColor = new iTextSharp.text.Color(llo.TextColor);			
			button.BorderColor = new iTextSharp.text.Color(llo.BorderColor);
			button.Layout = PushbuttonField.LAYOUT_LABEL_ONLY;
			button.Font = FontCache.GetFont(llo.FontName, llo.FontSize, llo.Bold, llo.Italic).BaseFont;
			button.Text = text;
			
			PdfAnnotation buttonAnno = button.Field;
			buttonAnno.Action = a;
			if (stamper != null)
			{
				stamper.AddAnnotation(buttonAnno, this.pageNr);
			}
			else if(wr != null)
			{
				wr.AddAnnotation(buttonAnno, this.pageNr);
			}

			if (stamper != null)
			{
				// Each earlier fld button with one widget and a state action gets this layer
				// appended to its state array. Because it is appended at the end, it falls into
				// that link's OFF group if there is one and otherwise into its ON group, so older
				// links also switch this layer.
				foreach (string fieldname in stamper.AcroFields.Fields.Keys)
				{
					if (!fieldname.StartsWith("fld"))
						continue;
					
					var fieldItem = stamper.AcroFields.GetFieldItem(fieldname);

					if (fieldItem.widgets.Count != 1)
						continue;

					var pNameDict = fieldItem.widgets[0] as PdfDictionary;
					var actDict = PdfReader.GetPdfObjectRelease(pNameDict.Get(PdfName.A)) as PdfDictionary;
					
					var stateArr = actDict == null ? null : PdfReader.GetPdfObjectRelease(actDict.Get(PdfName.STATE)) as PdfArray;
					// A field without a state action is left alone.
					if (stateArr == null)
						continue;

					stateArr.Add(this.GetLayer().Ref);

					stamper.MarkUsedByCyvebex(pNameDict);
				}//foreach
			}//if

			
		}//AddLinkToLayer
	}//Layer
}//end of namespace PdfNET

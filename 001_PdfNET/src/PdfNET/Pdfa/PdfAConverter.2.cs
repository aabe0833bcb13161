/*
 * Checks a PDF against PDF/A rules and rewrites it toward conformance, recording each finding as a
 * PdfAException in one shared error list. Convert drives the run: InitConverter opens the source
 * through a PdfReader and a PdfStamper that writes into a temporary stream, and the Validate
 * methods walk metadata dates, trailer, catalog, form fields, annotations, outlines and pages,
 * changing dictionaries in place where the converter options allow. Save then adds the output
 * intent and XMP metadata and writes the result to disk. Page validation tokenises content streams
 * to flag unknown operators and to re-encode strings drawn with fonts being replaced, then splices
 * the new bytes into a fresh stream. Findings come from AddError or AddWarning, are marked
 * Corrected by the step that changes the document, and are filtered by NormalizeErrors for the
 * chosen conformance; the reader, stamper and streams live in fields, so one instance serves one
 * conversion at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml.xmp;
using PdfNET.Properties;

namespace PdfNET.Pdfa
{
	/// <summary>
	/// Holds the state of one conversion: the reader and stamper opened by InitConverter, the
	/// temporary output, the error list and the options. SetConformance should be called before
	/// Convert, because the writer setup, the XMP metadata and the final error filter all read the
	/// chosen level.
	/// </summary>
	[ComVisible(false)]
	public class PdfAConverter : IDisposable
	{
		/// <summary>
		/// Source document. After InitConverter it may read a stamped in-memory copy held in
		/// doFinally rather than the file. The Validate methods edit its dictionaries directly, and
		/// the stamper writes those edits out.
		/// </summary>
		internal PdfReader reader;
		/// <summary>
		/// Writes the modified reader into tmpStm. Save closes it, so each stamper serves a single
		/// Convert.
		/// </summary>
		internal PdfStamper stamper;
		/// <summary>
		/// Receives the stamper's output. Save copies it to the destination file once the stamper
		/// has closed.
		/// </summary>
		private PdfTempStream tmpStm;
		/// <summary>
		/// Created per conversion in InitConverter; its Embed method supplies the ICC profile
		/// objects that every colour-space adjustment references.
		/// </summary>
		private EmbeddedColorSpaces ecs;
		/// <summary>
		/// Keeps the stamped copy made by DoFinally alive for as long as the reader built on it is
		/// in use; Dispose releases it.
		/// </summary>
		private PdfTempStream doFinally;
		/// <summary>
		/// One-based number of the page being validated, set by ValidatePages before each page and
		/// used to key collected text.
		/// </summary>
		internal int currentPageNr;

		/// <summary>
		/// Switches that decide which detected problems are corrected in place rather than only
		/// reported.
		/// </summary>
		internal PdfAConverterOptions converterOptions = new PdfAConverterOptions();
		/// <summary>
		/// Every finding of the current run. Convert clears it at the start and NormalizeErrors
		/// filters it at the end.
		/// </summary>
		private List<PdfAException> errors = new List<PdfAException>();
		/// <summary>
		/// Export settings whose Version follows SetConformance. Save passes that version to
		/// ApplyPdfA and then applies the settings to the stamper.
		/// </summary>
		private PdfAExportSettings pex = new PdfAExportSettings(PdfVersion.PdfA1B);
		internal Conformance conformance = Conformance.PdfA1B;

		private Dictionary<PdfObject, PdfAException> toRecompress = new Dictionary<PdfObject, PdfAException>();
		private List<FontResources> fontResources = new List<FontResources>();
		/// <summary>
		/// One string replacement found in a content stream: the byte range start to end in the
		/// original stream and the bytes that replace it. When number is false ReplaceBytes writes
		/// data as a hex string, otherwise it inserts data as it stands.
		/// </summary>
		private class XString
		{
			public int start;
			public int end;
			public byte[] data;
			public bool number;
		}
		/// <summary>
		/// Text gathered per content stream, page and font resource name; ValidatePages gives it a
		/// fresh list on each run.
		/// </summary>
		private List<TextInfo> textInfos = new List<TextInfo>();

		public PdfAConverter()
		{
		}

		/// <summary>
		/// Maps the conformance onto the export settings' version. A value with no branch of its
		/// own, such as the general PdfA, leaves the version as it was.
		/// </summary>
		public void SetConformance(Conformance c)
		{
			conformance = c;

			if (c == Conformance.PdfA1A)
				pex.Version = PdfVersion.PdfA1A;

			if (c == Conformance.PdfA1B)
				pex.Version = PdfVersion.PdfA1B;

			if (c == Conformance.PdfA2A)
				pex.Version = PdfVersion.PdfA2A;

			if (c == Conformance.PdfA2B)
				pex.Version = PdfVersion.PdfA2B;

			if (c == Conformance.PdfA3A)
				pex.Version = PdfVersion.PdfA3A;

			if (c == Conformance.PdfA3B)
				pex.Version = PdfVersion.PdfA3B;
		}

		#region code

		/// <summary>
		/// Runs the full check-and-fix sequence. The order matters: InitConverter must come first
		/// because every later step reads reader and stamper, and Save must come last because it
		/// closes the stamper. Any exception is wrapped in a PdfAException with CanCorrect false,
		/// after the list has been normalised so callers still see the findings collected up to
		/// that point.
		/// </summary>
		public void Convert(string sourcePdf, string destinationPdf)
		{
			// An empty path is rejected the same way as a null one.
			if (string.IsNullOrEmpty(sourcePdf))
				throw new ArgumentNullException("sourcePdf");
			if (string.IsNullOrEmpty(destinationPdf))
				throw new ArgumentNullException("destinationPdf");

			// Findings from an earlier run on this instance are dropped here.
			Errors.Clear();

			try
			{
				InitConverter(sourcePdf);
				ValidateMetaDates();
				ValidateTrailer();
				ValidateCatalog();
				ValidateAcroForm();
				ValidateAnnotations();
				ValidateOutlines();
				ValidatePages();
				Save(destinationPdf);
				// Runs after Save so the corrections Save marks through SolveErrors are set before
				// uncorrected entries lose CanCorrect.
				NormalizeErrors();
			}
			catch(Exception e)
			{
				NormalizeErrors();
				throw new PdfAException(PdfAError.ConversionError, Conformance.PdfA, e) { CanCorrect = false };
			}
		}

		/// <summary>
		/// Disposes the reader, stamper and streams of any earlier run first, so the instance can
		/// be reused for another Convert.
		/// </summary>
		private void InitConverter(string sourcePdf)
		{
			Dispose();

			// May return a reader over a stamped copy held in memory instead of the file itself.
			reader = DoFinally(sourcePdf);

			tmpStm = new PdfTempStream();
			// The false argument makes the stamper write a full rewrite rather than an incremental
			// update, with the header version set to 1.4.
			stamper = new PdfStamper(reader, tmpStm, '4', false);
			stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);

			// The conformance level picks the value given to the writer's PDFXConformance; PDFA1B
			// is the fallback for any level without a branch, including the general PdfA. Save and
			// Final repeat the same mapping, so a new level must be added in all three places.
			var pdfxConf = PdfWriter.PDFA1B;

			if (conformance == Conformance.PdfA1A)
				pdfxConf = PdfWriter.PDFA1A;

			if (conformance == Conformance.PdfA2A)
				pdfxConf = 5;

			if (conformance == Conformance.PdfA2B)
				pdfxConf = 6;

			if (conformance == Conformance.PdfA3A)
				pdfxConf = 7;

			if (conformance == Conformance.PdfA3B)
				pdfxConf = 8;

			stamper.Writer.PDFXConformance = pdfxConf;

			ecs = new EmbeddedColorSpaces(this);
		}

		/// <summary>
		/// Returns a reader for the source. When PdfDemo asks for a stamp, the source is first
		/// written through a second stamper that draws it via Final, the copy is kept in doFinally
		/// and the returned reader reads from it; otherwise the file is read directly.
		/// </summary>
		private PdfReader DoFinally(string sourcePdf)
		{
			if (PdfDemo.dont)
				return new PdfReader(sourcePdf);
			if (!PdfDemo.ShouldAddStamp(Features.Pdf2PdfA))
				return new PdfReader(sourcePdf);

			var s = new PdfTempStream();

			var r = new PdfReader(sourcePdf);
			var st = new PdfStamper(r, s);
			Final(st, r);
			// CloseStream is turned off so closing the stamper leaves s open for the rewind and
			// the new reader.
			st.Writer.CloseStream = false;
			st.Close();
			r.Close();
			// Rewinds so the new reader starts at the first byte of the stamped copy.
			s.Seek(0, SeekOrigin.Begin);

			doFinally = s;
			return new PdfReader(s);
		}

		/// <summary>
		/// Finishes the document: drops unreferenced objects, sets the output intent, applies the
		/// export settings, rebuilds the Info dates and the XMP packet, closes the stamper and
		/// copies the temporary stream to the file. The closing SolveErrors marks the
		/// output-intent, metadata and trailer ID findings as corrected, since the steps above
		/// supply those parts.
		/// </summary>
		private void Save(string file)
		{
			// Runs before and after ApplyPdfA; the second pass can also drop intent objects left
			// unreferenced when ApplyPdfA empties an existing OutputIntents array.
			stamper.Reader.RemoveUnusedObjects();

			// Always called with rgb true, so the RGB profile is the one placed in the output
			// intent whatever the document's colours are.
			ApplyPdfA(stamper, true, pex.Version);
			stamper.Reader.RemoveUnusedObjects();

			// With KeepOriginalMetadata set, the settings first take over values from the reader
			// before being applied.
			if (pex.KeepOriginalMetadata)
				pex.CopyFrom(reader);
			pex.Apply(stamper);

			//metadata
			var moreInfo = new System.util.NullValueDictionary<string, string>();

			// Starts from the stamper's MoreInfo, which ValidateMetaDates may already have filled
			// with adjusted dates, and falls back to the reader's Info for any date still absent.
			foreach (string key in stamper.MoreInfo.Keys)
				moreInfo[key] = stamper.MoreInfo[key];

			if (!moreInfo.ContainsKey("CreationDate"))
				moreInfo["CreationDate"] = stamper.Reader.Info["CreationDate"];
			if (!moreInfo.ContainsKey("ModDate"))
				moreInfo["ModDate"] = stamper.Reader.Info["ModDate"];

			// A date that is missing or fails to decode is replaced by the current time, so both
			// dates are always present when the metadata is written.
			DateTime creationDate = DateTime.Now;
			DateTime modificationDate = DateTime.Now;

			try
			{
				creationDate = PdfDate.Decode(moreInfo["CreationDate"].ToString());
			}
			catch
			{
				creationDate = DateTime.Now;
			}
			try
			{
				modificationDate = PdfDate.Decode(moreInfo["ModDate"].ToString());
			}
			catch
			{
				modificationDate = DateTime.Now;
			}

			// Re-encoding through PdfDate gives both dates one format, and the same strings go to
			// moreInfo for the XMP packet and to the stamper's Info dictionary, so the two copies
			// agree.
			var creationPDate = new PdfDate(creationDate);
			var modificationPDate = new PdfDate(modificationDate);
			moreInfo["CreationDate"] = creationPDate.ToString();
			moreInfo["ModDate"] = modificationPDate.ToString();

			stamper.MoreInfo["CreationDate"] = creationPDate.ToString();
			stamper.MoreInfo["ModDate"] = modificationPDate.ToString();
			var os = new MemoryStream();

			// Same conformance mapping as InitConverter; XmpWriter uses it to decide which
			// conformance entries go into the packet.
			var pdfxConf = PdfWriter.PDFA1B;

			if (conformance == Conformance.PdfA1A)
				pdfxConf = PdfWriter.PDFA1A;

			if (conformance == Conformance.PdfA2A)
				pdfxConf = 5;

			if (conformance == Conformance.PdfA2B)
				pdfxConf = 6;

			if (conformance == Conformance.PdfA3A)
				pdfxConf = 7;

			if (conformance == Conformance.PdfA3B)
				pdfxConf = 8;

			var xmpWriter = new XmpWriter(os, moreInfo, pdfxConf);
			// Closing the XmpWriter completes the packet in os before its bytes are taken with
			// ToArray.
			xmpWriter.Close();

			stamper.XmpMetadata = os.ToArray();
			stamper.WriteStructureTree();
			// Keeps tmpStm open when the stamper closes so it can still be copied to the
			// destination.
			stamper.Writer.CloseStream = false;
			stamper.Close();


			// FileMode.Create overwrites a destination file that already exists.
			using (var fs = new FileStream(file, FileMode.Create))
				tmpStm.CopyTo(fs);


			// These findings were only reported during validation; the output intent, metadata and
			// written trailer replace the parts they concern.
			SolveErrors(new PdfAError[]
							{
								PdfAError.CatalogOutputIntentsMissing,
								PdfAError.OutputConditionIdentifierInfoMissing, 
								PdfAError.OutputConditionIdentifierMissing,
								PdfAError.OutputIntentSubtype,
								PdfAError.OutputProfileMissing, 
								PdfAError.CatalogMetadata,
								PdfAError.TrailerIDMissing
							});
		}

		/// <summary>
		/// Replaces the catalog's output intents with a single GTS_PDFA1 intent whose destination
		/// profile is embedded from the resources: the sRGB profile when rgb is true, otherwise the
		/// FOGRA27 CMYK profile. Versions whose enum value is below 4 are returned from untouched.
		/// An existing OutputIntents array is emptied before the new intent goes in, so exactly one
		/// intent remains.
		/// </summary>
		internal static void ApplyPdfA(PdfStamper stamper, bool rgb, PdfVersion ver)
		{
			if ((int)ver < 4)
				return;

			var pdfDictionary = new PdfDictionary(PdfName.OUTPUTINTENT);

			if (rgb)
			{
				pdfDictionary.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("sRGB IEC61966-2.1"));
				pdfDictionary.Put(PdfName.INFO, new PdfString("sRGB IEC61966-2.1"));
			}
			else
			{
				pdfDictionary.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("Europe ISO Coated FOGRA27"));
				pdfDictionary.Put(PdfName.INFO, new PdfString("Europe ISO Coated FOGRA27"));
			}
			pdfDictionary.Put(PdfName.S, PdfName.GTS_PDFA1);

			PdfICCBased iccprofile = null;

			if (rgb)
				iccprofile = new PdfICCBased(ICC_Profile.GetInstance(Resources.sRGB_Color_Space_Profile));
			else
				iccprofile = new PdfICCBased(ICC_Profile.GetInstance(Resources.EuropeISOCoatedFOGRA27));

			// The Alternate entry is removed from the profile stream before it is written.
			iccprofile.Remove(PdfName.ALTERNATE);
			// The profile is written as an object of its own and referenced, because
			// DestOutputProfile must point to a stream and streams are always indirect.
			pdfDictionary.Put(PdfName.DESTOUTPUTPROFILE, stamper.Writer.AddToBody(iccprofile).IndirectReference);

			var catalogArray = stamper.Reader.Catalog.GetAsArray(PdfName.OUTPUTINTENTS);

			if(catalogArray != null)
			{
				catalogArray.ArrayList.Clear();
				catalogArray.Add(pdfDictionary);
			}
			else
				stamper.Reader.Catalog.Put(PdfName.OUTPUTINTENTS, new PdfArray(pdfDictionary));
		}

		/// <summary>
		/// Keeps findings for PdfA in general plus those whose conformance equals the selected
		/// export version, and drops findings for other levels. Every finding that could be
		/// corrected but was not is switched to CanCorrect false, so the list reflects what
		/// remains. Example: with PdfA1B selected, the PdfA1A warning for a missing Lang is
		/// dropped, while a TrailerIDMissing finding under PdfA stays.
		/// </summary>
		private void NormalizeErrors()
		{
			var arr = new List<PdfAException>();
			foreach (var additionalError in errors)
			{
				if (additionalError.Conformance == Conformance.PdfA)
					arr.Add(additionalError);

				if (additionalError.Conformance == Conformance.PdfA1A && pex.Version == PdfVersion.PdfA1A)
					arr.Add(additionalError);

				if (additionalError.Conformance == Conformance.PdfA1B && pex.Version == PdfVersion.PdfA1B)
					arr.Add(additionalError);

				if (additionalError.Conformance == Conformance.PdfA2A && pex.Version == PdfVersion.PdfA2A)
					arr.Add(additionalError);

				if (additionalError.Conformance == Conformance.PdfA2B && pex.Version == PdfVersion.PdfA2B)
					arr.Add(additionalError);

				if (additionalError.Conformance == Conformance.PdfA3A && pex.Version == PdfVersion.PdfA3A)
					arr.Add(additionalError);

				if (additionalError.Conformance == Conformance.PdfA3B && pex.Version == PdfVersion.PdfA3B)
					arr.Add(additionalError);

				if(additionalError.CanCorrect && !additionalError.Corrected)
					additionalError.CanCorrect = false;
			}
			errors.Clear();
			errors.AddRange(arr);
		}

		/// <summary>
		/// Releases everything one conversion holds and sets the fields to null, so a second call,
		/// as InitConverter makes, finds nothing left to close. Exceptions from closing the stamper
		/// or the reader are swallowed so the remaining fields are still cleared.
		/// </summary>
		public void Dispose()
		{
			if(tmpStm != null)
			{
				tmpStm.Close();
				tmpStm.Dispose();
			}
			tmpStm = null;

			if(doFinally != null)
				doFinally.Dispose();

			doFinally = null;

			try
			{
				if(stamper != null)
					stamper.Close();
				stamper = null;
			}
			catch
			{
			}

			try
			{
				if(reader != null)
					reader.Close();
			}
			catch
			{
			}

			reader = null;
			toRecompress.Clear();
		}

		/// <summary>
		/// Draws the PdfDemo stamp on the over-content of each page of the copy made in DoFinally,
		/// stopping at the first page for which CreateDemo returns null. The writer gets the same
		/// conformance value as the main stamper. A message box appears once when at least one page
		/// was stamped and PdfDemo.isService is false.
		/// </summary>
		private void Final(PdfStamper stm, PdfReader r)
		{
			var pdfxConf = PdfWriter.PDFA1B;

			if (conformance == Conformance.PdfA1A)
				pdfxConf = PdfWriter.PDFA1A;

			if (conformance == Conformance.PdfA2A)
				pdfxConf = 5;

			if (conformance == Conformance.PdfA2B)
				pdfxConf = 6;

			if (conformance == Conformance.PdfA3A)
				pdfxConf = 7;

			if (conformance == Conformance.PdfA3B)
				pdfxConf = 8;

			stm.Writer.PDFXConformance = pdfxConf;

			var addedAtLeastOnce = false;
			for (var i = 1; i <= r.NumberOfPages; i++)
			{
				var cb = stm.GetOverContent(i);
				var s = r.GetPageSizeWithRotation(i);
				// The page size with rotation applied is passed, so the stamp is sized to the page
				// as it is displayed.
				var demo = PdfDemo.CreateDemo(Features.Pdf2PdfA, cb, new SizeF(s.Width, s.Height));
				if (demo == null)
					break;
				demo.Apply();
				addedAtLeastOnce = true;
			}

			if(addedAtLeastOnce)
			{
				if(!PdfDemo.isService)
					MessageBox.Show("PdfNET DEMO - http://www.pdf-vendor.example", "PdfNET - PDF/A-1b Conversion & Validation");
			}
		}

		/// <summary>
		/// Shorthand overloads that all end in the four-argument AddError. Without a conformance
		/// the finding applies to PdfA in general, which NormalizeErrors keeps for every level.
		/// </summary>
		internal PdfAException AddError(PdfAError error)
		{
			return AddError(error, Conformance.PdfA, null, "");
		}

		internal PdfAException AddError(PdfAError error, string message)
		{
			return AddError(error, Conformance.PdfA, null, message);
		}

		internal PdfAException AddError(PdfAError error, Conformance c, string message)
		{
			return AddError(error, c, null, message);
		}

		/// <summary>
		/// Creates the finding, records it in errors and returns that same object, so callers set
		/// ISO, CanCorrect or Corrected on the entry that is already in the list.
		/// </summary>
		internal PdfAException AddError(PdfAError error, Conformance c, Exception innerException, string message)
		{
			var e = innerException == null ? new PdfAException(error, c) : new PdfAException(error, c, innerException);
			e.AdditionalMessage = message;
			errors.Add(e);
			Trace.WriteLine("Error: {0}", e.Message);
			return e;
		}

		internal PdfAException AddError(PdfAError error, Conformance c)
		{
			return AddError(error, c, null, "");
		}

		/// <summary>
		/// Warnings go into the same list as errors but are not returned. The callers in this class
		/// pass PdfA1A, so NormalizeErrors keeps them only when that version is selected.
		/// </summary>
		internal void AddWarning(PdfAError error, Conformance c)
		{
			var e = new PdfAException(error, c, true, null);
			errors.Add(e);
			Trace.WriteLine("Warning: {0}", e.Message);
		}

		internal void AddWarning(PdfAError error, Conformance c, string message)
		{
			var e = new PdfAException(error, c, true, null);
			e.AdditionalMessage = message;
			errors.Add(e);
			Trace.WriteLine("Warning: {0}", e.Message);
		}

		/// <summary>
		/// Marks as corrected each given finding that is still in errors. Matching uses
		/// List.Contains on the objects themselves, so it works with the instances AddError
		/// returned.
		/// </summary>
		internal void SolveErrors(List<PdfAException> errs)
		{
			foreach (PdfAException e in errs)
			{
				if (errors.Contains(e))
					e.Corrected = true;
			}
		}

		/// <summary>
		/// Marks every recorded finding whose error code is in errs as corrected, wherever it was
		/// raised.
		/// </summary>
		internal void SolveErrors(PdfAError[] errs)
		{
			var e = new List<PdfAError>(errs);
			foreach (PdfAException ex in Errors)
			{
				if (e.Contains(ex.Error))
					ex.Corrected = true;
			}
		}

		/// <summary>
		/// Like the overload above, but only for findings whose BaseFontName equals the given name.
		/// </summary>
		internal void SolveErrors(PdfAError[] errs, string baseFontName)
		{
			var e = new List<PdfAError>(errs);
			foreach (PdfAException ex in Errors)
			{
				if (baseFontName == ex.BaseFontName && e.Contains(ex.Error))
					ex.Corrected = true;
			}
		}

		/// <summary>
		/// Reads through the stamper, so it throws before InitConverter or after Dispose, when
		/// stamper is null.
		/// </summary>
		internal PdfWriter Writer
		{
			get { return stamper.Writer; }
		}

		#endregion

		#region properties

		/// <summary>
		/// Null is rejected because validation reads the option groups without null checks.
		/// </summary>
		public PdfAConverterOptions ConverterOptions 
		{
			get { return converterOptions;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("ConverterOptions");
				converterOptions = value;
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy, so it changes when a later Convert runs.
		/// </summary>
		public IList<PdfAException> Errors
		{
			get { return errors; }
		}

		public PdfExportSettings PdfExportSettings
		{
			get { return pex; }
		}

		#endregion

		#region ## Content Stream parsing ##

		/// <summary>
		/// Returns false and records an uncorrectable finding when the stream refers to external
		/// data through F, FFilter or FDecodeParms, or uses a filter outside the supported list;
		/// LZWDecode, for example, fails. A single filter name or an array of names is checked, and
		/// in an array the first unsupported name ends the check. Callers pass PRStream objects and
		/// skip the stream when this returns false.
		/// </summary>
		private bool IsValidFilter(PdfObject objContentStream)
		{
			var s = objContentStream as PRStream;
			var supported = new List<PdfName>(new[]
												{
													PdfName.FLATEDECODE, PdfName.ASCII85DECODE, PdfName.ASCIIHEXDECODE,
													PdfName.RUNLENGTHDECODE,
													PdfName.CCITTFAXDECODE, PdfName.DCTDECODE, new PdfName("JBIG2Decode")
												});
			if(s.Contains(PdfName.F) || s.Contains(PdfName.FFILTER) || s.Contains(PdfName.FDECODEPARMS))
			{
				var pe = AddError(PdfAError.ContentStreamDictionary);
				pe.CanCorrect = false;
				pe.ISO = "6.1.7";
				return false;
			}

			PdfObject filter = null;
			if(s.Contains(PdfName.FILTER))
				filter = PdfReader.GetPdfObjectRelease(s.Get(PdfName.FILTER));

			if(filter != null)
			{
				if(filter.IsArray())
				{
					var arr = PdfReader.GetPdfObjectRelease(filter) as PdfArray;
					foreach (PdfObject o in arr.ArrayList)
					{
						var name = PdfReader.GetPdfObjectRelease(o) as PdfName;
						if(!supported.Contains(name))
						{
							var err = AddError(PdfAError.FilterNotSupported);
							err.ISO = "6.1.10";
							err.CanCorrect = false;
							// The rejected filter name is appended to the message in parentheses.
							err.AdditionalMessage += "(" + name + ")";
							return false;
						}
					}
				}
				else if(filter.IsName())
				{
					var name = PdfReader.GetPdfObjectRelease(filter) as PdfName;
					if(!supported.Contains(name))
					{
						var err = AddError(PdfAError.FilterNotSupported);
						err.ISO = "6.1.10";
						err.CanCorrect = false;
						err.AdditionalMessage += "(" + name + ")";
						return false;
					}
				}

			}
			return true;
		}

		/// <summary>
		/// Values are cast straight from the tokeniser's token type, so their numbering must match
		/// PRTokeniser's.
		/// </summary>
		private enum TokenType
		{
			TK_NUMBER = 1,
			TK_STRING = 2,
			TK_NAME = 3, 
			TK_COMMENT = 4,
			TK_START_ARRAY = 5,
			TK_END_ARRAY = 6,
			TK_START_DIC = 7,
			TK_END_DIC = 8,
			TK_REF = 9,
			TK_OTHER = 10
		}

		/// <summary>
		/// Collects decoded text per content stream, page and font into textInfos and adds each raw
		/// string to its font's Chunks. A content array is walked element by element; image streams
		/// and streams failing IsValidFilter are skipped. The last font name seen decides how each
		/// string is decoded, through ToUnicode or else Differences and the base encoding, and any
		/// parse error ends the scan silently.
		/// </summary>
		[Obsolete("Not finished yet. dont use it.")]
		private void ExtractText(PdfObject objContentStream, PageResources pageRes)
		{
			var stream = objContentStream as PRStream;
			if (stream == null)
			{
				var arr = objContentStream as PdfArray;
				if (arr != null)
				{
					foreach (PdfObject o in arr.ArrayList)
					{
						var streamPdfObject = PdfReader.GetPdfObjectRelease(o);
						ExtractText(streamPdfObject, pageRes);
					}
				}
				return;
			}

			if (!IsValidFilter(objContentStream))
				return;

			PdfName subtype = stream.GetAsName(PdfName.SUBTYPE);
			if (subtype != null && new List<PdfName>(new[] { PdfName.IMAGE }).Contains(subtype))
				return;

			try
			{
				var b = PdfReader.GetStreamBytes(stream);
				var tokeniser = new PRTokeniser(b);
				var parser = new PdfContentParser(tokeniser);
				while (tokeniser.NextToken())
				{
					var tk = ((TokenType) tokeniser.TokenType);
					switch (tk)
					{
						case TokenType.TK_STRING:
							{
								if(pageRes != null && pageRes.LastFontName != null)
								{
									//adds the text to the document ressource
									var s = "";
									DocFont docFont = null;
									try
									{
										docFont = pageRes.DocFonts[pageRes.LastFontName];
									}
									catch
									{
									}

									if(docFont != null)
									{
										var lfn = pageRes.LastFontName.ToString();

										if(docFont.ToUnicode != null)
										{
											try
											{
												s = pageRes.DocFonts[pageRes.LastFontName].ToUnicode.Decode(tokeniser.StringValue);
											}
											catch
											{
											}
										}
										else
										{
											for (int i = 0; i < tokeniser.StringValue.Length; i++)
											{
												char c = tokeniser.StringValue[i];
												if (c == '\r')
													continue;
												if (c == '\n')
													continue;

												if (pageRes.DocFonts[pageRes.LastFontName].Differences.ContainsKey(c))
												{
													c = pageRes.DocFonts[pageRes.LastFontName].Differences[c];
													s += c.ToString();
												}
												else
												{
													var br = LatinCharSetEncoding.CharCodeToUnicodeChar(c, docFont.EncodingStr);
													if (br != '\0')
														c = br;
													s += c.ToString();
												}
											}
										}

										// Text for the same stream, page and font is appended to
										// one entry rather than creating a second one.
										var ti = textInfos.Find(i =>
										{
											if (i.ContentStreamObj == objContentStream && i.PageNr == currentPageNr &&
												i.ResourceName.ToString() == lfn)
												return true;
											return false;
										});

										if (ti == null)
										{
											ti = new TextInfo();
											ti.ContentStreamObj = objContentStream;
											ti.ResourceName = pageRes.LastFontName;
											ti.PageNr = currentPageNr;
											ti.Text.Append(s);
											textInfos.Add(ti);
										}
										else
										{
											ti.Text.Append(s);
										}
									}
									
									if (docFont != null)
										docFont.Chunks.Add(tokeniser.StringValue);
								}
								break;
							}
						case TokenType.TK_NAME:
							{
								var name = new PdfName(tokeniser.StringValue);
								if (pageRes != null && pageRes.FontsDict != null)
								{
									if (pageRes.FontsDict.Contains(name))
										pageRes.LastFontName = name;
								}
								break;
							}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Scans a content stream, or each stream of a content array, reporting unknown operators
		/// and rendering intents, noting colour operators on pageRes, and re-encoding strings drawn
		/// with fonts being replaced. pirNewStream is set only when strings were rewritten, to a
		/// new Flate-compressed stream added to the writer, and stays null otherwise. For an array,
		/// changed elements are swapped for their new references in place; for a single stream the
		/// caller updates Contents.
		/// </summary>
		private void ValidateContentStream(PdfObject objContentStream, PageResources pageRes, out PdfIndirectReference pirNewStream)
		{
			pirNewStream = null;
			var stream = objContentStream as PRStream;
			if (stream == null)
			{
				var arr = objContentStream as PdfArray;
				if (arr != null)
				{
					// Indexes and new references are kept during the walk and applied afterwards,
					// so the array is not modified while it is being enumerated.
					var i = 0;
					var refferences = new Dictionary<int, PdfIndirectReference>();
					foreach (PdfObject o in arr.ArrayList)
					{
						var streamPdfObject = PdfReader.GetPdfObjectRelease(o);
						PdfIndirectReference pir;
						ValidateContentStream(streamPdfObject, pageRes, out pir);
						refferences[i] = pir;
						i++;
					}

					foreach (var reference in refferences)
					{
						if (reference.Value != null)
							arr.ArrayList[reference.Key] = reference.Value;
					}
				}
				return;
			}

			if (!IsValidFilter(objContentStream))
				return;

			PdfName subtype = stream.GetAsName(PdfName.SUBTYPE);
			if (subtype != null && new List<PdfName>(new[] { PdfName.IMAGE }).Contains(subtype))
				return;

			try
			{
				var repList = new List<XString>();

				var b = PdfReader.GetStreamBytes(stream);
				var tokeniser = new PRTokeniser(b);
				var parser = new PdfContentParser(tokeniser);
				var lf = "";
				var prevToken = TokenType.TK_OTHER;
				Trace.WriteLine("Validating content stream...");
				var BIStack = 0;

				while (tokeniser.NextToken())
				{
					var tk = ((TokenType)tokeniser.TokenType);
					switch (tk)
					{
						case TokenType.TK_OTHER:
							{
								// An inline image starts with BI; tokens are skipped up to EI so
								// the image's key-value pairs are not checked as operators.
								if (tokeniser.StringValue == "BI")
								{
									do
									{
										if (!tokeniser.NextToken()) break;
									} while (tokeniser.StringValue != "EI");
									break;
								}

								if (tokeniser.StringValue == "EI")
								{
									BIStack--;
									break;
								}

								if (tokeniser.StringValue == "ID")
								{
									if (BIStack > 0)
									{
										var c = '\0';
										var c2 = '\0';
										while (true)
										{
											var read = tokeniser.Read();
											if (read == -1)
												break;
											c = (char)read;
											if (c == 'I' && c2 == 'E')
												break;
											c2 = c;
										}
										BIStack = 0;
										break;
									}
								}

								if (BIStack > 0)
									break;
								if (string.IsNullOrEmpty(tokeniser.StringValue))
									break;

								// An unknown token right after ID means the tokeniser has run into
								// inline image data, which is skipped byte by byte. Any other
								// unknown token is reported once per occurrence, with the token as
								// the message.
								if (!IsKnownOperator(tokeniser.StringValue))
								{
									if (lf == "ID")
									{
										var c = '\0';
										var c2 = '\0';
										// c2 holds the previous byte, so the loop stops once an
										// 'E' is followed by an 'I', or at the end of the stream.
										while (true)
										{
											var read = tokeniser.Read();
											if (read == -1)
												break;
											c = (char)read;
											if (c == 'I' && c2 == 'E')
												break;
											c2 = c;
										}
										BIStack = 0;
										break;
									}

									AddError(PdfAError.ContentStreamOperator, tokeniser.StringValue);
									break;
								}

								// ri passes only when the token before it is a name among the four
								// standard intents. Example: '/Perceptual ri' passes, while
								// '/Custom ri' is reported as RenderingIntent.
								if (tokeniser.StringValue == "ri")
								{
									if (prevToken == TokenType.TK_NAME && IsValidRenderingIntent(new PdfName(lf)))
									{
										break;
									}

									AddError(PdfAError.RenderingIntent, tokeniser.StringValue);
								}

								// Matching ignores case, so the stroking forms K, G and RG set the
								// same flags as k, g and rg; AdjustColorSpace later uses these
								// flags to choose which default colour spaces to add.
								if (tokeniser.StringValue.ToLower() == "k") pageRes.HasCmyk = true;
								if (tokeniser.StringValue.ToLower() == "g") pageRes.HasGray = true;
								if (tokeniser.StringValue.ToLower() == "rg") pageRes.HasRgb = true;

								break;
							}
						case TokenType.TK_STRING:
							{
								// A string counts only after a font name from the resources has
								// been seen in this stream.
								if (pageRes != null && pageRes.LastFontName != null)
								{
									var s = "";

									DocFont docFont = null;
									try
									{
										docFont = pageRes.DocFonts[pageRes.LastFontName];
									}
									catch
									{

									}

									// CID fonts follow the options of their simple counterparts:
									// CID0 goes with ReplaceStdType1 and CID2 with
									// EmbedTrueTypeFonts.
									bool replaceCidFont = false;
									if(docFont != null)
									{
										if (docFont.Type == DocFont.DocFontType.CID0 || docFont.Type == DocFont.DocFontType.CID2)
										{
											if(docFont.Type == DocFont.DocFontType.CID0 && converterOptions.FontOptions.ReplaceStdType1 ||
												docFont.Type == DocFont.DocFontType.CID2 && converterOptions.FontOptions.EmbedTrueTypeFonts)
												replaceCidFont = true;
										}
									}

									
									// A string is re-encoded only when its font type is one the
									// options ask to replace or embed; all other strings are left
									// as they are.
									if (replaceCidFont ||(docFont != null && (converterOptions.FontOptions.EmbedTrueTypeFonts && docFont.Type == DocFont.DocFontType.TrueType ||
										 converterOptions.FontOptions.ReplaceStdType1 && docFont.Type == DocFont.DocFontType.Type1)))
									{
										//now do it
										var bw = new MemoryStream();
										// A string that can't be decoded or encoded keeps its bytes.
										var encoded = true;

										// With a ToUnicode map the string is decoded to Unicode
										// and encoded again through the replacement font if
										// pageRes has one, otherwise through the original document
										// font.
										if (docFont.ToUnicode != null)
										{
											try
											{
												s = pageRes.DocFonts[pageRes.LastFontName].ToUnicode.Decode(
												  tokeniser.StringValue);

												DebugLog.Append(s);
												var buff = new byte[] { 0x00 };
												if (pageRes.Fonts.ContainsKey(pageRes.LastFontName))
												{
													buff = pageRes.Fonts[pageRes.LastFontName].ConvertToBytes(s);
												}
												else
												{
													buff = pageRes.DocFonts[pageRes.LastFontName].DocumentFont.ConvertToBytes(s);
												}

												// Bytes are kept for splicing only when the current
												// font is in ReplacementFonts; for other fonts the
												// text is only registered through AddString.
												if (pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
												{
													bw.Write(buff,0, buff.Length);
												}

												// A byte count that is neither one nor two per
												// character is logged to DebugLog, but the bytes are
												// still used.
												if (buff.Length != s.Length && buff.Length != s.Length *2)
												{
													DebugLog.Append("\r\nResult not equals with length\r\n");
												}

												pageRes.AddString(pageRes.LastFontName, s);
											}
											catch
											{
												encoded = false;
											}
										}
										else
										{
											// Without a ToUnicode map, each code goes through the
											// font's Differences first and then the Latin encoding
											// named by EncodingStr; CR and LF codes are dropped.
											for (int i = 0; i < tokeniser.StringValue.Length; i++)
											{
												char c = tokeniser.StringValue[i];
												if (c == '\r')
													continue;
												if (c == '\n')
													continue;

												if (pageRes.DocFonts[pageRes.LastFontName].Differences.ContainsKey(c))
												{
													c = pageRes.DocFonts[pageRes.LastFontName].Differences[c];
													s += c.ToString();
												}
												else
												{
													var br = LatinCharSetEncoding.CharCodeToUnicodeChar(c, docFont.EncodingStr);
													// A code the encoding table lacks is kept as it is.
													if (br != '\0')
													{
														c = br;
													}
													s += c.ToString();
												}
											}

											//check encoding of s
											try
											{
												DebugLog.Append(s);
												if (pageRes.Fonts.ContainsKey(pageRes.LastFontName))
												{
													var buff = pageRes.Fonts[pageRes.LastFontName].ConvertToBytes(s);
													if (buff.Length != s.Length && buff.Length != s.Length * 2)
													{
														DebugLog.Append("\r\nResult not equals with length\r\n");
													}
													pageRes.AddString(pageRes.LastFontName, s);
													if (pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
													{
														bw.Write(buff, 0, buff.Length);
													}
												}
												else
												{
													if (pageRes.DocFonts.ContainsKey(pageRes.LastFontName))
													{
														if (pageRes.DocFonts[pageRes.LastFontName].DocumentFont != null)
														{
															var buff = pageRes.DocFonts[pageRes.LastFontName].DocumentFont.ConvertToBytes(s);
															if (buff.Length != s.Length && buff.Length != s.Length * 2)
															{
																DebugLog.Append("\r\nResult not equals with length\r\n");
															}
															if (pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
															{
																bw.Write(buff, 0, buff.Length);
															}
														}
													}
													else
													{
														DebugLog.Append("\r\nfont missing\r\n");
													}

													pageRes.AddString(pageRes.LastFontName, s);
												}
											}
											catch
											{
												//no encoding possible
												encoded = false;
											}
										}
									
										// The replacement range starts one byte before
										// LastStringStart and is recorded only when encoding
										// succeeded and the font is being replaced.
										if (encoded && pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
										{
											var xstr = new XString();
											xstr.start = tokeniser.LastStringStart - 1;
											xstr.end = tokeniser.LastStringEnd;
											xstr.data = bw.ToArray();
											// When end sits neither on the closing ')' nor just
											// past it, it is advanced to the next ')' or to the
											// end of the stream.
											if (b[xstr.end - 1] != 0x29 && b[xstr.end] != 0x29) // )
											{
												while (xstr.end < b.Length && b[xstr.end] != 0x29)
													xstr.end++;
											}

											bw.Dispose();
											repList.Add(xstr);
										}
									}


									if (docFont != null)
										docFont.Chunks.Add(tokeniser.StringValue);
								}
								break;
							}
						case TokenType.TK_NAME:
							{
								var name = new PdfName(tokeniser.StringValue);
								if (pageRes != null && pageRes.FontsDict != null)
								{
									if (pageRes.FontsDict.Contains(name))
										pageRes.LastFontName = name;
								}
								break;
							}
						case TokenType.TK_NUMBER:
							break;
					}
					prevToken = ((TokenType)tokeniser.TokenType);
					lf = tokeniser.StringValue;
				}

				if(repList.Count > 0)
				{
					// Replacements are applied from last to first so earlier offsets stay valid;
					// replacing bytes 10 to 15 with 20 bytes first would shift a range recorded at
					// 40 to 45 by 15.
					for(var i = repList.Count - 1; i >= 0; i--)
						b = ReplaceBytes(b, repList[i].start, repList[i].end, repList[i].data, repList[i].number);

					var newCs = new PdfStream(b);
					newCs.FlateCompress();
					// The rewritten stream is added as a new object; the caller decides whether
					// the page or the array entry points at it. A form XObject keeps its own
					// stream, so that takes the rewritten data too.
					pirNewStream = stamper.Writer.AddToBody(newCs).IndirectReference;
					if (PdfName.FORM.Equals(stream.GetAsName(PdfName.SUBTYPE)))
						stream.SetData(b);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds a new array from src before start, the replacement, then src from end onward. For
		/// a string, data is written as hex between angle brackets, two upper-case digits per byte,
		/// skipping a leading '(' byte; data {0x41, 0x0A} becomes &lt;410A&gt;. With number true,
		/// data is inserted unchanged.
		/// </summary>
		private byte[] ReplaceBytes(byte[] src, int start, int end, byte[] data, bool number)
		{
			using (var ms = new MemoryStream())
			{
				ms.Write(src, 0, start);
				if (!number)
					ms.Write(Encoding.ASCII.GetBytes("<"), 0, 1);

				if (number)
				{
					ms.Write(data, 0, data.Length);
				}
				else
				{
					for (int i = 0; i < data.Length; i++)
					{
						if (i == 0 && data[i] == 0x28)
							continue;

						// Format X drops a leading zero, so PadLeft restores it: 0x0A gives "A",
						// padded to "0A".
						var str = string.Format("{0:X}", data[i]).PadLeft(2, '0');
						var bStr = Encoding.ASCII.GetBytes(str);
						ms.Write(bStr, 0, 2);
					}
				}

				if (!number)
					ms.Write(Encoding.ASCII.GetBytes(">"), 0, 1);

				var endOffset = src.Length - end;

				ms.Write(src, end, endOffset);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Exact, case-sensitive match against the content stream operators accepted here;
		/// ValidateContentStream reports anything else unless it follows ID.
		/// </summary>
		private bool IsKnownOperator(string op)
		{
			var cs = new List<string>((new[]
											{
												"w",
												"J",
												"j",
												"M",
												"d",
												"ri",
												"i",
												"gs",
												"q",
												"Q",
												"cm",
												"m",
												"l",
												"c",
												"v",
												"y",
												"h",
												"re",
												"S",
												"s",
												"f",
												"F",
												"f*",
												"B",
												"B*",
												"b",
												"b*",
												"n",
												"W",
												"W*",
												"BT",
												"ET",
												"Tc",
												"Tw",
												"Tz",
												"TL",
												"Tf",
												"Tr",
												"Ts",
												"Td",
												"TD",
												"Tm",
												"T*",
												"Tj",
												"TJ",
												"'",
												"\"",
												"d0",
												"d1",
												"CS",
												"cs",
												"SC",
												"SCN",
												"sc",
												"scn",
												"G",
												"g",
												"RG",
												"rg",
												"K",
												"k",
												"sh",
												"BI",
												"ID",
												"EI",
												"Do",
												"MP",
												"DP",
												"BMC",
												"BDC",
												"EMC",
												"BX",
												"EX"
											}));

			return cs.Contains(op);
		}

		#endregion

		#region ## Page Validation ##

		/// <summary>
		/// Validates every page in order, keeping currentPageNr in step, and runs ReplaceFonts for
		/// each page's resources only after all pages have been scanned. Pages without Resources
		/// return null from ValidatePage and take no part in font replacement.
		/// </summary>
		private void ValidatePages()
		{
			fontResources.Clear();
			currentPageNr = 0;

			textInfos = new List<TextInfo>();
			var prs = new List<PageResources>();

			for (var i = 1; i <= reader.NumberOfPages; i++)
			{
				currentPageNr = i;
				var page = reader.GetPageNRelease(i);
				Trace.WriteLine(string.Format("Validating page: {0}", i));
				var pr = ValidatePage(page);
				if(pr != null)
					prs.Add(pr);
			}

			//do the replacement
			foreach (var pageResourcese in prs)
				pageResourcese.ReplaceFonts();
		}

		/// <summary>
		/// Returns null for a page without Resources, so its content is not scanned. Resources are
		/// validated before the content; the PageResources built from them collects fonts, strings
		/// and colour flags during the scan, which AdjustColorSpace then reads. A rewritten single
		/// content stream replaces the page's Contents entry, while rewritten array entries are
		/// swapped inside ValidateContentStream.
		/// </summary>
		private PageResources ValidatePage(PdfDictionary dictPage)
		{
			if (!dictPage.Contains(PdfName.RESOURCES))
				return null;

			PageResources pr = null;
			var dictResources = PdfReader.GetPdfObjectRelease(dictPage.Get(PdfName.RESOURCES)) as PdfDictionary;
			if(dictResources != null)
			{
				ValidateResources(dictResources);
				pr = new PageResources(dictResources, this);
			}

			var contentStreams = PdfReader.GetPdfObjectRelease(dictPage.Get(PdfName.CONTENTS));
			if(contentStreams != null)
			{
				if (contentStreams.IsArray() || contentStreams.IsStream())
				{
					PdfIndirectReference pir;
					ValidateContentStream(contentStreams, pr, out pir);

					// For an array the new references were already written into it, so only a
					// single stream needs Contents updated.
					if(contentStreams.IsStream() && pir != null)
						dictPage.Put(PdfName.CONTENTS, pir);
				}
			}

			if(pr != null)
				AdjustColorSpace(pr, dictResources);

			if(dictPage.Contains(PdfName.GROUP))
			{
				var perr = AddError(PdfAError.TransparencyGroup);
				perr.ISO = "6.4";
				if(converterOptions.OtherOptions.RemoveTransparency)
				{
					dictPage.Remove(PdfName.GROUP);
					perr.Corrected = true;
				}
			}

			if(dictPage.Contains(PdfName.AA))
			{
				var perr = AddError(PdfAError.PageAdditionalAction);
				perr.ISO = "6.6.2";
				if(converterOptions.OtherOptions.RemoveAdditionalActions)
				{
					dictPage.Remove(PdfName.AA);
					perr.Corrected = true;
				}
			}

			return pr;
		}

		#endregion

		#region  ## Color Space Handling ##

		/// <summary>
		/// Builds [/ICCBased ref] pointing at the profile that ecs embeds for the given type; each
		/// call builds a new array.
		/// </summary>
		private PdfArray CreateICCBasedArray(CSType type)
		{
			var r = new PdfArray();
			r.Add(PdfName.ICCBASED);
			r.Add(ecs.Embed(type).IndirectReference);
			return r;
		}

		/// <summary>
		/// Adjusts a resource dictionary's ColorSpace entry. A missing entry gets an empty
		/// dictionary; a bare device name is replaced by a reference to the embedded profile; a
		/// four-element Separation array, alone or inside the dictionary, has a device alternate
		/// replaced by an ICCBased array. When the entry is a dictionary, a finding is raised for
		/// CMYK, for RGB, or for RGB when neither was found, and with AdjustColorSpace the Default
		/// and Device keys of that family are set. Any exception ends the method silently.
		/// </summary>
		private void AdjustColorSpaceRes(PdfDictionary dictRes)
		{
			try
			{
				var foundCmyk = false;
				var foundRgb = false;


				PdfDictionary colorSpaceDict = null;

				if (!dictRes.Contains(PdfName.COLORSPACE))
				{
					colorSpaceDict = new PdfDictionary();
					dictRes.Put(PdfName.COLORSPACE, colorSpaceDict);
				}
				else
				{
					colorSpaceDict = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfDictionary;
					if(colorSpaceDict == null)
					{
						var colorSpaceName = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfName;
						if (colorSpaceName != null)
						{
							if (colorSpaceName.Equals(PdfName.DEVICECMYK) || colorSpaceName.Equals(PdfName.DEFAULTCMYK))
							{
								dictRes.Put(PdfName.COLORSPACE, ecs.Embed(CSType.CMYK).IndirectReference);
							}
							else if (colorSpaceName.Equals(PdfName.DEVICERGB) || colorSpaceName.Equals(PdfName.DEFAULTRGB))
							{
								dictRes.Put(PdfName.COLORSPACE, ecs.Embed(CSType.RGB).IndirectReference);
							}
						}
						else
						{
							var mixedColorSpaceArr = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfArray;
							// A Separation array reads [/Separation name alternate tintTransform],
							// so the alternate space sits at index 2.
							if(mixedColorSpaceArr != null && mixedColorSpaceArr.ArrayList.Count == 4)
							{
								var name = mixedColorSpaceArr.ArrayList[0] as PdfName;
								if (name.Equals(PdfName.SEPARATION))
								{
									var n = mixedColorSpaceArr.ArrayList[2] as PdfName;
									if (n != null)
									{
										if (n.Equals(PdfName.DEVICECMYK) || n.Equals(PdfName.DEFAULTCMYK))
										{
											mixedColorSpaceArr.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
											foundCmyk = true;
										}
										else if (n.Equals(PdfName.DEVICERGB) || n.Equals(PdfName.DEFAULTRGB))
										{
											mixedColorSpaceArr.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
											foundRgb = true;
										}
									}
								}
							}
						}
					}
					else //test for other
					{
						try
						{
							foreach (PdfName key in colorSpaceDict.Keys)
							{
								var colorSpaceArrnameValue = PdfReader.GetPdfObjectRelease(colorSpaceDict.Get(key)) as PdfArray;
								if (colorSpaceArrnameValue == null || colorSpaceArrnameValue.ArrayList.Count != 4)
									continue;

								var name = colorSpaceArrnameValue.ArrayList[0] as PdfName;
								if(name.Equals(PdfName.SEPARATION))
								{
									var n = colorSpaceArrnameValue.ArrayList[2] as PdfName;
									if (n.Equals(PdfName.DEVICECMYK) || n.Equals(PdfName.DEFAULTCMYK))
									{
										colorSpaceArrnameValue.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
										foundCmyk = true;
									}
									else if (n.Equals(PdfName.DEVICERGB) || n.Equals(PdfName.DEFAULTRGB))
									{
										colorSpaceArrnameValue.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
										foundRgb = true;
									}
								}
							}
						}
						catch
						{
						}
					}
				}
				//add the ICCBased colorspace
				//always add device colorspace because of a missing default colorspace dict
				if (colorSpaceDict != null)
				{
					if(foundCmyk)
					{
						var perr = AddError(PdfAError.ColorInfoNotClear);
						perr.CanCorrect = true;
						perr.ISO = "6.2.3";
						if (converterOptions.ColorOptions.AdjustColorSpace)
						{
							perr.Corrected = true;
							colorSpaceDict.Put(PdfName.DEFAULTCMYK, CreateICCBasedArray(CSType.CMYK));
							colorSpaceDict.Put(PdfName.DEVICECMYK, CreateICCBasedArray(CSType.CMYK));
						}
					}

					if(foundRgb)
					{
						var perr = AddError(PdfAError.ColorInfoNotClear);
						perr.CanCorrect = true;
						perr.ISO = "6.2.3";
						if (converterOptions.ColorOptions.AdjustColorSpace)
						{
							perr.Corrected = true;
							colorSpaceDict.Put(PdfName.DEFAULTRGB, CreateICCBasedArray(CSType.RGB));
							colorSpaceDict.Put(PdfName.DEVICERGB, CreateICCBasedArray(CSType.RGB));
						}
					}

					// With no family detected, the RGB profile is installed as the default, so a
					// dictionary without Separation spaces still receives DefaultRGB and
					// DeviceRGB.
					if(!foundRgb && !foundCmyk)
					{
						var perr = AddError(PdfAError.ColorInfoNotClear);
						perr.CanCorrect = true;
						perr.ISO = "6.2.3";
						if (converterOptions.ColorOptions.AdjustColorSpace)
						{
							perr.Corrected = true;
							colorSpaceDict.Put(PdfName.DEFAULTRGB, CreateICCBasedArray(CSType.RGB));
							colorSpaceDict.Put(PdfName.DEVICERGB, CreateICCBasedArray(CSType.RGB));
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Adjusts an image XObject's own ColorSpace. A device name becomes an ICCBased array for
		/// that family; a two-element array of another family gets its second entry replaced by the
		/// RGB profile; a Separation with a device alternate gets that alternate replaced. The
		/// resources dictionary only receives an empty ColorSpace dictionary when it has none.
		/// </summary>
		private void AdjustColorSpaceResImage(PdfDictionary dictXobject, PdfDictionary resourcesDict)
		{
			try
			{
				var foundCmyk = false;
				var foundRgb = false;

				PdfDictionary colorSpaceDict = null;

				if (!resourcesDict.Contains(PdfName.COLORSPACE))
				{
					colorSpaceDict = new PdfDictionary();
					resourcesDict.Put(PdfName.COLORSPACE, colorSpaceDict);
				}
 

				//get the cs
				var colorSpaceName = PdfReader.GetPdfObjectRelease(dictXobject.Get(PdfName.COLORSPACE)) as PdfName;
				if (colorSpaceName != null)
				{
					if (colorSpaceName.Equals(PdfName.DEVICECMYK) || colorSpaceName.Equals(PdfName.DEFAULTCMYK))
					{
						var perr = AddError(PdfAError.ColorInfoNotClear);
						perr.CanCorrect = true;
						perr.ISO = "6.2.3";
						if (converterOptions.ColorOptions.AdjustColorSpace)
						{
							var newArr = new PdfArray();
							newArr.Add(PdfName.ICCBASED);
							newArr.Add(ecs.Embed(CSType.CMYK).IndirectReference);
							dictXobject.Put(PdfName.COLORSPACE, newArr);
							perr.Corrected = true;
						}
					}
					else if (colorSpaceName.Equals(PdfName.DEVICERGB) || colorSpaceName.Equals(PdfName.DEFAULTRGB))
					{
						var perr = AddError(PdfAError.ColorInfoNotClear);
						perr.CanCorrect = true;
						perr.ISO = "6.2.3";
						if (converterOptions.ColorOptions.AdjustColorSpace)
						{
							var newArr = new PdfArray();
							newArr.Add(PdfName.ICCBASED);
							newArr.Add(ecs.Embed(CSType.RGB).IndirectReference);

							dictXobject.Put(PdfName.COLORSPACE, newArr);
							perr.Corrected = true;
						}
					}
				}
				else
				{
					var mixedColorSpaceArr = PdfReader.GetPdfObjectRelease(dictXobject.Get(PdfName.COLORSPACE)) as PdfArray;
					// A two-element colour space that is neither ICCBased nor CIE-based (CalGray,
					// CalRGB and Lab keep their parameter dictionary) has its second entry replaced
					// by the RGB profile.
					if(mixedColorSpaceArr != null && mixedColorSpaceArr.ArrayList.Count == 2)
					{
						var family = mixedColorSpaceArr.ArrayList[0] as PdfName;
						if(!family.Equals(PdfName.ICCBASED) && !family.Equals(PdfName.CALRGB) && !family.Equals(new PdfName("CalGray")) && !family.Equals(new PdfName("Lab")))
						{
							mixedColorSpaceArr.ArrayList[1] = CreateICCBasedArray(CSType.RGB);
						}
					}
					else if(mixedColorSpaceArr != null && mixedColorSpaceArr.ArrayList.Count == 4)
					{
						var name = mixedColorSpaceArr.ArrayList[0] as PdfName;
						if (name.Equals(PdfName.SEPARATION))
						{
							var n = mixedColorSpaceArr.ArrayList[2] as PdfName;
							if (n != null)
							{
								if (n.Equals(PdfName.DEVICECMYK) || n.Equals(PdfName.DEFAULTCMYK))
								{
									mixedColorSpaceArr.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
									foundCmyk = true;
								}
								else if (n.Equals(PdfName.DEVICERGB) || n.Equals(PdfName.DEFAULTRGB))
								{
									mixedColorSpaceArr.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
									foundRgb = true;
								}
							}
						}

						// After a Separation alternate was replaced, AdjustColorSpace overwrites
						// the image's whole ColorSpace with the plain ICCBased space of that
						// family.
						if(foundCmyk)
						{
							var perr = AddError(PdfAError.ColorInfoNotClear);
							perr.CanCorrect = true;
							perr.ISO = "6.2.3";
							if (converterOptions.ColorOptions.AdjustColorSpace)
							{
								var newArr = new PdfArray();
								newArr.Add(PdfName.ICCBASED);
								newArr.Add(ecs.Embed(CSType.CMYK).IndirectReference);
								dictXobject.Put(PdfName.COLORSPACE, newArr);
								perr.Corrected = true;
							}
						}

						if(foundRgb)
						{
							var perr = AddError(PdfAError.ColorInfoNotClear);
							perr.CanCorrect = true;
							perr.ISO = "6.2.3";
							if (converterOptions.ColorOptions.AdjustColorSpace)
							{
								var newArr = new PdfArray();
								newArr.Add(PdfName.ICCBASED);
								newArr.Add(ecs.Embed(CSType.RGB).IndirectReference);
								dictXobject.Put(PdfName.COLORSPACE, newArr);
								perr.Corrected = true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				
			}
		}

		/// <summary>
		/// Runs after the page's content scan, so HasCmyk, HasRgb and HasGray reflect the operators
		/// used. A ColorSpace dictionary is created only when such operators were seen and
		/// AdjustColorSpace is on. Example: a page using only rg with no ColorSpace entry ends with
		/// DeviceRGB and DefaultRGB pointing at the RGB profile and a corrected finding; a page
		/// using only g gets an empty dictionary and no finding.
		/// </summary>
		private void AdjustColorSpace(PageResources pr, PdfDictionary dictRes)
		{
			var foundCmyk = false;
			var foundRgb = false;
			
			PdfDictionary colorSpaceDict = null;

			if (!dictRes.Contains(PdfName.COLORSPACE))
			{
				if ((pr.HasCmyk || pr.HasRgb || pr.HasGray) && converterOptions.ColorOptions.AdjustColorSpace)
				{
					colorSpaceDict = new PdfDictionary();
					dictRes.Put(PdfName.COLORSPACE, colorSpaceDict);
				}
			}
			else
			{
				colorSpaceDict = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfDictionary;
				if(colorSpaceDict == null)
				{
					var colorSpaceName = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfName;
					if (colorSpaceName != null)
					{
						if (colorSpaceName.Equals(PdfName.DEVICECMYK) || colorSpaceName.Equals(PdfName.DEFAULTCMYK))
						{
							dictRes.Put(PdfName.COLORSPACE, ecs.Embed(CSType.CMYK).IndirectReference);
						}
						else if (colorSpaceName.Equals(PdfName.DEVICERGB) || colorSpaceName.Equals(PdfName.DEFAULTRGB))
						{
							dictRes.Put(PdfName.COLORSPACE, ecs.Embed(CSType.RGB).IndirectReference);
						}
					}
				}
				else //test for other
				{
					try
					{
						foreach (PdfName key in colorSpaceDict.Keys)
						{
							var colorSpaceArrnameValue = PdfReader.GetPdfObjectRelease(colorSpaceDict.Get(key)) as PdfArray;
							if (colorSpaceArrnameValue == null || colorSpaceArrnameValue.ArrayList.Count != 4)
								continue;

							var name = colorSpaceArrnameValue.ArrayList[0] as PdfName;
							if (name.Equals(PdfName.INDEXED))
							{
								// An Indexed array reads [/Indexed base hival lookup], so its base
								// space sits at index 1.
								var refPdfName = colorSpaceArrnameValue.ArrayList[1] as PdfName;
								if (refPdfName != null && refPdfName.Equals(PdfName.DEVICECMYK))
								{
									var baseEmbedded = new PdfArray();
									baseEmbedded.ArrayList.Add(PdfName.ICCBASED);
									baseEmbedded.ArrayList.Add(ecs.Embed(CSType.CMYK).IndirectReference);
									colorSpaceArrnameValue.ArrayList[1] = baseEmbedded;
									foundCmyk = true;
								}
							}
							else if (name.Equals(PdfName.SEPARATION))
							{
								var n = colorSpaceArrnameValue.ArrayList[2] as PdfName;
								if (n != null)
								{
									if (n.Equals(PdfName.DEVICECMYK) || n.Equals(PdfName.DEFAULTCMYK))
									{
										colorSpaceArrnameValue.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
										foundCmyk = true;
									}
									else if (n.Equals(PdfName.DEVICERGB) || n.Equals(PdfName.DEFAULTRGB))
									{
										colorSpaceArrnameValue.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
										foundRgb = true;
									}
								}
							}
						}
					}
					catch
					{
					}
				}
			}
			//add the ICCBased colorspace
			//always add device colorspace because of a missing default colorspace dict
			if (colorSpaceDict != null)
			{
				// Each family seen either in operators or in replaced arrays raises one finding
				// and, with AdjustColorSpace, gets both its Default and Device key.
				if(pr.HasCmyk || foundCmyk)
				{
					var perr = AddError(PdfAError.ColorInfoNotClear);
					perr.CanCorrect = true;
					perr.ISO = "6.2.3";
					if(converterOptions.ColorOptions.AdjustColorSpace)
					{
						perr.Corrected = true;
						colorSpaceDict.Put(PdfName.DEFAULTCMYK, CreateICCBasedArray(CSType.CMYK));
						colorSpaceDict.Put(PdfName.DEVICECMYK, CreateICCBasedArray(CSType.CMYK));
					}
						
				}

				if(pr.HasRgb || foundRgb)
				{
					var perr = AddError(PdfAError.ColorInfoNotClear);
					perr.CanCorrect = true;
					perr.ISO = "6.2.3";
					if (converterOptions.ColorOptions.AdjustColorSpace)
					{
						perr.Corrected = true;
						colorSpaceDict.Put(PdfName.DEVICERGB, CreateICCBasedArray(CSType.RGB));
						colorSpaceDict.Put(PdfName.DEFAULTRGB, CreateICCBasedArray(CSType.RGB));
					}
				}
			}
		}

		#endregion

		#region ## Ressource Validation ##

		/// <summary>
		/// Checks ExtGState entries and XObjects first, then colour spaces. When ColorSpace is held
		/// directly as a dictionary, AdjustColorSpaceRes runs and each array entry is checked:
		/// Separation and Indexed spaces with a DeviceCMYK alternate or base are reported and, with
		/// AdjustColorSpace, replaced; any other family outside ICCBased, CalRGB and Pattern is
		/// reported as uncorrectable. Otherwise AdjustColorSpaceRes handles the entry alone.
		/// </summary>
		private void ValidateResources(PdfDictionary dictRes)
		{
			var dictExtGS = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.EXTGSTATE)) as PdfDictionary;
			if (dictExtGS != null)
				ValidateExtGState(dictExtGS);

			var objXObj = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.XOBJECT));
			if (objXObj != null)
				ValidateXObject(objXObj, dictRes);

			var dictCS = dictRes.Get(PdfName.COLORSPACE) as PdfDictionary;

			if (dictCS != null)
			{
				AdjustColorSpaceRes(dictRes);

				
				foreach (PdfName key in dictCS.Keys)
				{
					var colorSpace = PdfReader.GetPdfObjectRelease(dictCS.Get(key));

					if (colorSpace.IsArray())
					{
						var arr = colorSpace as PdfArray;
						var name = arr.GetAsName(0);
						if (name.Equals(PdfName.SEPARATION) || name.Equals(PdfName.INDEXED))
						{
							// An Indexed space has its base at 1, a Separation its alternate at 2.
							var at = name.Equals(PdfName.INDEXED) ? 1 : 2;
							var nameObj = arr.GetAsName(at);
							if (nameObj != null && nameObj.Equals(PdfName.DEVICECMYK))
							{
								var perr = AddError(PdfAError.ColorInfoNotClear);
								perr.CanCorrect = true;
								perr.ISO = "6.2.3";
								if (converterOptions.ColorOptions.AdjustColorSpace)
								{
									arr.ArrayList[at] = CreateICCBasedArray(CSType.CMYK);
									perr.Corrected = true;
								}
							}
						}
						else if (!name.Equals(PdfName.ICCBASED) && !name.Equals(PdfName.CALRGB) && !name.Equals(PdfName.PATTERN))
						{
							var perr = AddError(PdfAError.ColorInfoNotClear);
							perr.CanCorrect = false;
							perr.ISO = "6.2.3";
						}
					}
				}
			}
			else
			{
				AdjustColorSpaceRes(dictRes);
			}
		}

		/// <summary>
		/// Accepts an XObject dictionary, whose values are validated one by one, or a single
		/// XObject stream. Forms with Ref are rejected at once; OPI and Subtype2 are reported; a
		/// form with resources has its content scanned and its fonts replaced immediately rather
		/// than after all pages. For any stream with Resources those are validated recursively, and
		/// a transparency Group is reported and, with RemoveTransparency, removed.
		/// </summary>
		private void ValidateXObject(PdfObject objXObj, PdfDictionary resourcesDic)
		{
			if (objXObj.IsDictionary())
			{
				var dictXObject = objXObj as PdfDictionary;

				foreach (var o in dictXObject.Keys)
				{
					if (o is PdfObject)
					{
						var key2 = o as PdfName;
						var objXObj2 = PdfReader.GetPdfObjectRelease(dictXObject.Get(key2));
						ValidateXObject(objXObj2, resourcesDic);
					}
				}
			}
			else if (objXObj.IsStream())
			{
				var streamDict = objXObj as PRStream;
				if (streamDict.Contains(PdfName.SUBTYPE))
				{
					var subtype = streamDict.GetAsName(PdfName.SUBTYPE);
					if (subtype.Equals(PdfName.FORM))
					{
						if (streamDict.Contains(new PdfName("Ref")))
						{
							var perr = AddError(PdfAError.XObject);
							perr.CanCorrect = false;
							perr.ISO = "6.2.6";
							return;
						}

						if (streamDict.Contains(new PdfName("OPI")))
						{
							var perr = AddError(PdfAError.XObject);
							perr.CanCorrect = false;
							perr.ISO = "6.2.5";
						}

						if (streamDict.Contains(new PdfName("Subtype2")))
						{
							var perr = AddError(PdfAError.XObject);
							perr.CanCorrect = false;
							perr.ISO = "6.2.5";
						}

						PageResources pr = null;
						if (streamDict.Contains(PdfName.RESOURCES))
						{
							var resources = PdfReader.GetPdfObjectRelease(streamDict.Get(PdfName.RESOURCES)) as PdfDictionary;
							if (resources != null)
							{
								pr = new PageResources(resources, this);
							}
						}

						if (pr != null)
						{
							PdfIndirectReference pirDummy;
							ValidateContentStream(streamDict, pr, out pirDummy);
							pr.ReplaceFonts();
						}
					}
					else if (subtype.Equals(PdfName.PS))
					{
						var perr = AddError(PdfAError.XObject);
						perr.ISO = "6.2.7";
						perr.CanCorrect = false;
					}
					else if (subtype.Equals(PdfName.IMAGE))
					{
						// Interpolate is set to false rather than removed, and the finding is
						// marked corrected whatever the options say.
						if (streamDict.Contains(PdfName.INTERPOLATE))
						{
							var perr = AddError(PdfAError.XObjectImage);
							perr.ISO = "6.2.4";
							perr.CanCorrect = true;
							perr.Corrected = true;
							streamDict.Put(PdfName.INTERPOLATE, new PdfBoolean(false));
						}

						if (streamDict.Contains(new PdfName("Alternates")))
						{
							var perr = AddError(PdfAError.XObjectImage);
							perr.ISO = "";
							perr.CanCorrect = false;
						}

						if (streamDict.Contains(new PdfName("OPI")))
						{
							var perr = AddError(PdfAError.XObjectImage);
							perr.ISO = "6.2.4";
							perr.CanCorrect = false;
						}

						if (streamDict.Contains(PdfName.INTENT))
						{
							var intent = PdfReader.GetPdfObjectRelease(streamDict.Get(PdfName.INTENT)) as PdfName;
							if(!IsValidRenderingIntent(intent))
							{
								var perr = AddError(PdfAError.RenderingIntent);
								perr.CanCorrect = false;
								perr.ISO = "6.2.4";
							}
						}

						if (streamDict.Contains(PdfName.SMASK))
						{
							PdfAException perr = null;
							{
								var smask = PdfReader.GetPdfObjectRelease(streamDict.Get(PdfName.SMASK)) as PdfName;
								if (smask != null)
								{
									if (!smask.Equals(PdfName.NONE))
									{
										perr = AddError(PdfAError.XObject);
										perr.ISO = "6.4";
									}
								}
							}

							if (perr != null && converterOptions.OtherOptions.RemoveTransparency)
							{
								streamDict.Remove(PdfName.SMASK);
								perr.Corrected = true;
							}
						}

						if (streamDict.Contains(PdfName.COLORSPACE))
						{
							AdjustColorSpaceResImage(streamDict, resourcesDic);
						}

						PdfIndirectReference pirDummy;
						// Image streams return from ValidateContentStream right after
						// IsValidFilter, so this only checks the image's filters.
						ValidateContentStream(streamDict, null, out pirDummy);
					}

					// Runs for forms as well, after their content scan, and for images that carry
					// Resources.
					if (streamDict.Contains(PdfName.RESOURCES))
					{
						var resources = PdfReader.GetPdfObjectRelease(streamDict.Get(PdfName.RESOURCES)) as PdfDictionary;
						if (resources != null)
							ValidateResources(resources);
					}

					if (streamDict.Contains(PdfName.GROUP))
					{
						PdfAException perr = null;

						var g = PdfReader.GetPdfObjectRelease(streamDict.Get(PdfName.GROUP)) as PdfDictionary;
						if (g != null && g.Contains(PdfName.S))
						{
							var s = PdfReader.GetPdfObjectRelease(g.Get(PdfName.S)) as PdfName;
							if (s != null)
							{
								if (s.Equals(PdfName.TRANSPARENCY))
								{
									perr = AddError(PdfAError.XObject);
									perr.ISO = "6.4";
								}
							}
						}

						if (converterOptions.OtherOptions.RemoveTransparency && perr != null)
						{
							streamDict.Remove(PdfName.GROUP);
							perr.Corrected = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks one graphics state dictionary and then recurses into every value that is itself a
		/// dictionary, which covers both the ExtGState resource dictionary and each named state
		/// inside it. Blend modes other than Normal or Compatible, alpha values other than 1,
		/// transfer functions and soft masks other than None are reported; each is removed when its
		/// option is set.
		/// </summary>
		private void ValidateExtGState(PdfDictionary dictExtGS)
		{
			// OPM is removed without a finding when the conformance enum value is above 2.
			if ((int)conformance > 2)
				dictExtGS.Remove(PdfName.OPM);


			if (dictExtGS.Contains(PdfName.BM))
			{
				var errs = new List<PdfAException>();

				var bm = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.BM));
				if (bm != null)
				{
					if (bm.IsName())
					{
						if (!bm.Equals(new PdfName("Normal")) && !bm.Equals(new PdfName("Compatible")))
						{
							var perr = AddError(PdfAError.ExtGState);
							perr.ISO = "6.4";
							errs.Add(perr);
						}
					}
					else if (bm.IsArray())
					{
						foreach (PdfObject o in (bm as PdfArray).ArrayList)
						{
							var name = PdfReader.GetPdfObjectRelease(o) as PdfName;
							if (name != null)
							{
								if (!name.Equals(new PdfName("Normal")) && !name.Equals(new PdfName("Compatible")))
								{
									var perr = AddError(PdfAError.ExtGState);
									perr.ISO = "6.4";
									errs.Add(perr);
								}
							}
						}
					}
				}

				//remove bm if invalid
				if (errs.Count > 0 && converterOptions.OtherOptions.RemoveTransparency)
				{
					dictExtGS.Remove(PdfName.BM);
					SolveErrors(errs);
				}
			}

			if (dictExtGS.Contains(PdfName.ca_))
			{
				PdfAException perr = null;
				var ca = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.ca_)) as PdfNumber;
				if(ca != null)
				{
					// A value is reported unless it equals 1 as integer, float and double alike;
					// 0.5 has IntValue 0 and is reported, while 1 and 1.0 pass.
					if (ca.IntValue != 1 || ca.FloatValue != 1 || ca.DoubleValue != 1)
					{
						perr = AddError(PdfAError.ExtGState);
						perr.ISO = "6.4";
					}
				}
				

				if (perr != null && converterOptions.OtherOptions.RemoveTransparency)
				{
					dictExtGS.Remove(PdfName.ca_);
					perr.Corrected = true;
				}
			}
				
			if (dictExtGS.Contains(PdfName.CA))
			{
				PdfAException perr = null;
				var ca = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.CA)) as PdfNumber;
				if (ca != null)
				{
					if (ca.IntValue != 1 || ca.FloatValue != 1 || ca.DoubleValue != 1)
					{
						perr = AddError(PdfAError.ExtGState);
						perr.ISO = "6.4";

					}
				}

				if (perr != null && converterOptions.OtherOptions.RemoveTransparency)
				{
					dictExtGS.Remove(PdfName.CA);
					perr.Corrected = true;
				}
			}

			if (dictExtGS.Contains(new PdfName("TR")))
			{
				var perr = AddError(PdfAError.ExtGState);
				perr.ISO = "6.2.8";
				if(converterOptions.OtherOptions.AdjustExtGState)
				{
					dictExtGS.Remove(new PdfName("TR"));
					perr.Corrected = true;
				}
			}

			if (dictExtGS.Contains(new PdfName("TR2")))
			{
				var tr2 = PdfReader.GetPdfObjectRelease(dictExtGS.Get(new PdfName("TR2"))) as PdfName;
				// TR2 is allowed only as the name Default; a function or any other name is
				// reported.
				if (tr2 == null || !tr2.Equals(new PdfName("Default")))
				{
					var perr = AddError(PdfAError.ExtGState);
					perr.ISO = "6.2.8";
					if(converterOptions.OtherOptions.AdjustExtGState)
					{
						dictExtGS.Remove(new PdfName("TR2"));
						perr.Corrected = true;
					}
				}
			}


			if (dictExtGS.Contains(PdfName.SMASK))
			{
				var smask = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.SMASK));

				PdfAException perr = null;
				if(smask != null)
				{
					if (!smask.IsName())
					{
						perr = AddError(PdfAError.ExtGState);
						perr.ISO = "6.4";
					}
					else if (!smask.Equals(PdfName.NONE))
					{
						perr = AddError(PdfAError.ExtGState);
						perr.ISO = "6.4";
					}
				}

				if (converterOptions.OtherOptions.RemoveTransparency && perr != null)
				{
					dictExtGS.Remove(PdfName.SMASK);
					perr.Corrected = true;
				}
			}

			if (dictExtGS.Contains(PdfName.RI))
			{
				var intent = PdfReader.GetPdfObject(dictExtGS.Get(PdfName.RI)) as PdfName;
				if (intent != null && !IsValidRenderingIntent(intent))
				{
					var perr = AddError(PdfAError.RenderingIntent);
					perr.CanCorrect = false;
					perr.ISO = "6.2.9";
				}
			}

			// Keys removed above are no longer present, so only the remaining values are visited.
			foreach (PdfObject k in dictExtGS.Keys)
			{
				var rdict = PdfReader.GetPdfObjectRelease(dictExtGS.Get(k as PdfName)) as PdfDictionary;
				if (rdict != null)
					ValidateExtGState(rdict);
			}
		}

		/// <summary>
		/// True only for the four standard intent names; a null name returns false.
		/// </summary>
		private bool IsValidRenderingIntent(PdfName name)
		{
			var cs = new List<PdfName>(new[]
											{
												new PdfName("RelativeColorimetric"),
												new PdfName("AbsoluteColorimetric"),
												new PdfName("Perceptual"),
												new PdfName("Saturation")
											});
			return cs.Contains(name);
		}

		#endregion

		#region ## Form & StructTree & Outline Validation ##

		/// <summary>
		/// NeedAppearances set to true is reported as uncorrectable; each field the reader lists in
		/// its AcroForm is then checked for actions.
		/// </summary>
		private void ValidateAcroForm()
		{
			if (reader.AcroForm == null)
				return;

			var needAppearances = PdfReader.GetPdfObjectRelease(reader.AcroForm.Get(PdfName.NEEDAPPEARANCES)) as PdfBoolean;
			if (reader.AcroForm.Contains(PdfName.NEEDAPPEARANCES) && needAppearances != null && needAppearances.BooleanValue)
			{
				var perr = AddError(PdfAError.AcroFormNeedAppearance);
				perr.ISO = "6.9";
				perr.CanCorrect = false;
			}

			if(reader.AcroForm.Fields == null || reader.AcroForm.Fields.Count == 0)
				return;

			foreach (PRAcroForm.FieldInformation fi in reader.AcroForm.Fields)
			{
				var fiDict = (PdfDictionary)PdfReader.GetPdfObjectRelease(fi.Ref);
				ValidateField(fiDict);
			}
		}

		/// <summary>
		/// A field with AA or A is reported; with RemoveAdditionalActions both entries are removed
		/// and the finding gets its ISO clause and the corrected mark.
		/// </summary>
		private void ValidateField(PdfDictionary fiDict)
		{
			if (fiDict.Contains(PdfName.AA) || fiDict.Contains(PdfName.A))
			{
				var perr = AddError(PdfAError.AcroFormFieldAA);
				if(converterOptions.OtherOptions.RemoveAdditionalActions)
				{
					perr.ISO = "6.9";
					perr.Corrected = true;
					if (fiDict.Contains(PdfName.AA))
						fiDict.Remove(PdfName.AA);

					if (fiDict.Contains(PdfName.A))
						fiDict.Remove(PdfName.A);
				}
			}
		}

		/// <summary>
		/// For each page, validates every annotation in Annots and, with
		/// RemoveNotAllowedAnnotations, removes those that ValidateAnnotationDict marks for
		/// removal, marking their findings corrected. Entries are collected first and removed after
		/// the loop, so index j stays valid while walking the array.
		/// </summary>
		private void ValidateAnnotations()
		{
			for (var i = 1; i <= reader.NumberOfPages; i++)
			{
				var p = reader.GetPageNRelease(i);
				if (p.Contains(PdfName.ANNOTS))
				{
					var arr = PdfReader.GetPdfObjectRelease(p.Get(PdfName.ANNOTS)) as PdfArray;
					if(arr != null)
					{
						var removeList = new List<PdfObject>();
						for (var j = 0; j < arr.ArrayList.Count; j++)
						{
							var annDict = PdfReader.GetPdfObjectRelease(arr.ArrayList[j] as PdfObject) as PdfDictionary;
							if(annDict != null)
							{
								var remove = false;
								var removeErrs = new List<PdfAException>();
								ValidateAnnotationDict(annDict, out remove, removeErrs);
								if(remove && converterOptions.OtherOptions.RemoveNotAllowedAnnotations)
								{
									// The array's own entry, usually a reference, is what Remove finds.
									removeList.Add(arr.ArrayList[j] as PdfObject);
									SolveErrors(removeErrs);
								}
							}
						}

						foreach (PdfObject o in removeList)
							arr.ArrayList.Remove(o);
					}
				}
			}
		}

		/// <summary>
		/// Starts at the outline root's First item; ValidateOutline walks siblings through Next and
		/// recurses into children.
		/// </summary>
		private void ValidateOutlines()
		{
			var outlines = PdfReader.GetPdfObjectRelease(reader.Catalog.Get(PdfName.OUTLINES)) as PdfDictionary;
			if (outlines == null)
				return;

			ValidateOutline(PdfReader.GetPdfObjectRelease(outlines.Get(PdfName.FIRST)) as PdfDictionary);
		}

		/// <summary>
		/// An item with both Dest and A is reported, and with AdjustBookmarks its A is dropped so
		/// Dest remains. A remaining action is checked with ValidateAction and removed when
		/// prohibited and RemoveNotAllowedActions is set. Children are handled by recursion on
		/// First, siblings by the loop on Next.
		/// </summary>
		private void ValidateOutline(PdfDictionary outl)
		{
			while (outl != null)
			{
				if(outl.Contains(PdfName.DEST) && outl.Contains(PdfName.A))
				{
					var perr = AddError(PdfAError.OutlineDictionary);
					perr.ISO = "";
					if(converterOptions.OtherOptions.AdjustBookmarks)
					{
						perr.Corrected = true;
						outl.Remove(PdfName.A);
					}
				}

				if (outl.Contains(PdfName.A))
				{
					var action = PdfReader.GetPdfObjectRelease(outl.Get(PdfName.A)) as PdfDictionary;
					if(action != null)
					{
						var remove = false;
						var removeErrs = new List<PdfAException>();
						ValidateAction(action, ref remove, removeErrs);
						if(remove && converterOptions.OtherOptions.RemoveNotAllowedActions)
						{
							outl.Remove(PdfName.A);
							SolveErrors(removeErrs);
						}
					}
				}

				var firstNext = PdfReader.GetPdfObjectRelease(outl.Get(PdfName.FIRST)) as PdfDictionary;
				if (firstNext != null)
					ValidateOutline(firstNext);

				outl = PdfReader.GetPdfObjectRelease(outl.Get(PdfName.NEXT)) as PdfDictionary;
			}
		}

		/// <summary>
		/// Sets remove and returns at once for annotations without Subtype, of a prohibited type or
		/// of a type outside the supported list. Otherwise it fixes the annotation in place: AA, a
		/// CA below full opacity, flags, C and IC colours, extra appearance states, and prohibited
		/// actions in A and PA. errs gathers the findings so the caller can mark them corrected
		/// when it removes the annotation.
		/// </summary>
		private void ValidateAnnotationDict(PdfDictionary annDict, out bool remove, List<PdfAException> errs)
		{
			remove = false;
			var subtype = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.SUBTYPE)) as PdfName;
			if(subtype == null)
			{
				var p = AddError(PdfAError.AnnotDictionary);
				errs.Add(p);
				remove = true;
				return;
			}

			if(IsAnnotationProhibited(subtype))
			{
				var perr = AddError(PdfAError.AnnotProhibited, subtype.ToString());
				perr.ISO = "6.5.2";
				remove = true;
				errs.Add(perr);
				return;
			}

			if(!IsAnnotationSupported(subtype))
			{
				var perr = AddError(PdfAError.AnnotNotSupported, subtype.ToString());
				perr.ISO = "6.5.2";
				remove = true;
				errs.Add(perr);
				return;
			}

			if(annDict.Contains(PdfName.AA))
			{
				var perr =  AddError(PdfAError.AnnotAdditionalAction, subtype.ToString());
				perr.ISO = "6.6.2";
				if(converterOptions.OtherOptions.RemoveAdditionalActions)
				{
					annDict.Remove(PdfName.AA);
					perr.Corrected = true;
					errs.Add(perr);
				}
			}

			if(annDict.Contains(PdfName.CA))
			{
				var ca = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.CA)) as PdfNumber;
				if(ca != null)
				{

					var transparency = false;
					// Transparency needs all three readings to differ from 1; 0.5 gives IntValue
					// 0, FloatValue 0.5 and DoubleValue 0.5, so CA is removed without any option
					// check.
					if (ca.IntValue != 1 && ca.FloatValue != 1 && ca.DoubleValue != 1)
						transparency = true;

					if (transparency)
					{
						var perr = AddError(PdfAError.AnnotTransparency, subtype.ToString());
						perr.ISO = "6.5.3";
						annDict.Remove(PdfName.CA);
						perr.Corrected = true;
						errs.Add(perr);
					}
				}
			}

			//Print flag is required, hidden and noview not
			var f = 0;
			// Print must be set and Hidden, NoView and Invisible cleared; Text annotations also
			// need NoZoom and NoRotate. A missing F is always reported and starts from 0.
			PdfAException perr2 = null;
			if (annDict.Contains(PdfName.F))
			{
				var fl = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.F)) as PdfNumber;
				if (fl != null)
				{
					var val = fl.IntValue;
					var changed = false;
					if ((val & PdfAnnotation.FLAGS_PRINT) != PdfAnnotation.FLAGS_PRINT) //print
					{
						changed = true;
					}

					if ((val & PdfAnnotation.FLAGS_NOVIEW) != 0)
					{
						changed = true;
					}

					if ((val & PdfAnnotation.FLAGS_INVISIBLE) != 0)
					{
						changed = true;
					}

					if ((val & PdfAnnotation.FLAGS_HIDDEN) != 0)
					{
						changed = true;
					}

					if(subtype.Equals(PdfName.TEXT))
					{
						if((val & PdfAnnotation.FLAGS_NOZOOM) != PdfAnnotation.FLAGS_NOZOOM)
						{
							changed = true;
						}

						if((val & PdfAnnotation.FLAGS_NOROTATE) != PdfAnnotation.FLAGS_NOROTATE)
						{
							changed = true;
						}
					}

					if (changed)
						perr2 = AddError(PdfAError.AnnotFlag, subtype.ToString());

					f = val;
				}
			}
			else
				perr2 = AddError(PdfAError.AnnotFlag, subtype.ToString());

			// The corrected value is computed in every case. Example: a Link with F = 2 (Hidden)
			// lacks Print and is reported; 2 | 4 gives 6, clearing Hidden gives 4, which
			// AdjustAnnotations writes back.
			f |= PdfAnnotation.FLAGS_PRINT;
			f &= ~PdfAnnotation.FLAGS_HIDDEN;
			f &= ~PdfAnnotation.FLAGS_NOVIEW;
			f &= ~PdfAnnotation.FLAGS_INVISIBLE;

			if(subtype.Equals(PdfName.TEXT))
			{
				f |= PdfAnnotation.FLAGS_NOZOOM;
				f |= PdfAnnotation.FLAGS_NOROTATE;
			}

			if(perr2 != null)
			{
				perr2.ISO = "6.5.3";
				errs.Add(perr2);
			}
				

			if(converterOptions.OtherOptions.AdjustAnnotations && perr2 != null)
			{
				annDict.Put(PdfName.F, new PdfNumber(f));
				perr2.Corrected = true;
			}
				


			//Content Warning
			if(!annDict.Contains(PdfName.CONTENTS))
			{
				// A missing Contents entry only adds a PdfA1A warning and changes nothing.
				AddWarning(PdfAError.AnnotContents, Conformance.PdfA1A);
			}

			//C or IC
			if(annDict.Contains(PdfName.C) || annDict.Contains(new PdfName("IC")))
			{
				var perr = AddError(PdfAError.AnnotIC, subtype.ToString());
				perr.ISO = "6.5.3";
				errs.Add(perr);
				if(converterOptions.OtherOptions.AdjustAnnotations)
				{
					annDict.Remove(PdfName.C);
					annDict.Remove(new PdfName("IC"));
					perr.Corrected = true;
				}
			}

			//Appearance
			if(annDict.Contains(PdfName.AP))
			{
				var ap = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.AP)) as PdfDictionary;
				if(ap != null)
				{
					PdfAException perr = null;
					// The appearance dictionary may hold only N. Any other key, such as R or D, is
					// reported and removed regardless of options, and N is validated as an XObject
					// with no resources dictionary.
					if(ap.Size != 1 || !ap.Contains(PdfName.N))
					{
						perr = AddError(PdfAError.AnnotDictionary, subtype.ToString());
						perr.ISO = "6.5.3";
						errs.Add(perr);
					}

					if(ap.Contains(PdfName.N))
					{
						var xobject = PdfReader.GetPdfObjectRelease(ap.Get(PdfName.N));
						ValidateXObject(xobject, null);
					}

					if(perr != null)
					{
						var removeList = new List<PdfObject>();

						// Keys are gathered first and removed afterwards, because the dictionary
						// cannot change while its keys are enumerated.
						foreach (PdfObject key in ap.Keys)
						{
							if(PdfName.N.Equals(key))
								continue;

							removeList.Add(key);
						}

						foreach (PdfObject o in removeList)
							ap.Remove(o as PdfName);
						perr.Corrected = true;
					}
				}
			}
			
			//A
			if(annDict.Contains(PdfName.A))
			{
				var action = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.A)) as PdfDictionary;
				if(action != null)
				{
					var removeAction = false;
					var removeErrs = new List<PdfAException>();
					ValidateAction(action, ref removeAction, removeErrs);
					if (removeAction && converterOptions.OtherOptions.RemoveNotAllowedActions)
					{
						annDict.Remove(PdfName.A);
						SolveErrors(removeErrs);
					}
				}
			}

			//PA
			if (annDict.Contains(new PdfName("PA")))
			{
				var action = PdfReader.GetPdfObjectRelease(annDict.Get(new PdfName("PA"))) as PdfDictionary;
				if (action != null)
				{
					var removeAction = false;
					var removeErrs = new List<PdfAException>();
					ValidateAction(action, ref removeAction, removeErrs);
					if (removeAction && converterOptions.OtherOptions.RemoveNotAllowedActions)
					{
						annDict.Remove(new PdfName("PA"));
						SolveErrors(removeErrs);
					}
				}
			}
		}
		
		/// <summary>
		/// Sets remove and stops for an action without S or with an unsupported type; otherwise
		/// follows Next, which may be one action or an array, checking each chained action with the
		/// same remove flag and errs list. Because remove is shared by ref, one bad action anywhere
		/// in the chain causes the whole entry that holds the chain to be removed.
		/// </summary>
		private void ValidateAction(PdfDictionary dictAction, ref bool remove, List<PdfAException> errs)
		{
			if(!dictAction.Contains(PdfName.S))
			{
				var perr = AddError(PdfAError.ActionDictionary);
				perr.CanCorrect = true;
				remove = true;
				errs.Add(perr);
				return;
			}

			var actionType = PdfReader.GetPdfObjectRelease(dictAction.Get(PdfName.S)) as PdfName;
			if(!IsActionSupported(actionType, dictAction))
			{
				var perr = AddError(PdfAError.ActionProhibited, actionType.ToString());
				perr.CanCorrect = true;
				perr.ISO = "6.6.1";
				remove = true;
				errs.Add(perr);
				return;
			}

			if(dictAction.Contains(PdfName.NEXT))
			{
				var next = PdfReader.GetPdfObjectRelease(dictAction.Get(PdfName.NEXT));
			
				if(next.IsArray())
				{
					var arr = next as PdfArray;
					foreach (PdfObject o in arr.ArrayList)
					{
						var d = PdfReader.GetPdfObjectRelease(o) as PdfDictionary;
						if(d != null)
						{
							ValidateAction(d, ref remove, errs);
						}
					}
				}
				else if(next.IsDictionary())
				{
					ValidateAction(next as PdfDictionary, ref remove, errs);
				}
			}
		}

		/// <summary>
		/// Rejects the listed prohibited types first, then allows Named actions only for FirstPage,
		/// LastPage, NextPage and PrevPage, and any other type only if it is in the supported list.
		/// Example: /S /Named /N /Print returns false, while /S /URI returns true.
		/// </summary>
		private bool IsActionSupported(PdfName type, PdfDictionary dictAction)
		{
			var notsupported = new[]
								{
									PdfName.IMPORTDATA, PdfName.JAVASCRIPT, PdfName.LAUNCH, new PdfName("Movie"), PdfName.RESETFORM,
									new PdfName("SetState"), new PdfName("Sound")
								};

			foreach (var pdfName in notsupported)
			{
				if(pdfName.Equals(type))
					return false;
			}

			//only this named actions are allowed
			if(type.Equals(PdfName.NAMED))
			{
				// A Named action without an N name is treated as unsupported.
				var supportedNames = new[] {PdfName.FIRSTPAGE, PdfName.LASTPAGE, PdfName.NEXTPAGE, PdfName.PREVPAGE};
				var isAllowed = false;
				var n = PdfReader.GetPdfObjectRelease(dictAction.Get(PdfName.N)) as PdfName;
				if(n == null)
					return false;

				foreach (var pdfName in supportedNames)
				{
					if(n.Equals(pdfName))
					{
						isAllowed = true;
						break;
					}
				}
				if(!isAllowed)
					return false;
			}
			else
			{
				var supported = new[]
								{
									PdfName.GOTO, PdfName.GOTOR, new PdfName("Thread"), PdfName.URI, PdfName.HIDE, PdfName.SUBMITFORM
								};
				var isSupported = false;
				foreach (var pdfName in supported)
				{
					if(pdfName.Equals(type))
					{
						isSupported = true;
						break;
					}
				}

				if(!isSupported)
					return false;
			}

			return true;
		}

		private bool IsAnnotationSupported(PdfName subtype)
		{
			var supported = new PdfName[]
								{
									PdfName.TEXT, PdfName.LINK, PdfName.FREETEXT, PdfName.LINE, PdfName.SQUARE, PdfName.CIRCLE,
									PdfName.HIGHLIGHT, PdfName.UNDERLINE, new PdfName("Squiggly"), PdfName.STRIKEOUT, PdfName.STAMP,
									PdfName.INK, PdfName.POPUP, PdfName.WIDGET, new PdfName("PrinterMark"), new PdfName("TrapNet")
								};
			foreach (var pdfName in supported)
			{
				if(pdfName.Equals(subtype))
					return true;
			}
			return false;
		}

		/// <summary>
		/// ValidateAnnotationDict checks this before IsAnnotationSupported, so these types are
		/// reported as prohibited rather than as unsupported.
		/// </summary>
		private bool IsAnnotationProhibited(PdfName subtype)
		{
			var prohibited = new PdfName[]
								{
									PdfName.FILEATTACHMENT, new PdfName("Sound"), new PdfName("Movie")
								};
			foreach (var pdfName in prohibited)
			{
				if(pdfName.Equals(subtype))
					return true;
			}
			return false;
		}

		#endregion

		#region ## Trailer & Catalog Validation ##

		/// <summary>
		/// Encryption can't be corrected. A missing ID is only reported here; Save's SolveErrors
		/// marks it corrected after writing.
		/// </summary>
		private void ValidateTrailer()
		{
			if(reader.Trailer.Contains(PdfName.ENCRYPT))
			{
				var perr = AddError(PdfAError.TrailerEncrypted, Conformance.PdfA);
				perr.ISO = "6.1.3";
				perr.CanCorrect = false;
			}

			if (!reader.Trailer.Contains(PdfName.ID))
			{
				var perr = AddError(PdfAError.TrailerIDMissing, Conformance.PdfA);
				perr.CanCorrect = true;
				perr.ISO = "6.1.3";
			}
		}

		/// <summary>
		/// Checks catalog-level entries: additional actions, Lang and StructTreeRoot as PdfA1A
		/// warnings, Metadata, OpenAction, embedded files and JavaScript in Names, optional content
		/// and output intents. Removal depends on the matching option. Output-intent and metadata
		/// findings are left uncorrected here because Save replaces those parts and marks them
		/// corrected.
		/// </summary>
		private void ValidateCatalog()
		{
			if(reader.Catalog.Contains(PdfName.AA))
			{
				var perr = AddError(PdfAError.CatalogAdditionalActions);
				perr.ISO = "6.6.2";
				perr.CanCorrect = true;
				if(converterOptions.OtherOptions.RemoveAdditionalActions)
				{
					perr.Corrected = true;
					reader.Catalog.Remove(PdfName.AA);
				}
			}

			if(!reader.Catalog.Contains(PdfName.LANG))
				AddWarning(PdfAError.CatalogLangMissing, Conformance.PdfA1A);

			if(!reader.Catalog.Contains(PdfName.METADATA))
			{
				var perr = AddError(PdfAError.CatalogMetadata);
				perr.CanCorrect = true;
				perr.ISO = "6.7.2";
			}

			if(reader.Catalog.Contains(PdfName.OPENACTION))
			{
				var p = PdfReader.GetPdfObjectRelease(reader.Catalog.Get(PdfName.OPENACTION));
				// Only a dictionary OpenAction is an action; an array is a destination and is not
				// checked.
				if(p != null && !p.IsArray() && p.IsDictionary())
				{
					var path = p as PdfDictionary;
					var remove = false;
					var errs = new List<PdfAException>();
					ValidateAction(path, ref remove, errs);
					if(remove && converterOptions.OtherOptions.RemoveNotAllowedActions)
					{
						reader.Catalog.Remove(PdfName.OPENACTION);
						SolveErrors(errs);

					}
				}
			}

			if(reader.Catalog.Contains(PdfName.NAMES))
			{
				var setNames = reader.Catalog.GetAsDict(PdfName.NAMES);
				if(setNames.Contains(PdfName.EMBEDDEDFILES))
				{
					var perr = AddError(PdfAError.CatalogNamesEmbeddedFiles);
					perr.CanCorrect = true;
					perr.ISO = "6.1.11";
					if(converterOptions.OtherOptions.RemoveEmbeddedFiles)
					{
						perr.Corrected = true;
						setNames.Remove(PdfName.EMBEDDEDFILES);
					}
				}

				if (setNames.Contains(PdfName.JAVASCRIPT))
				{
					var perr = AddError(PdfAError.CatalogNamesJavaScript);
					perr.CanCorrect = true;
					perr.ISO = "6.1.11";
					if(converterOptions.OtherOptions.RemoveJavaScript)
					{
						perr.Corrected = true;
						setNames.Remove(PdfName.JAVASCRIPT);
					}
				}
			}

			if(reader.Catalog.Contains(PdfName.OCPROPERTIES))
			{
				var perr = AddError(PdfAError.CatalogOptionalContent);
				perr.CanCorrect = true;
				perr.ISO = "6.1.13";
				if(converterOptions.OtherOptions.RemoveOptionalContent)
				{
					perr.Corrected = true;
					reader.Catalog.Remove(PdfName.OCPROPERTIES);
				}
			}

			if(!reader.Catalog.Contains(PdfName.OUTPUTINTENTS))
				AddError(PdfAError.CatalogOutputIntentsMissing).ISO = "6.2.2";
			else
			{
				var arr = reader.Catalog.GetAsArray(PdfName.OUTPUTINTENTS);
				PdfIndirectReference iccprofile = null;
				// Every intent needs S equal to GTS_PDFA1, OutputConditionIdentifier, Info and
				// DestOutputProfile. The first profile reference seen becomes the reference point;
				// a later intent whose profile has a different object number or generation is
				// reported as ColorProfileNotClear.
				for (var i = 0; i < arr.ArrayList.Count; i ++)
				{
					var d = PdfReader.GetPdfObjectRelease(arr.ArrayList[i] as PdfObject) as PdfDictionary;
					if(d != null)
					{
						if (!d.Contains(PdfName.S))
							AddError(PdfAError.OutputIntentSubtype).ISO = "6.2.2";
						// A missing S was already reported above.
						else if(!PdfName.GTS_PDFA1.Equals(d.GetAsName(PdfName.S)))
							AddError(PdfAError.OutputIntentSubtype).ISO = "6.2.2";

						if(!d.Contains(PdfName.OUTPUTCONDITIONIDENTIFIER))
							AddError(PdfAError.OutputConditionIdentifierMissing).ISO = "6.2.2";

						if(!d.Contains(PdfName.INFO))
							AddError(PdfAError.OutputConditionIdentifierInfoMissing).ISO = "6.2.2";

						if(!d.Contains(PdfName.DESTOUTPUTPROFILE))
							AddError(PdfAError.OutputProfileMissing).ISO = "6.2.2";
						else
						{
							if (iccprofile == null)
							{
								iccprofile = d.GetAsIndirectObject(PdfName.DESTOUTPUTPROFILE);
							}
							else
							{
								var newOne = d.GetAsIndirectObject(PdfName.DESTOUTPUTPROFILE);
								if (newOne.Number != iccprofile.Number || newOne.Generation != iccprofile.Generation)
								{
									AddError(PdfAError.ColorProfileNotClear).ISO = "6.2.2";
								}
							}
						}
					}
				}
			}

			if(!reader.Catalog.Contains(PdfName.STRUCTTREEROOT))
				AddWarning(PdfAError.CatalogStructTreeRootMissing, Conformance.PdfA1A);
		}

		/// <summary>
		/// Dates without a time zone get a Z appended, and only changed values go to the stamper's
		/// MoreInfo, where they override the original Info on writing; Save re-encodes them
		/// afterwards.
		/// </summary>
		private void ValidateMetaDates()
		{
			if (stamper.MoreInfo == null)
				stamper.MoreInfo = new System.util.NullValueDictionary<string, string>();

			if(reader.Info.ContainsKey("CreationDate"))
			{
				var cd = reader.Info["CreationDate"] as string;
				var newD = AdjustDate(cd);
				if(newD != cd)
				{
					stamper.MoreInfo["CreationDate"] = newD;
				}
			}

			if(reader.Info.ContainsKey("ModDate"))
			{
				var cd = reader.Info["ModDate"] as string;
				var newD = AdjustDate(cd);
				if(newD != cd)
				{
					stamper.MoreInfo["ModDate"] = newD;
				}
			}
		}

		/// <summary>
		/// Leaves a date unchanged when it already ends in Z or contains an apostrophe, which marks
		/// an hour and minute offset in PDF dates; otherwise appends Z. A value ending in +01'00'
		/// is kept as it is.
		/// </summary>
		private string AdjustDate(string s)
		{
			if (s.EndsWith("Z") || s.IndexOf("'") != -1)
				return s;
			s += "Z";
			return s;
		}

		#endregion
	}
}

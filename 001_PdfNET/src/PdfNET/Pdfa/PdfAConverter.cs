/*
 * Checks a PDF against PDF/A rules with iTextSharp and writes a repaired copy. Convert opens the
 * source into a PdfReader and a PdfStamper that writes into a temporary stream. It then runs the
 * metadata, trailer, catalog, form, annotation, outline and page checks in a fixed order, and Save
 * embeds an output intent and XMP metadata before copying the result to the destination file.
 * Every check records a PdfAException in the shared error list and, when the matching option in
 * converterOptions is on, edits the reader's objects in place and marks that entry corrected.
 * NormalizeErrors finally filters the list to the chosen conformance level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using iTextSharp.text;
using iTextSharp.text.io;
using iTextSharp.text.xml.xmp;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.intern;

using System.Text;
using PdfNET.Properties;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa
{
    /// <summary>
    /// Provides some functionalities to create a PDF/A compliant PDF.
    /// </summary>
	/// <example>
    /// Simple Conversion
    /// <code>
    /// using (var converter = new PdfAConverter())
    /// {
    ///     converter.SetConformance(Conformance.PdfA1B);
    ///     converter.Convert("sourcepdf.pdf", "pdfa.pdf");
    /// }
    /// </code>
    /// </example>
    [ComVisible(false)]
    public class PdfAConverter : IDisposable
    {
        #region Helper class
        /// <summary>
        /// Marks a byte range of a content stream, from start up to but not including end, together
        /// with the bytes that replace it; ReplaceBytes writes data as a hex string in place of
        /// that range.
        /// </summary>
        class XString
        {
            public int start;
            public int end;
            public byte[] data;
        }

        /// <summary>
        /// ValidateContentStream and ExtractText cast the tokeniser's token type straight to this
        /// enum, so the values have to keep the same numbering as the tokeniser, starting with 1
        /// for numbers.
        /// </summary>
        enum TokenType
        {
            TK_NUMBER = 1,
            TK_STRING,
            TK_NAME,
            TK_COMMENT,
            TK_START_ARRAY,
            TK_END_ARRAY,
            TK_START_DIC,
            TK_END_DIC,
            TK_REF,
            TK_OTHER
        }
        #endregion


        #region Private fields
        /// <summary>
        /// Both are recreated by InitConverter on each conversion and released by Dispose. Every
        /// check edits objects reached through reader, and the stamper writes them out in Save.
        /// </summary>
        internal PdfReader reader = null;
        internal PdfStamper stamper = null;
        /// <summary>
        /// Receives the stamper's output until Save copies it to the destination file. Save turns
        /// off CloseStream, so closing the stamper leaves this stream open for that copy.
        /// </summary>
        private PdfTempStream tmpStm = null;
        /// <summary>
        /// Holds the stamped copy of the source when DoFinally produces one, because the PdfReader
        /// returned by DoFinally reads from it and needs it open until Dispose.
        /// </summary>
        private PdfTempStream doFinally;
        /// <summary>
        /// Switches that decide whether a detected problem is only reported or also repaired; the
        /// ConverterOptions setter rejects null.
        /// </summary>
        internal PdfAConverterOptions converterOptions = new PdfAConverterOptions();
        /// <summary>
        /// Shared by every check through AddError and AddWarning; Convert clears it first and
        /// NormalizeErrors rewrites it at the end.
        /// </summary>
        private List<PdfAException> errors = new List<PdfAException>();
        /// <summary>
        /// Carries the target version used by ApplyPdfA, NormalizeErrors and the final metadata
        /// step; SetConformance keeps its Version in step with conformance.
        /// </summary>
        private PdfAExportSettings pex = new PdfAExportSettings(PdfVersion.PdfA1B);
        /// <summary>
        /// Embeds ICC profiles for the colour space fixes. It is created in InitConverter, so it is
        /// null until a conversion starts.
        /// </summary>
        private EmbeddedColorSpaces ecs = null;

        /// <summary>
        /// Selects the conformance number written by InitConverter, Save and Final: 3 for PdfA1A, 4
        /// for PdfA1B and any unlisted value, and 5 to 8 for PdfA2A, PdfA2B, PdfA3A and PdfA3B.
        /// </summary>
        private Conformance conformance = Conformance.PdfA1B;
        private Dictionary<PdfObject, PdfAException> toRecompress = new Dictionary<PdfObject, PdfAException>();
        private List<FontResources> fontResources = new List<FontResources>();
        /// <summary>
        /// The page being checked. ValidatePages sets it before each page, and ExtractText uses it
        /// to group the text it collects.
        /// </summary>
        internal int currentPageNr = 0;
        /// <summary>
        /// Text gathered by ExtractText, one entry per content stream, page and font resource name;
        /// ValidatePages starts a new list on each run.
        /// </summary>
        private List<TextInfo> textInfos = new List<TextInfo>();
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the PdfAConverter class.
        /// </summary>
        public PdfAConverter()
		{
		}
        #endregion

        #region Public methods

        /// <summary>
        /// Sets the conformance level. That is the PDF/A level to which we want to convert.
        /// </summary>
        /// <param name="c">Must be one of the Conformance enumeration values.</param>
        public void SetConformance(Conformance c)
		{
            conformance = c;
            // Each check sets pex.Version for one of the six levels. Any other value, such as
            // Conformance.PdfA, changes conformance but leaves pex.Version as it was.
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

        /// <summary>
        /// Converts the source PDF to the conformance level that has been set to a new PDF.
        /// </summary>
        /// <param name="sourcePdf">Path of the source PDF.</param>
        /// <param name="destinationPdf">Path of the destination PDF.</param>
		public void Convert(string sourcePdf, string destinationPdf)
		{
			// Both paths must be non-empty; a null or empty string raises ArgumentNullException
			// naming that parameter.
			if (string.IsNullOrEmpty(sourcePdf))
				throw new ArgumentNullException("sourcePdf");
			if (string.IsNullOrEmpty(destinationPdf))
				throw new ArgumentNullException("destinationPdf");

			// Errors from an earlier run on this instance are dropped. InitConverter also disposes
			// the earlier reader and stamper, so one instance can convert several files in turn.
			Errors.Clear();

			// The order matters. InitConverter must run first to create reader and stamper, the
			// checks edit the reader's objects before Save writes them, and Save marks the errors
			// it repaired before NormalizeErrors filters the list.
			try
			{
                Console.WriteLine("InitConverter");
				InitConverter(sourcePdf);
                Console.WriteLine("Validate metadata");
				ValidateMetaDates();
                Console.WriteLine("Validate trailer");
				ValidateTrailer();
                Console.WriteLine("Validate catalog");
				ValidateCatalog();
                Console.WriteLine("Validate AcroForms");
				ValidateAcroForm();
                Console.WriteLine("Validate Annotations");
				ValidateAnnotations();
                Console.WriteLine("Validate outlines");
				ValidateOutlines();
                Console.WriteLine("Validate pages");
				ValidatePages();
                Console.WriteLine("Save pdf");
				Save(destinationPdf);
                Console.WriteLine("Prepare result");
				NormalizeErrors();
			}
			catch (Exception ex)
			{
				// On failure the list is still filtered, so Errors shows what was found before the
				// exception. The cause is wrapped in a general PdfAException marked as not
				// correctable.
				NormalizeErrors();
				throw new PdfAException(PdfAError.ConversionError, Conformance.PdfA, ex) { CanCorrect = false };
			}
		}

        /// <summary>
        /// Releases resources.
        /// </summary>
		public void Dispose()
		{
			// Releases the temp output, the stamped input, the stamper and the reader in that
			// order. Exceptions from closing the stamper or reader are swallowed, so the remaining
			// resources are still released and every field ends up null.
			if (tmpStm != null)
			{
				tmpStm.Close();
				tmpStm.Dispose();
			}
			tmpStm = null;
			if (doFinally != null)
			{
				doFinally.Dispose();
			}
			doFinally = null;
			try
			{
				if (stamper != null)
					stamper.Close();

				stamper = null;
			}
			catch { }
			try
			{
				if (reader != null)
					reader.Close();
			}
			catch { }
			reader = null;
			toRecompress.Clear();
		}
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets optional settings.
        /// </summary>
        public PdfAConverterOptions ConverterOptions {
            get { return converterOptions; }
            set {
				if (value == null)
					throw new ArgumentNullException("ConverterOptions");                
                converterOptions = value; }
		}
        #endregion

        #region Perperties
        /// <summary>
        /// Gets a list of all PdfAExceptions that occurred.
        /// </summary>
        public IList<PdfAException> Errors
        {
            get
            {
                return errors;
            }
        }

        /// <summary>
        /// Gets encapsulated export settings.
        /// </summary>
        public PdfExportSettings PdfExportSettings
        {
            get
            {
                return pex;
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Resets any earlier conversion, opens the source and points a stamper at a fresh
        /// temporary stream. The version character passed to the stamper and the writer's PDF 1.4
        /// setting fix the header version of the output.
        /// </summary>
        private void InitConverter(string sourcePdf)
        {
            Dispose();

            reader = DoFinally(sourcePdf);
            tmpStm = new PdfTempStream();
            
            stamper = new PdfStamper(reader, tmpStm, '4', false); // '4' == conform to 1.4
            stamper.Writer.SetPdfVersion(PdfWriter.PDF_VERSION_1_4);

            // Same mapping as in Save and Final: 4 is the default, for PdfA1B and for any level
            // not listed.
            int pdfXconf = 4; // PDFA1B
            if (conformance == Conformance.PdfA1A) pdfXconf = 3;
            if (conformance == Conformance.PdfA2A) pdfXconf = 5;
            if (conformance == Conformance.PdfA2B) pdfXconf = 6;
            if (conformance == Conformance.PdfA3A) pdfXconf = 7;
            if (conformance == Conformance.PdfA3B) pdfXconf = 8;

            stamper.Writer.PDFXConformance = pdfXconf;            

            // Created after the stamper, once per conversion, and used by the colour space fixes
            // to embed profiles.
            ecs = new EmbeddedColorSpaces(this);
        }

        /// <summary>
        /// Returns a reader over the source file directly unless PdfDemo asks for the Pdf2PdfA
        /// stamp. In that case Final stamps the source into a temporary stream, which is rewound,
        /// kept in doFinally and read by the returned reader.
        /// </summary>
        private PdfReader DoFinally(string sourcePdf)
        {
            if (PdfDemo.dont)
            {
                return new PdfReader(sourcePdf);
            }
            if (!PdfDemo.ShouldAddStamp(Features.Pdf2PdfA))
                return new PdfReader(sourcePdf);

            PdfTempStream p = new PdfTempStream();
            PdfReader r = new PdfReader(sourcePdf);
            PdfStamper stm = new PdfStamper(r, p);
            Final(stm, r);
            // Keeps the temporary stream open when the stamper closes, since the new reader reads
            // from it afterwards.
            stm.Writer.CloseStream = false;
            stm.Close();
            r.Close();

            // Rewinds so the new reader starts at the first byte of the stamped copy.
            p.Seek(0, System.IO.SeekOrigin.Begin);
            doFinally = p;

            return new PdfReader(p);
        }
        /// <summary>
        /// Writes the output. It prunes unused objects, installs the sRGB output intent, applies
        /// the export settings, normalises the Info dates and builds an XMP packet from them. It
        /// then closes the stamper into tmpStm and copies that stream to the file.
        /// </summary>
        private void Save(string file)
        {
            // Objects that the checks left without a reference are dropped before the output
            // intent is added.
            stamper.Reader.RemoveUnusedObjects();

            // Embed OutputIntents
            ApplyPdfA(stamper, true, pex.Version);

            // Probably we've changed something
            stamper.Reader.RemoveUnusedObjects();

            // Copy metadata if available
            if (pex.KeepOriginalMetadata)
                pex.CopyFrom(reader);

            // Applies settings
            pex.Apply(stamper);

            // Some fixes...
            Hashtable Moreinfos = new Hashtable();
			// Copies MoreInfo into a separate table, so missing dates can be filled from the
			// reader's Info without touching stamper.MoreInfo until the dates are normalised.
			foreach (string str in stamper.MoreInfo.Keys) {
				Moreinfos[str] = stamper.MoreInfo[str];
			}

            if (!Moreinfos.ContainsKey("CreationDate"))
                Moreinfos["CreationDate"] = stamper.Reader.Info["CreationDate"];
            if (!Moreinfos.ContainsKey("ModDate"))
                Moreinfos["ModDate"] = stamper.Reader.Info["ModDate"];

            DateTime creation = DateTime.Now;
            DateTime modification = DateTime.Now;

            // A missing date makes ToString throw on null, and a date that PdfDate.Decode cannot
            // parse also throws. In either case the current time is used instead.
            try {
                creation = PdfDate.Decode(Moreinfos["CreationDate"].ToString());
            }
            catch
            {
                creation = DateTime.Now;
            }
            try
            {
                modification = PdfDate.Decode(Moreinfos["ModDate"].ToString());
            }
            catch
            {
                modification = DateTime.Now;
            }

            // Both dates are re-encoded by PdfDate and written into the table used for XMP and
            // into MoreInfo, so the Info dictionary and the XMP packet carry the same strings.
            PdfDate cd = new PdfDate(creation);
            PdfDate md = new PdfDate(modification);

            Moreinfos["CreationDate"] = cd.ToString();
            Moreinfos["ModDate"]      = md.ToString();

            stamper.MoreInfo["CreationDate"] = cd.ToString();
            stamper.MoreInfo["ModDate"]      = md.ToString();

            using (System.IO.MemoryStream os = new System.IO.MemoryStream())
            {
                int pdfXconf = 4; // PDFA1B
                if (conformance == Conformance.PdfA1A) pdfXconf = 3;
                if (conformance == Conformance.PdfA2A) pdfXconf = 5;
                if (conformance == Conformance.PdfA2B) pdfXconf = 6;
                if (conformance == Conformance.PdfA3A) pdfXconf = 7;
                if (conformance == Conformance.PdfA3B) pdfXconf = 8;

                // XmpWriter builds the packet from the Info table and the conformance number.
                // Close finishes writing it into os before its bytes become the catalog metadata.
                XmpWriter xmp = new XmpWriter(os, Moreinfos, pdfXconf);
                xmp.Close();

                stamper.XmpMetadata = os.ToArray();
                
                // With CloseStream off, tmpStm stays open after the stamper finishes writing, so
                // its content can still be copied to the destination file.
                stamper.Writer.CloseStream = false;
                stamper.Close();                                

                using (var fs = new System.IO.FileStream(file, System.IO.FileMode.Create))                    
                    tmpStm.CopyTo(fs);
            }                        
            // Marks every recorded error of these kinds as corrected once the output, with its new
            // output intent and metadata, has been written.
            SolveErrors(new PdfAError[] { PdfAError.CatalogOutputIntentsMissing, PdfAError.OutputConditionIdentifierInfoMissing, PdfAError.OutputConditionIdentifierMissing, PdfAError.OutputIntentSubtype, PdfAError.OutputProfileMissing, PdfAError.CatalogMetadata, PdfAError.TrailerIDMissing });
        }

        /// <summary>
        /// Installs a single output intent for PDF/A versions. rgb selects the sRGB profile and its
        /// identifier; otherwise the CMYK profile and its identifier are used. The ICC stream is
        /// added to the body and referenced as DestOutputProfile.
        /// </summary>
        internal static void ApplyPdfA(PdfStamper stamper, bool rgb, PdfVersion ver)
        {
            // Ensure that destination profile is added for pdf/a           
            if (ver >= PdfVersion.PdfA1A)
            {                     
                // Relies on the order of PdfVersion: only versions at or after PdfA1A get an
                // output intent. The intent subtype is GTS_PDFA1 whatever the level.
                PdfDictionary outp = new PdfDictionary(PdfName.OUTPUTINTENT);

                if (rgb)
                {
                    outp.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("sRGB IEC61966-2.1"));
                    outp.Put(PdfName.INFO, new PdfString("sRGB IEC61966-2.1"));
                }
                else {
                    outp.Put(PdfName.OUTPUTCONDITIONIDENTIFIER, new PdfString("Europe ISO Coated FOGRA27"));
                    outp.Put(PdfName.INFO, new PdfString("Europe ISO Coated FOGRA27"));
                }
                outp.Put(PdfName.S, PdfName.GTS_PDFA1);
                ICC_Profile dest = null;

                PdfICCBased destICC = null;
                if (rgb)
                {
                    dest = ICC_Profile.GetInstance(Resources.sRGB_Color_Space_Profile);
                    destICC = new PdfICCBased(dest);
                }
                else
                {
                    dest = ICC_Profile.GetInstance(Resources.EuropeISOCoatedFOGRA27);
                    destICC = new PdfICCBased(dest);
                }

                // Drops the Alternate entry, so the profile stream carries no fallback colour
                // space.
                destICC.Remove(PdfName.ALTERNATE);
                outp.Put(PdfName.DESTOUTPUTPROFILE, stamper.Writer.AddToBody(destICC).IndirectReference);

                // An existing OutputIntents array is emptied and refilled with just this intent,
                // so intents from the source never remain beside it. Without an array, a new one
                // is put in the catalog.
                PdfArray oia = stamper.Reader.Catalog.GetAsArray(PdfName.OUTPUTINTENTS);
                if (oia != null)
                {
                    oia.ArrayList.Clear();
                    oia.Add(outp);
                }
                else
                {
                    stamper.Reader.Catalog.Put(PdfName.OUTPUTINTENTS, new PdfArray(outp));
                }
            }
        }

        /// <summary>
        /// Keeps general PDF/A errors and those whose conformance equals the chosen level. For
        /// example, with PdfA1B chosen, the PdfA1A warning about a missing Lang entry is dropped.
        /// </summary>
        private void NormalizeErrors()
        {
            List<PdfAException> newErrors = new List<PdfAException>();

            foreach (PdfAException err in errors)
            {
                if (err.Conformance == Conformance.PdfA)
                {
                    newErrors.Add(err);
                    continue;
                }

                if (err.Conformance == Conformance.PdfA1A && pex.Version == PdfVersion.PdfA1A)
                {
                    newErrors.Add(err);
                    continue;
                }

                if (err.Conformance == Conformance.PdfA1B && pex.Version == PdfVersion.PdfA1B)
                {
                    newErrors.Add(err);
                    continue;
                }

                if (err.Conformance == Conformance.PdfA2A && pex.Version == PdfVersion.PdfA2A)
                {
                    newErrors.Add(err);
                    continue;
                }

                if (err.Conformance == Conformance.PdfA2B && pex.Version == PdfVersion.PdfA2B)
                {
                    newErrors.Add(err);
                    continue;
                }

                if (err.Conformance == Conformance.PdfA3A && pex.Version == PdfVersion.PdfA3A)
                {
                    newErrors.Add(err);
                    continue;
                }


                if (err.Conformance == Conformance.PdfA3B && pex.Version == PdfVersion.PdfA3B)
                {
                    newErrors.Add(err);
                    continue;
                }
            }

            // Any kept error that was correctable but not corrected is reported as not
            // correctable, so afterwards CanCorrect stays true only on corrected entries.
            foreach (var err in newErrors)
             if (err.CanCorrect && !err.Corrected) err.CanCorrect = false;
            

            errors.Clear();
            errors.AddRange(newErrors);
        }

        /// <summary>
        /// Overlays the demo content on each page through the stamper's over-content and stops at
        /// the first page for which PdfDemo.CreateDemo returns null. If any page was stamped and
        /// the code is not running as a service, a message box is shown.
        /// </summary>
        private void Final(PdfStamper stm, PdfReader r) 
        {
            int pdfXconf = 4; // PDFA1B
            if (conformance == Conformance.PdfA1A) pdfXconf = 3;
            if (conformance == Conformance.PdfA2A) pdfXconf = 5;
            if (conformance == Conformance.PdfA2B) pdfXconf = 6;
            if (conformance == Conformance.PdfA3A) pdfXconf = 7;
            if (conformance == Conformance.PdfA3B) pdfXconf = 8;

            stm.Writer.PDFXConformance = pdfXconf;
            
            Boolean demo = false;

            for (int i = 1; i <= r.NumberOfPages; i++)
            {
                PdfContentByte cbo = stm.GetOverContent(i);
                Rectangle rect = r.GetPageSizeWithRotation(i);
                PdfDemo demoObj = PdfDemo.CreateDemo(Features.Pdf2PdfA, cbo, new System.Drawing.SizeF(rect.Width, rect.Height));
                if (demoObj == null)
                    break;
                demoObj.Apply();
                demo = true;
            }

            if (demo && !PdfDemo.isService)
            {
                System.Windows.Forms.MessageBox.Show("PdfNET DEMO - http://www.vendor.example", "PdfNET - PDF/A-1b Conversion & Validation");
            }
        }

        /// <summary>
        /// The AddError overloads default to Conformance.PdfA, no inner exception and an empty
        /// message; all of them go through the four-argument form.
        /// </summary>
        internal PdfAException AddError(PdfAError error)
		{
			return AddError(error, Conformance.PdfA, null, "");
		}

		internal PdfAException AddError(PdfAError error, string message)
		{
			return AddError(error, Conformance.PdfA,null, message);
		}

        internal PdfAException AddError(PdfAError error, Conformance c, string message)
		{
            return AddError(error, c, null, message);
		}

		/// <summary>
		/// Creates the entry, appends it to the shared error list and returns it, so callers can
		/// set ISO, CanCorrect or Corrected on the same object.
		/// </summary>
		internal PdfAException AddError(PdfAError error, Conformance c, Exception innerException, string message)
		{
			PdfAException ex = innerException == null ? new PdfAException(error, c) : new PdfAException(error, c, innerException);
			ex.AdditionalMessage = message;
			errors.Add(ex);
			Trace.WriteLine("Error: {0}", ex.Message);
			return ex;
		}

		internal PdfAException AddError(PdfAError error, Conformance c)
		{
			return AddError(error, c, null, "");
		}

        /// <summary>
        /// Warnings go into the same list as errors, built with the four-argument PdfAException
        /// constructor and its true flag. Callers pass the level they apply to, so NormalizeErrors
        /// drops them for other levels.
        /// </summary>
        internal void AddWarning(PdfAError error, Conformance c)
        {
            PdfAException ex = new PdfAException(error, c, true, null);
            errors.Add(ex);

            Trace.WriteLine("Warning: {0}", ex.Message);
        }

        internal void AddWarning(PdfAError error, Conformance c, string message)
        {
            PdfAException ex = new PdfAException(error, c, true, null);
            ex.AdditionalMessage = message;
            errors.Add(ex);

            Trace.WriteLine("Warning: {0}", ex.Message);
        }

        /// <summary>
        /// Marks the given entries corrected if List.Contains finds them in the shared list.
        /// Callers pass the entries a single check produced, so only those are affected.
        /// </summary>
        internal void SolveErrors(List<PdfAException> errs)
        {
            foreach (var err in errs)
            {
                if (errors.Contains(err))
                    err.Corrected = true;
            }
        }

        /// <summary>
        /// Marks every recorded entry whose error kind is in the array as corrected, wherever that
        /// entry came from.
        /// </summary>
        internal void SolveErrors(PdfAError[] errs)
        {
            List<PdfAError> solvErrors = new List<PdfAError>(errs);

            foreach (var err in Errors)
            {
                if (solvErrors.Contains(err.Error))
                    err.Corrected = true;
            }
        }

        /// <summary>
        /// Works like the array overload but only for entries whose BaseFontName equals the given
        /// name, so fixes for one font leave another font's entries open.
        /// </summary>
        internal void SolveErrors(PdfAError[] errs, string baseFontName)
        {
            List<PdfAError> solvErrors = new List<PdfAError>(errs);

            foreach (var err in Errors)
            {
                if (baseFontName == err.BaseFontName && solvErrors.Contains(err.Error))
                    err.Corrected = true;
            }
        }

        /// <summary>
        /// Only valid between InitConverter and Dispose, while stamper is set.
        /// </summary>
        internal iTextSharp.text.pdf.PdfWriter Writer { get { return stamper.Writer; } }

        /// <summary>
        /// Returns false after recording a non-correctable error if the stream refers to external
        /// file data (F, FFilter, FDecodeParms) or uses a filter outside the list; LZWDecode,
        /// JPXDecode and Crypt fail this way. A stream with no Filter, or one whose Filter is
        /// neither a name nor an array, passes.
        /// </summary>
        private bool IsValidFilter(PdfObject objContentStream)
        {
            PRStream stream = objContentStream as PRStream;
            List<PdfName> validFilters = new List<PdfName>(new PdfName[] { PdfName.FLATEDECODE, PdfName.ASCII85DECODE, PdfName.ASCIIHEXDECODE, PdfName.RUNLENGTHDECODE, PdfName.CCITTFAXDECODE, PdfName.DCTDECODE, new PdfName("JBIG2Decode") });

            if (stream.Contains(PdfName.F) || stream.Contains(PdfName.FFILTER) || stream.Contains(PdfName.FDECODEPARMS))
            {
                PdfAException err = AddError(PdfAError.ContentStreamDictionary);
                err.CanCorrect = false;
                err.ISO = "6.1.7";
                return false;
            }

            PdfObject obj = null;
            if (stream.Contains(PdfName.FILTER))
                obj = PdfReader.GetPdfObjectRelease(stream.Get(PdfName.FILTER));

            if (obj != null)
            {
                if (obj.IsArray())
                {
                    PdfArray filters = PdfReader.GetPdfObjectRelease(obj) as PdfArray;

                    // Each filter in a chain is checked. The first name not in the list records
                    // one error and stops the check.
                    foreach (var item in filters.ArrayList)
                    {
                        PdfName filterName = PdfReader.GetPdfObjectRelease(item) as PdfName;

                        if (!validFilters.Contains(filterName))
                        {
                            PdfAException err = AddError(PdfAError.FilterNotSupported);
                            err.ISO = "6.1.10";
                            err.CanCorrect = false;
                            err.AdditionalMessage += "(" + filterName + ")";
                            return false;
                        }
                    }
                }
                else if (obj.IsName()) 
                {
                    PdfName filterName = PdfReader.GetPdfObjectRelease(obj) as PdfName;

                    if (!validFilters.Contains(filterName))
                    {
                        PdfAException err = AddError(PdfAError.FilterNotSupported);
                        err.ISO = "6.1.10";
                        err.CanCorrect = false;
                        err.AdditionalMessage += "(" + filterName + ")";
                        return false;
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Walks a content stream, or each stream in an array, the way ValidateContentStream does.
        /// It only decodes shown strings to text and appends them to the TextInfo entry for the
        /// current page, stream and font.
        /// </summary>
        [Obsolete("Not finished yet. dont use it.")]
        private void ExtractText(PdfObject objContentStream, PageResources pageRes)
        {
           PRStream stream = objContentStream as PRStream;

            if (stream == null)
            {
                PdfArray streamarray = objContentStream as PdfArray;
                if (streamarray != null)
                {
                    foreach (PdfObject ptrc in streamarray.ArrayList)
                    {
                        PdfObject pdfSubCSObject = PdfReader.GetPdfObjectRelease(ptrc);
                        ExtractText(pdfSubCSObject, pageRes);
                    }
                }
                return;
            }

            if (!IsValidFilter(objContentStream))
                return;

            PdfName subType = stream.GetAsName(PdfName.SUBTYPE);

            if (subType != null)
            {
               List<PdfName> imageTypes = new List<PdfName>(new PdfName[] { PdfName.IMAGE });
               if (imageTypes.Contains(subType))
                    return;
            }


            try
            {
                byte[] b = PdfReader.GetStreamBytes(stream);
                PRTokeniser tokenizer = new PRTokeniser(b);
                PdfContentParser contentParser = new PdfContentParser(tokenizer);

                while (tokenizer.NextToken())
                {
                    TokenType type = (TokenType)tokenizer.TokenType;
                    switch (type)
                    {
                        // Any name token that is a key of the page's font dictionary becomes the
                        // current font, not only the operand of Tf.
                        case TokenType.TK_NAME:
                            PdfName font = new PdfName(tokenizer.StringValue);
                            if (pageRes != null && pageRes.FontsDict != null && pageRes.FontsDict.Contains(font))
                            {
                                pageRes.LastFontName = font;
                            }
                            break;
                        case TokenType.TK_STRING:
                            if (pageRes != null && pageRes.LastFontName != null)
                            {
                                string value = "";

                                DocFont df = null;
                                try
                                {
                                    df = pageRes.DocFonts[pageRes.LastFontName];
                                }
                                catch { }

                                if (df != null)
                                {
                                    string lstFontName = pageRes.LastFontName.ToString();
                                    
                                    if (df.ToUnicode != null)
                                    {
                                        try
                                        {
                                            value = pageRes.DocFonts[pageRes.LastFontName].ToUnicode.Decode(tokenizer.StringValue);
                                        }
                                        catch { }
                                    }
                                    else
                                    {
                                        for (int i = 0; i < tokenizer.StringValue.Length; i++)
                                        {
                                            char ch = tokenizer.StringValue[i];
                                            if (ch == '\r' || ch == '\n')
                                                continue;

                                            if (pageRes.DocFonts[pageRes.LastFontName].Differences.ContainsKey((int)ch))
                                            {
                                                var newChar = pageRes.DocFonts[pageRes.LastFontName].Differences[(int)ch];
                                                
                                                value += newChar;
                                            }
                                            else
                                            {
                                                char cnew = LatinCharSetEncoding.CharCodeToUnicodeChar(ch, df.EncodingStr);

                                                if (cnew != default(char))
                                                {
                                                    ch = cnew;
                                                }

                                                value += ch;
                                            }
                                        }
                                    }

                                    // Text for the same stream, page and font accumulates in one
                                    // entry; a new entry is created on first use.
                                    var ti = textInfos.Find(i => (i.ContentStreamObj == objContentStream && i.PageNr == currentPageNr && (i.ResourceName.ToString() == lstFontName)));
                                    if (ti == null)
                                    {
                                        ti = new TextInfo();
                                        ti.ContentStreamObj = objContentStream;
                                        ti.ResourceName = pageRes.LastFontName;
                                        ti.PageNr = currentPageNr;
                                        ti.Text.Append(value);
                                        textInfos.Add(ti);
                                    }
                                    else
                                    {
                                        ti.Text.Append(value);
                                    }
                                }

                                if (df != null)
                                {
                                    df.Chunks.Add(tokenizer.StringValue);
                                }
                            }
                            break;
                    }
                }
            }
            catch { }        
        }

        /// <summary>
        /// Scans a content stream token by token. It checks filters, operators and rendering
        /// intents, records colour operator use on pageRes and, for fonts the options want
        /// replaced, re-encodes shown strings with the replacement font. When any string was
        /// re-encoded, the rewritten bytes go out as a new stream whose reference is returned in
        /// pirNewStream; otherwise that stays null.
        /// </summary>
        private void ValidateContentStream(PdfObject objContentStream, PageResources pageRes, out PdfIndirectReference pirNewStream)
        {
            pirNewStream = null;

            PRStream stream = objContentStream as PRStream;

            if (stream == null)
            {
                PdfArray streamarray = objContentStream as PdfArray;
                if (streamarray != null)
                {
                    // Each part of an array of streams is checked on its own. The positions of
                    // parts that produced a new stream are remembered, and those array entries are
                    // replaced after the loop so the enumeration is not disturbed.
                    int pos = 0;
                    Dictionary<int, PdfIndirectReference> indrefs = new Dictionary<int, PdfIndirectReference>();
                    foreach (PdfObject ptrc in streamarray.ArrayList)
                    {
                       PdfObject pdfSubCSObject = PdfReader.GetPdfObjectRelease(ptrc);
                        PdfIndirectReference pirnew;

                        ValidateContentStream(pdfSubCSObject, pageRes, out pirnew);
                        indrefs[pos] = pirnew;
                        pos++;
                    }

                    foreach (KeyValuePair<int, PdfIndirectReference> pos_ind in indrefs)
                    {
                        if (pos_ind.Value != null)
                            streamarray.ArrayList[pos_ind.Key] = pos_ind.Value;
                    }
                }
                return;
            }

            // A stream with a disallowed filter is not parsed. Image streams are skipped as well,
            // since their data is not content.
            if (!IsValidFilter(objContentStream))
                return;

            PdfName subType = stream.GetAsName(PdfName.SUBTYPE);

            if (subType != null)
            {
               List<PdfName> imageTypes = new List<PdfName>(new PdfName[] { PdfName.IMAGE });
               if (imageTypes.Contains(subType))
                    return;
            }


            try
            {
                List<XString> repList = new List<XString>();

                byte[] b = PdfReader.GetStreamBytes(stream);
                PRTokeniser tokenizer = new PRTokeniser(b);
                PdfContentParser contentParser = new PdfContentParser(tokenizer);

                // The previous token's type and text let the ri operator check its operand, and
                // let an unknown token directly after ID be treated as inline image data.
                TokenType lastType = TokenType.TK_OTHER;
                string lastVal = "";
                Trace.WriteLine("Validating content stream...");
                int inlineimage = 0;
                while (tokenizer.NextToken())
                {
                    TokenType type = (TokenType)tokenizer.TokenType;
                    switch (type)
                    {
                        // As in ExtractText, a matching name token switches the current font for
                        // the strings that follow.
                        case TokenType.TK_NAME:
                            PdfName font = new PdfName(tokenizer.StringValue);
                            if (pageRes != null && pageRes.FontsDict != null && pageRes.FontsDict.Contains(font))
                            {
                                pageRes.LastFontName = font;
                            }
                            break;
                        case TokenType.TK_STRING:
                            if (pageRes != null && pageRes.LastFontName != null)
                            {
                                string value = "";

                                DocFont df = null;
                                try
                                {
                                    df = pageRes.DocFonts[pageRes.LastFontName];
                                }
                                catch { }

                                // A CID font qualifies when the option for its kind is on: CID0
                                // with ReplaceStdType1, CID2 with EmbedTrueTypeFonts. Simple
                                // TrueType and Type1 fonts qualify under the same two options.
                                bool replaceCidFont = false;
                                if (df != null)
                                {
                                    if (df.Type == DocFont.DocFontType.CID0 || df.Type == DocFont.DocFontType.CID2)
                                    {
                                        if ((df.Type == DocFont.DocFontType.CID0 && converterOptions.FontOptions.ReplaceStdType1)
                                                || (df.Type == DocFont.DocFontType.CID2 && converterOptions.FontOptions.EmbedTrueTypeFonts))
                                        {
                                            replaceCidFont = true;
                                        }
                                    }
                                }

                                if (replaceCidFont || (df != null && converterOptions.FontOptions.EmbedTrueTypeFonts && df.Type == DocFont.DocFontType.TrueType)
                                    || (df != null && converterOptions.FontOptions.ReplaceStdType1 && df.Type == DocFont.DocFontType.Type1)
                                    )
                                {
                                    MemoryStream stringBytes = new MemoryStream();
                                    // A string that can't be decoded or encoded keeps its bytes.
                                    bool encoded = true;

                                    // With a ToUnicode map, the string is decoded to Unicode and
                                    // encoded again with the replacement font if pageRes has one,
                                    // otherwise with the document's own font. Only fonts listed in
                                    // ReplacementFonts have the bytes kept for rewriting.
                                    if (df.ToUnicode != null)
                                    {
                                        try
                                        {
                                            value = pageRes.DocFonts[pageRes.LastFontName].ToUnicode.Decode(tokenizer.StringValue);
                                            DebugLog.Append(value);
                                            
                                            byte[] bytesres = new byte[0];

                                            if (pageRes.Fonts.ContainsKey(pageRes.LastFontName))
                                            {
                                                bytesres = pageRes.Fonts[pageRes.LastFontName].ConvertToBytes(value);
                                            }
                                            else
                                            {
                                                bytesres = ((BaseFont)pageRes.DocFonts[pageRes.LastFontName].DocumentFont).ConvertToBytes(value);
                                            }

                                            if (pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
                                            {
                                                stringBytes.Write(bytesres, 0, bytesres.Length);
                                            }

                                            // A result that is neither one nor two bytes per
                                            // character is only logged; the string is still
                                            // recorded, and its bytes are still kept.
                                            if (bytesres.Length != value.Length && bytesres.Length != value.Length * 2)
                                            {
                                                DebugLog.Append("\r\nResult not equals with length\r\n");
                                            }


                                            pageRes.AddString(pageRes.LastFontName,value);
                                        }
                                        catch { encoded = false; }
                                    }
                                    else
                                    {
                                        // Without a ToUnicode map, each code goes through the
                                        // font's Differences first and its named base encoding
                                        // second. CR and LF are skipped. A code that the encoding
                                        // maps to default(char) is kept as it is.
                                        for (int i = 0; i < tokenizer.StringValue.Length; i++)
                                        {
                                            char ch = tokenizer.StringValue[i];
                                            if (ch == '\r' || ch == '\n')
                                                continue;

                                            if (pageRes.DocFonts[pageRes.LastFontName].Differences.ContainsKey((int)ch))
                                            {
                                                var newChar = pageRes.DocFonts[pageRes.LastFontName].Differences[(int)ch];

                                                value += newChar;
                                            }
                                            else
                                            {

                                                char cnew = LatinCharSetEncoding.CharCodeToUnicodeChar(ch, df.EncodingStr);

                                                if (cnew != default(char))
                                                {

                                                    ch = cnew;
                                                }

                                                value += ch;
                                            }
                                        }

                                        try
                                        {
                                            DebugLog.Append(value);
                                            if (pageRes.Fonts.ContainsKey(pageRes.LastFontName))
                                            {
                                                byte[] bytesres = pageRes.Fonts[pageRes.LastFontName].ConvertToBytes(value);

                                                if (bytesres.Length != value.Length && bytesres.Length != value.Length*2)
                                                {
                                                    DebugLog.Append("\r\nResult not equals with length\r\n");
                                                }

                                                pageRes.AddString(pageRes.LastFontName, value);

                                                if (pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
                                                {
                                                    stringBytes.Write(bytesres, 0, bytesres.Length);
                                                }
                                            }
                                            else
                                            {
                                                // When neither a replacement font nor a document
                                                // font exists, only a log line is written, but the
                                                // text is still recorded with AddString.
                                                if (!pageRes.DocFonts.ContainsKey(pageRes.LastFontName) || pageRes.DocFonts[pageRes.LastFontName].DocumentFont == null)
                                                {
                                                    DebugLog.Append("\r\nfont missing\r\n");
                                                }
                                                else
                                                {
                                                    byte[] bytesres = ((BaseFont)pageRes.DocFonts[pageRes.LastFontName].DocumentFont).ConvertToBytes(value);

                                                    if (bytesres.Length != value.Length && bytesres.Length != value.Length * 2)
                                                    {
                                                        DebugLog.Append("\r\nResult not equals with length\r\n");
                                                    }


                                                    if (pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
                                                    {
                                                        stringBytes.Write(bytesres, 0, bytesres.Length);
                                                    }
                                                }
                                                pageRes.AddString(pageRes.LastFontName, value);
                                            }

                                        }
                                        catch { encoded = false; }
                                    }

                                   // Queues a replacement only for fonts listed in
                                   // ReplacementFonts, and only when decoding and encoding both
                                   // succeeded. start is moved one byte back from LastStringStart.
                                   // end is moved forward to a closing parenthesis when neither
                                   // the byte before end nor the byte at end is one.
                                   if (encoded && pageRes.ReplacementFonts.Contains(pageRes.LastFontName))
                                    {
                                        XString xstr = new XString();
                                        xstr.start = tokenizer.LastStringStart-1;
                                        xstr.end = tokenizer.LastStringEnd;
                                        xstr.data = stringBytes.ToArray();

                                        if (b[xstr.end-1] != ')' && b[xstr.end] != ')')
                                        {
                                            while (xstr.end<b.Length && b[xstr.end] != ')')
                                                xstr.end++;
                                        }

                                        stringBytes.Dispose();
                                        repList.Add(xstr);
                                    }
                                }
                                // Every shown string of a known font is also kept in the font's
                                // Chunks, whether or not it was rewritten.
                                if (df != null){

                                    df.Chunks.Add(tokenizer.StringValue);
                                }

                            }
                            break;
                        case TokenType.TK_OTHER:
                            // After BI, every token up to EI is skipped, so the key-value pairs of
                            // an inline image are not checked as operators.
                            if (tokenizer.StringValue == "BI")
                            {
                                //While not EI do nothing (inline images)
                                while (tokenizer.NextToken() && tokenizer.StringValue != "EI")
                                    ;
                            }
                            else if (tokenizer.StringValue == "EI")
                            {
                                inlineimage--;
                            }
                            else if (tokenizer.StringValue == "ID" && inlineimage>0)
                            {
                                //The tokenizer will tokenize the data contained in the inline image
                                //ID operator will be immediately followed by a single white space 
                                //character, and the next byte of data after that white space character is the first byte of image data.
                                char prevchar = '\0';
                                char thischar = '\0';
                                while (true)
                                {
                                    int readByte = tokenizer.Read();
                                    if (readByte == -1) break;
                                    thischar = (char)readByte;
                                    if (thischar == 'I' && prevchar == 'E') break;
                                    prevchar = thischar;
                                }
                                //We just read the EI
                                inlineimage = 0;

                            }
                            else if (tokenizer.StringValue == "ID")
                            { }
                            else if (inlineimage<=0 && !string.IsNullOrEmpty(tokenizer.StringValue))
                            {
                                // Known operators pass. ri must directly follow a name that
                                // IsValidRenderingIntent accepts; otherwise a RenderingIntent
                                // error is recorded with the operator as its message.
                                if (IsKnownOperator(tokenizer.StringValue))
                                {
                                    if (tokenizer.StringValue == "ri" && (lastType != TokenType.TK_NAME || !IsValidRenderingIntent(new PdfName(lastVal))))
                                    {
                                        AddError(PdfAError.RenderingIntent, tokenizer.StringValue);
                                    }

                                     // Comparing lower-cased text makes both stroke and fill forms
                                     // count: K and k set HasCmyk, G and g set HasGray, RG and rg
                                     // set HasRgb. AdjustColorSpace reads these flags for the
                                     // page.
                                     if (tokenizer.StringValue.ToLower() == "k")
                                        pageRes.HasCmyk = true;

                                     if (tokenizer.StringValue.ToLower() == "g")
                                         pageRes.HasGray = true;

                                     if (tokenizer.StringValue.ToLower() == "rg")
                                         pageRes.HasRgb = true;
                                }
                                else
                                {
                                    // A token right after ID is the start of inline image data
                                    // rather than an unknown operator, so raw bytes are skipped up
                                    // to the EI pair. Any other unknown token records a
                                    // ContentStreamOperator error.
                                    if (lastVal == "ID")
                                    {
                                        //The tokenizer will tokenize the data contained in the inline image
                                        //ID operator will be immediately followed by a single white space 
                                        //character, and the next byte of data after that white space character is the first byte of image data.
                                        char prevchar = '\0';
                                        char thischar = '\0';
                                        while (true)
                                        {
                                            int readByte = tokenizer.Read();
                                            if (readByte == -1) break;
                                            thischar = (char)readByte;
                                            if (thischar == 'I' && prevchar == 'E') break;
                                            prevchar = thischar;
                                        }
                                        //We just read the EI
                                        inlineimage = 0;

                                    }
                                    else
                                    {
                                        AddError(PdfAError.ContentStreamOperator, tokenizer.StringValue);
                                    }
                                }
                            }
                            break;
                    }
                    lastType = (TokenType)tokenizer.TokenType;
                    lastVal = tokenizer.StringValue;
                }

                if (repList.Count > 0)
                {
                    // Replacements run from last to first, so the offsets of earlier strings stay
                    // valid after a later range changes length. With ranges 10 to 14 and 40 to 44,
                    // rewriting 40 to 44 first leaves 10 to 14 where it was.
                    for (int i = repList.Count - 1; i >= 0; i--)
                    {
                        b = ReplaceBytes(b, repList[i].start, repList[i].end, repList[i].data);
                    }

                    // The rewritten bytes go into a new Flate-compressed stream added to the body,
                    // and the caller decides where to point at the new one. A form XObject keeps
                    // its own stream, so that takes the rewritten data too.
                    PdfStream newStream = new PdfStream(b);
                    newStream.FlateCompress();

                    pirNewStream = stamper.Writer.AddToBody(newStream).IndirectReference;
                    if (PdfName.FORM.Equals(stream.GetAsName(PdfName.SUBTYPE)))
                        stream.SetData(b);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a copy of src in which the bytes from start up to, but not including, end are
        /// replaced by data written as a hex string; a leading '(' in data is skipped. For data
        /// 0x41 0x0A the inserted text is &lt;410A&gt;.
        /// </summary>
        byte[] ReplaceBytes(byte[] src, int start, int end, byte[] data)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(src, 0, start);
                mem.Write(Encoding.ASCII.GetBytes("<"), 0, 1);
                for (int i = 0; i < data.Length; i++)
                {
                    if (i == 0 && data[i] == '(') continue;
                    // {0:X} gives one digit for values under 16, so PadLeft keeps every byte at
                    // exactly two characters; 0x0A becomes 0A.
                    string hexstr = String.Format("{0:X}", data[i]).PadLeft(2,'0');
                    mem.Write(Encoding.ASCII.GetBytes(hexstr), 0, 2);
                }
                mem.Write(Encoding.ASCII.GetBytes(">"), 0, 1);
                int copyLen = src.Length - end;
                mem.Write(src, end, copyLen);
                return mem.ToArray();
            }
        }

        /// <summary>
        /// Lists the content stream operators of the PDF specification, including the inline image
        /// and compatibility operators. ValidateContentStream reports anything else seen outside an
        /// inline image.
        /// </summary>
        private bool IsKnownOperator(string op)
        {
            List<string> knownOps = new List<string>(new string[] { "w", "J", "j", "M", "d", "ri", "i", "gs", "q", "Q", "cm", "m", "l", "c", "v", "y", "h", "re", "S", "s", "f", "F", "f*", "B", "B*", "b", "b*", "n", "W", "W*", "BT", "ET", "Tc", "Tw", "Tz", "TL", "Tf", "Tr", "Ts", "Td", "TD", "Tm", "T*", "Tj", "TJ", "\'", "\"", "d0", "d1", "CS", "cs", "SC", "SCN", "sc", "scn", "G", "g", "RG", "rg", "K", "k", "sh", "BI", "ID", "EI", "Do", "MP", "DP", "BMC", "BDC", "EMC", "BX", "EX" });
            return knownOps.Contains(op);
        }

        /// <summary>
        /// Checks every page in order and collects its PageResources. Fonts are replaced only after
        /// all pages have been scanned, so strings from every page are recorded before ReplaceFonts
        /// runs.
        /// </summary>
        private void ValidatePages()
        {
            fontResources.Clear();
            currentPageNr = 0;
            textInfos = new List<TextInfo>();
            List<PageResources> pageResources = new List<PageResources>();
            for (int pageNr = 1; pageNr <= reader.NumberOfPages; pageNr++)
            {
                currentPageNr = pageNr;
                PdfDictionary pageDic = reader.GetPageNRelease(pageNr);
                Trace.WriteLine("Validating page: {0}", pageNr);
                PageResources pr = ValidatePage(pageDic);
                if (pr != null)
                    pageResources.Add(pr);
            }

            // Replace to unicode char code
            foreach (PageResources pr in pageResources )          
                pr.ReplaceFonts();
        }

        /// <summary>
        /// A page without a Resources entry is skipped entirely, content included. Resources are
        /// checked before PageResources is built, and the content pass runs before AdjustColorSpace
        /// because it sets the HasCmyk, HasRgb and HasGray flags that step reads.
        /// </summary>
        private PageResources ValidatePage(PdfDictionary dictPage)
        {
            if (!dictPage.Contains(PdfName.RESOURCES))
                return null;

            PageResources pr = null;
            PdfDictionary dictRes = PdfReader.GetPdfObjectRelease(dictPage.Get(PdfName.RESOURCES)) as PdfDictionary;
            
            if (dictRes != null)
            {
                ValidateResources(dictRes);
                pr = new PageResources(dictRes, this);
            }

            PdfObject objCont = PdfReader.GetPdfObjectRelease(dictPage.Get(PdfName.CONTENTS));
          
            if (objCont != null)
            {
                // Only a stream or an array of streams is scanned. For an array,
                // ValidateContentStream repoints the parts itself, so only the single-stream case
                // needs the Put below.
                if (objCont.IsArray() || objCont.IsStream())
                {
                    PdfIndirectReference pir;
                    ValidateContentStream(objCont, pr, out pir);

                    // replace the stream object of the page dictionary
                    if (objCont.IsStream() && pir != null)
                    {
                        dictPage.Put(PdfName.CONTENTS, pir);
                    }
                }
            }

            // Adjust color space settings                        
            if (pr != null) {
                AdjustColorSpace(pr, dictRes);
            }

            //Transparency
            if (dictPage.Contains(PdfName.GROUP))
            {
                // A page Group is always reported; it is removed, and the error marked corrected,
                // only with RemoveTransparency on.
                PdfAException err = AddError(PdfAError.TransparencyGroup);
                err.ISO = "6.4";
                if (converterOptions.OtherOptions.RemoveTransparency)
                {
                    dictPage.Remove(PdfName.GROUP);
                    err.Corrected = true;
                }
            }

            // Page additional actions are handled the same way, under RemoveAdditionalActions.
            if (dictPage.Contains(PdfName.AA))
            {
                PdfAException err = AddError(PdfAError.PageAdditionalAction);
                err.ISO = "6.6.2";
                if (converterOptions.OtherOptions.RemoveAdditionalActions) { dictPage.Remove(PdfName.AA); err.Corrected = true; }
            }
            return pr;
        }

        /// <summary>
        /// Builds the colour space array [/ICCBased ref], where ref points at the profile stream
        /// ecs embeds for the requested type.
        /// </summary>
        private PdfArray CreateICCBasedArray(CSType type)
        {
            PdfArray csArray = new PdfArray();
            csArray.Add((PdfName.ICCBASED));
            csArray.Add(ecs.Embed(type).IndirectReference);

            return csArray;
        }

        /// <summary>
        /// Replaces device CMYK and RGB colour spaces in a resource dictionary by ICC-based ones. A
        /// ColorSpace given as a name is swapped for a profile reference, and a four-entry
        /// Separation array has its alternate replaced. Errors are recorded, and Default and Device
        /// entries added, only when ColorSpace is a dictionary. Any exception ends the step
        /// quietly.
        /// </summary>
        private void AdjustColorSpaceRes(PdfDictionary dictRes)
        {
            try
            {
                bool foundCmyk = false;
                bool foundRgb = false;

                //Resource dictionaries         }
                //({" A }  dictionary),  dictioanry entry is Table 33 – Entries in a colour space dictionary 
                PdfDictionary dictCs = null;
                // Without a ColorSpace entry, an empty dictionary is added. Nothing is found in
                // it, so no error follows.
                if (!dictRes.Contains(PdfName.COLORSPACE))
                {
                    dictCs = new PdfDictionary();
                    dictRes.Put(PdfName.COLORSPACE, dictCs);
                }
                else
                {
                    dictCs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfDictionary;
                    if (dictCs == null) //means not a dictionary, so it has to be name
                    {
                        PdfName nameCs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfName;
                        if (nameCs != null)
                        {
                            if (nameCs.Equals(PdfName.DEVICECMYK) || nameCs.Equals(PdfName.DEFAULTCMYK))
                            {
                                dictRes.Put(PdfName.COLORSPACE, ecs.Embed(CSType.CMYK).IndirectReference);
                            }
                            else if (nameCs.Equals(PdfName.DEVICERGB) || nameCs.Equals(PdfName.DEFAULTRGB))
                            {
                                dictRes.Put(PdfName.COLORSPACE, ecs.Embed(CSType.RGB).IndirectReference);
                            }
                        }
                        else // Defined in a array  "colorspace" : [ "/ICCBASED" pdf obj  ] or  "colorspace" : [ "/INDEXED" ,  array,  /DeviceX , pdf object with a lookup table stream    ] 
                        {
                            PdfArray arrayCs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfArray;
                            // A Separation array has four entries (name, colorant, alternate
                            // space, tint transform), so the alternate sits at index 2.
                            if (arrayCs != null && arrayCs.ArrayList.Count == 4)
                            {
                                PdfName nameLookUpTable = arrayCs.ArrayList[0] as PdfName;
                                if (nameLookUpTable.Equals(PdfName.SEPARATION))
                                {
                                    PdfName nameRes = arrayCs.ArrayList[2] as PdfName;
                                    if (nameRes != null)
                                    {
                                        if (nameRes.Equals(PdfName.DEVICECMYK) || nameRes.Equals(PdfName.DEFAULTCMYK))
                                        {
                                            arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
                                            foundCmyk = true;
                                        }
                                        else if (nameRes.Equals(PdfName.DEVICERGB) || nameRes.Equals(PdfName.DEFAULTRGB))
                                        {
                                            arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
                                            foundRgb = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else // dictionary is dictionary complex, with many dictioanary entry defined as Table 33 – Entries in a colour space dictionary
                    {
                        try
                        {
                            foreach (PdfName item in dictCs.Keys)
                            {
                                PdfArray arrayCs = PdfReader.GetPdfObjectRelease(dictCs.Get(item)) as PdfArray;
                                if (arrayCs != null && arrayCs.ArrayList.Count == 4)
                                {
                                    PdfName nameLookUpTable = arrayCs.ArrayList[0] as PdfName;
                                    if (nameLookUpTable.Equals(PdfName.SEPARATION))
                                    {
                                        PdfName nameRes = arrayCs.ArrayList[2] as PdfName;
                                        if (nameRes.Equals(PdfName.DEVICECMYK) || nameRes.Equals(PdfName.DEFAULTCMYK))
                                        {
                                            arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
                                            foundCmyk = true;
                                        }
                                        else if (nameRes.Equals(PdfName.DEVICERGB) || nameRes.Equals(PdfName.DEFAULTRGB))
                                        {
                                            arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
                                            foundRgb = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                }

                // dictCs is non-null only for the dictionary forms, so name and top-level array
                // colour spaces are rewritten without an error entry.
                if (dictCs != null)
                {
                    if (foundCmyk)
                    {
                        var cErr = AddError(PdfAError.ColorInfoNotClear);
                        cErr.CanCorrect = true;
                        cErr.ISO = "6.2.3";
                        if (converterOptions.ColorOptions.AdjustColorSpace)
                        {
                            cErr.Corrected = true;
                            dictCs.Put(PdfName.DEFAULTCMYK, CreateICCBasedArray(CSType.CMYK));
                            dictCs.Put(PdfName.DEVICECMYK, CreateICCBasedArray(CSType.CMYK));
                        }
                    }

                    if (foundRgb)
                    {
                        var rErr = AddError(PdfAError.ColorInfoNotClear);
                        rErr.CanCorrect = true;
                        rErr.ISO = "6.2.3";
                        if (converterOptions.ColorOptions.AdjustColorSpace)
                        {
                            rErr.Corrected = true;
                            dictCs.Put(PdfName.DEFAULTRGB, CreateICCBasedArray(CSType.RGB));
                            dictCs.Put(PdfName.DEVICERGB, CreateICCBasedArray(CSType.RGB));
                        }
                    }
                }
                return;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the ColorSpace of one image XObject. A DeviceCMYK or DeviceRGB name, or its
        /// Default form, records a correctable error and becomes [/ICCBased ref] with
        /// AdjustColorSpace on. For a four-entry Separation array, the alternate is replaced in
        /// place whatever the option; with the option on, the image's whole ColorSpace is then set
        /// to the plain ICC-based array.
        /// </summary>
        private void AdjustColorSpaceResImage(PdfDictionary dictXobject, PdfDictionary resourcesDict)
        {
            try
            {
                bool foundCmyk = false;
                bool foundRgb = false;

                //Resource dictionaries         }
                //({" A }  dictionary),  dictioanry entry is Table 33 – Entries in a colour space dictionary 
                PdfDictionary dictCs = null;
                // The enclosing resources get an empty ColorSpace dictionary if they have none;
                // this method does not fill it.
                if (!resourcesDict.Contains(PdfName.COLORSPACE))
                {
                    dictCs = new PdfDictionary();
                    resourcesDict.Put(PdfName.COLORSPACE, dictCs);
                }

                {
                    PdfName nameCs = PdfReader.GetPdfObjectRelease(dictXobject.Get(PdfName.COLORSPACE)) as PdfName;
                    if (nameCs != null)
                    {
                        if (nameCs.Equals(PdfName.DEVICECMYK) || nameCs.Equals(PdfName.DEFAULTCMYK))
                        {
                            var cErr = AddError(PdfAError.ColorInfoNotClear);
                            cErr.CanCorrect = true;
                            cErr.ISO = "6.2.3";
                            if (converterOptions.ColorOptions.AdjustColorSpace)
                            {
                                PdfArray csArray = new PdfArray();
                                csArray.Add(PdfName.ICCBASED);
                                csArray.Add(ecs.Embed(CSType.CMYK).IndirectReference);
                                dictXobject.Put(PdfName.COLORSPACE, csArray);
                                cErr.Corrected = true;
                            }
                        }
                        else if (nameCs.Equals(PdfName.DEVICERGB) || nameCs.Equals(PdfName.DEFAULTRGB))
                        {
                            var rErr = AddError(PdfAError.ColorInfoNotClear);
                            rErr.CanCorrect = true;
                            rErr.ISO = "6.2.3";
                            if (converterOptions.ColorOptions.AdjustColorSpace)
                            {
                                PdfArray csArray = new PdfArray();
                                csArray.Add(PdfName.ICCBASED);
                                csArray.Add(ecs.Embed(CSType.RGB).IndirectReference);
                                dictXobject.Put(PdfName.COLORSPACE, csArray);
                                rErr.Corrected = true;
                            }
                        }
                       
                    }
                    else // Defined in a array  "colorspace" : [ "/ICCBASED" pdf obj  ] or  "colorspace" : [ "/INDEXED" ,  array,  /DeviceX , pdf object with a lookup table stream    ] 
                    {
                        PdfArray arrayCs = PdfReader.GetPdfObjectRelease(dictXobject.Get(PdfName.COLORSPACE)) as PdfArray;
                        if (arrayCs != null && arrayCs.ArrayList.Count == 4)
                        {
                            PdfName nameLookUpTable = arrayCs.ArrayList[0] as PdfName;
                            if (nameLookUpTable.Equals(PdfName.SEPARATION))
                            {
                                PdfName nameRes = arrayCs.ArrayList[2] as PdfName;
                                if (nameRes != null)
                                {
                                    if (nameRes.Equals(PdfName.DEVICECMYK) || nameRes.Equals(PdfName.DEFAULTCMYK))
                                    {
                                       
                                        arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
                                        foundCmyk = true;
                                    }
                                    else if (nameRes.Equals(PdfName.DEVICERGB) || nameRes.Equals(PdfName.DEFAULTRGB))
                                    {
                                       
                                        arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
                                        foundRgb = true;
                                    }
                                }
                            }
                            if (foundCmyk)
                            {
                                var cErr = AddError(PdfAError.ColorInfoNotClear);
                                cErr.CanCorrect = true;
                                cErr.ISO = "6.2.3";
                                if (converterOptions.ColorOptions.AdjustColorSpace)
                                {
                                    PdfArray csArray = new PdfArray();
                                    csArray.Add(PdfName.ICCBASED);
                                    csArray.Add(ecs.Embed(CSType.CMYK).IndirectReference);
                                    dictXobject.Put(PdfName.COLORSPACE, csArray);
                                    cErr.Corrected = true;
                                }
                            }

                            if (foundRgb)
                            {
                                var rErr = AddError(PdfAError.ColorInfoNotClear);
                                rErr.CanCorrect = true;
                                rErr.ISO = "6.2.3";
                                if (converterOptions.ColorOptions.AdjustColorSpace)
                                {
                                    PdfArray csArray = new PdfArray();
                                    csArray.Add(PdfName.ICCBASED);
                                    csArray.Add(ecs.Embed(CSType.RGB).IndirectReference);
                                    dictXobject.Put(PdfName.COLORSPACE, csArray);
                                    rErr.Corrected = true;
                                }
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
        /// Runs after the page's content pass. If device colours were used and the page has no
        /// ColorSpace, an empty dictionary is added, but only with AdjustColorSpace on; gray use
        /// alone creates it without adding entries. Existing colour spaces are rewritten as in
        /// AdjustColorSpaceRes, plus Indexed arrays whose base is DeviceCMYK.
        /// </summary>
        private void AdjustColorSpace(PageResources pr, PdfDictionary dictRes)
        {
            bool foundCmyk = false;
            bool foundRgb = false;

            //Resource dictionaries         }
            //({" A }  dictionary),  dictioanry entry is Table 33 – Entries in a colour space dictionary 
            PdfDictionary dictCs = null;
            if (!dictRes.Contains(PdfName.COLORSPACE))
            {
                if ((pr.HasCmyk || pr.HasRgb || pr.HasGray) && converterOptions.ColorOptions.AdjustColorSpace)
                {
                    // we add the colorSpaceDictionary

                    dictCs = new PdfDictionary();
                    dictRes.Put(PdfName.COLORSPACE,dictCs);
                }
            }
            else
            {
                dictCs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfDictionary;
                if (dictCs == null) //means not a dictionary, so it has to be name
                {
                    PdfName nameCs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.COLORSPACE)) as PdfName;
                    if (nameCs != null)
                    {
                        if (nameCs.Equals(PdfName.DEVICECMYK)||nameCs.Equals(PdfName.DEFAULTCMYK))
                        {
                            dictRes.Put(PdfName.COLORSPACE,ecs.Embed(CSType.CMYK).IndirectReference);
                        }
                        else if (nameCs.Equals(PdfName.DEVICERGB)||nameCs.Equals(PdfName.DEFAULTRGB))
                        {
                            dictRes.Put(PdfName.COLORSPACE,ecs.Embed(CSType.RGB).IndirectReference);
                        }
                    }
                }else // dictionary is dictionary complex, with many dictioanary entry defined as Table 33 – Entries in a colour space dictionary
                {
                    try
                    {
                        foreach (PdfName item in dictCs.Keys)
                        {
                            PdfArray arrayCs = PdfReader.GetPdfObjectRelease(dictCs.Get(item)) as PdfArray;
                            if (arrayCs != null && arrayCs.ArrayList.Count == 4)
                            {
                                PdfName nameLookUpTable = arrayCs.ArrayList[0] as PdfName;
                                // For Indexed, the base space sits at index 1 and for Separation the
                                // alternate at index 2; each is replaced by [/ICCBased ref].
                                if (nameLookUpTable.Equals(PdfName.INDEXED))
                                {
                                    PdfName nameBase = arrayCs.ArrayList[1] as PdfName;
                                    if (nameBase.Equals(PdfName.DEVICECMYK))
                                    {
                                        PdfArray newArray = new PdfArray();
                                        newArray.ArrayList.Add(PdfName.ICCBASED);
                                        newArray.ArrayList.Add(ecs.Embed(CSType.CMYK).IndirectReference);
                                        arrayCs.ArrayList[1] = newArray;
                                        foundCmyk = true;
                                    }
                                }else if (nameLookUpTable.Equals(PdfName.SEPARATION))
                                {
                                    PdfName nameRes = arrayCs.ArrayList[2] as PdfName;
                                    if (nameRes.Equals(PdfName.DEVICECMYK)||nameRes.Equals(PdfName.DEFAULTCMYK))
                                    {
                                        arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.CMYK);
                                        foundCmyk = true;
                                    }
                                    else if (nameRes.Equals(PdfName.DEVICERGB)||nameRes.Equals(PdfName.DEFAULTRGB))
                                    {
                                        arrayCs.ArrayList[2] = CreateICCBasedArray(CSType.RGB);
                                        foundRgb = true;
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
            }

            // Errors are raised when the content used CMYK or RGB operators as well as when a
            // colour space was rewritten, and with the option on both the Default and Device names
            // map to the embedded profile. A ColorSpace given as a name leaves dictCs null, so
            // that case records nothing.
            if (dictCs != null)
            {
                if (pr.HasCmyk || foundCmyk)
                {
                    var cErr = AddError(PdfAError.ColorInfoNotClear);
                    cErr.CanCorrect = true;
                    cErr.ISO = "6.2.3";
                    if (converterOptions.ColorOptions.AdjustColorSpace)
                    {
                        cErr.Corrected = true;
                        dictCs.Put(PdfName.DEFAULTCMYK, CreateICCBasedArray(CSType.CMYK));
                        dictCs.Put(PdfName.DEVICECMYK, CreateICCBasedArray(CSType.CMYK));
                    }
                    
                }

                if (pr.HasRgb || foundRgb)
                {
                    var rErr = AddError(PdfAError.ColorInfoNotClear);
                    rErr.CanCorrect = true;
                    rErr.ISO = "6.2.3";
                    if (converterOptions.ColorOptions.AdjustColorSpace)
                    {
                        rErr.Corrected = true;
                        dictCs.Put(PdfName.DEVICERGB, CreateICCBasedArray(CSType.RGB));
                        dictCs.Put(PdfName.DEFAULTRGB, CreateICCBasedArray(CSType.RGB));
                    }
                }
            }
     
        }


        /// <summary>
        /// Checks one resource dictionary: graphics states first, then XObjects, which recurse into
        /// nested resources, then a directly held ColorSpace dictionary. A ColorSpace reached
        /// through an indirect reference makes the as-cast return null and is not handled here.
        /// </summary>
        private void ValidateResources(PdfDictionary dictRes)
		{
			PdfDictionary dictEs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.EXTGSTATE)) as PdfDictionary;
			if (dictEs != null)
			{
				ValidateExtGState(dictEs);
			}
			
			PdfObject objXo = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.XOBJECT));
			if (objXo != null)
                {
				ValidateXObject(objXo,dictRes);
                }
			
            PdfDictionary dictFs = PdfReader.GetPdfObjectRelease(dictRes.Get(PdfName.FONT)) as PdfDictionary;

            PdfDictionary dictCs = dictRes.Get(PdfName.COLORSPACE) as PdfDictionary;

            if (dictCs != null)
            {
                // AdjustColorSpaceRes runs first. The loop then also sees its rewritten entries,
                // which are ICCBased arrays and pass.
                AdjustColorSpaceRes(dictRes);

                foreach (PdfName csKey in dictCs.Keys)
                {
                    PdfObject objCs = PdfReader.GetPdfObjectRelease(dictCs.Get(csKey)) as PdfObject;
                    if (objCs.IsArray())
                    {

                        PdfArray csArrObjCs = objCs as PdfArray;
                        PdfName dName = csArrObjCs.GetAsName(0);

                        if (dName.Equals(PdfName.SEPARATION) || dName.Equals(PdfName.INDEXED))
                        {
                            // For Indexed the base is entry 1 (entry 2 is the highest index), for
                            // Separation the alternate is entry 2.
                            int at = dName.Equals(PdfName.INDEXED) ? 1 : 2;
                            PdfName csKind = csArrObjCs.GetAsName(at);

                            // A base already replaced by an array gives a null name here and is
                            // left alone. A DeviceCMYK base records a correctable error and is
                            // replaced when AdjustColorSpace is on.
                            if (csKind != null)
                            {
                                if (csKind.Equals(PdfName.DEVICECMYK))
                                {
                                    PdfAException cErr = AddError(PdfAError.ColorInfoNotClear);
                                    cErr.CanCorrect = true;
                                    cErr.ISO = "6.2.3";
                                    if (converterOptions.ColorOptions.AdjustColorSpace)
                                    {
                                        csArrObjCs.ArrayList[at] = CreateICCBasedArray(CSType.CMYK);

                                            cErr.Corrected = true;
                                    }
                                
                                }
                            }

                        }
                        else
                            if (!dName.Equals(PdfName.ICCBASED) && !dName.Equals(PdfName.CALRGB)
                                && !dName.Equals(PdfName.PATTERN))
                        {
                            // Array colour spaces of any other family, apart from ICCBased, CalRGB
                            // and Pattern, are reported as not correctable.
                            PdfAException cErr = AddError(PdfAError.ColorInfoNotClear);
                            cErr.CanCorrect = false;
                            cErr.ISO = "6.2.3";

                        }

                    }
                }
            }

		}

		/// <summary>
		/// A dictionary, such as an XObject resource dictionary, is walked value by value, and a
		/// stream is checked by subtype. Form XObjects have their content scanned with their own
		/// PageResources and their fonts replaced at once. PostScript XObjects are reported, and
		/// images have their entries checked. For every subtype, nested Resources and a
		/// transparency Group are handled last.
		/// </summary>
		private void ValidateXObject(PdfObject objXObj,PdfDictionary resourcesDic)
		{
			if (objXObj.IsDictionary())
			{
				PdfDictionary dictX = objXObj as PdfDictionary;
				foreach (object key in dictX.Keys)
				{
					if (key is PdfObject)
					{
						PdfName name = key as PdfName;
						PdfObject subXObject = PdfReader.GetPdfObjectRelease(dictX.Get(name));
						ValidateXObject(subXObject,resourcesDic);
					}
				}
			}
			else
				if (objXObj.IsStream())
			{
				PdfDictionary dictXObj = objXObj as PRStream;
				if (dictXObj.Contains(PdfName.SUBTYPE))
				{
					PdfName subType = dictXObj.GetAsName(PdfName.SUBTYPE);
					if (subType.Equals(PdfName.FORM))
					{
						// A Ref entry marks a reference XObject. It is reported as not
						// correctable, and no further checks run for this stream.
						if (dictXObj.Contains(new PdfName("Ref")))
						{
							PdfAException err = AddError(PdfAError.XObject);
							err.CanCorrect = false;
							err.ISO = "6.2.6";
							return;}
						    
						if (dictXObj.Contains(new PdfName("OPI")))
						{
							PdfAException err = AddError(PdfAError.XObject);
							err.CanCorrect = false;
							err.ISO = "6.2.5";}
						
						if (dictXObj.Contains(new PdfName("Subtype2")))
						{
							PdfAException err = AddError(PdfAError.XObject);
							err.CanCorrect = false;
							err.ISO = "6.2.5";}
						

						
						PageResources xObjPageRes = null; 
						if (dictXObj.Contains(PdfName.RESOURCES))
						{
							PdfDictionary dictRes = PdfReader.GetPdfObjectRelease(dictXObj.Get(PdfName.RESOURCES))as PdfDictionary;
							if (dictRes != null)
								xObjPageRes = new PageResources(dictRes, this);
						}
						// The form's content is scanned only when it has its own resources. The
						// returned reference is not used, because ValidateContentStream writes
						// rewritten form data back into this stream.
						if (xObjPageRes != null)
						{
							PdfIndirectReference pirRef;
							ValidateContentStream(dictXObj, xObjPageRes,out pirRef);
							xObjPageRes.ReplaceFonts();
						}

					}
					else
						if (subType.Equals(PdfName.PS))
					{
						PdfAException err = AddError(PdfAError.XObject);
						err.ISO = "6.2.7";
						err.CanCorrect = false;
					}else if (subType.Equals(PdfName.IMAGE))
					{
						// Interpolate is set to false whenever present, and the error is marked
						// corrected without checking any option.
						if (dictXObj.Contains(PdfName.INTERPOLATE))
						{
							PdfAException err = AddError(PdfAError.XObjectImage);
							err.ISO = "6.2.4";
							err.CanCorrect = true;
							err.Corrected = true;
							dictXObj.Put(PdfName.INTERPOLATE, new PdfBoolean(false));
						}

						if (dictXObj.Contains(new PdfName("Alternates"))
							)
						{
							PdfAException err = AddError(PdfAError.XObjectImage);
							err.ISO = "";
							err.CanCorrect = false;
						}

						if (dictXObj.Contains(new PdfName("OPI"))
							)
						{
							PdfAException err = AddError(PdfAError.XObjectImage);
							err.ISO = "6.2.4";
							err.CanCorrect = false;
						}

						if (dictXObj.Contains(PdfName.INTENT))
						{
							PdfName name = PdfReader.GetPdfObjectRelease(dictXObj.Get(PdfName.INTENT))as PdfName;

							if (!IsValidRenderingIntent(name))
							{
								PdfAException err = AddError(PdfAError.RenderingIntent);
								err.CanCorrect = false;
								err.ISO = "6.2.4";
							}
						}


						// Only an SMask given as a name other than None is reported; its removal
						// depends on RemoveTransparency.
						if (dictXObj.Contains(PdfName.SMASK))
						{
							PdfAException err = null;

							PdfName name = PdfReader.GetPdfObjectRelease(dictXObj.Get(PdfName.SMASK))as PdfName;
							if (name != null && !name.Equals(PdfName.NONE))
							{
								err = AddError(PdfAError.XObject);
								err.ISO = "6.4";
							}

							if (err != null && converterOptions.OtherOptions.RemoveTransparency)
							{
								dictXObj.Remove(PdfName.SMASK); err.Corrected = true;
							}
						}

                        if (dictXObj.Contains(PdfName.COLORSPACE))
                        {
                            AdjustColorSpaceResImage(dictXObj, resourcesDic);
                        }

						PdfIndirectReference pirRef;
						// Called with no PageResources; for an image the subtype check inside
						// returns early.
						ValidateContentStream(dictXObj, null,out pirRef);
					}
					// Nested resources are validated after the stream's own checks, so forms
					// inside forms are reached through this recursion.
					if (dictXObj.Contains(PdfName.RESOURCES))
					{
						PdfDictionary dictRes = PdfReader.GetPdfObjectRelease(dictXObj.Get(PdfName.RESOURCES))as PdfDictionary;
						if (dictRes != null)
                        {
							ValidateResources(dictRes);
                        }
					}

					if (dictXObj.Contains(PdfName.GROUP))
					{
						PdfAException err = null;

						// Only a Group whose S is Transparency is reported; it is removed under
						// RemoveTransparency.
						PdfDictionary transDict = PdfReader.GetPdfObjectRelease(dictXObj.Get(PdfName.GROUP))as PdfDictionary;
						if (transDict != null && transDict.Contains(PdfName.S))
						{
							PdfName name = PdfReader.GetPdfObjectRelease(transDict.Get(PdfName.S))as PdfName;
							if (name != null && name.Equals(PdfName.TRANSPARENCY))
							{
								err = AddError(PdfAError.XObject);
								err.ISO = "6.4";
							}
						}
						
						if (converterOptions.OtherOptions.RemoveTransparency && err != null)
						{  dictXObj.Remove(PdfName.GROUP); err.Corrected = true;}
					}
				}
			}
		}

		/// <summary>
		/// The checks apply only to a dictionary whose Type is ExtGState. Afterwards every value
		/// that is itself a dictionary is checked the same way, which is how the entries of an
		/// ExtGState resource dictionary are reached.
		/// </summary>
		private void ValidateExtGState(PdfDictionary dictExtGS)
		{
            PdfName Dtype = dictExtGS.GetAsName(PdfName.TYPE);
            if (Dtype != null && Dtype.Equals(PdfName.EXTGSTATE))
			{		
				if (dictExtGS.Contains(PdfName.BM))
				{
					// Each blend mode other than Normal and Compatible, given as a name or in an
					// array, records an error. With RemoveTransparency on, BM is removed and just
					// these errors are marked corrected.
					List<PdfAException> bIErrors = new List<PdfAException>();

					PdfObject objBM = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.BM));
					if (objBM != null)
					{
						if (objBM.IsName())
						{
							if (!objBM.Equals(new PdfName("Normal")) && !objBM.Equals(new PdfName("Compatible")))
							{
								PdfAException err = AddError(PdfAError.ExtGState);err.ISO = "6.4";
								bIErrors.Add(err);
							}
						}else if (objBM.IsArray())
						{
							foreach (PdfObject obj in (objBM as PdfArray).ArrayList)
							{
								PdfName name = PdfReader.GetPdfObjectRelease(obj) as PdfName;
								if (name != null && !name.Equals(new PdfName("Normal")) && !name.Equals(new PdfName("Compatible")))
								{
									PdfAException err = AddError(PdfAError.ExtGState);err.ISO = "6.4";
									bIErrors.Add(err);

								}
							}
						}
					}

                    if (bIErrors.Count > 0 && converterOptions.OtherOptions.RemoveTransparency)
                    {
                        dictExtGS.Remove(PdfName.BM);
                        SolveErrors(bIErrors);
                    }
					
				}

				if (dictExtGS.Contains(PdfName.ca_))
				{
					PdfAException err = null;

					PdfNumber num = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.ca_))as PdfNumber;
					if (num != null)
					{
						// Any value that is not exactly 1 is reported. For 0.5, IntValue is 0, so
						// the test is true; 1.0 passes all three comparisons.
						if (num.IntValue != 1 || num.FloatValue != 1 || num.DoubleValue != 1)
						{
							err = AddError(PdfAError.ExtGState);err.ISO = "6.4";
						}
					}
					if (err != null && converterOptions.OtherOptions.RemoveTransparency)
					{
						dictExtGS.Remove(PdfName.ca_);
						err.Corrected = true;
					}


				}
				if (dictExtGS.Contains(PdfName.CA))
				{
					PdfAException err = null;

					PdfNumber num = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.CA))as PdfNumber;
					if (num != null)
					{
						if (num.IntValue != 1 || num.FloatValue != 1 || num.DoubleValue != 1)
						{
							err = AddError(PdfAError.ExtGState);err.ISO = "6.4";
						}
					}
					if (err != null && converterOptions.OtherOptions.RemoveTransparency)
					{
						dictExtGS.Remove(PdfName.CA);
                        err.Corrected = true;

					}
				}

				// TR is reported whenever present, TR2 only when it is a name other than Default.
				// Both are removed under AdjustExtGState.
				if (dictExtGS.Contains(new PdfName("TR")))
				{
					PdfAException err = AddError(PdfAError.ExtGState);err.ISO = "6.2.8";
					if (converterOptions.OtherOptions.AdjustExtGState)
					{dictExtGS.Remove(new PdfName("TR")); err.Corrected = true;}

				}

				if (dictExtGS.Contains(new PdfName("TR2")))
				{
					PdfName name = PdfReader.GetPdfObjectRelease(dictExtGS.Get(new PdfName("TR2"))) as PdfName;
					if (name != null && !name.Equals(new PdfName("Default")))
					{
						PdfAException err = AddError(PdfAError.ExtGState);err.ISO = "6.2.8";
						if (converterOptions.OtherOptions.AdjustExtGState)
						{dictExtGS.Remove(new PdfName("TR2")); err.Corrected = true;}
					}
				}

				// A soft mask that is not a name, or is a name other than None, is reported and
				// removed under RemoveTransparency.
				if (dictExtGS.Contains(PdfName.SMASK))
				{
					PdfObject objSM = PdfReader.GetPdfObjectRelease(dictExtGS.Get(PdfName.SMASK));
					PdfAException err = null;

					if (objSM != null)
					{
						if (!objSM.IsName())
						{
							err = AddError(PdfAError.ExtGState);
							err.ISO = "6.4";
						}
						else
							if (!objSM.Equals(PdfName.NONE))
						{
							err = AddError(PdfAError.ExtGState);
							err.ISO = "6.4";
						}
					}
					if (converterOptions.OtherOptions.RemoveTransparency && err != null)
					{dictExtGS.Remove(PdfName.SMASK); err.Corrected = true;}
				}

				// An unknown rendering intent is recorded as not correctable and left in place.
				if (dictExtGS.Contains(PdfName.RI))
				{
					PdfName name = PdfReader.GetPdfObject(dictExtGS.Get(PdfName.RI))as PdfName;
					if (name != null && !IsValidRenderingIntent(name))
					{
						PdfAException err = AddError(PdfAError.RenderingIntent);
						err.CanCorrect = false;
						err.ISO = "6.2.9";}
				}
			}

			foreach (PdfObject key in dictExtGS.Keys)
			{
				PdfDictionary extGSDict = PdfReader.GetPdfObjectRelease(dictExtGS.Get(key as PdfName))as PdfDictionary;
				if (extGSDict != null)
					ValidateExtGState(extGSDict);
			}
		}

		/// <summary>
		/// Accepts only the four standard rendering intent names.
		/// </summary>
		private bool IsValidRenderingIntent(PdfName name)
		{
			List<PdfName> names = new List<PdfName>(new PdfName[] { new PdfName("RelativeColorimetric"), new PdfName("AbsoluteColorimetric"), new PdfName("Perceptual"), new PdfName("Saturation") });
			return names.Contains(name);
		}

		/// <summary>
		/// NeedAppearances set to true is reported as not correctable. Each field is then checked
		/// for actions.
		/// </summary>
		private void ValidateAcroForm()
		{
			if (reader.AcroForm == null)
				return;	
					

			if (reader.AcroForm.Contains(PdfName.NEEDAPPEARANCES))
			{
				PdfBoolean needaprnc = PdfReader.GetPdfObjectRelease(reader.AcroForm.Get(PdfName.NEEDAPPEARANCES))as PdfBoolean;
				if (needaprnc != null && needaprnc.BooleanValue)
				{
					PdfAException err = AddError(PdfAError.AcroFormNeedAppearance);err.ISO = "6.9"; err.CanCorrect = false;
				}
			}
			if (reader.AcroForm.Fields != null && reader.AcroForm.Fields.Count != 0)
			{
				foreach (PRAcroForm.FieldInformation fi in reader.AcroForm.Fields)
				{
					PdfDictionary fiDict = (PdfDictionary)PdfReader.GetPdfObjectRelease(fi.Ref);
					ValidateField(fiDict);
				}
			}
		}

		/// <summary>
		/// A field with AA or A is always reported. With RemoveAdditionalActions, both entries are
		/// removed and the error is marked corrected with its ISO clause; without the option, the
		/// error has no ISO value.
		/// </summary>
		private void ValidateField(PdfDictionary fiDict)
		{
			if (fiDict.Contains(PdfName.AA) || fiDict.Contains(PdfName.A))
			{
				PdfAException err = AddError(PdfAError.AcroFormFieldAA);
				if (converterOptions.OtherOptions.RemoveAdditionalActions)
				{
					err.ISO = "6.9";err.Corrected = true;
                    if (fiDict.Contains(PdfName.AA))
						fiDict.Remove(PdfName.AA);
                    if (fiDict.Contains(PdfName.A))
						fiDict.Remove(PdfName.A);
				}
			}
		}

		/// <summary>
		/// Checks every annotation dictionary in each page's Annots array. Those flagged for
		/// removal are dropped when RemoveNotAllowedAnnotations is on, and only their own errors
		/// are marked corrected.
		/// </summary>
		private void ValidateAnnotations()
		{
			for (int pagenum = 1; pagenum <= reader.NumberOfPages; pagenum++)
			{
				PdfDictionary pgDict = reader.GetPageNRelease(pagenum);
				if (pgDict.Contains(PdfName.ANNOTS))
				{
					PdfArray arrAnnot = PdfReader.GetPdfObjectRelease(pgDict.Get(PdfName.ANNOTS))as PdfArray;
					if (arrAnnot != null)
					{
						List<PdfObject> removeObj = new List<PdfObject>();

						for (int i = 0; i < arrAnnot.ArrayList.Count; i++)
						{
							PdfDictionary annDict = PdfReader.GetPdfObjectRelease(arrAnnot.ArrayList[i]as PdfObject)as PdfDictionary;
							if (annDict != null)
							{
								bool remove = false;
								List<PdfAException> ress = new List<PdfAException>();
								// remove is set only for a missing, prohibited or unsupported
								// subtype.
								ValidateAnnotationDict(annDict, out remove, ress);

								if (remove && converterOptions.OtherOptions.RemoveNotAllowedAnnotations)
								{
									// The array's own entry, usually a reference, is what Remove finds.
									removeObj.Add(arrAnnot.ArrayList[i] as PdfObject);
									SolveErrors(ress);
								}
							}
						}

						// Removal happens after the index loop, so the indexes used above stay
						// valid.
						foreach (PdfObject obj in removeObj)
						{
							arrAnnot.ArrayList.Remove(obj);
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts from the First item of the catalog's Outlines; a document without Outlines is not
		/// checked.
		/// </summary>
		private void ValidateOutlines()
		{
			PdfDictionary dictOut = PdfReader.GetPdfObjectRelease(reader.Catalog.Get(PdfName.OUTLINES)) as PdfDictionary;
		    
            if (dictOut == null) 
				return;

			PdfDictionary dictNo = PdfReader.GetPdfObjectRelease(dictOut.Get(PdfName.FIRST)) as PdfDictionary;
			ValidateOutline(dictNo);
		}

		/// <summary>
		/// Follows Next links in a loop for siblings and recurses into First for children, so the
		/// recursion is as deep as the outline tree.
		/// </summary>
		private void ValidateOutline(PdfDictionary outl)
		{
			while (outl != null)
			{
				// An item with both Dest and A is reported. AdjustBookmarks removes A and keeps
				// Dest, which also skips the action check below.
				if (outl.Contains(PdfName.DEST) && outl.Contains(PdfName.A))
				{ 
					PdfAException err = AddError(PdfAError.OutlineDictionary);err.ISO = "";
					if (converterOptions.OtherOptions.AdjustBookmarks){ err.Corrected = true; outl.Remove(PdfName.A);}

				}
				if (outl.Contains(PdfName.A))
				{
					PdfDictionary actDict = PdfReader.GetPdfObjectRelease(outl.Get(PdfName.A)) as PdfDictionary;
					if (actDict != null)
					{
						bool remove = false;
						List<PdfAException> ress = new List<PdfAException>();
						ValidateAction(actDict, ref remove, ress);

						if (remove && converterOptions.OtherOptions.RemoveNotAllowedActions)
						{
							outl.Remove(PdfName.A);
							SolveErrors(ress);
						}
                    }
				}
				PdfDictionary nxtOutl = PdfReader.GetPdfObjectRelease(outl.Get(PdfName.FIRST))as PdfDictionary;
				if (nxtOutl != null)
                {
					ValidateOutline(nxtOutl);
				}

				outl = PdfReader.GetPdfObjectRelease(outl.Get(PdfName.NEXT))as PdfDictionary;
			}
		}
 
		/// <summary>
		/// Sets remove and returns at once for annotations with no Subtype, a prohibited one or an
		/// unsupported one. Otherwise it checks AA, CA, flags, colours, appearances and actions,
		/// repairs them in place where allowed, and collects the errors in errs for the caller.
		/// </summary>
		private void ValidateAnnotationDict(PdfDictionary annDict, out bool remove, List<PdfAException> errs)
		{
			remove = false;
			PdfName subtype = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.SUBTYPE))as PdfName;
			if (subtype == null)
			{
				PdfAException err = AddError(PdfAError.AnnotDictionary);
				errs.Add(err);
				remove = true;
				return;
			}

			// Prohibited subtypes are tested before the supported list, so FileAttachment, Sound
			// and Movie get AnnotProhibited rather than AnnotNotSupported.
			if (IsAnnotationProhibited(subtype))
			{
				PdfAException err = AddError(PdfAError.AnnotProhibited, subtype.ToString());
				err.ISO = "6.5.2";
				remove = true;
				errs.Add(err);
				return;
			}

			if (!IsAnnotationSupported(subtype))
			{
				PdfAException err = AddError(PdfAError.AnnotNotSupported, subtype.ToString());
				err.ISO = "6.5.2";
				remove = true;
				errs.Add(err);
				return;
			}

			// AA is removed under RemoveAdditionalActions, and only then is the error added to
			// errs.
			if (annDict.Contains(PdfName.AA))
			{
				PdfAException err = AddError(PdfAError.AnnotAdditionalAction, subtype.ToString());
				err.ISO = "6.6.2";
				if (converterOptions.OtherOptions.RemoveAdditionalActions) {annDict.Remove(PdfName.AA); err.Corrected = true; errs.Add(err); }
			}


			// CA is removed, and the error marked corrected without any option, when the value
			// differs from 1 in all three readings; for 0.5 none of them is 1, so it is removed.
			if (annDict.Contains(PdfName.CA))
			{
				PdfNumber num = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.CA))as PdfNumber;
				if (num != null)
				{
					if (num.IntValue != 1 && num.FloatValue != 1 && num.DoubleValue != 1)
					{
						PdfAException err = AddError(PdfAError.AnnotTransparency, subtype.ToString());
						err.ISO = "6.5.3";
						annDict.Remove(PdfName.CA);
						err.Corrected = true;
						errs.Add(err);
					}
				}
			}
			// Print must be set, Hidden, Invisible and NoView clear, and Text annotations also
			// need NoZoom and NoRotate. A missing F counts as an error, with flags starting at 0.
			int flags = 0;
			PdfAException AnnFlagErr = null;
			if (annDict.Contains(PdfName.F))
			{
				PdfNumber flagsNumber = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.F))as PdfNumber;
				if (flagsNumber != null)
				{
					int flagsvalue = flagsNumber.IntValue;

					bool err = false;
					if ((flagsvalue & PdfAnnotation.FLAGS_PRINT) != PdfAnnotation.FLAGS_PRINT) err = true;
					if ((flagsvalue & PdfAnnotation.FLAGS_NOVIEW) != 0) err = true;
					if ((flagsvalue & PdfAnnotation.FLAGS_INVISIBLE )!= 0) err = true;
					if ((flagsvalue & PdfAnnotation.FLAGS_HIDDEN) != 0) err = true;

					if (subtype.Equals(PdfName.TEXT))
					{
						if ((flagsvalue & PdfAnnotation.FLAGS_NOZOOM) != PdfAnnotation.FLAGS_NOZOOM) err = true;
						if ((flagsvalue & PdfAnnotation.FLAGS_NOROTATE) != PdfAnnotation.FLAGS_NOROTATE) err = true;
					}

					if (err)
					{
						AnnFlagErr = AddError(PdfAError.AnnotFlag, subtype.ToString());
					}
					
					flags = flagsvalue;
				}
			}else
			{
				AnnFlagErr = AddError(PdfAError.AnnotFlag, subtype.ToString());
			}

			// The corrected value is built from the old one. F = 2 (Hidden) becomes 2 | 4 = 6,
			// then 6 & ~2 = 4, which is Print only; for a Text annotation, 4 | 8 | 16 gives 28. It
			// is written only with AdjustAnnotations and a recorded flag error.
			flags |= PdfAnnotation.FLAGS_PRINT;
			flags &= ~PdfAnnotation.FLAGS_HIDDEN;
			flags &= ~PdfAnnotation.FLAGS_NOVIEW;
			flags &= ~PdfAnnotation.FLAGS_INVISIBLE;

			if (subtype.Equals(PdfName.TEXT))
			{
				flags |= PdfAnnotation.FLAGS_NOZOOM;
				flags |= PdfAnnotation.FLAGS_NOROTATE;
			}

			if (AnnFlagErr != null)
			{
				AnnFlagErr.ISO = "6.5.3"; errs.Add(AnnFlagErr);}
			
			if (converterOptions.OtherOptions.AdjustAnnotations && AnnFlagErr != null)
			{
				annDict.Put(PdfName.F, new PdfNumber(flags)); AnnFlagErr.Corrected = true; 
			}

			// A missing Contents is only a warning, and only for PdfA1A.
			if (!annDict.Contains(PdfName.CONTENTS))
				AddWarning(PdfAError.AnnotContents, Conformance.PdfA1A);

			// C or IC is reported whenever present, and both are removed under AdjustAnnotations.
			if (annDict.Contains(PdfName.C) || annDict.Contains(new PdfName("IC")))
			{
				PdfAException err = AddError(PdfAError.AnnotIC, subtype.ToString());
				err.ISO = "6.5.3";
				errs.Add(err);
				if (converterOptions.OtherOptions.AdjustAnnotations)
				{
					annDict.Remove(PdfName.C);
					annDict.Remove(new PdfName("IC"));
					err.Corrected = true;
				}
			}

			// An appearance dictionary must hold N and nothing else, and the N appearance is
			// checked as an XObject with no enclosing resources. When the rule is broken, every
			// key other than N is removed and the error marked corrected without checking an
			// option; a dictionary with no N ends up empty.
			if (annDict.Contains(PdfName.AP))
			{
				PdfDictionary dAP = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.AP))as PdfDictionary;
				if (dAP != null)
				{
					PdfAException err = null;

					if (dAP.Size != 1 || !dAP.Contains(PdfName.N))
					{
						err = AddError(PdfAError.AnnotDictionary, subtype.ToString());
						err.ISO = "6.5.3"; errs.Add(err);
					}

					if (dAP.Contains(PdfName.N))
					{
						PdfObject obj = PdfReader.GetPdfObjectRelease(dAP.Get(PdfName.N));
						ValidateXObject(obj,null);
					}

					if (err != null)
					{
						List<PdfObject> removeObj = new List<PdfObject>();
						foreach (PdfObject key in dAP.Keys) 
						{
							if (!PdfName.N.Equals(key)) 
							{
								removeObj.Add(key);
							}
						}
						
						foreach (PdfObject obj in removeObj) 
						{
							dAP.Remove(obj as PdfName);
						}
						err.Corrected = true;
					}
				}
			}

			// The A and PA actions are validated like outline actions and removed under
			// RemoveNotAllowedActions.
			if (annDict.Contains(PdfName.A))
			{
				PdfDictionary dAction = PdfReader.GetPdfObjectRelease(annDict.Get(PdfName.A))as PdfDictionary; 
				if (dAction != null)
				{
					bool removeAction = false;
					List<PdfAException> ress = new List<PdfAException>();
					ValidateAction(dAction, ref removeAction, ress);

					if (removeAction && converterOptions.OtherOptions.RemoveNotAllowedActions)
					{
						annDict.Remove(PdfName.A);
						SolveErrors(ress);
					}
				}
			}

			if (annDict.Contains(new PdfName("PA")))
			{
				PdfDictionary dAction = PdfReader.GetPdfObjectRelease(annDict.Get(new PdfName("PA")))as PdfDictionary; 
				if (dAction != null)
				{
					bool removeAction = false;
					List<PdfAException> ress = new List<PdfAException>();
					ValidateAction(dAction, ref removeAction, ress);

					if (removeAction && converterOptions.OtherOptions.RemoveNotAllowedActions)
					{
						annDict.Remove(new PdfName("PA"));
						SolveErrors(ress);
					}

				}
			}
		}

		/// <summary>
		/// Sets remove when the action has no S or has a type that IsActionSupported rejects. It
		/// then checks each action in Next, given as one dictionary or an array; because remove is
		/// passed by ref, a bad action anywhere in the chain marks the whole top action for
		/// removal.
		/// </summary>
		private void ValidateAction(PdfDictionary dictAction, ref bool remove, List<PdfAException> errs)
		{
			if (!dictAction.Contains(PdfName.S))
			{
				PdfAException err = AddError(PdfAError.ActionDictionary);err.CanCorrect = true;
				remove = true;
				errs.Add(err);
				return;
			}

			PdfName type = PdfReader.GetPdfObjectRelease(dictAction.Get(PdfName.S))as PdfName;
			if (!IsActionSupported(type, dictAction))
			{
				PdfAException err = AddError(PdfAError.ActionProhibited, type.ToString());err.CanCorrect = true;
				err.ISO = "6.6.1";
				remove = true;
				errs.Add(err);
				return;
			}

			if (dictAction.Contains(PdfName.NEXT))
			{
				PdfObject next = PdfReader.GetPdfObjectRelease(dictAction.Get(PdfName.NEXT));
				if (next.IsArray())
				{
					foreach (PdfObject obj in (next as PdfArray).ArrayList)
					{
						PdfDictionary subDict = PdfReader.GetPdfObjectRelease(obj)as PdfDictionary;
						if (subDict != null)
						{
							ValidateAction(subDict, ref remove, errs);
						}
					}
				}
				else
					if (next.IsDictionary())
					{
						ValidateAction(next as PdfDictionary, ref remove, errs);
					}
			}
		}

		/// <summary>
		/// Rejects the listed prohibited types first. A Named action passes only with N set to
		/// FirstPage, LastPage, NextPage or PrevPage, so Named with N Print returns false. Any
		/// other type must be GoTo, GoToR, Thread, URI, Hide or SubmitForm.
		/// </summary>
		private bool IsActionSupported(PdfName type, PdfDictionary dictAction)
		{
			PdfName[] prohibitedNames = new PdfName[] { PdfName.IMPORTDATA, PdfName.JAVASCRIPT, PdfName.LAUNCH, new PdfName("Movie"), PdfName.RESETFORM, new PdfName("SetState"), new PdfName("Sound") };
			foreach (PdfName prname in prohibitedNames)
			{
				if (prname.Equals(type))
					return false;
			}

			if (type.Equals(PdfName.NAMED))
			{
				PdfName[] supNames=new PdfName[]{PdfName.FIRSTPAGE,PdfName.LASTPAGE,PdfName.NEXTPAGE,PdfName.PREVPAGE};
		
					bool suppN = false;		

					PdfName name = PdfReader.GetPdfObjectRelease(dictAction.Get(PdfName.N))as PdfName;
					if (name == null) 
						return false;
					
			
					foreach (PdfName supName in supNames)
					{
						if (name.Equals(supName))
						{
							suppN = true;
							break;
						}
					}

					if (!suppN) 
						return false;
			}else
			{
				PdfName[] supNames=new PdfName[]{PdfName.GOTO,PdfName.GOTOR,
													new PdfName("Thread"),
													PdfName.URI,
													PdfName.HIDE,
													PdfName.SUBMITFORM};
			
				bool suppA=false;
				
				foreach (PdfName supName in supNames)
				{
					if (supName.Equals(type))
					{
						suppA = true;
						break;
					}
				}
				if (!suppA) 
					return false;
			}

			return true;
        }

		/// <summary>
		/// Lists the allowed annotation subtypes; ValidateAnnotationDict marks anything else for
		/// removal.
		/// </summary>
		private bool IsAnnotationSupported(PdfName subtype) 
		{
			PdfName[] supNames = new PdfName[]{PdfName.TEXT, PdfName.LINK, PdfName.FREETEXT, 
												PdfName.LINE, PdfName.SQUARE, PdfName.CIRCLE, PdfName.HIGHLIGHT, 
												PdfName.UNDERLINE, new PdfName("Squiggly"), PdfName.STRIKEOUT, 
												PdfName.STAMP, PdfName.INK, PdfName.POPUP, PdfName.WIDGET, 
												new PdfName("PrinterMark"), new PdfName("TrapNet")};

			foreach (PdfName sName in supNames)
			{
				if (sName.Equals(subtype)) return true;
			}

			return false;
		}

		private bool IsAnnotationProhibited(PdfName subtype)
		{
			PdfName[] supNames = new PdfName[]{PdfName.FILEATTACHMENT, 
												new PdfName("Sound"), new PdfName("Movie")};
			foreach (PdfName sName in supNames)
			{
				if (sName.Equals(subtype))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Encryption cannot be corrected. A missing ID is reported as correctable, and Save marks
		/// it corrected along with the metadata errors.
		/// </summary>
		private void ValidateTrailer()
		{
			if (reader.Trailer.Contains(PdfName.ENCRYPT))
			{
				PdfAException err = AddError(PdfAError.TrailerEncrypted, Conformance.PdfA);
				err.ISO = "6.1.3";
				err.CanCorrect = false;
			}
		    
			if (!reader.Trailer.Contains(PdfName.ID))
			{
				PdfAException err = AddError(PdfAError.TrailerIDMissing, Conformance.PdfA);
				err.CanCorrect = true; err.ISO = "6.1.3";
			}
		}

		/// <summary>
		/// Checks catalog-level rules against the reader's catalog before Save changes it: actions,
		/// the Lang and StructTreeRoot warnings for PdfA1A, metadata, OpenAction, Names, optional
		/// content and output intents.
		/// </summary>
		private void ValidateCatalog()
		{
			if (reader.Catalog.Contains(PdfName.AA))
			{
				PdfAException err = AddError(PdfAError.CatalogAdditionalActions);
				err.ISO = "6.6.2";
				err.CanCorrect = true;
				if (converterOptions.OtherOptions.RemoveAdditionalActions) 
				{ err.Corrected = true; reader.Catalog.Remove(PdfName.AA);}

			}


			if (!reader.Catalog.Contains(PdfName.LANG))
			{
				AddWarning(PdfAError.CatalogLangMissing, Conformance.PdfA1A);
			}

			if (!reader.Catalog.Contains(PdfName.METADATA))
			{
				PdfAException err = AddError(PdfAError.CatalogMetadata); err.CanCorrect = true; err.ISO = "6.7.2";
			}

			if (reader.Catalog.Contains(PdfName.OPENACTION))
			{
				// Only an OpenAction dictionary is validated; a destination array is left as it
				// is.
				PdfObject objOA = PdfReader.GetPdfObjectRelease(reader.Catalog.Get(PdfName.OPENACTION));
				if (objOA != null && !objOA.IsArray() && objOA.IsDictionary())
				{
					bool remove = false;
					List<PdfAException> errs = new List<PdfAException>();

					ValidateAction(objOA as PdfDictionary, ref remove, errs);

					if (remove && converterOptions.OtherOptions.RemoveNotAllowedActions)
					{
						reader.Catalog.Remove(PdfName.OPENACTION);
						SolveErrors(errs);
					}

				}

			}


			if (reader.Catalog.Contains(PdfName.NAMES))
			{
				PdfObject objNa = PdfReader.GetPdfObjectRelease(reader.Catalog.Get(PdfName.NAMES));
				// GetAsDict resolves the Names entry. The embedded files and JavaScript name trees
				// are each removed under their own option.
				PdfDictionary dictNa = reader.Catalog.GetAsDict(PdfName.NAMES);

				if (dictNa.Contains(PdfName.EMBEDDEDFILES))
				{
					PdfAException err = AddError(PdfAError.CatalogNamesEmbeddedFiles);
					err.CanCorrect = true; err.ISO = "6.1.11";
					if (converterOptions.OtherOptions.RemoveEmbeddedFiles)
					{err.Corrected = true; dictNa.Remove(PdfName.EMBEDDEDFILES);}
				}

				if (dictNa.Contains(PdfName.JAVASCRIPT))
				{
					PdfAException err = AddError(PdfAError.CatalogNamesJavaScript);
					err.CanCorrect = true; err.ISO = "6.1.11";
					if (converterOptions.OtherOptions.RemoveJavaScript)
					{err.Corrected = true; dictNa.Remove(PdfName.JAVASCRIPT);}    
				}
			}
            
			if (reader.Catalog.Contains(PdfName.OCPROPERTIES))
			{	
				PdfAException err = AddError(PdfAError.CatalogOptionalContent);
				err.CanCorrect = true; err.ISO = "6.1.13";
				if (converterOptions.OtherOptions.RemoveOptionalContent)
				{err.Corrected = true; reader.Catalog.Remove(PdfName.OCPROPERTIES);} 
			}
			
	

			// These output intent errors describe the source. ApplyPdfA in Save replaces the
			// array, and Save then marks the missing-array, subtype, identifier, info and profile
			// kinds corrected.
			if (!reader.Catalog.Contains(PdfName.OUTPUTINTENTS))
			{
				PdfAException err = AddError(PdfAError.CatalogOutputIntentsMissing);err.ISO = "6.2.2";
			}else
			{
				PdfArray oia = reader.Catalog.GetAsArray(PdfName.OUTPUTINTENTS);
				PdfIndirectReference iccProfile = null;
				for (int j = 0; j < oia.ArrayList.Count; j++) 
				{
					PdfDictionary p_oi_dict = PdfReader.GetPdfObjectRelease(oia.ArrayList[j] as PdfObject)as PdfDictionary;
					if (p_oi_dict != null)
					{
						if (!p_oi_dict.Contains(PdfName.S)) 
						{
							AddError(PdfAError.OutputIntentSubtype).ISO = "6.2.2";
						}
						
						else if (!PdfName.GTS_PDFA1.Equals(p_oi_dict.GetAsName(PdfName.S)))
						{
							AddError(PdfAError.OutputIntentSubtype).ISO = "6.2.2";
						}
						if (!p_oi_dict.Contains(PdfName.OUTPUTCONDITIONIDENTIFIER)) 
						{
							AddError(PdfAError.OutputConditionIdentifierMissing).ISO = "6.2.2";
						}
						if (!p_oi_dict.Contains(PdfName.INFO)) 
						{
							AddError(PdfAError.OutputConditionIdentifierInfoMissing).ISO = "6.2.2";
						}
						if (!p_oi_dict.Contains(PdfName.DESTOUTPUTPROFILE)) 
						{
							AddError(PdfAError.OutputProfileMissing).ISO = "6.2.2";
						}
						else 
						{
							// The first DestOutputProfile reference is remembered. Any later
							// intent pointing at a different object number or generation records
							// ColorProfileNotClear.
							if (iccProfile == null){
								iccProfile = p_oi_dict.GetAsIndirectObject(PdfName.DESTOUTPUTPROFILE);
							}
								
							else
							{
								PdfIndirectReference anotherProfile = p_oi_dict.GetAsIndirectObject(PdfName.DESTOUTPUTPROFILE);
								if (anotherProfile.Number != iccProfile.Number || anotherProfile.Generation != iccProfile.Generation) 
								{
									AddError(PdfAError.ColorProfileNotClear).ISO = "6.2.2";
								}
							}

						}
					}
				}
			}
		    
			if (!reader.Catalog.Contains(PdfName.STRUCTTREEROOT))
			{
				AddWarning(PdfAError.CatalogStructTreeRootMissing, Conformance.PdfA1A);
			}
		}

		/// <summary>
		/// Rewrites Info date strings that lack a time zone through MoreInfo, which is created when
		/// null. Dates already ending in Z or holding an apostrophe offset are left as they are.
		/// </summary>
		private void ValidateMetaDates()
		{
			if (stamper.MoreInfo == null)
			{
				stamper.MoreInfo = new Hashtable();
			}

			if(reader.Info.ContainsKey("CreationDate"))
			{
				string dt1 = reader.Info["CreationDate"] as string;
				string newDt1 = AdjustDate(dt1);
				if (newDt1 != dt1)
				{
					stamper.MoreInfo["CreationDate"] = newDt1;
				}
			}
 
			if (reader.Info.ContainsKey("ModDate"))
			{
				string dt2 = reader.Info["ModDate"] as string;
				string newDt2 = AdjustDate(dt2);
				if (newDt2 != dt2)
				{
					stamper.MoreInfo["ModDate"] = newDt2;
				}
			}
		}
		
		/// <summary>
		/// Appends Z, marking universal time, when the string has neither a trailing Z nor an
		/// apostrophe.
		/// </summary>
		private string AdjustDate(string s)
		{
			if (s.EndsWith("Z")||s.Contains("'"))
				return s;

			s += "Z";
			return s;
		}

        #endregion
    }
}

/*
 * Validates one PDF font dictionary against font rules for PDF/A conversion, records each problem
 * with the converter and repairs a few in place. Validate must run first: it fills the base font
 * name, the font kind, the subset, embedded and symbolic flags, the parsed ToUnicode and encoding
 * CMaps and the /Differences map, which the properties, CanEmbed and SolveErrors then read. For
 * Type0 fonts Validate swaps the font dictionary for its single descendant, so every later lookup,
 * including the font descriptor, reads the descendant. SolveCID then adds or removes /CIDSet on
 * the descriptor, building the bit set from the strings held in Chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using iTextSharp.text.pdf;
using CMap = PdfLL.CMap;

namespace PdfNET.Pdfa {
    
    [ComVisible(false)]
    internal class DocFont {
        
        /// <summary>
        /// Font kinds taken from /Subtype. A Type0 font takes the kind of its descendant, so there
        /// is no Type0 value; Unknown stays set until Validate picks a kind.
        /// </summary>
        public enum DocFontType {
            Unknown,
            CID0,
            CID2,
            Type1,
            MMType1,
            TrueType,
            Type3,
        }

        /// <summary>
        /// Starts as the font dictionary passed in; for a Type0 font Validate replaces it with the
        /// descendant CIDFont, so GetFontDescriptorDictionary and all later checks read the
        /// descendant.
        /// </summary>
        PdfDictionary fd;

        DocFontType type;

        /// <summary>
        /// Receives every error and warning, and its conformance level decides how /CIDSet is
        /// handled.
        /// </summary>
        PdfAConverter converter;

        PdfName baseFontName;

        /// <summary>
        /// Set only for Type1 fonts; a TrueType or MMType1 font with a standard name stays false.
        /// </summary>
        bool isStd14;
        bool isEmbedded;
        DocumentFont docFont;
        /// <summary>
        /// Both are read from the top-level dictionary, before any switch to the descendant; the
        /// Type0 check that an encoding exists relies on origEncoding.
        /// </summary>
        PdfObject origEncoding;
        PdfObject origToUnicode;
        PdfDictionary origFd;
        /// <summary>
        /// Null when the entry is not a stream or its data fails to parse.
        /// </summary>
        CMap toUnicodeMap;
        CMap encodingMap;
        bool isSubset;
        /// <summary>
        /// True when /Encoding is a dictionary, with or without /Differences; this alone makes
        /// CanEmbed false.
        /// </summary>
        bool isCustomEncoding;
        /// <summary>
        /// Stays false unless the descriptor flags have the value-4 bit set.
        /// </summary>
        bool isSymbolic;

        bool shouldAddCmap;

        /// <summary>
        /// Local copies of the errors raised through AddError; SolveErrors hands them to the
        /// converter and SolveCID marks CIDSetMissing ones corrected.
        /// </summary>
        List<PdfAException> errors = new List<PdfAException>();
        /// <summary>
        /// Maps a character code to the first Unicode character of the glyph name given for it in
        /// /Differences.
        /// </summary>
        Dictionary<int, char> encodingDiffs = new Dictionary<int, char>();

        static byte[] bytes = new byte[] { 1, 2, 4, 8, 16, 32, 64, 128 };

        /// <summary>
        /// Passes only when all nine keys are present and /Type is /FontDescriptor. A null argument
        /// means this font's own descriptor. For conformance levels ordered after PdfA1A it first
        /// removes /CIDSet from the dictionary, so the check also changes the document.
        /// </summary>
        private bool ValidateFontDescriptor(PdfDictionary fontDescr) {
            if (fontDescr == null) fontDescr = GetFontDescriptorDictionary();

            PdfName[] keys = new PdfName[] { 
                PdfName.TYPE, PdfName.FONTNAME, PdfName.FLAGS,
                PdfName.FONTBBOX, PdfName.ITALICANGLE, PdfName.ASCENT,
                PdfName.DESCENT, PdfName.CAPHEIGHT, PdfName.STEMV};

            //from 6.3
            if (converter.conformance > Conformance.PdfA1A) {
                fontDescr.Remove(PdfName.CIDSET);
            }

            int found = 0;
            foreach (PdfName key in keys) {
                if (fontDescr.Contains(key)) found++;
            }

            if (found < keys.Length) return false;

            PdfName Type = fontDescr.GetAsName(PdfName.TYPE);
            if (Type == null || !Type.Equals(PdfName.FONTDESCRIPTOR)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// isSubset starts from the iText font, but Validate overwrites it from the name whenever
        /// /BaseFont is a name.
        /// </summary>
        public DocFont(PdfDictionary fd, DocumentFont docFont, PdfAConverter converter) {
            this.fd = fd;
            this.converter = converter;
            this.docFont = docFont;
            if (docFont != null) isSubset = docFont.Subset;
        }

        /// <summary>
        /// Resolves an indirect reference; gives null when the key is missing or the object is not
        /// a dictionary.
        /// </summary>
        public PdfDictionary GetFontDescriptorDictionary() {
            return PdfReader.GetPdfObjectRelease(fd.Get(PdfName.FONTDESCRIPTOR)) as PdfDictionary;
        }

        /// <summary>
        /// Registers the error with the converter under this font's name, sets whether it can be
        /// corrected and which clause it cites, and keeps a local copy.
        /// </summary>
        PdfAException AddError(PdfAError err, string iso, bool correctable) {
            PdfAException ex = converter.AddError(err, BaseFontName);
            ex.CanCorrect = correctable;
            ex.ISO = iso;
            errors.Add(ex);
            return ex;
        }

        /// <summary>
        /// Warnings go only to the converter and never into the local errors list.
        /// </summary>
        void AddWarning(PdfAError err, string description) {
            converter.AddWarning(err, Conformance.PdfA, description);
        }

        /// <summary>
        /// Returns false at the first structural problem it cannot accept. Some findings are
        /// recorded while it still returns true: a wrong /Widths length, a CID registry mismatch, a
        /// missing CIDSet in a CID2 subset and a font that is not embedded.
        /// </summary>
        public bool Validate() {
            // Only a Type3 font may lack /BaseFont; it counts as embedded and returns at once,
            // skipping every later check.
            if (!fd.Contains(PdfName.BASEFONT)) {
                PdfName st = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.SUBTYPE)) as PdfName;
                if (!PdfName.TYPE3.Equals(st)) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(/BaseFont missing)", false);
                    return false;
                }
                isEmbedded = true;
                return true;
            }

            // GetAsName gives null when /BaseFont is present but not a name, and the same Type3
            // rule applies.
            baseFontName = fd.GetAsName(PdfName.BASEFONT);
            if (baseFontName == null) {
                PdfName st = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.SUBTYPE)) as PdfName;
                if (!PdfName.TYPE3.Equals(st)) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(/BaseFont missing)", false);
                    return false;
                }
                isEmbedded = true;
                return true;
            }

            // A subset name carries a tag before '+', for example "/ABCDEF+Arial". A '+' right
            // after the slash does not count, because the test is > 1.
            bool ss = BaseFontName.IndexOf('+') > 1;
            isSubset = ss;

            if (!fd.Contains(PdfName.TYPE)) {
                AddError(PdfAError.FontDictionary, "PdfReference 1.4(/Type missing)", false);
                return false;
            }
            PdfName Type = fd.GetAsName(PdfName.TYPE);
            if (Type == null || !Type.Equals(PdfName.FONT)) {
                AddError(PdfAError.FontDictionary, "PdfReference 1.4(/Type missing or incorrect)", false);
                return false;
            }

            origEncoding = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.ENCODING));
            origToUnicode = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.TOUNICODE));
            // A ToUnicode stream that fails to parse is only a warning, and toUnicodeMap stays
            // null.
            if (origToUnicode != null && origToUnicode.IsStream()) {
                try {
                    byte[] data = PdfReader.GetStreamBytes(origToUnicode as PRStream);
                    toUnicodeMap = new CMap(data, true);
                } catch (Exception) {
                    toUnicodeMap = null;
                    AddWarning(PdfAError.FontToUnicode, BaseFontName);
                }
            }
            // A failed parse here is ignored; a null encodingMap later skips the registry
            // comparison and the CID mapping in SolveCID.
            if (origEncoding != null && origEncoding.IsStream()) {
                try {
                    byte[] data = PdfReader.GetStreamBytes(origEncoding as PRStream);
                    encodingMap = new CMap(data, false);
                } catch { }
            }

            origFd = fd;

            if (!fd.Contains(PdfName.SUBTYPE)) {
                AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType missing)", false);
                return false;
            }
            PdfName SubType = fd.GetAsName(PdfName.SUBTYPE);
            if (SubType == null) {
                AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType missing or incorrect)", false);
                return false;
            }
            if (SubType.Equals(PdfName.TYPE1)) {
                type = DocFontType.Type1;
            } else if (SubType.Equals(PdfName.TRUETYPE)) {
                type = DocFontType.TrueType;
            } else if (SubType.Equals(PdfName.CIDFONTTYPE0)) {
                type = DocFontType.CID0;
            } else if (SubType.Equals(PdfName.CIDFONTTYPE2)) {
                type = DocFontType.CID2;
            } else if (SubType.Equals(PdfName.TYPE0)) {
                // Type0 needs exactly one descendant dictionary of subtype CIDFontType0 or
                // CIDFontType2, plus an /Encoding on the Type0 font itself.
                if (!fd.Contains(PdfName.DESCENDANTFONTS)) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(/DescendantFont missing)", false);
                    return false;
                }
                PdfArray arr = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.DESCENDANTFONTS)) as PdfArray;
                if (arr == null || arr.ArrayList.Count != 1) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(CIDFont contains more than one descendant fonts)", false);
                    return false;
                }
                PdfDictionary df = PdfReader.GetPdfObjectRelease(arr.ArrayList[0] as PdfObject) as PdfDictionary;
                if (df == null) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(/DescendantFont is missing or incorrect)", false);
                    return false;
                }
                if (!df.Contains(PdfName.SUBTYPE)) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType for descendant font missing)", false);
                    return false;
                }
                SubType = df.GetAsName(PdfName.SUBTYPE);
                if (SubType == null) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType for descendant font is missing or incorrect)", false);
                    return false;
                }
                if (SubType.Equals(PdfName.CIDFONTTYPE0)) {
                    type = DocFontType.CID0;
                } else if (SubType.Equals(PdfName.CIDFONTTYPE2)) {
                    type = DocFontType.CID2;
                } else {
                    AddError(PdfAError.FontUnknown, "PdfReference 1.4(Unknow CIDFont)", false);
                    return false;
                }
                if (origEncoding == null) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(CIDFont does not have an encoding)", false);
                    return false;
                }
                // From here on fd is the descendant, so the required-key, CIDSystemInfo,
                // CIDToGIDMap and descriptor checks all apply to it.
                fd = df;
            } else if (SubType.Equals(PdfName.TYPE3)) {
                type = DocFontType.Type3;
            } else if (SubType.Equals(PdfName.MMTYPE1)) {
                type = DocFontType.MMType1;
            } else {
                AddError(PdfAError.FontUnknown, "PdfReference 1.4(Unknown font)", false);
                return false;
            }

            if (type == DocFontType.Type1) {
                isStd14 = BaseFont.BuiltinFonts14.ContainsValue(baseFontName);
            }

            //need to check for presence of required fields
            PdfName[] keys = new PdfName[] {
                PdfName.FIRSTCHAR, PdfName.LASTCHAR, PdfName.WIDTHS, PdfName.FONTDESCRIPTOR
            };
            // Example: a standard 14 font with only /FirstChar and /LastChar gives found = 2 and
            // fails, while one with none of the four passes. Fonts that are not standard 14 need
            // all four unless they are CID fonts.
            int found = 0;
            foreach (PdfName key in keys) {
                if (fd.Contains(key)) found++;
            }
            if (isStd14) {
                //if all of them are missing then A1A does not require them to be present
                if (found != 0 && found != 4) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(Some of required fields are missing)", false);
                    return false;
                }
            } else {
                if (found != 4 && type != DocFontType.CID0 && type != DocFontType.CID2) {
                    AddError(PdfAError.FontDictionary, "PdfReference 1.4(Some of required fields are not specified)", false);
                    return false;
                }
            }

            //check if widths array has incorrect number of elements
            if (found == 4) {
                // Example: /FirstChar 32 and /LastChar 126 expect 95 widths. A mismatch is
                // recorded but does not stop validation, and the check is skipped if any entry has
                // the wrong type.
                PdfNumber FC = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.FIRSTCHAR)) as PdfNumber;
                PdfNumber LC = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.LASTCHAR)) as PdfNumber;
                PdfArray Width = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.WIDTHS)) as PdfArray;

                if (FC != null && LC != null && Width != null) {
                    int expectedSize = LC.IntValue - FC.IntValue + 1;
                    if (Width.ArrayList.Count != expectedSize) {
                        AddError(PdfAError.FontDictionary, "PdfReference 1.4(/Widths missing or contains wrong number of elements)", false);
                    }
                }
            }

            if (type == DocFontType.CID0 || type == DocFontType.CID2) {
                if (!fd.Contains(PdfName.CIDSYSTEMINFO)) {
                    AddError(PdfAError.FontDictionary, "6.3.3", false);
                    return false;
                }
                // If /CIDSystemInfo is not a dictionary this is null, and the try below reports it
                // the same way as a missing string.
                PdfDictionary cidSystemInfo = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.CIDSYSTEMINFO)) as PdfDictionary;

                // A missing Registry or Ordering string throws a NullReferenceException, which is
                // reported as a font dictionary error.
                try {
                    string registry = cidSystemInfo.GetAsString(PdfName.REGISTRY).ToString();
                    string ordering = cidSystemInfo.GetAsString(PdfName.ORDERING).ToString();

                    // Registry and Ordering are compared with the encoding CMap only when that
                    // CMap parsed; a mismatch is recorded and validation goes on.
                    if (encodingMap != null) {
                        if (registry != encodingMap.Registry || ordering != encodingMap.Ordering) {
                            AddError(PdfAError.FontEmbeddedIncorrect, "6.3.3.1", false);
                        }
                    }
                } catch {
                    AddError(PdfAError.FontDictionary, "6.3.3", false);
                }

                if (type == DocFontType.CID2) {
                    if (!fd.Contains(PdfName.CIDTOGIDMAP)) {
                        // The missing map is recorded as correctable and fixed at once with
                        // /Identity, so the error is marked corrected right away.
                        PdfAException ex = AddError(PdfAError.CIDToGIDMapMissing, "6.3.3", true);
                        fd.Put(PdfName.CIDTOGIDMAP, new PdfName("Identity"));
                        ex.Corrected = true;
                    }
                } else if (fd.Contains(PdfName.CIDTOGIDMAP)) {
                    //only CID2 may contain this
                    AddError(PdfAError.FontDictionary, "6.3.3", false);
                    return false;
                }
            }

            if (HasFontDescriptor) {
                // Inside this block the local fd is the font descriptor, not the font dictionary
                // held in the field.
                PdfDictionary fd = GetFontDescriptorDictionary();
                if (!ValidateFontDescriptor(fd)) {
                    AddError(PdfAError.FontDescriptor, "PdfReference 1.4(Invalid font descriptot)", false);
                    return false;
                }

                // The value-4 bit sets symbolic. If both that bit and the value-32 bit are set,
                // symbolic wins; if neither is set, the flag keeps its default of false.
                PdfNumber fontFlags = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.FLAGS)) as PdfNumber;
                if (fontFlags != null) {
                    if ((fontFlags.IntValue & 4) == 4) isSymbolic = true;
                    else if ((fontFlags.IntValue & 32) == 32) isSymbolic = false;
                }

                PdfStream embeddedFile = null;
                PdfName fileField = null;
                // At most one of /FontFile, /FontFile2 and /FontFile3 may appear, and it must
                // resolve to a stream.
                foreach (PdfName name in new PdfName[] { PdfName.FONTFILE, PdfName.FONTFILE2, PdfName.FONTFILE3 }) {
                    if (fd.Contains(name)) {
                        if (embeddedFile == null) {
                            embeddedFile = PdfReader.GetPdfObjectRelease(fd.Get(name)) as PdfStream;
                            if (embeddedFile == null) {
                                AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                                return false;
                            }
                            fileField = name;
                        } else {
                            AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                            return false;
                        }
                    }
                }
                // The file key must suit the font kind: /FontFile for Type1 or MMType1, /FontFile2
                // for TrueType or CID2. For /FontFile3 the stream subtype decides: Type1C for
                // Type1 or MMType1, CIDFontType0C for CID0. Any other subtype fails.
                if (fileField != null) {
                    if (fileField.Equals(PdfName.FONTFILE)) {
                        if (type != DocFontType.Type1 && type != DocFontType.MMType1) {
                            AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                            return false;
                        }

                    } else if (fileField.Equals(PdfName.FONTFILE2)) {
                        if (type != DocFontType.TrueType && type != DocFontType.CID2) {
                            AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                            return false;
                        }

                    } else if (fileField.Equals(PdfName.FONTFILE3)) {
                        PdfName subType = embeddedFile.GetAsName(PdfName.SUBTYPE);
                        if (subType == null) {
                            AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                            return false;
                        }
                        if (subType.Equals(new PdfName("Type1C"))) {
                            if (type != DocFontType.Type1 && type != DocFontType.MMType1) {
                                AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                                return false;
                            }
                        } else if (subType.Equals(new PdfName("CIDFontType0C"))) {
                            if (type != DocFontType.CID0) {
                                AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                                return false;
                            }
                        } else {
                            AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
                            return false;
                        }
                    }

                    // A CID0 subset with neither /CharSet nor /CIDSet fails even though the error
                    // is marked correctable. A CID2 subset without /CIDSet records an error and
                    // goes on. Other kinds are not checked here.
                    if (isSubset) {
                        PdfDictionary fd1 = GetFontDescriptorDictionary();
                        if (!fd1.Contains(new PdfName("CharSet")) && !fd1.Contains(PdfName.CIDSET)) {
                            if (type == DocFontType.CID0) {
                                AddError(PdfAError.CharSetMissing, "6.3.5", true);
                                return false;
                            }
                        }
                        if (!fd1.Contains(PdfName.CIDSET)) {
                            if (type == DocFontType.CID2) {
                                AddError(PdfAError.CIDSetMissing, "6.3.5", true);
                            }
                        }
                    }

                    // Set only when a font file was found; a descriptor without one leaves the
                    // font unembedded.
                    isEmbedded = true;
                }
            } else {
                // Without a descriptor a Type3 font counts as embedded, a standard 14 font is
                // accepted but stays unembedded, and any other font fails.
                if (type == DocFontType.Type3) {
                    isEmbedded = true;
                } else {
                    if (!isStd14) {
                        AddError(PdfAError.FontDictionary, "PdfReference 1.4", false);
                        return false;
                    }
                }
            }

            //Encoding []
            if (fd.Contains(PdfName.ENCODING)) {
                PdfObject encoding = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.ENCODING));
                // A named encoding is accepted for any kind except TrueType: a nonsymbolic
                // TrueType font needs WinAnsiEncoding or MacRomanEncoding, and a symbolic one may
                // not have a named encoding.
                if (encoding.IsName()) {
                    isCustomEncoding = false;
                    PdfName name = encoding as PdfName;
                    if (!isSymbolic) {
                        if (type == DocFontType.TrueType) {
                            if (!name.Equals(PdfName.WIN_ANSI_ENCODING) && !name.Equals(PdfName.MAC_ROMAN_ENCODING)) {
                                AddError(PdfAError.FontDictionary, "6.3", false);
                                return false;
                            }
                        }
                    } else {
                        if (type == DocFontType.TrueType) {
                            AddError(PdfAError.FontDictionary, "6.3", false);
                            return false;
                        }
                    }
                } else {
                    if (encoding.IsDictionary()) {
                        PdfDictionary dict = encoding as PdfDictionary;
                        if (dict != null) {
                            PdfArray diff = PdfReader.GetPdfObjectRelease(dict.Get(PdfName.DIFFERENCES)) as PdfArray;
                            if (diff != null) {
                                int code = 0;
                                foreach (PdfObject obj in diff.ArrayList) {
                                    if (obj.IsNumber()) {
                                        // A number in /Differences sets the next code, and each
                                        // name after it takes that code and moves it on by one.
                                        // For example, [65 /A /B] gives 65→'A' and 66→'B'. Names
                                        // with no Unicode mapping are skipped but still take their
                                        // code.
                                        code = (obj as PdfNumber).IntValue;
                                    } else if (obj.IsName()) {
                                        int[] charCodes = GlyphList.NameToUnicode(((obj as PdfName)).ToString().TrimStart('/'));
                                        if (charCodes != null && charCodes.Length > 0) {
                                            encodingDiffs[code] = (char)charCodes[0];
                                        }
                                        code++;
                                    }
                                }
                            }
                        }
                        isCustomEncoding = true;
                    }
                }
            } else {
                // With no /Encoding, only a nonsymbolic TrueType font fails.
                if (type == DocFontType.TrueType && !isSymbolic) {
                    AddError(PdfAError.FontDictionary, "6.3", false);
                    return false;
                }
            }

            // An unembedded font is reported as correctable only when CanEmbed holds, and
            // validation still succeeds.
            if (!isEmbedded) {
                AddError(PdfAError.FontNotEmbedded, "6.3", CanEmbed);
            }

            return true;
        }

        /// <summary>
        /// Empty until Validate reads a /Differences array.
        /// </summary>
        public Dictionary<int, char> Differences {
            get {
                return encodingDiffs;
            }
        }

        public IList<PdfAException> Errors {
            get {
                return errors;
            }
        }

        /// <summary>
        /// Does nothing unless CanEmbed holds; then the whole local error list goes to the
        /// converter.
        /// </summary>
        public void SolveErrors() {
            if (CanEmbed) {
                converter.SolveErrors(errors);
            }
        }

        /// <summary>
        /// Keeps the leading '/' of the PDF name; empty before Validate or when /BaseFont is
        /// missing or not a name.
        /// </summary>
        public string BaseFontName {
            get {
                return baseFontName == null ? "" : baseFontName.ToString();
            }
        }

        public bool IsStd14 {
            get {
                return isStd14;
            }
        }

        /// <summary>
        /// Resolves the descriptor again on every call, so after Validate on a Type0 font it checks
        /// the descendant's.
        /// </summary>
        public bool HasFontDescriptor {
            get {
                return GetFontDescriptorDictionary() != null;
            }
        }

        public bool IsEmbedded {
            get {
                return isEmbedded;
            }
        }

        public DocFontType Type {
            get {
                return type;
            }
        }

        public DocumentFont DocumentFont {
            get {
                return docFont;
            }
        }

        public PdfObject OrigEncoding {
            get {
                return origEncoding;
            }
        }

        public CMap ToUnicode {
            get {
                return toUnicodeMap;
            }
        }

        public bool IsSubset {
            get {
                return isSubset;
            }
        }

        public bool IsSymbolic {
            get {
                return isSymbolic;
            }
        }

        /// <summary>
        /// Example: an unembedded TrueType font with /WinAnsiEncoding gives true, and the same font
        /// with a dictionary /Encoding gives false. Only standard 14 Type1 fonts and TrueType fonts
        /// can qualify.
        /// </summary>
        public bool CanEmbed {
            get {
                if (IsStd14 || type == DocFontType.TrueType) {
                    if (!isEmbedded && !isCustomEncoding) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A missing encoding reads as StandardEncoding, a name is returned without its '/', and a
        /// dictionary or stream gives an empty string.
        /// </summary>
        public string EncodingStr {
            get {
                if (origEncoding == null) {
                    return "StandardEncoding";
                } else if (origEncoding.IsName()) {
                    return origEncoding.ToString().TrimStart('/');
                } else {
                    return "";
                }
            }
        }

        public bool IsCustomEncoding {
            get {
                return isCustomEncoding;
            }
        }

        /// <summary>
        /// Nothing in this class adds to the list; SolveCID reads each string as pairs of chars
        /// that form two-byte codes.
        /// </summary>
        List<string> chunks = new List<string>();
        public IList<string> Chunks {
            get {
                return chunks;
            }
        }

        /// <summary>
        /// Above PDF/A-1, /CIDSet is removed and missing-CIDSet errors are marked fixed. Otherwise
        /// a CIDSet stream is added to CID fonts that lack one: one bit for each CID present, the
        /// highest bit of the first byte for CID 0.
        /// </summary>
        public void SolveCID(PageResources pr, PdfName fontName) {
            // If this block throws, the exception is swallowed and the CIDSet-building path below
            // runs instead.
            try {
                if (converter.conformance > Conformance.PdfA1B) {
                    PdfDictionary fd = GetFontDescriptorDictionary();
                    if (fd != null) {
                        fd.Remove(PdfName.CIDSET);
                    }

                    foreach (PdfAException ex in errors) {
                        if (ex.Error == PdfAError.CIDSetMissing) ex.Corrected = true;
                    }
                    return;
                }
            } catch { }

            // Fonts that are not CID fonts are left alone, and their CIDSetMissing errors stay
            // uncorrected.
            if (type == DocFontType.CID2 || type == DocFontType.CID0) {
                PdfDictionary fd = GetFontDescriptorDictionary();
                // When no characters are counted, only CID 0 is written.
                int charCount = pr.GetCharCount(fontName);
                if (charCount == 0) {
                    // CID 0 alone; an existing CIDSet is kept.
                    byte[] empty = new byte[] { 0x80 };
                    PdfStream s = new PdfStream(empty);
                    s.FlateCompress();
                    if (!fd.Contains(PdfName.CIDSET))
                        fd.Put(PdfName.CIDSET, converter.Writer.AddToBody(s).IndirectReference);

                } else {
                    if (!fd.Contains(PdfName.CIDSET)) {
                        // CID 0 and the CID of each two-byte code shown in this font: the code
                        // itself, or what the font's encoding CMap maps it to.
                        var cids = new List<int> { 0 };
                        foreach (string chunk in chunks) {
                            for (int i = 0; i + 1 < chunk.Length; i += 2) {
                                string mapped;
                                // Example: chars 0x00 and 0x41 give code 65. A trailing odd char
                                // is ignored. When the encoding CMap maps the code, the first
                                // character of the mapped string is used as the CID.
                                int code = chunk[i] << 8 | chunk[i + 1];
                                cids.Add(encodingMap != null && encodingMap.ToUnicode.TryGetValue(code, out mapped) ? mapped[0] : code);
                            }
                        }
                        // This local array hides the static field. Example: CIDs {0, 65} give 65 /
                        // 8 + 1 = 9 bytes; CID 0 sets 0x80 in byte 0, and CID 65 sets 0x80 >> 1 =
                        // 0x40 in byte 8.
                        byte[] bytes = new byte[cids.Max() / 8 + 1];
                        foreach (int cid in cids) {
                            bytes[cid / 8] |= (byte)(0x80 >> (cid % 8));
                        }
                        // The set is Flate-compressed and added to the output body, and the
                        // descriptor points to it indirectly.
                        PdfStream s = new PdfStream(bytes);
                        s.FlateCompress();
                        fd.Put(PdfName.CIDSET, converter.Writer.AddToBody(s).IndirectReference);
                    }
                }

                // Marked corrected for every CID font reaching here, including when an existing
                // /CIDSet was kept.
                foreach (PdfAException ex in errors) {
                    if (ex.Error == PdfAError.CIDSetMissing) ex.Corrected = true;
                }
            }
        }
    }
}

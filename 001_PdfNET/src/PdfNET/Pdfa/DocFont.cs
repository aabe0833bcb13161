/*
 * Checks one PDF font dictionary against PDF Reference 1.4 and PDF/A font rules, sorts it into a
 * DocFontType, and notes whether it is Standard 14, subset, symbolic, embedded or custom-encoded.
 * Validate must run first, because the properties, CanEmbed, SolveErrors and SolveCID all depend
 * on the state it sets. Each problem becomes a PdfAException through the shared PdfAConverter and
 * is also kept in this object's own list, so later steps can revisit it. SolveErrors passes that
 * list back to the converter when the font can be embedded. SolveCID writes a CIDSet into the font
 * descriptor from the two-character codes held in Chunks, then marks any CIDSetMissing errors as
 * corrected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using iTextSharp.text.pdf;

namespace PdfNET.Pdfa
{
	/// <summary>
	/// Represents a document Font. Used in the PdfAConverter class.
	/// </summary>
	[ComVisible(false)]
	internal class DocFont
	{
		/// <summary>
		/// The font dictionary being checked. For a Type0 font, Validate replaces it with the
		/// single descendant CIDFont, so every later lookup reads the descendant.
		/// </summary>
		private PdfDictionary fd;

		DocFontType type;
		PdfAConverter converter;
		PdfName baseFontName;

		bool isStd14;
		bool isEmbedded;

		DocumentFont docFont;
		PdfObject origEncoding;
		PdfObject origToUnicode;
		/// <summary>
		/// Set just before any Type0 swap, so it keeps the outer font dictionary after fd has moved
		/// to the descendant.
		/// </summary>
		PdfDictionary origFd;

		/// <summary>
		/// Every error raised for this font, including correctable ones. SolveErrors and SolveCID
		/// revisit this list.
		/// </summary>
		List<PdfAException> errors = new List<PdfAException>();

		CMap toUnicodeMap;
		CMap encodingMap;

		bool isSubset;

		bool isCustomEncoding;
		bool isSymbolic;
		/// <summary>
		/// Maps a code from a dictionary encoding's /Differences to the first Unicode value of its
		/// glyph name.
		/// </summary>
		Dictionary<int, char> encodingDiffs = new Dictionary<int, char>();

		bool shouldAddCmap;

		/// <summary>
		/// Strings shown with this font. SolveCID reads them as big-endian two-character codes.
		/// </summary>
		List<String> chunks = new List<string>();

		/// <summary>
		/// Starts isSubset from the parsed font. Validate overwrites it with the '+' test on the
		/// name whenever /BaseFont is a name.
		/// </summary>
		public DocFont(PdfDictionary fd, DocumentFont docFont, PdfAConverter converter)
		{
			this.fd = fd;
			this.converter = converter;
			this.docFont = docFont;

			if (docFont != null)
				isSubset = docFont.Subset;
		}

		public PdfDictionary GetFontDescriptorDictionary()
		{
			// Returns null both when /FontDescriptor is absent and when it does not resolve to a
			// dictionary. After a Type0 swap it reads the descendant's descriptor.
			if (!(PdfReader.GetPdfObjectRelease(fd.Get(PdfName.FONTDESCRIPTOR)) is PdfDictionary descriptor))
				return null;
			return descriptor;
		}

		/// <summary>
		/// Passes only when all nine keys are present and /Type is exactly /FontDescriptor. A null
		/// argument makes it fetch the descriptor itself.
		/// </summary>
		private bool ValidateFontDescriptor(PdfDictionary fontDescr)
		{
			if (fontDescr == null)
				fontDescr = GetFontDescriptorDictionary();

			PdfName[] mustHaveNames =
			{
				PdfName.TYPE, PdfName.FONTNAME, PdfName.FLAGS, PdfName.FONTBBOX,
				PdfName.ITALICANGLE, PdfName.ASCENT, PdfName.DESCENT, PdfName.CAPHEIGHT,
				PdfName.STEMV
			};
			int nMustHave = 0;
			foreach (PdfName name in mustHaveNames)
				if (fontDescr.Contains(name))
					nMustHave++;

			if (nMustHave < mustHaveNames.Length)
				return false;

			PdfName type = fontDescr.GetAsName(PdfName.TYPE);
			if (type == null || !type.Equals(PdfName.FONTDESCRIPTOR))
				return false;
			
			return true;
		}

		private PdfAException AddError(PdfAError err, string iso, bool correctable)
		{
			// The converter builds the exception, tagged with the base font name. This method then
			// records whether it is correctable and which clause applies, and keeps its own copy.
			PdfAException ex = converter.AddError(err, BaseFontName);

			ex.CanCorrect = correctable;
			ex.ISO = iso;

			errors.Add(ex);

			return ex;
		}

		private void AddWarning(PdfAError err, string description)
		{
			converter.AddWarning(err, Conformance.PdfA, description);
		}

		/// <summary>
		/// Returns false at the first fatal problem. A true result can still leave non-fatal errors
		/// in Errors, such as a Widths count mismatch, a Registry/Ordering mismatch, a missing
		/// CIDSet or a font that is not embedded.
		/// </summary>
		public bool Validate()
		{
			PdfName subtype;			

			// A font with no /BaseFont is accepted only if its subtype is /Type3. It then counts
			// as embedded and returns right away, so type stays Unknown.
			if (!fd.Contains(PdfName.BASEFONT))
			{
				subtype = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.SUBTYPE)) as PdfName;
				if (!PdfName.TYPE3.Equals(subtype))
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(/BaseFont missing)", false);
					return false;
				}
				isEmbedded = true;

				return true;
			}

			// Covers a /BaseFont key whose value is not a name; it gets the same Type3 exception
			// as a missing key.
			baseFontName = fd.GetAsName(PdfName.BASEFONT);
			if (baseFontName == null)
			{
				subtype = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.SUBTYPE)) as PdfName;
				if(!PdfName.TYPE3.Equals(subtype))
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(/BaseFont missing)", false);
					return false;
				}
				isEmbedded = true;

				return true;
			}

			// A subset tag precedes '+', so the '+' must come after the name's slash and at least one
			// character. A name that starts with '+' is not a subset.
			var IsSubset = BaseFontName.IndexOf('+') > 1;
			isSubset = IsSubset;

			if (!fd.Contains(PdfName.TYPE))
			{
				AddError(PdfAError.FontDictionary, "PdfReference 1.4(/Type missing)", false);
				return false;
			}

			PdfName fdType = fd.GetAsName(PdfName.TYPE);
			if (fdType == null || !fdType.Equals(PdfName.FONT))
			{
				AddError(PdfAError.FontDictionary, "PdfReference 1.4(/Type missing or incorrect)", false);
				return false;
			}

			origEncoding = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.ENCODING));
			origToUnicode = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.TOUNICODE));

			// An unreadable ToUnicode CMap is only a warning. toUnicodeMap stays null and
			// validation goes on.
			if (origToUnicode != null && origToUnicode.IsStream())
			{
				try
				{
					PRStream tuStream = origToUnicode as PRStream;
					byte[] map = PdfReader.GetStreamBytes(tuStream);
					toUnicodeMap = new CMap(map, true);
				}
				catch(Exception)
				{
					toUnicodeMap = null;
					AddWarning(PdfAError.FontToUnicode, this.BaseFontName);
				}
			}

			// A parse failure here is ignored, leaving encodingMap null. The Registry/Ordering
			// comparison is then skipped, and SolveCID uses raw codes as CIDs.
			if (origEncoding != null && origEncoding.IsStream())
			{
				try
				{
					PRStream encStream = origEncoding as PRStream;
					byte[] map = PdfReader.GetStreamBytes(encStream);
					encodingMap = new CMap(map, false);
				}
				catch { }
			}

			origFd = fd;

			if (!fd.Contains(PdfName.SUBTYPE))
			{
				AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType missing)", false);
				return false;
			}

			subtype = fd.GetAsName(PdfName.SUBTYPE);
			if (subtype == null)
			{
				AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType missing or incorrect)", false);
				return false;
			}

			if (subtype.Equals(PdfName.TYPE1))
				this.type = DocFontType.Type1;
			else if (subtype.Equals(PdfName.TRUETYPE))
				this.type = DocFontType.TrueType;
			else if (subtype.Equals(PdfName.CIDFONTTYPE0))
				this.type = DocFontType.CID0;
			else if (subtype.Equals(PdfName.CIDFONTTYPE2))
				this.type = DocFontType.CID2;
			else if (subtype.Equals(PdfName.TYPE0))
			{
				if (!fd.Contains(PdfName.DESCENDANTFONTS))
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(/DescendantFont missing)", false);
					return false;
				}

				// A Type0 font must have exactly one descendant, and it must be /CIDFontType0 or
				// /CIDFontType2. The outer dictionary must also carry an /Encoding.
				var cidArr = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.DESCENDANTFONTS)) as PdfArray;

				if (cidArr == null || cidArr.ArrayList.Count != 1)
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(CIDFont contains more than one descendant fonts)", false);
					return false;
				}

				var cidFd = PdfReader.GetPdfObjectRelease(cidArr.ArrayList[0] as PdfObject) as PdfDictionary;

				if (cidFd == null)
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(/DescendantFont is missing or incorrect)", false);
					return false;
				}

				if (!cidFd.Contains(PdfName.SUBTYPE))
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType for descendant font missing)", false);
					return false;
				}

				subtype = cidFd.GetAsName(PdfName.SUBTYPE);
				if (subtype == null)
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(/SubType for descendant font is missing or incorrect)", false);
					return false;
				}

				if (subtype.Equals(PdfName.CIDFONTTYPE0))
					this.type = DocFontType.CID0;
				else if (subtype.Equals(PdfName.CIDFONTTYPE2))
					this.type = DocFontType.CID2;
				else
				{
					AddError(PdfAError.FontUnknown, "PdfReference 1.4(Unknow CIDFont)", false);
					return false;
				}

				if (origEncoding == null)
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(CIDFont does not have an encoding)", false);
					return false;
				}

				fd = cidFd;				
			}
			else if (subtype.Equals(PdfName.TYPE3))
				this.type = DocFontType.Type3;
			else if (subtype.Equals(PdfName.MMTYPE1))
				this.type = DocFontType.MMType1;
			else
			{
				AddError(PdfAError.FontUnknown, "PdfReference 1.4(Unknown font)", false);
				return false;
			}

			if (this.type == DocFontType.Type1)
			{
				// Only Type1 fonts are tested against the built-in Standard 14 names; a TrueType
				// font with such a name is not Std14.
				this.isStd14 = BaseFont.BuiltinFonts14.ContainsValue(this.baseFontName);
			}

			// A Standard 14 font may carry all four keys or none of them. Other fonts need all
			// four, except CID fonts, which may omit them.
			PdfName[] mustHave =
			{
				PdfName.FIRSTCHAR, PdfName.LASTCHAR, PdfName.WIDTHS, PdfName.FONTDESCRIPTOR
			};
			int nMustHave = 0;
			foreach (PdfName name in mustHave)
				if (fd.Contains(name))
					nMustHave++;
			if (IsStd14)
			{
				if (nMustHave != 0 && nMustHave != mustHave.Length)
				{
					AddError(PdfAError.FontDictionary, "PdfReference 1.4(Some of required fields are missing)", false);
					return false;
				}
			}
			else if(nMustHave != mustHave.Length && type != DocFontType.CID0 && type != DocFontType.CID2)
			{
				AddError(PdfAError.FontDictionary, "PdfReference 1.4(Some of required fields are not specified)", false);
				return false;
			}

			if (nMustHave == mustHave.Length)
			{
				PdfNumber firstChar = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.FIRSTCHAR)) as PdfNumber;
				PdfNumber lastChar = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.LASTCHAR)) as PdfNumber;
				PdfArray widths = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.WIDTHS)) as PdfArray;

				if (firstChar != null && lastChar != null && widths != null)
				{
					// The expected count is inclusive. For example, FirstChar 32 and LastChar 126
					// require 126-32+1 = 95 widths. A mismatch is recorded, but validation
					// continues.
					int nWidths = lastChar.IntValue-firstChar.IntValue+1;
					if (widths.ArrayList.Count != nWidths)
						AddError(PdfAError.FontDictionary, "PdfReference 1.4(/Widths missing or contains wrong number of elements)", false);
				}
			}

			if (this.type == DocFontType.CID0 || this.type == DocFontType.CID2)
			{
				if (!fd.Contains(PdfName.CIDSYSTEMINFO))
				{
					AddError(PdfAError.FontDictionary, "6.3.3", false);
					return false;
				}

				var csi = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.CIDSYSTEMINFO)) as PdfDictionary;

				// Any failure while reading Registry or Ordering is recorded as a font dictionary
				// error.
				try
				{
					// A missing CIDSystemInfo dictionary or a missing Registry or Ordering string
					// throws inside the try and ends in the catch below.
					string registry = csi.GetAsString(PdfName.REGISTRY).ToString();
					string ordering = csi.GetAsString(PdfName.ORDERING).ToString();

					if (encodingMap != null)
					{
						if (registry != encodingMap.Registry || ordering != encodingMap.Ordering)
							AddError(PdfAError.FontEmbeddedIncorrect, "6.3.3.1", false);
					}
				}
				catch
				{
					AddError(PdfAError.FontDictionary, "6.3.3", false);
				}

				// A CIDFontType2 without /CIDToGIDMap is repaired at once with /Identity, and the
				// error is marked corrected. A /CIDToGIDMap on any other CID type is fatal.
				if (type == DocFontType.CID2 && !fd.Contains(PdfName.CIDTOGIDMAP))
				{
					PdfAException ex = AddError(PdfAError.CIDToGIDMapMissing, "6.3.3", true);
					fd.Put(PdfName.CIDTOGIDMAP, new PdfName("Identity"));
					ex.Corrected = true;
				}
				else if (fd.Contains(PdfName.CIDTOGIDMAP))
				{
					if (type != DocFontType.CID2)
					{
						AddError(PdfAError.FontDictionary, "6.3.3", false);
						return false;
					}
				}
			}

			if (HasFontDescriptor)
			{
				PdfDictionary fontDescr = GetFontDescriptorDictionary();

				if (!this.ValidateFontDescriptor(fontDescr))
				{
					AddError(PdfAError.FontDescriptor, "PdfReference 1.4(Invalid font descriptot)", false);
					return false;
				}

				// The symbolic bit (value 4) is tested first, so a descriptor with both bits set
				// counts as symbolic. With neither bit set, isSymbolic keeps its default of false.
				PdfNumber flags = PdfReader.GetPdfObjectRelease(fontDescr.Get(PdfName.FLAGS)) as PdfNumber;
				if (flags != null)
				{
					if ((flags.IntValue & 4) == 4)
						isSymbolic = true;
					else if ((flags.IntValue & 32) == 32)
						isSymbolic = false;
				}

				// At most one of /FontFile, /FontFile2 and /FontFile3 may be present, and it must
				// resolve to a stream. A second one, or a non-stream, is fatal.
				PdfStream stream = null;
				PdfName streamName = null;
				if (fontDescr.Contains(PdfName.FONTFILE))
				{
					stream = PdfReader.GetPdfObjectRelease(fontDescr.Get(PdfName.FONTFILE)) as PdfStream;
					if (stream == null)
					{
						AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
						return false;
					}

					streamName = PdfName.FONTFILE;
				}
				
				if (fontDescr.Contains(PdfName.FONTFILE2))
				{
					if (stream != null)
					{
						AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
						return false;
					}

					stream = PdfReader.GetPdfObjectRelease(fontDescr.Get(PdfName.FONTFILE2)) as PdfStream;
					if (stream == null)
					{
						AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
						return false;
					}
					streamName = PdfName.FONTFILE2;
				}

				if (fontDescr.Contains(PdfName.FONTFILE3))
				{
					if (stream != null)
					{
						AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
						return false;
					}

					stream = PdfReader.GetPdfObjectRelease(fontDescr.Get(PdfName.FONTFILE3)) as PdfStream;
					if (stream == null)
					{
						AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
						return false;
					}
					streamName = PdfName.FONTFILE3;
				}

				// Each font file must match the font type: FontFile goes with Type1 or MMType1,
				// FontFile2 with TrueType or CID2, and FontFile3 with its own /Subtype (Type1C for
				// Type1 or MMType1, CIDFontType0C for CID0). Any other subtype is rejected.
				if (streamName != null)
				{
					if (streamName.Equals(PdfName.FONTFILE))
					{
						if (type != DocFontType.Type1 && type != DocFontType.MMType1)
						{
							AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
							return false;
						}
					}
					else if (streamName.Equals(PdfName.FONTFILE2))
					{
						if(type != DocFontType.TrueType && type != DocFontType.CID2)
						{
							AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
							return false;
						}
					}
					else if (streamName.Equals(PdfName.FONTFILE3))
					{
						PdfName streamType = stream.GetAsName(PdfName.SUBTYPE);
						if (streamType == null)
						{
							AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
							return false;
						}

						if (streamType.Equals(new PdfName("Type1C")))
						{
							if (type != DocFontType.Type1 && type != DocFontType.MMType1)
							{
								AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
								return false;
							}
						}
						else if (streamType.Equals(new PdfName("CIDFontType0C")))
						{
							if (type != DocFontType.CID0)
							{
								AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
								return false;
							}
						}
						else
						{
							AddError(PdfAError.FontDescriptor, "PdfReference 1.4", false);
							return false;
						}
					}

					// For subsets, a CID0 font lacking both /CharSet and /CIDSet fails here. A
					// CID2 font lacking /CIDSet gets a correctable error that SolveCID later marks
					// as corrected, and validation continues.
					if (isSubset)
					{
						var fdict = GetFontDescriptorDictionary();

						if (!fdict.Contains(new PdfName("CharSet")) && !fdict.Contains(PdfName.CIDSET) && type == DocFontType.CID0)
						{
							AddError(PdfAError.CharSetMissing, "6.3.5", true);
							return false;
						}
						else if (!fdict.Contains(PdfName.CIDSET) && type == DocFontType.CID2)
						{
							AddError(PdfAError.CIDSetMissing, "6.3.5", true);
						}
					}

					// Only a descriptor with one of the three font file keys makes the font
					// embedded. A descriptor with none leaves isEmbedded false.
					isEmbedded = true;
				}
			}
			else if (type == DocFontType.Type3)
			{
				// A Type3 font without a descriptor counts as embedded.
				isEmbedded = true;
			}
			else if (!isStd14)
			{
				// Without a descriptor, only Type3 and Standard 14 fonts are allowed.
				AddError(PdfAError.FontDictionary, "PdfReference 1.4", false);
				return false;
			}

			if (fd.Contains(PdfName.ENCODING))
			{
				PdfObject enc = PdfReader.GetPdfObjectRelease(fd.Get(PdfName.ENCODING));
				// A named encoding is not custom. A non-symbolic TrueType font may only name
				// WinAnsiEncoding or MacRomanEncoding, and a symbolic TrueType font may not name
				// an encoding at all.
				if (enc.IsName())
				{
					this.isCustomEncoding = false;

					PdfName encName = enc as PdfName;

					if (!isSymbolic)
					{
						if (type == DocFontType.TrueType && !encName.Equals(PdfName.WIN_ANSI_ENCODING) && !encName.Equals(PdfName.MAC_ROMAN_ENCODING))
						{
							AddError(PdfAError.FontDictionary, "6.3", false);
							return false;
						}
					}
					else if (type == DocFontType.TrueType)
					{
						AddError(PdfAError.FontDictionary, "6.3", false);
						return false;
					}
				}
				else if (enc.IsDictionary())
				{
					// Any dictionary encoding marks the font as custom-encoded, which rules out
					// CanEmbed, whether or not it holds /Differences.
					PdfDictionary encDict = enc as PdfDictionary;
					if (encDict != null)
					{
                        if (PdfReader.GetPdfObjectRelease(encDict.Get(PdfName.DIFFERENCES)) is PdfArray dif)
                        {
                            // A number sets the current code, and each name takes that code and
                            // then advances it. For example, [32 /space /exclam] gives 32 -> ' '
                            // and 33 -> '!'. A name missing from the glyph list still advances the
                            // code.
                            int code = 0;
                            foreach (PdfObject obj in dif.ArrayList)
                            {
                                if (obj.IsNumber())
                                    code = (obj as PdfNumber).IntValue;
                                else if (obj.IsName())
                                {
                                    int[] unicodeArr = GlyphList.NameToUnicode((obj as PdfName).ToString().TrimStart(new char[] { '/' }));
                                    if (unicodeArr != null && unicodeArr.Length > 0)
                                        encodingDiffs[code] = (char)unicodeArr[0];
                                    code++;
                                }
                            }
                        }
                    }

                    this.isCustomEncoding = true;
				}
			}
			else if (type == DocFontType.TrueType && !isSymbolic)
			{
				// A non-symbolic TrueType font with no /Encoding at all is fatal. An /Encoding
				// that is a stream sets neither flag.
				AddError(PdfAError.FontDictionary, "6.3", false);
				return false;
			}

			if (!isEmbedded)
			{
				// A missing embedding is correctable only when CanEmbed holds.
				AddError(PdfAError.FontNotEmbedded, "6.3", CanEmbed);
			}

			return true;
		}

		public Dictionary<int, char> Differences { get { return encodingDiffs; } }
		public IList<PdfAException> Errors { get { return errors; } }

		/// <summary>
		/// Hands the whole error list to the converter, but only for fonts that CanEmbed says can
		/// be embedded.
		/// </summary>
		public void SolveErrors()
		{
			if (CanEmbed)
			{
				converter.SolveErrors(errors);
			}
		}

		/// <summary>
		/// Returns the name as PdfName prints it, or an empty string when Validate found no name.
		/// </summary>
		public string BaseFontName { get { return baseFontName == null ? "" : baseFontName.ToString(); } }

		public bool IsStd14 { get { return isStd14; } }
		public bool HasFontDescriptor { get { return this.GetFontDescriptorDictionary() != null; } }
		public bool IsEmbedded { get { return isEmbedded; } }
		public DocFontType Type { get { return type; } }
		public DocumentFont DocumentFont { get { return docFont; } }
		public PdfObject OrigEncoding { get { return origEncoding; } }
		public CMap ToUnicode { get { return toUnicodeMap; } }
		public bool IsSubset { get { return isSubset; } }
		public bool IsSymbolic { get { return isSymbolic; } }

		/// <summary>
		/// True for a Standard 14 or TrueType font that is not yet embedded and has no dictionary
		/// encoding.
		/// </summary>
		public bool CanEmbed
		{
			get
			{
				return (isStd14 || type == DocFontType.TrueType) && !isEmbedded && !isCustomEncoding;
			}
		}
		/// <summary>
		/// With no /Encoding this returns "StandardEncoding". A named encoding comes back without
		/// its slash, so /WinAnsiEncoding gives "WinAnsiEncoding". Dictionary and stream encodings
		/// give an empty string.
		/// </summary>
		public string EncodingStr { get { return origEncoding == null ? "StandardEncoding" : (origEncoding.IsName() ? origEncoding.ToString().TrimStart(new char[] { '/' }) : ""); } }
		public bool IsCustomEncoding { get { return isCustomEncoding; } }

		public enum DocFontType { Unknown, CID0, CID2, Type1, MMType1, TrueType, Type3 }

		public IList<string> Chunks { get { return chunks; } }

		/// <summary>
		/// Bit masks indexed as bytes[7 - cid % 8], so CID 0 of each byte takes the highest bit,
		/// 0x80.
		/// </summary>
		static byte[] bytes = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };
		/// <summary>
		/// Does nothing for non-CID fonts. Either way the new CIDSet is Flate-compressed, added to
		/// the writer's body and referenced indirectly from the descriptor.
		/// </summary>
		public void SolveCID(PageResources pr, PdfName fontName)
		{
			if (type == DocFontType.CID2 || type == DocFontType.CID0)
			{
				PdfDictionary fod = this.GetFontDescriptorDictionary();
				// The page's character count for this font's resource name decides whether any
				// CIDs beyond 0 are collected.
				int totalCharCount = pr.GetCharCount(fontName);

				if (totalCharCount == 0)
				{
					// A font with no characters used on the page still gets a CIDSet, CID 0 alone
					// (the highest bit of the first byte). An existing CIDSet is kept.
					var cidSet = new byte[1] { 0x80 };
					var str = new PdfStream(cidSet);
					str.FlateCompress();
					if (!fod.Contains(PdfName.CIDSET))
						fod.Put(PdfName.CIDSET, (PdfIndirectReference)converter.Writer.AddToBody(str).IndirectReference);
				}
				else
				{
					if (!fod.Contains(PdfName.CIDSET))
					{
						// One bit for CID 0 and for the CID of each two-byte code shown in this
						// font (the code itself, or what the encoding CMap maps it to), highest bit
						// first. An existing CIDSet is left untouched.
						var cids = new List<int> { 0 };
						foreach (string chunk in chunks)
							for (int i = 0; i + 1 < chunk.Length; i += 2)
							{
								string mapped;
								// Two characters form one code, high byte first. For example,
								// characters 0x01 and 0x41 give 0x0141 = 321. An odd last
								// character is skipped by the loop bound.
								int code = chunk[i] << 8 | chunk[i + 1];
								cids.Add(encodingMap != null && encodingMap.ToUnicode.TryGetValue(code, out mapped) ? mapped[0] : code);
							}
						// The array is sized by the largest CID. For example, CIDs {0, 9} need
						// 9/8+1 = 2 bytes: byte 0 gets 0x80 for CID 0, and byte 1 gets bytes[6] =
						// 0x40 for CID 9.
						int nBytes = cids.Max() / 8 + 1;
						var cidBits = new byte[nBytes];
						foreach (int cid in cids)
							cidBits[cid / 8] |= bytes[7 - cid % 8];
						var strm = new PdfStream(cidBits);
						strm.FlateCompress();

						fod.Put(PdfName.CIDSET, (PdfIndirectReference)converter.Writer.AddToBody(strm).IndirectReference);
					}
				}

				// Runs even when an existing CIDSet was kept, so every recorded CIDSetMissing
				// error ends up marked as corrected.
				foreach (PdfAException ex in errors)
				{
					if (ex.Error == PdfAError.CIDSetMissing)
						ex.Corrected = true;
				}
			}
		}
	}
}

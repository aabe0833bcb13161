/*
 * Prepares one resource dictionary for PDF/A output by finding fonts that need embedding and
 * substituting installed system fonts for them. The constructor walks the /Font entries and wraps
 * each in a DocFont. From a font's encoding and embedding state it decides whether the font
 * qualifies, maps its base font name to an installed family through FindFont, and registers the
 * substitute with the stamper's writer. ReplaceFonts later points the resource entries at the
 * substitutes and lets every DocFont repair its own errors. AddString and GetCharCount keep a
 * per-font set of used characters, and the color and last-font properties are plain state for
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;
using PdfNET;

namespace PdfNET.Pdfa
{
    /// <summary>
    /// Represent PDF resource object
    /// </summary>
    internal class PageResources
    {
        /// <summary>
        /// Compare two strings by length, longer first
        /// </summary>
        /// <param name="s1">String 1</param>
        /// <param name="s2">String 2</param>
        /// <returns>Comparison result</returns>
        private static int StringComparison(string s1, string s2)
        {
            // Compares by length only, so equal lengths give 0, and the sign is inverted so that
            // longer names come first. For "arial" against "arial black", result is -1 and the
            // method returns +1, which places "arial black" ahead.
            int result = 0;

            if (s1.Length < s2.Length)
            {
                result = -1;
            }
            else if (s1.Length > s2.Length)
            {
                result = +1;
            }

            return -result;
        }

        /// <summary>
        /// Runs once, before the first use of the class. It snapshots the installed families in
        /// lowercase, so fonts installed after that are not seen.
        /// </summary>
        static PageResources()
        {
            fontFamilies = new List<string>();

            foreach (System.Drawing.FontFamily family in System.Drawing.FontFamily.Families)
            {
                string name = family.Name.ToLower();
                fontFamilies.Add(name);
            }

            // The order matters only for ties in FindFont: perfect[0] is the first equal family in
            // this order, and when two families give the same length difference, the later one
            // overwrites the earlier in the dictionaries.
            fontFamilies.Sort(new Comparison<string>((s1, s2) => StringComparison(s1, s2)));
        }

        private static List<string> fontFamilies;

        /// <summary>
        /// Normalizes a PDF base font name into a lowercase key without spaces and picks the best
        /// installed family, or returns an empty string when nothing matches. Example:
        /// "TimesNewRomanPSMT" becomes "timesnewromanpsmt", loses its "psmt" suffix and, because it
        /// contains "times", ends as "timesnewroman". That equals the family "times new roman" once
        /// its spaces are removed.
        /// </summary>
        private static string FindFont(string bfname)
        {
            int n = bfname.IndexOf('+');

            // Strips a subset tag such as "ABCDEF+". Because the test is n > 0, a name that starts
            // with '+' is left unchanged.
            if (n > 0)
            {
                bfname = bfname.Substring(n + 1);
            }

            bfname = bfname.ToLower();
            bfname = bfname.Replace("helvetica", "arial");

            // The hyphenated style suffixes go first, then the bare words below. For example,
            // "arial-bolditalic" loses "-bold" here and "italic" later, ending as "arial".
            if (bfname.Contains("-bold"))
            {
                bfname = bfname.Replace("-bold", "");
            }

            if (bfname.Contains("-italic"))
            {
                bfname = bfname.Replace("-italic", "");
            }

            // Only a trailing "psmt" is cut, so "arialmt" is kept as it is.
            if (bfname.EndsWith("psmt"))
            {
                bfname = bfname.Substring(0, bfname.Length - 4);
            }

            if (bfname.Contains("bold"))
            {
                bfname = bfname.Replace("bold", "");
            }

            if (bfname.Contains("italic"))
            {
                bfname = bfname.Replace("italic", "");
            }

            bfname = bfname.Replace(" ", "");
            bfname = bfname.Trim();

            // Any key that contains "times" or "courier" is replaced by the full family name, and
            // the rest of the key is dropped.
            if (bfname.IndexOf("times") >= 0)
            {
                bfname = "timesnewroman";
            }

            if (bfname.IndexOf("courier") >= 0)
            {
                bfname = "couriernew";
            }

            // Three tiers. perfect holds families equal to the key. presented maps a length
            // difference to a family contained in the key. pars maps a length difference to a
            // family that contains the key.
            List<string> perfect = new List<string>();
            Dictionary<int, string> presented = new Dictionary<int, string>();
            Dictionary<int, string> pars = new Dictionary<int, string>();

            foreach (string s in fontFamilies)
            {
                string nformat = s.Replace(" ", "");

                if (nformat == bfname)
                {
                    perfect.Add(s);
                    continue;
                }

                // Example: with the key "arialmt" and no equal family, "arial" is contained and is
                // stored under key 2.
                if (bfname.IndexOf(nformat) >= 0)
                {
                    presented[bfname.Length - nformat.Length] = s;
                    continue;
                }

                if (nformat.IndexOf(bfname) >= 0)
                {
                    pars[nformat.Length - bfname.Length] = s;
                    continue;
                }
            }

            // Tiers are tried in order, so a perfect match beats a contained name, which in turn
            // beats a containing one.
            string fontname = "";

            if (perfect.Count > 0)
            {
                fontname = perfect[0];
            }
            else if (presented.Count > 0)
            {
                // Keys here are always at least 1, because equal names were already taken as
                // perfect matches, so -1 works as an unset marker.
                int min = -1;

                foreach (var kv in presented)
                {
                    if (min == -1)
                    {
                        min = kv.Key;
                    }

                    // The smallest key is kept, so the longest contained family name wins.
                    if (kv.Key < min)
                    {
                        min = kv.Key;
                    }
                }

                fontname = presented[min];
            }
            else if (pars.Count > 0)
            {
                // The smallest key means the containing family that adds the fewest characters, so
                // the shortest such family wins.
                int min = -1;

                foreach (var kv in pars)
                {
                    if (min == -1)
                    {
                        min = kv.Key;
                    }

                    if (kv.Key < min)
                    {
                        min = kv.Key;
                    }
                }

                fontname = pars[min];
            }

            return fontname;
        }

        /// <summary>
        /// Names whose entry received a substitute in the constructor; these match the keys of
        /// fonts.
        /// </summary>
        private List<PdfName> replaceFonts = new List<PdfName>();
        /// <summary>
        /// One DocFont for each font resource name that resolved to a dictionary, whether or not a
        /// substitute was found.
        /// </summary>
        private Dictionary<PdfName, DocFont> docFonts = new Dictionary<PdfName, DocFont>();
        private Dictionary<PdfName, FontDetails> fonts = new Dictionary<PdfName, FontDetails>();
        /// <summary>
        /// For each font name, the distinct characters seen so far, in the order they were first
        /// seen.
        /// </summary>
        private Dictionary<PdfName, string> chars = new Dictionary<PdfName, string>();

        /// <summary>
        /// Create new page resource object
        /// </summary>
        /// <param name="dictRC">Resource dictionary</param>
        /// <param name="converter">PDF/A converter</param>
        public PageResources(PdfDictionary dictRC, PdfAConverter converter)
        {
            this.dictRC = dictRC;
            this.converter = converter;

            // A missing or non-dictionary /Font entry leaves dictFonts null and every collection
            // empty, so ReplaceFonts never reaches dictFonts.Put.
            dictFonts = PdfReader.GetPdfObjectRelease(dictRC.Get(PdfName.FONT)) as PdfDictionary;

            if (dictFonts == null)
            {
                return;
            }

            foreach (PdfName name in dictFonts.Keys)
            {
                // The key check prevents a second DocFont for the same name. Entries that do not
                // resolve to a dictionary are skipped below.
                if ((name != null) && !fonts.ContainsKey(name))
                {
                    PdfDictionary dict = PdfReader.GetPdfObjectRelease(dictFonts.Get(name)) as PdfDictionary;

                    if (dict != null)
                    {
                        DocumentFont df = null;
                        
                        // If creating the font throws, the exception is swallowed and df stays
                        // null. DocFont is still built from the raw dictionary.
                        try
                        {
                            df = (DocumentFont)BaseFont.CreateFont(dictFonts.Get(name) as PRIndirectReference);
                        }
                        catch
                        {
                        }

                        DocFont docFont = new DocFont(dict, df, converter);
                        docFont.Validate();
                        docFonts[name] = docFont;


                        // notEmbedded chooses the Cp1252 encoding for the substitute below instead
                        // of Identity-H.
                        bool notEmbedded = false;

                        PdfDictionary encoding = PdfReader.GetPdfObjectRelease(dict.Get(PdfName.ENCODING)) as PdfDictionary;
                        bool standard = false;

                        // An /Encoding dictionary based on WinAnsiEncoding with no /Differences
                        // marks the font as both standard and not embedded. Any other encoding
                        // dictionary leaves both flags false. A name-valued encoding gives null
                        // from the cast and falls through to the embedding check.
                        if (encoding != null)
                        {
                            if (encoding.Type == PdfObject.DICTIONARY)
                            {
                                PdfName baseEncoding = PdfReader.GetPdfObjectRelease(encoding.Get(PdfName.BASEENCODING)) as PdfName;
                              
                                if (baseEncoding != null)
                                {
                                    if (baseEncoding.Equals(PdfName.WIN_ANSI_ENCODING))
                                    {
                                        if (PdfReader.GetPdfObjectRelease(encoding.Get(PdfName.DIFFERENCES)) == null)
                                        {
                                            standard = true;
                                            notEmbedded = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!docFont.IsEmbedded)
                            {
                                notEmbedded = true;
                            }
                        }

                        /// <summary>
                        /// 임베딩이 안된 폰트의 경우 임베딩이 가능하도록 폰트 이름을 추측해서 변경해 주는 부분인거 같습니다 
                        /// 경우에 따라 PDF에 부여된 폰트 이름이 이상하거나, 폰트 자체의 이름이 잘못 부여된 경우가 많기 때문입니다.
                        /// </summary>
                        /// 

                        if (docFont != null && docFont.IsStd14 && !docFont.IsEmbedded)
                        {
                            // Non-embedded standard 14 fonts qualify for substitution even when
                            // CanEmbed is false.
                            standard = true;
                        }

                        // The /BaseFont text, lowercased and without its leading slash, drives
                        // both the style flags and FindFont.
                        if ((docFont.CanEmbed|standard) && dict.GetAsName(PdfName.BASEFONT) != null)
                        {
                            int styling = 0;
                            string baseFont = dict.GetAsName(PdfName.BASEFONT).ToString().ToLower().TrimStart('/');

                            // Style is read from the raw name before FindFont strips the style
                            // words. So "Arial-BoldItalicMT" requests bold italic for the family
                            // that FindFont picks for "arialmt".
                            if (baseFont.IndexOf("bold") >= 0)
                            {
                                styling |= iTextSharp.text.Font.BOLD;
                            }

                            if (baseFont.IndexOf("italic") >= 0)
                            {
                                styling |= iTextSharp.text.Font.ITALIC;
                            }

                            string fontname = FindFont(baseFont);

                            // An empty result means no installed family matched, and the font is
                            // left as it is.
                            if (!string.IsNullOrEmpty(fontname))
                            {
                                // Fonts flagged notEmbedded get the single-byte Cp1252 encoding;
                                // every other qualifying font is requested as Identity-H.
                                var itfont = FontCache.GetFont(fontname, notEmbedded ? "Cp1252" : "Identity-H", styling);
                                
                                // Any failure from AddSimple is swallowed. The font is then
                                // missing from fonts and replaceFonts, and SolveErrors is not
                                // called for it.
                                if (itfont.BaseFont != null)
                                {
                                    try
                                    {
                                        // Replace font
                                        FontDetails newFont = converter.stamper.Writer.AddSimple(itfont.BaseFont);
                                        fonts[name] = newFont;
                                        replaceFonts.Add(name);

                                        // Reports FontNotEmbedded for this base font as soon as
                                        // the substitute is registered, before ReplaceFonts has
                                        // changed the resource entry.
                                        converter.SolveErrors(new PdfAError[] { PdfAError.FontNotEmbedded }, "/" + baseFont);
                                    }
                                    catch (Exception)
                                    {
                                       
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets replace fonts
        /// </summary>
        public List<PdfName> ReplacementFonts
        {
            get
            {
                return replaceFonts;
            }
        }

        private PdfDictionary dictRC;

        /// <summary>
        /// Gets resource dictionary
        /// </summary>
        public PdfDictionary ResourceDict
        {
            get
            {
                return dictRC;
            }
        }

        private PdfDictionary dictFonts;
        
        /// <summary>
        /// Get sfont resource dictionary
        /// </summary>
        public PdfDictionary FontsDict
        {
            get
            {
                return dictFonts;
            }
        }

        /// <summary>
        /// Gets fonts
        /// </summary>
        public Dictionary<PdfName, FontDetails> Fonts
        {
            get
            {
                return fonts;
            }
        }

        /// <summary>
        /// Gets document fonts
        /// </summary>
        public Dictionary<PdfName, DocFont> DocFonts
        {
            get
            {
                return docFonts;
            }
        }

        private PdfAConverter converter;

        /// <summary>
        /// Replace embedding fonts
        /// </summary>
        public void ReplaceFonts()
        {
            // Both options must be on. Otherwise the substitutes already added to the writer are
            // not placed in the resource dictionary, and no DocFont repairs run.
            if (converter.converterOptions.FontOptions.EmbedTrueTypeFonts && converter.converterOptions.FontOptions.ReplaceStdType1)
            {
                foreach (PdfName name in fonts.Keys)
                {
                    // Each resource name keeps its key but now points at the substitute, so
                    // content streams that select the font by that name use it without changes.
                    dictFonts.Put(name, fonts[name].IndirectReference);
                }

                foreach (PdfName name in docFonts.Keys)
                {
                    docFonts[name].SolveErrors();
                    // Runs for every DocFont, substituted or not, after the resource entries have
                    // been replaced.
                    docFonts[name].SolveCID(this, name);
                }
            }
        }

        /// <summary>
        /// Plain state with no logic; nothing in this class reads it.
        /// </summary>
        private PdfName lastFontName;

        /// <summary>
        /// Gets or sets last font name
        /// </summary>
        public PdfName LastFontName
        {
            get
            {
                return lastFontName;
            }
            set
            {
                lastFontName = value;
            }
        }

        /// <summary>
        /// These color flags are only stored here; this class neither sets nor reads them.
        /// </summary>
        private bool hasCmyk;
        private bool hasRgb;
        private bool hasGray;

        /// <summary>
        /// Gets or sets resource contains CMYK
        /// </summary>
        public bool HasCmyk
        {
            get
            {
                return hasCmyk;
            }
            set
            {
                hasCmyk = value;
            }
        }

        /// <summary>
        /// Gets or sets resource contains RGB
        /// </summary>
        public bool HasRgb
        {
            get
            {
                return hasRgb;
            }
            set
            {
                hasRgb = value;
            }
        }

        /// <summary>
        /// Gets or sets resource contains Gray
        /// </summary>
        public bool HasGray
        {
            get
            {
                return hasGray;
            }
            set
            {
                hasGray = value;
            }
        }

        /// <summary>
        /// Gets used characters of the font
        /// </summary>
        /// <param name="fontName">Font name</param>
        /// <param name="x">String</param>
        public void AddString(PdfName fontName, string x)
        {
            // Example: adding "abca" and then "bd" for the same font leaves "abcd", so
            // GetCharCount returns 4.
            if (!chars.ContainsKey(fontName))
            {
                chars[fontName] = "";
            }

            string used = chars[fontName];

            foreach (char s1 in x)
            {
                if (used.IndexOf(s1) < 0)
                {
                    used += s1;
                }
            }

            chars[fontName] = used;
        }

        /// <summary>
        /// Gets character count of specified font
        /// </summary>
        /// <param name="fontName">font name</param>
        /// <returns>Count</returns>
        public int GetCharCount(PdfName fontName)
        {
            // A font never passed to AddString counts as 0 instead of throwing.
            if (!chars.ContainsKey(fontName))
            {
                return 0;
            }

            return chars[fontName].Length;
        }
    }
}

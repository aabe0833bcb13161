/*
 * Collects the font resources of one resource dictionary for PDF/A conversion and prepares
 * replacement fonts. The constructor wraps every font in a DocFont and validates it. For fonts
 * that can be embedded or are treated as WinAnsi, it looks up an installed system family by name
 * and registers a substitute with the stamper's writer. ReplaceFonts must run afterwards to write
 * those substitutes into the Font dictionary under the original resource names and ask every
 * DocFont to resolve its errors and CID data. Callers also use the instance to record colour space
 * flags, the last font name and the distinct characters drawn with each font.
 */
using System.Collections.Generic;
using iTextSharp.text.pdf;
using PdfNET.Pdfa;
using System.Drawing;

namespace PdfNET.Pdfa
{
    internal class PageResources
    {
        private PdfName _lastFontName;
        private PdfDictionary _dictRC;
        private PdfAConverter _converter;
        private PdfDictionary _dictFonts;
        private bool _hasCmyk;
        private bool _hasRgb;

        private bool _hasGray;

        private static List<string> fontFamilies = new List<string>();
        /// <summary>
        /// Caches the lower-cased names of installed font families once per process, sorted so
        /// longer names come first; names of equal length keep no defined order because List.Sort
        /// is not stable.
        /// </summary>
        static PageResources()
        {
            foreach (var f in FontFamily.Families)
            {
                string name = f.Name.ToLower();
                fontFamilies.Add(name);
            }



            // Returns 1 when x is shorter, which places x after y and gives a longest-first order.
            System.Comparison<string> comparer = (x, y) =>
            {
                int res = 0;

                if (x.Length < y.Length)
                    res = -1;
                else if (x.Length > y.Length)
                    res = 1;

                return -1 * res;
            };

            fontFamilies.Sort(comparer);
        }

        private List<PdfName> _replaceFonts = new List<PdfName>();

        /// <summary>
        /// Normalises a PDF base font name and returns the best matching installed family, or an
        /// empty string when none matches. Matches are tried in this order: a family equal to the
        /// name once spaces are removed, then a family contained in the name with the fewest extra
        /// characters, then a family containing the name with the fewest missing characters.
        /// </summary>
        private static string FindFont(string bfname)
        {

            // A subset prefix such as "ABCDEF+" is cut off; a '+' at index 0 is kept because the
            // check needs i > 0.
            int i = bfname.IndexOf('+');
            if (i > 0)
            {
                bfname = bfname.Substring(i + 1);
            }
            bfname = bfname.ToLower();
            // Helvetica names are matched against Arial families from here on.
            bfname = bfname.Replace("helvetica", "arial");
            if (bfname.Contains("-bold"))
                bfname = bfname.Replace("-bold", "");
            if (bfname.Contains("-italic"))
                bfname = bfname.Replace("-italic", "");


            // Trace: "ABCDEF+TimesNewRomanPS-BoldMT" becomes "timesnewromanps-boldmt", loses
            // "-bold" to give "timesnewromanpsmt", then loses "psmt" to give "timesnewroman".
            if (bfname.EndsWith("psmt"))
                bfname = bfname.Substring(0, bfname.Length - 4);

            if (bfname.Contains("bold"))
                bfname = bfname.Replace("bold", "");
            if (bfname.Contains("italic"))
                bfname = bfname.Replace("italic", "");

            bfname = bfname.Replace(" ", "");
            bfname = bfname.Trim();

            // Any Times or Courier variant collapses to the single family name checked here.
            if (bfname.IndexOf("times") >= 0)
                bfname = "timesnewroman";
            if (bfname.IndexOf("courier") >= 0)
                bfname = "couriernew";

            List<string> br = new List<string>();
            Dictionary<int, string> ri = new Dictionary<int, string>();
            Dictionary<int, string> lr = new Dictionary<int, string>();
            // With family "arial" installed, "arialmt" lands in ri under key 2 (7 minus 5).
            // Families with the same length difference share a key, so a later one overwrites an
            // earlier one. An empty normalised name is contained in every family, so lr collects
            // them all.
            foreach (var oname in fontFamilies)
            {
                string name = oname.Replace(" ", "");
                if (name == bfname)
                    br.Add(oname);
                else if (bfname.IndexOf(name) >= 0)
                    ri[bfname.Length - name.Length] = oname;
                else if (name.IndexOf(bfname) >= 0)
                    lr[name.Length - bfname.Length] = oname;
            }

            string fontname = "";
            if (br.Count > 0)
                fontname = br[0];
            else if (ri.Count > 0)
            {
                // The first key seeds min and smaller keys replace it, so the entry with the
                // smallest length difference wins.
                int min = -1;
                foreach (KeyValuePair<int, string> kvp in ri)
                {
                    if (min == -1)
                        min = kvp.Key;
                    if (kvp.Key < min)
                        min = kvp.Key;
                }

                fontname = ri[min];
            }
            else if (lr.Count > 0)
            {
                int min = -1;
                foreach (KeyValuePair<int, string> kvp in lr)
                {
                    if (min == -1)
                        min = kvp.Key;
                    if (kvp.Key < min)
                        min = kvp.Key;
                }
                fontname = lr[min];
            }

            return fontname;
        }

        private Dictionary<PdfName, DocFont> _docFonts = new Dictionary<PdfName, DocFont>();

        private Dictionary<PdfName, iTextSharp.text.pdf.FontDetails> _fonts = new Dictionary<PdfName, iTextSharp.text.pdf.FontDetails>();

        private Dictionary<PdfName, string> _chars = new Dictionary<PdfName, string>();

        /// <summary>
        /// If the resource dictionary has no Font entry, the constructor returns at once, leaving
        /// FontsDict null and every collection empty.
        /// </summary>
        public PageResources(PdfDictionary dictRC, PdfAConverter converter)
        {
            _dictRC = dictRC;
            _converter = converter;

            _dictFonts = PdfReader.GetPdfObjectRelease(dictRC.Get(PdfName.FONT)) as PdfDictionary;
            if (_dictFonts == null)
                return;

            foreach (var kobj in _dictFonts.Keys)
            {
                PdfName fontName = kobj as PdfName;
                // _fonts holds only fonts that got a substitute, so this skip applies to names
                // already replaced.
                if (fontName == null || _fonts.ContainsKey(fontName))
                    continue;

                var font = PdfReader.GetPdfObjectRelease(_dictFonts.Get(fontName)) as PdfDictionary;
                if (font == null)
                    continue;

                DocumentFont dfont = null;
                // Parsing failures are swallowed, and DocFont then receives a null DocumentFont; a
                // font given directly rather than by indirect reference also yields null from the
                // cast.
                try
                {
                    dfont = new DocumentFont(_dictFonts.Get(fontName) as PRIndirectReference);
                }
                catch
                {
                }
                var df = new DocFont(font, dfont, _converter);
                df.Validate();

                _docFonts[fontName] = df;


                bool isWinAnsi = false;
                // An Encoding given as a name is not a PdfDictionary, so the cast yields null and
                // such a font goes through the else branch, where it is marked WinAnsi only if it
                // is not embedded.
                var encDict = PdfReader.GetPdfObjectRelease(font.Get(PdfName.ENCODING)) as PdfDictionary;
                bool assumeWansi = false;
                if (encDict != null)
                {
                    if (encDict.Type == PdfObject.NAME)
                    {
                        //wansi
                    }
                    else if (encDict.Type == PdfObject.DICTIONARY)
                    {
                        //check if basic winansiendoing

                        PdfName encodingName = PdfReader.GetPdfObjectRelease(encDict.Get(PdfName.BASEENCODING)) as PdfName;
                        // A WinAnsi base encoding counts only when there is no Differences array,
                        // since differences would remap character codes.
                        if (encodingName != null && encodingName.Equals(PdfName.WIN_ANSI_ENCODING) && PdfReader.GetPdfObjectRelease(encDict.Get(PdfName.DIFFERENCES)) == null)
                        {

                            assumeWansi = true;
                            isWinAnsi = true;
                        }
                    }
                }
                else
                {
                    if (!df.IsEmbedded)
                    {

                        isWinAnsi = true;
                    }
                }

                if (df != null && df.IsStd14 && !df.IsEmbedded)
                {
                    assumeWansi = true;
                }


                // assumeWansi lets a font through even when DocFont says it cannot be embedded;
                // this covers WinAnsi-based fonts and unembedded standard 14 fonts.
                if (df.CanEmbed || assumeWansi)
                {
                    //para substituir fontes standart
                    if (font.GetAsName(PdfName.BASEFONT) != null)
                    {
                        // Style bits are read from the original name before FindFont strips "bold"
                        // and "italic"; "Arial-BoldItalic" sets 1 and 2, giving 3.
                        int fonttype = 0; // 0 regular, 1 bold, 2 italic

                        string origname = font.GetAsName(PdfName.BASEFONT).ToString().ToLower().TrimStart(new char[] { '/' });
                        if (origname.IndexOf("bold") >= 0)
                        {
                            fonttype |= 1;
                        }
                        if (origname.IndexOf("italic") >= 0)
                        {
                            fonttype |= 2;
                        }

                        string familyName = FindFont(origname);

                        System.Console.WriteLine("Fontname: {0};", familyName);

                        if (!string.IsNullOrEmpty(familyName))
                        {
                            string buffstr;
                            // isWinAnsi picks the single-byte Cp1252 encoding for the substitute;
                            // every other font uses Identity-H.
                            if (isWinAnsi)
                            {
                                buffstr = "Cp1252";
                            }
                            else
                            {
                                buffstr = BaseFont.IDENTITY_H;
                            }

                            iTextSharp.text.Font itfont = FontCache.GetFont(familyName, buffstr, fonttype);
                            //otherwise cjk would not be encoded as shortbytes but as regular bytes.
                            if (itfont.BaseFont != null)
                            {
                                try
                                {

                                    // AddSimple registers the base font with the stamper's writer
                                    // and returns the FontDetails whose indirect reference
                                    // ReplaceFonts later puts into the Font dictionary.
                                    var fontDetail = _converter.stamper.Writer.AddSimple(itfont.BaseFont);
                                    _fonts[fontName] = fontDetail;

                                    _replaceFonts.Add(fontName);

                                    // The error is reported with the leading slash restored, since
                                    // origname had it trimmed.
                                    _converter.SolveErrors(new PdfAError[] { PdfAError.FontNotEmbedded }, "/" + origname);
                                }
                                catch (System.Exception ex)
                                {
                                    // If the writer rejects the font, the exception is logged and
                                    // the name is added to neither _fonts nor ReplacementFonts.
                                    System.Console.WriteLine("Font cannot be embeded: " + itfont.BaseFont.ToString());
                                }
                            }
                            else
                            {
                                System.Console.WriteLine("Font cannot be embeded(1): " + familyName);
                            }
                        }
                    }
                }
            }
        }

        public List<PdfName> ReplacementFonts
        {
            get
            {
                return _replaceFonts;
            }
        }

        public PdfDictionary ResourceDict
        {
            get
            {
                return _dictRC;
            }
        }

        public PdfDictionary FontsDict
        {
            get
            {
                return _dictFonts;
            }
        }

        public Dictionary<PdfName, iTextSharp.text.pdf.FontDetails> Fonts
        {
            get
            {
                return _fonts;
            }
        }

        public Dictionary<PdfName, DocFont> DocFonts
        {
            get
            {
                return _docFonts;
            }
        }

        public void ReplaceFonts()
        {
            // Unless both font options are true, the substitutes registered in the constructor are
            // not written into the Font dictionary.
            if (_converter.converterOptions.FontOptions.EmbedTrueTypeFonts == true && _converter.converterOptions.FontOptions.ReplaceStdType1 == true)
            {
                // Each substitute goes in under the original resource name, so content streams
                // that select that name now reach the substitute without being rewritten.
                foreach (var pdfname in _fonts.Keys)
                {
                    //only embeds true type because of the identity encoding
                    _dictFonts.Put(pdfname, _fonts[pdfname].IndirectReference);

                }

                // Runs for every font read by the constructor, not only the replaced ones, and
                // only after the dictionary has been updated.
                foreach (var pdfname in _docFonts.Keys)
                {
                    _docFonts[pdfname].SolveErrors();
                    _docFonts[pdfname].SolveCID(this, pdfname);
                }
            }
        }

        #region gs
        /// <summary>
        /// Stored for callers; this class never reads it.
        /// </summary>
        public PdfName LastFontName
        {
            get
            {
                return _lastFontName;
            }
            set
            {
                _lastFontName = value;
            }
        }

        #region cs
        public bool HasCmyk
        {
            get
            {
                return _hasCmyk;
            }
            set
            {
                _hasCmyk = value;
            }
        }

        public bool HasRgb
        {
            get
            {
                return _hasRgb;
            }
            set
            {
                _hasRgb = value;
            }
        }

        public bool HasGray
        {
            get
            {
                return _hasGray;
            }
            set
            {
                _hasGray = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Keeps each font's distinct characters as a string in first-seen order. For example,
        /// AddString(F1, "abca") followed by AddString(F1, "bd") stores "abcd", so GetCharCount(F1)
        /// returns 4.
        /// </summary>
        public void AddString(PdfName fontName, string x)
        {
            if (!_chars.ContainsKey(fontName))
                _chars[fontName] = "";


            string s = _chars[fontName];
            foreach (var v in x)
            {
                //foreach char
                if ((s.IndexOf(v) < 0))
                    s += v;
            }
            _chars[fontName] = s;
        }

        public int GetCharCount(PdfName fontName)
        {
            // A font never passed to AddString counts as zero characters.
            if (!_chars.ContainsKey(fontName))
                return 0;
            return _chars[fontName].Length;
        }
    }
}

/*
 * Loads an embedded table of Latin characters in which each line gives the character, its glyph
 * name and its octal codes in the Standard, MacRoman, WinAnsi and PDFDoc encodings. Entries are
 * indexed by each encoding's code and by the Unicode code point that AdobeGlyphlist gives for the
 * name. CharCodeToUnicodeChar picks the table by encoding name and returns the entry's character.
 * Loading depends on AdobeGlyphlist's own table loading first.
 */
using System;
using System.Collections.Generic;

namespace PdfLL
{
    internal static class LatinCharSetEncoding
    {
        public class CharSetEncodingEntry
        {
            private int winAnsiEncoding;
            private int macRomanEncoding;
            private int stdEncoding;
            private int pdfEncoding;
            private int[] unicodes;
            private string charName = "";
            private char theChar;

            /// <summary>
            /// Expects six space-separated fields: char, name, Standard, MacRoman, WinAnsi, PDFDoc.
            /// When the char is itself a space, splitting yields an empty first field and seven
            /// fields, so the name is found at split[2] and the row is rebuilt with " " (or "~" for
            /// "tilde"). Any other length throws, which makes the loader skip the line.
            /// </summary>
            public CharSetEncodingEntry(string line)
            {
                string[] split = line.Split(new char[] { ' ' });

                if (split.Length != 6)
                {
                    if (split[2] == "space")
                        split = new string[] { " ", split[2], split[3], split[4], split[5], split[6] };
                    else
                        if (split[2] == "tilde")
                            split = new string[] { "~", split[2], split[3], split[4], split[5], split[6] };
                        else
                            throw new ArgumentException("line");
                }

                theChar = split[0][0];
                charName = split[1];
                stdEncoding = OctStrToDecimal(split[2]);
                macRomanEncoding = OctStrToDecimal(split[3]);
                winAnsiEncoding = OctStrToDecimal(split[4]);
                pdfEncoding = OctStrToDecimal(split[5]);

                // A name missing from the glyph list leaves unicodes null, and Unicode then
                // reports 0.
                int tmp = AdobeGlyphlist.NameToUnicode(charName);

                if (tmp != -1)
                    unicodes = new int[] { tmp };
                else
                    unicodes = null;
            }

            /// <summary>
            /// Converts octal text to an int, e.g. "101" gives 1*64 + 0*8 + 1 = 65. A lone em dash
            /// marks a character with no code in that encoding and gives 0; any non-digit throws.
            /// </summary>
            private static int OctStrToDecimal(string s)
            {
                if ((s.Length == 1) && (s[0] == '—'))
                    return 0;

                int num = 0;
                int exp = 0;

                for (int charPos = s.Length - 1; charPos >= 0; charPos--)
                {
                    int digitDec = Int32.Parse(s[charPos].ToString());
                    num += digitDec * ((int)System.Math.Pow(8, exp++));
                }

                return num;
            }

            public int WinAnsi
            {
                get { return this.winAnsiEncoding; }
            }

            public int MacRoman
            {
                get { return this.macRomanEncoding; }
            }

            public int Standard
            {
                get { return this.stdEncoding; }
            }

            public int Pdf
            {
                get { return this.pdfEncoding; }
            }

            public string Name
            {
                get { return this.charName; }
            }

            public int[] Unicodes
            {
                get { return this.unicodes; }
            }

            /// <summary>
            /// Returns 0 when no code point is known, and the loader treats 0 as "not indexed".
            /// </summary>
            public int Unicode
            {
                get 
                { 
                    if (unicodes == null)
                        return 0;
                    if (unicodes.Length == 0)
                        return 0;
                    return unicodes[0];
                }
            }

            public char UnicodeChar
            {
                get { return this.theChar; }
            }
        }

        /// <summary>
        /// Each table maps one encoding's code (or a Unicode code point) to its entry; entries
        /// whose code is 0 are left out of that table.
        /// </summary>
        private static Dictionary<int, CharSetEncodingEntry> unicodeToChar = new Dictionary<int, CharSetEncodingEntry>();
        private static Dictionary<int, CharSetEncodingEntry> win = new Dictionary<int, CharSetEncodingEntry>();
        private static Dictionary<int, CharSetEncodingEntry> mac = new Dictionary<int, CharSetEncodingEntry>();
        private static Dictionary<int, CharSetEncodingEntry> std = new Dictionary<int, CharSetEncodingEntry>();
        private static Dictionary<int, CharSetEncodingEntry> pdf = new Dictionary<int, CharSetEncodingEntry>();
        private static Dictionary<string, Dictionary<int, CharSetEncodingEntry>> encodings = new Dictionary<string, Dictionary<int, CharSetEncodingEntry>>();
        private static List<CharSetEncodingEntry> entries = new List<CharSetEncodingEntry>();

        static LatinCharSetEncoding()
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(PdfNET.Properties.Resources.encoding_latin))
            {
                string line = null;

                while ((line = reader.ReadLine()) != null)
                {
                    // A line that throws, whether malformed or repeating a key already added, is
                    // skipped and left out of entries; an Add that throws partway leaves the entry
                    // in the tables already filled for that line.
                    try
                    {
                        CharSetEncodingEntry entry = new CharSetEncodingEntry(line);

                        if (entry.Unicode != 0)
                            unicodeToChar.Add(entry.Unicode, entry);
                        if (entry.WinAnsi != 0)
                            win.Add(entry.WinAnsi, entry);
                        if (entry.Pdf != 0)
                            pdf.Add(entry.Pdf, entry);
                        if (entry.Standard != 0)
                            std.Add(entry.Standard, entry);
                        if (entry.MacRoman != 0)
                            mac.Add(entry.MacRoman, entry);

                        entries.Add(entry);
                    }
                    catch
                    {
                    }
                }
            }

            // Keys are the PDF encoding names, matched exactly and case-sensitively by
            // CharCodeToUnicodeChar.
            encodings["WinAnsiEncoding"] = win;
            encodings["MacRomanEncoding"] = mac;
            encodings["StandardEncoding"] = std;
            encodings["PDFDocEncoding"] = pdf;
        }

        public static IDictionary<int, CharSetEncodingEntry> WinAnsi
        {
            get { return win; }
        }

        public static IDictionary<int, CharSetEncodingEntry> MacRoman
        {
            get { return mac; }
        }

        public static IDictionary<int, CharSetEncodingEntry> Standard
        {
            get { return std; }
        }

        public static IDictionary<int, CharSetEncodingEntry> PDF
        {
            get { return pdf; }
        }

        public static IDictionary<int, CharSetEncodingEntry> UnicodeToChar
        {
            get { return unicodeToChar; }
        }

        /// <summary>
        /// Returns '\0' when the encoding name is unknown or the code has no entry in that
        /// encoding.
        /// </summary>
        public static char CharCodeToUnicodeChar(int charCode, string encoding)
        {
            if (!(encodings.ContainsKey(encoding)))
                return '\0';

            var dict = encodings[encoding];

            if (dict.ContainsKey(charCode))
                return dict[charCode].UnicodeChar;

            return '\0';
        }
    }
}

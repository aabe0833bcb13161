/*
 * Builds lookup tables once, in the type initializer, from an embedded Latin character list, then
 * answers code-to-character queries against them. Each resource line becomes a
 * CharSetEncodingEntry holding a literal character, a glyph name, and octal codes in four
 * single-byte encodings. Entries are indexed by their nonzero codes into one dictionary per
 * encoding. Those dictionaries are registered by name so CharCodeToUnicodeChar can pick one by
 * string.
 */
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;


namespace PdfNET
{
    [ComVisible(false)]
    static class LatinCharSetEncoding
    {

        /// <summary>
        /// Keyed by each entry's first Unicode value; entries whose glyph name has no Unicode value
        /// are left out.
        /// </summary>
        static Dictionary<int, CharSetEncodingEntry> unicodeToChar = new Dictionary<int, CharSetEncodingEntry>();
        static Dictionary<int, CharSetEncodingEntry> win = new Dictionary<int, CharSetEncodingEntry>();
        static Dictionary<int, CharSetEncodingEntry> mac  = new Dictionary<int, CharSetEncodingEntry>();
        static Dictionary<int, CharSetEncodingEntry> std  = new Dictionary<int, CharSetEncodingEntry>();
        static Dictionary<int, CharSetEncodingEntry> pdf = new Dictionary<int, CharSetEncodingEntry>();

        /// <summary>
        /// Maps the exact, case-sensitive encoding names used by CharCodeToUnicodeChar to the
        /// per-encoding code tables filled in the constructor.
        /// </summary>
        static Dictionary<string, Dictionary<int, CharSetEncodingEntry>> encodings = new Dictionary<string, Dictionary<int, CharSetEncodingEntry>>();

        /// <summary>
        /// Every entry that parsed and reached the end of the loop body, in resource order,
        /// including ones with no nonzero code.
        /// </summary>
        static List<CharSetEncodingEntry> entries = new List<CharSetEncodingEntry>();

        static LatinCharSetEncoding()
        {
            using (StringReader reader = new StringReader(global::PdfNET.Properties.Resources.encoding_latin))
            {
                string line = null;

                while ((line = reader.ReadLine()) != null)
                {
                    // Any failure drops the line silently: a malformed line, a non-octal field or
                    // a duplicate key on Add. Because the maps are filled in sequence, a duplicate
                    // in a later map leaves the entry in the earlier maps but keeps it out of
                    // entries.
                    try
                    {
                        CharSetEncodingEntry entry = new CharSetEncodingEntry(line);
                        // A code of 0 means the character has no slot in that encoding, so zero is
                        // never used as a key.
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
                    catch { } //ignore
                }
            }

            encodings["WinAnsiEncoding"] = win;
            encodings["MacRomanEncoding"] = mac;
            encodings["StandardEncoding"] = std;
            encodings["PDFDocEncoding"] = pdf;
        }

        /// <summary>
        /// Map of character code to a CharSetEncodingEntry for WinAnsiEncoding
        /// </summary>
        public static IDictionary<int, CharSetEncodingEntry> WinAnsi
        {
            get { return win; }
        }

        /// <summary>
        /// Map of character code to a CharSetEncodingEntry for MacRomanEncoding
        /// </summary>
        public static IDictionary<int, CharSetEncodingEntry> MacRoman
        {
            get { return mac; }
        }

        /// <summary>
        /// Map of character code to a CharSetEncodingEntry for StandardEncoding
        /// </summary>
        public static IDictionary<int, CharSetEncodingEntry> Standard
        {
            get { return std; }
        }

        /// <summary>
        /// Map of character code to a CharSetEncodingEntry for PDFDocEncoding
        /// </summary>
        public static IDictionary<int, CharSetEncodingEntry> PDF
        {
            get { return pdf; }
        }

        /// <summary>
        /// Same dictionary instance the constructor fills, so changes made through it are seen by
        /// every later lookup.
        /// </summary>
        public static IDictionary<int, CharSetEncodingEntry> UnicodeToChar
        {
            get { return unicodeToChar; }
        }

        /// <summary>
        /// Determines the Unicode character from a character code (byte position) in an encoded string
        /// </summary>
        /// <param name="charCode">int character code, ie the position of the character in the encoded string</param>
        /// <param name="encoding">Encoding of the string, eg WinAnsiEncoding</param>
        /// <returns></returns>
        public static char CharCodeToUnicodeChar(int charCode, string encoding)
        {
            // An unknown encoding name and a code the encoding does not assign both give (char)0
            // rather than throwing; a null name throws from ContainsKey.
            if (!encodings.ContainsKey(encoding))
                return (char)0;

            Dictionary<int, CharSetEncodingEntry> map = encodings[encoding];
            if (!map.ContainsKey(charCode))
                return (char)0;

            // Returns the literal character from the first field of the resource line, not a value
            // computed from Unicodes.
            return map[charCode].UnicodeChar;
        }

        /// <summary>
        /// Internal class for storing the data in Encoding-Latin.txt
        /// </summary>
        internal class CharSetEncodingEntry
        {
            string charName = "";
            int winAnsiEncoding;
            int macRomanEncoding;
            int stdEncoding;
            int pdfEncoding;
            int[] unicodes;
            char theChar;

            /// <summary>
            /// Expects six space-separated fields: character, glyph name, then Standard, MacRoman,
            /// WinAnsi and PDFDoc codes in octal.
            /// </summary>
            public CharSetEncodingEntry(string line)
            {
                string[] splitted = line.Split(' ');
                // A seven-field line whose third field is space or tilde is rebuilt with that
                // literal character in front, dropping the first two fields. Other counts throw,
                // and a line with fewer than three fields throws on the index.
                if (splitted.Length != 6)
                {
                    if (splitted[2] == "space")
                        splitted = new string[] { " ", splitted[2], splitted[3], splitted[4], splitted[5], splitted[6] };
                    else if (splitted[2] == "tilde")
                        splitted = new string[] { "~", splitted[2], splitted[3], splitted[4], splitted[5], splitted[6] };
                    else
                        throw new System.ArgumentException("line");
                }

                theChar = splitted[0][0];
                charName = splitted[1];

                stdEncoding = OctStrToDecimal(splitted[2]);
                macRomanEncoding = OctStrToDecimal(splitted[3]);
                winAnsiEncoding = OctStrToDecimal(splitted[4]);
                pdfEncoding = OctStrToDecimal(splitted[5]);

                // GlyphList may give several code points for one name; only the first is used as
                // the Unicode key.
                unicodes = iTextSharp.text.pdf.GlyphList.NameToUnicode(charName);
            }

            /// <summary>
            /// Reads the string as base-8 digits from the right, raising 8 to each position.
            /// Example: "101" gives 1 + 0*8 + 1*64 = 65. An empty string gives 0, and a non-digit
            /// character throws FormatException, which drops the line.
            /// </summary>
            static int OctStrToDecimal(string s)
            {                
                // A lone character with code 8212 returns 0, so the loader leaves the entry out of
                // that encoding's map.
                if (s.Length == 1 && s[0] == 8212)
                    return 0;

                int m = 0;
                int iPow = 0;
                for (int i = s.Length - 1; i >= 0; i--)
                {
                    int di = int.Parse(s[i].ToString());
                    m += di * (int)System.Math.Pow(8, iPow++); //use Zero-based index, so the power is based on position
                }
                return m;
            }

            /// <summary>
            /// Character code for the character in the WinAnsiEncoding
            /// </summary>
            public int WinAnsi
            {
                get { return winAnsiEncoding; }
            }

            /// <summary>
            /// Character code for the character in the MacRomanEncoding
            /// </summary>
            public int MacRoman
            {
                get { return macRomanEncoding; }
            }

            /// <summary>
            /// Character code for the character in the StandardEncoding
            /// </summary>
            public int Standard
            {
                get { return stdEncoding; }
            }

            /// <summary>
            /// Character code for the character in the PDFDocEncoding 
            /// </summary>
            public int Pdf
            {
                get { return pdfEncoding; }
            }

            /// <summary>
            /// Name of the character as used in the encodings, eg A for the character A
            /// </summary>
            public string Name
            {
                get { return charName; }
            }

            public int[] Unicodes
            {
                get { return unicodes; }
            }

            /// <summary>
            /// First GlyphList value, or 0 when the name had none; a 0 here keeps the entry out of
            /// UnicodeToChar.
            /// </summary>
            public int Unicode
            {
                get
                {
                    if (unicodes == null || unicodes.Length == 0)
                        return 0;
                    
                    return unicodes[0];
                }
            }

            /// <summary>
            /// char representation of the character, eg: '\' or ' '
            /// </summary>
            public char UnicodeChar
            {
                get 
                {
                    return theChar; 
                }
            }
        }
    }
}

/*
 * Parses a CMap's text, line by line, into a table from character codes to strings, then decodes
 * byte or int sequences through that table. The constructor tracks whether it is inside a char
 * block or a range block through GroupType, and reads each data line as hex tokens. The toUnicode
 * flag chooses whether a destination is hex UTF-16 text or a decimal number cast to one char.
 * Registry and Ordering are read by a regex over the whole text. Decode first tries one byte per
 * code, and falls back to two-byte codes when any code is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace PdfLL
{
    public class CMap
    {
        private const string
            beginbfrange = "beginbfrange",
            endbfrange = "endbfrange",
            begincidrange = "begincidrange",
            endcidrange = "endcidrange",
            beginbfchar = "beginbfchar",
            endbfchar = "endbfchar",
            begincidchar = "begincidchar",
            endcidchar = "endcidchar",
            begincodespacerange = "begincodespacerange",
            endcodespacerange = "endcodespacerange";

        private Dictionary<int, string> cidToUnicode = new Dictionary<int, string>();
        private bool toUnicode;

        /// <summary>
        /// Parses bare hex digits with no prefix, so "0041" gives 65; text that is not hex throws.
        /// </summary>
        private int HexToInt(string hex)
        {
            int ret = 0;

            try
            {
                ret = Int32.Parse(hex, NumberStyles.AllowHexSpecifier);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret;
        }

        // A destination of one or more UTF-16 code units, four hex digits each: <00660069> gives "fi".
        private string HexToText(string hex)
        {
            string text = "";
            // A last group shorter than four digits is parsed as it stands.
            for (int i = 0; i < hex.Length; i += 4)
                text += (char)HexToInt(hex.Substring(i, Math.Min(4, hex.Length - i)));
            return text;
        }

        private CMap(bool toUnicode)
        {
            this.toUnicode = toUnicode;
        }

        public CMap(string data, bool toUnicode) : this(toUnicode)
        {
            Registry = ReadSystemInfo(data, "Registry");
            Ordering = ReadSystemInfo(data, "Ordering");

            StringReader reader = new StringReader(data);
            string line = null;
            // Only one block can be open at a time: a begin marker inside a block, or an end
            // marker outside one, throws.
            GroupType group = GroupType.None;

            while ((line = reader.ReadLine()) != null)
            {
                // Markers are matched anywhere on the line, and the rest of a marker line is not
                // read as data.
                if ((line.Contains(beginbfchar)) || (line.Contains(begincidchar)))
                {
                    if (group != GroupType.None)
                        throw new InvalidOperationException();
                    group = GroupType.Char;
                }
                else if ((line.Contains(beginbfrange)) || (line.Contains(begincidrange)))
                {
                    if (group != GroupType.None)
                        throw new InvalidOperationException();
                    group = GroupType.Range;
                }
                else if ((line.Contains(endbfchar)) || (line.Contains(endbfrange)) || (line.Contains(endcidchar))
                    || (line.Contains(endcidrange)))
                {
                    if (group == GroupType.None)
                        throw new InvalidOperationException();
                    group = GroupType.None;
                }
                else
                {
                    string[] vals = null;

                    // Lines outside any block, such as the header or codespacerange entries, leave
                    // vals null and fall to the default case, so they are ignored.
                    if (group != GroupType.None)
                    {
                        // "<0003> <0005> <0041>" becomes ["0003","0005","0041"], and an array such
                        // as "<0061> <0062> [<0041> <0042>]" flattens to four tokens.
                        vals = line.Split(new char[] { ' ', '\t', '>', '[', ']' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select((a) => a.TrimStart(new char[] { '<' })).Select((a) => a.TrimEnd(new char[] { '>' }))
                            .Select((a) => a.Trim()).ToArray();
                    }

                    switch (group)
                    {
                        case GroupType.Char:
                            if (vals.Length != 2)
                                throw new InvalidOperationException();
                            // Without toUnicode the destination is read as decimal: "<20> 65" maps
                            // 0x20 to "A".
                            cidToUnicode[HexToInt(vals[0])] = (toUnicode ? HexToText(vals[1]) : ((char)Int32.Parse(vals[1])).ToString());
                            break;
                        case GroupType.Range:
                            // A range maps to its first destination, counted up in its last unit, or
                            // to an array of one destination for each code.
                            if (vals.Length != 3 && vals.Length != HexToInt(vals[1]) - HexToInt(vals[0]) + 3)
                                throw new InvalidOperationException();
                            // For example, "<0003> <0005> <0041>" maps 3 to "A", 4 to "B" and 5 to
                            // "C".
                            int from = HexToInt(vals[0]);
                            int to = HexToInt(vals[1]);
                            string code = (toUnicode ? HexToText(vals[2]) : ((char)Int32.Parse(vals[2])).ToString());
                            for (int i = from; i <= to; i++)
                            {
                                // With an array, code i takes token i-from+2; for from = 3, code 4
                                // takes vals[3], the array's second item.
                                cidToUnicode[i] = (vals.Length > 3 ? HexToText(vals[i - from + 2]) : code);
                                // Increments only the last char of the destination, so "fi" is
                                // followed by "fj".
                                code = code.Substring(0, code.Length - 1) + (char)(code[code.Length - 1] + 1);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public CMap(byte[] data, bool toUnicode) : this(System.Text.Encoding.ASCII.GetString(data), toUnicode)
        {

        }

        public CMap(Stream stm, bool toUnicode) : this(new StreamReader(stm).ReadToEnd(), toUnicode)
        {

        }

        /// <summary>
        /// The Registry and Ordering strings of the CMap's CIDSystemInfo; null where absent.
        /// </summary>
        public string Registry { get; private set; }

        public string Ordering { get; private set; }

        private static string ReadSystemInfo(string data, string key)
        {
            // Captures the text between the parentheses after "/Registry" or "/Ordering", e.g.
            // "/Registry (Adobe)" gives "Adobe".
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(data, "/" + key + @"\s*\(([^)]*)\)");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>
        /// Returns the parsed dictionary itself rather than a copy, so changes made through it
        /// change what Decode produces.
        /// </summary>
        public IDictionary<int, string> ToUnicode
        {
            get { return cidToUnicode; }
        }

        /// <summary>
        /// First pass: each byte is one code, e.g. 0x41 is looked up as 65. If any byte is missing
        /// from the table, the text built so far is discarded and the data is re-read as big-endian
        /// byte pairs; in that pass unknown codes are skipped, and an odd trailing byte is dropped.
        /// </summary>
        public string Decode(byte[] data)
        {
            string text = "";
            bool retry = false;

            for (int i = 0; i < data.Length; i++)
            {
                // "{0:X}" gives no padding (0x05 becomes "5"), which HexToInt still parses.
                string h = String.Format("{0:X}", data[i]);
                int cid = HexToInt(h);
                
                if (this.ToUnicode.ContainsKey(cid))
                {
                    text += this.ToUnicode[cid];
                }
                else
                {
                    if (text == null)
                        text = "";
                    retry = true;
                    break;
                }
            }

            if (retry)
            {
                text = "";
                for (int i = 0; i < data.Length - 1; i += 2)
                {
                    string h = String.Format("{0:X2}{1:X2}", data[i], data[i + 1]);
                    int cid = HexToInt(h);

                    if (this.ToUnicode.ContainsKey(cid))
                        text += this.ToUnicode[cid];
                }
            }

            return text;
        }

        /// <summary>
        /// Same two passes as the byte version, with each int taken as a code; the fallback joins
        /// each pair as high and low bytes, so {0x01, 0x23} is looked up as 0x0123.
        /// </summary>
        public string Decode(int[] data)
        {
            string text = "";
            bool retry = false;

            for (int i = 0; i < data.Length; i++)
            {
                int cid = data[i];

                if (this.ToUnicode.ContainsKey(cid))
                {
                    text += this.ToUnicode[cid];
                }
                else
                {
                    if (text == null)
                        text = "";
                    retry = true;
                    break;
                }
            }

            if (retry)
            {
                text = "";
                for (int i = 0; i < data.Length - 1; i += 2)
                {
                    string h = String.Format("{0:X2}{1:X2}", data[i], data[i + 1]);
                    int cid = HexToInt(h);

                    if (this.ToUnicode.ContainsKey(cid))
                        text += this.ToUnicode[cid];
                }
            }

            return text;
        }


        /// <summary>
        /// The string goes through ASCII encoding, so any char outside ASCII becomes '?' before
        /// decoding.
        /// </summary>
        public string Decode(string data)
        {
            return Decode(System.Text.Encoding.ASCII.GetBytes(data));
        }

        /// <summary>
        /// Which kind of block the parser is currently inside.
        /// </summary>
        private enum GroupType
        {
            None,
            Char,
            Range
        };
    }
}

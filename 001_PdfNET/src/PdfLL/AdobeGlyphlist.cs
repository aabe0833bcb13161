/*
 * Builds, once per process, a table from glyph names to Unicode code points out of an embedded
 * resource of "name;hex" lines, and answers lookups by name. The static constructor runs before
 * the first NameToUnicode call, so every lookup sees the filled table; an exception thrown while
 * it loads makes every later use of the class fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace PdfLL
{
    public static class AdobeGlyphlist
    {
        private static Dictionary<string, int> glyphlist = new Dictionary<string,int>();

        static AdobeGlyphlist()
        {
            using (System.IO.StringReader reader = new System.IO.StringReader(PdfNET.Properties.Resources.glyphlist))
            {
                string line = "";

                while ((line = reader.ReadLine()) != null)
                {
                    // Lines starting with '#' are comments and are skipped.
                    if (!line.StartsWith("#"))
                    {
                        string[] cells = line.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                        // Any other cell count throws, and that includes a blank line, which
                        // splits into zero cells.
                        if (cells.Length == 2)
                        {
                            try
                            {
                                // Only the first of several space-separated code points is kept,
                                // so "name;0041 0301" stores 0x41; a code that fails to parse is
                                // dropped silently by the empty catch.
                                string[] unicodes = cells[1].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                                // A name that appears again overwrites its earlier value.
                                glyphlist[cells[0]] = Int32.Parse(unicodes[0], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            throw new InvalidOperationException("Invalid glyphlist");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 for names not in the table.
        /// </summary>
        public static int NameToUnicode(string name)
        {
            if (glyphlist.ContainsKey(name))
                return glyphlist[name];

            return -1;
        }
    }
}

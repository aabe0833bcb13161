using System;
using System.Collections.Generic;
using System.Diagnostics;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET
{
    /// <summary>
    /// Finds fonts by family name among the machine's fonts and keeps each one found.
    /// </summary>
    internal static class FontCache
    {
        private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        static FontCache()
        {
            FontFactory.RegisterDirectories();
        }

        public static Font GetFont(string name)
        {
            return GetFont(name, Font.DEFAULTSIZE, false, false);
        }

        public static Font GetFont(string name, float size, bool bold, bool italic)
        {
            Font font = GetFont(name, BaseFont.IDENTITY_H, (bold ? Font.BOLD : 0) | (italic ? Font.ITALIC : 0));
            return new Font(font.BaseFont, size, font.Style);
        }

        /// <summary>
        /// The font of that family, embedded, in the given encoding and style. A family that is not
        /// among the registered fonts is asked of fontconfig, which names the machine's nearest font;
        /// where none is found, the font's BaseFont is null.
        /// </summary>
        public static Font GetFont(string family, string encoding, int style)
        {
            string key = family + "|" + encoding + "|" + style;
            lock (fonts)
            {
                Font font;
                if (!fonts.TryGetValue(key, out font))
                {
                    font = FontFactory.GetFont(family, encoding, BaseFont.EMBEDDED, Font.DEFAULTSIZE, style);
                    if (font.BaseFont == null)
                    {
                        string file = FontConfigMatch(family, style);
                        if (file != null)
                        {
                            FontFactory.Register(file, key);
                            font = FontFactory.GetFont(key, encoding, BaseFont.EMBEDDED, Font.DEFAULTSIZE, style);
                        }
                    }
                    fonts[key] = font;
                }
                return font;
            }
        }

        private static string FontConfigMatch(string family, int style)
        {
            try
            {
                string pattern = family + ((style & Font.BOLD) != 0 ? ":bold" : "") + ((style & Font.ITALIC) != 0 ? ":italic" : "");
                ProcessStartInfo info = new ProcessStartInfo("fc-match", "-f \"%{file}\" \"" + pattern + "\"");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                using (Process process = Process.Start(info))
                {
                    string file = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                    return file.Length > 0 && file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) ? file : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

/*
 * Wraps a font dictionary from a page's resources and turns PDF string bytes into text. Decode
 * tries four strategies in order: the ToUnicode CMap, the Encoding Differences table mapped
 * through glyph names, an Identity-H two-byte reading, and finally the string's own decoding.
 * ToUnicode is parsed in the constructor. Encoding is read lazily on the first use of
 * HasDifferences or IsStandardEncoding, and Decode triggers that before it tests the Identity-H
 * case.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PdfLL
{
    public class ResourceFont : PdfDictionary
    {
        private PdfReader reader;
        private PdfName resFontName;

        private CMap toUnicodeCMap;
        /// <summary>
        /// Set only after the CMap parses; parse errors are swallowed and leave it false.
        /// </summary>
        private bool hasUnicodeCMap=false;
        private PdfObject encoding;
        /// <summary>
        /// differences maps a glyph name to its code, and differencesByCode maps the other way.
        /// Both exist only when Encoding is a dictionary with a Differences entry.
        /// </summary>
        private Dictionary<string,int> differences;
        private Dictionary<int, string> differencesByCode;

        private void ReadToUnicode()
	    {
		    if( !ContainsKey( PdfName.ToUnicode ) )
			    return;
		    PdfStream stm = reader.GetPdfObject( this[ PdfName.ToUnicode ] ) as PdfStream;
		    if( stm == null )
			    return;
		    try
		    {
			    this.toUnicodeCMap = new CMap( stm.Decode(), true );
			    hasUnicodeCMap = true;
		    }
		    catch{}
	    }

	    private void ReadEncoding()
	    {
		    // encoding doubles as the done flag. When Encoding is missing it stays null, so the
		    // lookup repeats on each call.
		    if( encoding != null )
			    return;
		    if( !ContainsKey( PdfName.Encoding ) )
			    return;
		    encoding = reader.GetPdfObject( this[ PdfName.Encoding ] );
		    if( encoding == null )
			    return;
		    if( !encoding.IsName && encoding.IsDictionary )
		    {
			    PdfDictionary pdfencoding = encoding as PdfDictionary;
			    if( pdfencoding.ContainsKey(PdfName.Differences ) )
			    {
				    PdfArray array = reader.GetPdfObject( pdfencoding[ PdfName.Differences ] ) as PdfArray;
				    // A number sets the next code, and each name takes that code and increments
				    // it. For example, [32 /space /a 65 /A /B] maps 32 to space, 33 to a, 65 to A
				    // and 66 to B. Names before any number are stored under -1, and any leading
				    // '/' is stripped.
				    int difValue = -1;
				    differences = new Dictionary<string,int>();
                    differencesByCode = new Dictionary<int,string>();
				    foreach( PdfObject dobj in array )
				    {
					    if( dobj.IsNumber )
						    difValue = (dobj as PdfNumber).IntegerValue;
					    else if( dobj.IsName )
					    {
						    differences[ dobj.ToString().TrimStart(new char[]{'/'}) ] = difValue;
						    differencesByCode[difValue] = dobj.ToString().TrimStart(new char[]{'/'});
						    difValue++;
					    }
				    }
			    }
		    }
	    }

        internal ResourceFont(PdfName resFontName,PdfDictionary fontDict,PdfReader reader)
		    
        {
            this.CopyFrom(fontDict);
		    this.reader = reader;
		    this.resFontName = resFontName;
		    ReadToUnicode();
		    
		    
	    }

	    public bool HasUnicodeMap
	    {
		    get
		    {
			    // Retries parsing whenever no CMap was built, so a failed parse is attempted again
			    // on every access.
			    if( toUnicodeCMap == null )
				    ReadToUnicode();
			    return hasUnicodeCMap;
		    }
	    }
	    public CMap ToUnicode
	    {
		    get
		    {
			    if( !HasUnicodeMap )
				    return null;
			    return toUnicodeCMap;
		    }
	    }
	    public bool HasDifferences
	    {
		    get
		    {
			    ReadEncoding();
			    return differences != null;
		    }
	    }
	    public bool IsStandardEncoding
	    {
		    get
		    {
			    ReadEncoding();
			    return encoding == null || encoding.IsName;
		    }
	    }
	    public string Decode( PdfString str, DecodeOptions options )
	    {
		    if( HasUnicodeMap )
		    {
                string res = null;
                res = ToUnicode.Decode(str.RawBytes);

			    // A null or empty CMap result falls through to the next strategy.
			    if (!string.IsNullOrEmpty(res))
			    {
				    return res;
			    }
		    }
		    if( HasDifferences )
		    {
			    string text = "";
			    for( int i = 0;i < str.RawBytes.Length;i ++ )
			    {
                    // Each byte is one code. Codes listed in Differences go through the glyph
                    // list; other codes go through UtfDecode one byte at a time.
                    if (differencesByCode.ContainsKey(str.RawBytes[i]))
                    {
                        text += ((char)AdobeGlyphlist.NameToUnicode( differencesByCode[ str.RawBytes[i] ] )).ToString();
                    }
                    else
                    {
                        text += PdfString.UtfDecode(new List<int>(new int[] { str.RawBytes[i] }));
                    }

			    }
			    return text;
		    }

		    if (encoding != null && encoding.IsName && encoding.Equals( PdfName.IdentityH ))
		    {
			    string text = "";
			    // Bytes are read as big-endian pairs, so 0x00 0x41 gives code 0x0041 ('A'). A
			    // trailing odd byte is ignored.
			    for( int i = 0;i + 1 < str.RawBytes.Length;i += 2 )
			    {
                    int c = int.Parse(string.Format("{0:X2}{1:X2}", str.RawBytes[i], str.RawBytes[i + 1]),System.Globalization.NumberStyles.AllowHexSpecifier);
                    char ch = (char)(c);

                    if (options == DecodeOptions.Default)
                    {
                        text += ch.ToString();
                    }
                    else
                    {
                        // Non-default options pass the code and the option's name to
                        // LatinCharSetEncoding instead of casting it to a char.
                        text += LatinCharSetEncoding.CharCodeToUnicodeChar(c, options.ToString()).ToString();
                    }
			    }
			    return text;
		    }

		    return str.GetDecoded();
	    }

	    public override int GetHashCode()
	    {
		    return base.GetHashCode();
	    }
	    /// <summary>
	    /// Equality uses only the resource name, so two fonts both named /F1 compare equal even if
	    /// their dictionaries differ.
	    /// </summary>
	    public override bool Equals(object obj)
	    {
		    ResourceFont other = obj as ResourceFont;
		    return other != null && this.resFontName.Equals( other.resFontName );
        }
    }
}

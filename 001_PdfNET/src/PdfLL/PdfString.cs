/*
 * Holds the bytes of a PDF literal or hex string, one byte per int, as the parser collected them.
 * For hex strings, the parser first runs HexDecode to turn the digit pairs into byte values.
 * GetDecoded maps the bytes to text through a fixed single-byte code page, and ToByteArray gives
 * them back as bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PdfLL
{
	/// <summary>
	/// Represents an encodeable string i.e. (Text) or <FFF000>
	/// </summary>
	public class PdfString : PdfObject
	{
		List<int> raw;
		bool isHex = false;

		internal static string HexDecodeStr (List<int> raw)
		{
			string rawStr = "";
	
			int i = 0;
			char c1 = '\0';
			char c2 = '\0';
			foreach (int b in raw) {
				byte bb = (byte)b;
				if (PdfLex.IsWhiteSpace (bb))
					continue;

				if (i % 2 == 0) {
					c1 = (char)bb;
				} else {
					c2 = (char)bb;
					// Unlike HexDecode, a bad pair here is not caught, so int.Parse throws
					// FormatException.
					char chCode = (char)int.Parse (c1.ToString () + c2.ToString (), System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
					rawStr += chCode.ToString ();
				}
				i++;
			}

			return rawStr;
		}

		/// <summary>
		/// Whitespace is skipped, so digits pair up across it: "48 65" gives 72 and 101. An odd
		/// final digit is left unpaired and dropped.
		/// </summary>
		internal static int[] HexDecode (List<int> raw)
		{
			List<int> codes = new List<int> ();
			
			int i = 0;
			char c1 = '\0';
			char c2 = '\0';
			foreach (int b in raw) {
				byte bb = (byte)b;
				if (PdfLex.IsWhiteSpace (bb))
					continue;

				if (i % 2 == 0) {
					c1 = (char)bb;
				} else {
					c2 = (char)bb;
					string temp = c1.ToString () + c2.ToString ();
					// A pair that is not valid hex is silently skipped, while the pairing count
					// still moves on.
					try {
						char chCode = (char)int.Parse (temp, System.Globalization.NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
						codes.Add(chCode);
					} catch {
					}
				}
				i++;
			}

			return codes.ToArray();
		}

	    internal static string UtfDecode(List<int> raw)
	    {


		    byte[] byteArr = new byte[raw.Count];
		    for (int i = 0; i < raw.Count; i++)
		    {
			    byteArr[i] = (byte) raw[i];
		    }		  
		    // Each int is cut to its low byte before decoding with the code page 28591 encoding.
		    return Encoding.GetEncoding(28591).GetString(byteArr);
	    }

	    internal PdfString (int[] rawBytes, bool hex)
		{
			raw = new List<int> (rawBytes);
			isHex = hex;
		}

		/// <summary>
		/// List.ToArray makes a new array, so callers cannot change the stored bytes through it.
		/// </summary>
		public int[] RawBytes { get { return raw.ToArray (); } }

		public string GetDecoded ()
		{
			return UtfDecode(raw);
		}


		public byte[] ToByteArray ()
		{
			byte[] bytes = new byte[raw.Count];

			for (int i=0;i<bytes.Length;i++) {
				// The cast keeps only the low 8 bits, so a value such as 0x141 becomes 0x41.
				bytes[i] = (byte)raw[i];
			}

			return bytes;
		}
	}
}

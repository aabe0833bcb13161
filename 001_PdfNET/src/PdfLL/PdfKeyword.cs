/*
 * Holds the fixed PDF keywords and compares them either with each other or with raw token text. A
 * PdfKeyword wraps one non-empty string, and its equality and hash come from that string. The
 * parser uses a keyword's ToString to match text ahead in the stream and its Length to step past
 * it. PdfToken compares its text to a keyword through the string overload of Equals.
 */
using System;

namespace PdfLL
{
	public class PdfKeyword:IEquatable<string>
	{
		string key = "";
		public PdfKeyword (string key)
		{
			if (string.IsNullOrEmpty (key))
				throw new ArgumentNullException ("key");

			this.key = key;
		}

		public override string ToString ()
		{
			return key;
		}

		public override int GetHashCode ()
		{
			return this.key.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			// Two distinct instances with the same text are equal, but comparing with a plain
			// string through this overload gives false; strings go through the overload below.
			return (obj != null && obj is PdfKeyword && (obj as PdfKeyword).key == this.key);
		}

		/// <summary>
		/// Count of characters in the keyword, which the parser also uses as a byte count when it
		/// seeks past the keyword (for example, 6 for "stream").
		/// </summary>
		public int Length {
			get { return key.Length; }
		}

		/// <summary>
		/// A null or empty token is never equal to a keyword, which matches the constructor's
		/// refusal of empty keys.
		/// </summary>
		public bool Equals (string other)
		{
			return (!string.IsNullOrEmpty (other) && this.key == other);
		}
	}

	public static class PdfKeywords
	{
		/// <summary>
		/// The fields are public, static and not readonly, so every reader shares the same
		/// instances.
		/// </summary>
		public static PdfKeyword startxref = new PdfKeyword ("startxref");
		public static PdfKeyword eof = new PdfKeyword ("%%EOF");
		public static PdfKeyword trailer = new PdfKeyword ("trailer");
		public static PdfKeyword xref = new PdfKeyword ("xref");
		public static PdfKeyword stream = new PdfKeyword ("stream");
		public static PdfKeyword endstream = new PdfKeyword ("endstream");
		public static PdfKeyword obj = new PdfKeyword ("obj");
		public static PdfKeyword endobj = new PdfKeyword ("endobj");

		#region Content

		//GraphicsStateParameters
		public static PdfKeyword Tc = new PdfKeyword ("Tc");
		public static PdfKeyword Tw = new PdfKeyword ("Tw");
		public static PdfKeyword Tz = new PdfKeyword ("Tz");
		public static PdfKeyword TL = new PdfKeyword ("TL");
		public static PdfKeyword Tr = new PdfKeyword ("Tr");
		public static PdfKeyword Tf = new PdfKeyword ("Tf");
		public static PdfKeyword Ts = new PdfKeyword ("Ts");

		//text positioning & spacing
		public static PdfKeyword Td = new PdfKeyword ("Td");
		public static PdfKeyword TD = new PdfKeyword ("TD");
		public static PdfKeyword Tm = new PdfKeyword ("Tm");
		public static PdfKeyword TAsterisk = new PdfKeyword ("T*");

		//text showing
		public static PdfKeyword Tj = new PdfKeyword ("Tj");
		public static PdfKeyword Quote = new PdfKeyword ("'");
		public static PdfKeyword DoubleQuote = new PdfKeyword ("\"");
		public static PdfKeyword TJ = new PdfKeyword ("TJ");

		//"Begin/End text object"
		public static PdfKeyword BT = new PdfKeyword ("BT");
		public static PdfKeyword ET = new PdfKeyword ("ET");
		#endregion
	}
}

/*
 * Wraps either a parsed PdfObject or a bare keyword string read from content, together with the
 * stream position where it was found. The Is* overrides pass through to the wrapped object, so
 * callers can treat a token like the value it holds. A keyword token is recognised by IsToken and
 * can be matched against the PdfKeywords instances.
 */
using System;

namespace PdfLL
{
	public class PdfToken : PdfObject, IEquatable<PdfKeyword>
	{
		PdfObject obj = null;
		string token = null;
		/// <summary>
		/// Stays at -1 until code inside the assembly sets it.
		/// </summary>
		long tokenPosition = -1;

		public PdfToken (PdfObject obj)
		{
			this.obj = obj;
		}

		public PdfToken (string token)
		{
			this.token = token;
		}

		public PdfObject Obj {
			get { return this.obj; }
		}

		public string Token {
			get { return this.token; }
		}

		public long TokenPosition {
			get { return tokenPosition; }
			internal set { tokenPosition = value; }
		}

		public override string ToString ()
		{
			if (obj != null) {
				return obj.ToString ();
			}
			if (token != null) {
				return token;
			}
			return "UNKNOWN TOKEN";
		}

		/// <summary>
		/// A token that wraps an object is never empty. Otherwise it is empty when its text is null
		/// or "".
		/// </summary>
		public bool IsEmpty {
			get {
				if (obj != null)
					return false;

				return string.IsNullOrEmpty (token);
			}
		}

		public override bool IsString { get { return this.obj != null && obj.IsString; } }

		public override bool IsName { get { return this.obj != null && obj.IsName; } }

		public override bool IsNumber { get { return this.obj != null && obj.IsNumber; } }

		/// <summary>
		/// The check is based on the text only. Because IsStream is a method that is not
		/// overridden, a token wrapping a stream answers false to it.
		/// </summary>
		public override bool IsToken { get { return !string.IsNullOrEmpty (this.token); } }

		public override bool IsArray { get { return this.obj != null && obj.IsArray; } }

		public override bool IsDictionary { get { return this.obj != null && obj.IsDictionary; } }

		public override bool IsIndirectReference { get { return this.obj != null && obj.IsIndirectReference; } }

		public bool Equals (PdfKeyword other)
		{
			// This returns false for object tokens, and it delegates to PdfKeyword's string
			// comparison.
			return this.IsToken && other != null && other.Equals (this.Token);
		}

	}
}

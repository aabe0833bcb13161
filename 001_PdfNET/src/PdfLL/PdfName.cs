/*
 * Models a PDF name as its text with exactly one leading slash, and predefines the names the
 * library looks up. Because of that normalised form, equality and hashing treat "/Length" and
 * "Length" as the same key. This matters for dictionary lookups: the parser builds keys from the
 * text after the slash, while code elsewhere looks them up with these static instances.
 */
using System;
using System.Text;

namespace PdfLL
{
	/// <summary>
	/// Represents a Pdf name i.e. /Name1
	/// </summary>
	public class PdfName : PdfObject
	{
		#region standard names
		public static PdfName Type = new PdfName ("Type");
		//The kids in the pages tree structure
		public static PdfName Kids = new PdfName ("Kids");
		public static PdfName Page = new PdfName ("Page");
		public static PdfName Pages = new PdfName ("Pages");
		public static PdfName Count = new PdfName ("Count");
		public static PdfName Info = new PdfName ("Info");
		public static PdfName Root = new PdfName ("Root");
		public static PdfName Size = new PdfName ("Size");
		public static PdfName Prev = new PdfName ("Prev");

		//Pdf Image / Stream
		public static PdfName Length = new PdfName ("Length");
		public static PdfName Filter = new PdfName ("Filter");
		public static PdfName FFilter = new PdfName ("FFilter");
		public static PdfName FlateDecode = new PdfName ("FlateDecode");
		public static PdfName F = new PdfName ("F");
		public static PdfName Subtype = new PdfName ("Subtype");
		public static PdfName S = new PdfName ("S");

		//Pdf page
		public static PdfName Contents = new PdfName ("Contents");
		public static PdfName Resources = new PdfName ("Resources");
		public static PdfName Font = new PdfName ("Font");
		public static PdfName ToUnicode = new PdfName ("ToUnicode");
		public static PdfName Encoding = new PdfName ("Encoding");
		public static PdfName MacRomanEncoding = new PdfName ("MacRomanEncoding");
		public static PdfName MacExpertEncoding = new PdfName ("MacExpertEncoding");
		public static PdfName WinAnsiEncoding = new PdfName ("WinAnsiEncoding");
		public static PdfName Differences = new PdfName ("Differences");
		public static PdfName IdentityH = new PdfName ("Identity-H");
		public static PdfName IdentityV = new PdfName ("Identity-V");

		//Encryption
		public static PdfName Encrypt = new PdfName ("Encrypt");
		public static PdfName Standard = new PdfName ("Standard");
		public static PdfName V = new PdfName ("V");
		public static PdfName R = new PdfName ("R");
		public static PdfName O = new PdfName ("O");
		public static PdfName P = new PdfName ("P");
		public static PdfName U = new PdfName ("U");
		public static PdfName EncryptMetadata = new PdfName ("EncryptMetadata");
		public static PdfName ID = new PdfName ("ID");
		public static PdfName Metadata = new PdfName ("Metadata");
		#endregion


		/// <summary>
		/// Always starts with a single '/', because the constructor sets it that way.
		/// </summary>
		string name = "";

		public PdfName (string name)
		{
			if (string.IsNullOrEmpty (name)) {
				throw new ArgumentNullException ("name");
			}

			// All leading slashes are stripped and one is added back: "Type" and "//Type" both
			// become "/Type". A lone "/" passes the empty check and is stored as "/".
			this.name = "/" + name.TrimStart (new char[] { '/' });
		}


		public override string ToString ()
		{
			return name;
		}

		public override bool Equals (object obj)
		{
			// Compares the normalised text only, so names are equal whatever slash prefix they
			// were created with.
			return (obj != null && obj is PdfName && (obj as PdfName).name == this.name);
		}

		public override int GetHashCode ()
		{
			// Uses the same string as Equals, so equal names hash alike and work as dictionary
			// keys.
			return name.GetHashCode ();
		}
	}
}

/*
 * Defines the base object type and the simple PDF values: null, boolean and number. The Is* checks
 * on PdfObject test the exact runtime type, and PdfToken overrides them to report on the object it
 * wraps. Numbers keep a double value plus a flag saying whether the text had a decimal point. The
 * parser hands back one shared invalid-number instance instead of throwing when a number is
 * malformed, and callers check IsValid.
 */
namespace PdfLL
{
	public class PdfObject
	{
		/// <summary>
		/// Exact type tests ignore subclasses. A PdfStream, which the parser assigns to a
		/// PdfDictionary variable, reports IsDictionary false, and the invalid number reports
		/// IsNumber false.
		/// </summary>
		public virtual bool IsIndirectReference { get { return this.GetType () == typeof (PdfIndirectReference); } }
		public virtual bool IsNumber { get { return this.GetType () == typeof (PdfNumber); } }
		public virtual bool IsDictionary { get { return this.GetType () == typeof (PdfDictionary); } }
		public virtual bool IsArray { get { return this.GetType () == typeof (PdfArray); } }
		public virtual bool IsName { get { return this.GetType () == typeof (PdfName); } }
		public virtual bool IsStream () { return this.GetType () == typeof (PdfStream); }
		public virtual bool IsString { get { return this.GetType () == typeof (PdfString); } }
		public virtual bool IsToken { get { return this.GetType () == typeof (PdfToken); } }
	}

	/// <summary>
	/// Represents a Pdf null value.
	/// </summary>
	public class PdfNull : PdfObject
	{
		public PdfNull ()
		{

		}

		public override string ToString ()
		{
			return string.Format ("null");
		}
	}

	/// <summary>
	/// Represents a Pdf boolean type.
	/// </summary>
	public class PdfBoolean : PdfObject
	{
		bool value = false;

		public PdfBoolean (bool value)
		{
			this.value = value;
		}

		public PdfBoolean () : this (false)
		{

		}

		public override string ToString ()
		{
			// bool.ToString, so the text is "True" or "False", not the PDF keywords.
			return this.value.ToString ();
		}
	}

	/// <summary>
	/// Represents a Pdf number.
	/// </summary>
	public class PdfNumber : PdfObject
	{
		/// <summary>
		/// A single shared instance that is returned for every malformed number. Its value is 0.
		/// </summary>
		static InvalidPdfNumber invalidNumber = new InvalidPdfNumber ();


		double nr = 0;
		bool isDouble;

		public PdfNumber (double d)
		{
			this.nr = d;
			this.isDouble = true;
		}

		/// <summary>
		/// The parser passes true when the text contained a dot, so "3.0" is kept as a double even
		/// though its value is whole.
		/// </summary>
		public PdfNumber (double d, bool isDouble)
			:this (d)
		{
			this.isDouble = isDouble;
		}

		public PdfNumber (int d)
			: this ((double)d)
		{

		}

		public double DoubleValue {
			get { return this.nr; }
			set { this.nr = value; }
		}

		public int IntegerValue {
			// The cast truncates toward zero: 2.7 gives 2 and -2.7 gives -2. Setting this property
			// does not clear the isDouble flag.
			get { return (int)nr; }
			set { nr = value; }
		}

		public bool IsInteger {
			get { return !isDouble; }
		}

		public bool IsDouble {
			get { return isDouble; }
		}

		public bool IsPositiveInteger {
			// Requires the integer flag, so a parsed "1.0" fails even though its value is 1. That
			// is why the parser does not accept "1.0 0 R" as a reference.
			get { return IsInteger && IntegerValue > 0; }
		}

		public bool IsPositiveIntegerOrZero {
			get { return IsInteger && (IntegerValue >= 0); }
		}

		public bool IsValid {
			// Only the InvalidPdfNumber subtype counts as invalid. An ordinary PdfNumber(0) is
			// valid.
			get { return this.GetType () != typeof (InvalidPdfNumber); }
		}

		public static PdfNumber Invalid {
			get { return invalidNumber; }
		}

		public override string ToString ()
		{
			if (isDouble) {
				return string.Format ("{0} (floating point)", nr);
			}

			return string.Format ("{0} (integer)", (int)nr);
		}

		public override int GetHashCode ()
		{
			return nr.GetHashCode ();
		}

		public override bool Equals (object obj)
		{
			// Only the value is compared, so the integer 5 equals the double 5.0, and the invalid
			// number equals any other zero.
			return (obj != null && obj is PdfNumber && (obj as PdfNumber).nr == this.nr);
		}
	}

	internal class InvalidPdfNumber : PdfNumber
	{
		/// <summary>
		/// Goes through the int constructor, which sets isDouble to true.
		/// </summary>
		public InvalidPdfNumber ()
			: base (0)
		{

		}
	}
}

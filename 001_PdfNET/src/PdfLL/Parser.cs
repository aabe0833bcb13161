using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PdfLL
{
	#region Parser
	/// <summary>
	/// Recursive-descent reader over a seekable stream; every Try* method restores the position on
	/// failure, so callers can probe alternatives in turn.
	/// </summary>
	public class Parser : PdfLex, IDisposable
	{
		Stream stm;
		bool closeStream;
		PdfReader reader;

		/// <summary>
		/// The reader is needed only when a dictionary is followed by stream data, to resolve its
		/// /Length; without it that path cannot resolve the length.
		/// </summary>
		public Parser (PdfReader reader) : this(reader.Stream)
		{
			this.reader = reader;

		}

		public Parser (Stream stm)
		{
			if (stm == null)
				throw new ArgumentNullException ("stm");

			this.stm = stm;
		}

		/// <summary>
		/// When closeStream is true, Dispose also disposes the underlying stream; otherwise the
		/// caller keeps ownership.
		/// </summary>
		public Parser (Stream stm, bool closeStream) : this(stm)
		{
			this.closeStream = closeStream;
		}

		static string currentZone = "";//for debug

		/// <summary>
		/// Converts up to three octal digit characters to their value, e.g. "101" gives 1*64+0*8+1
		/// = 65. A non-digit character makes int.Parse throw.
		/// </summary>
		static int OctStrToDecimal (string s)
		{
			if (s.Length == 1 && s [0] == '\u2014')
				return 0;

			int result = 0;
			int power = 0;
			for (int i = s.Length - 1; i >= 0; i--) {
				int digit = int.Parse (s [i].ToString ());
				result += digit * (int)Math.Pow (8, power++);
			}
			return result;
		}

		#region low level io

		/// <summary>Gets or sets the current Position in the <see cref="Stream"/>.</summary>
		public long Position {
			get { return this.Stream.Position; }
			set { this.Stream.Position = value; }
		}

		/// <summary>Reads a byte from the current <see cref="Stream"/>.</summary>
		public int ReadByte ()
		{
			return this.Stream.ReadByte ();
		}

		public int Read (byte[] buffer, int offset, int count)
		{
			return this.Stream.Read (buffer, offset, count);
		}
		#endregion

		#region positioning

		/// <summary>Rolls back in the current <see cref="Stream"/> by one byte.</summary>
		public void Back ()
		{
			BackOnePosition ();
		}

		/// <summary>Moves forward in the current <see cref="Stream"/> by one byte.</summary>
		public void Forward ()
		{
			Forward (1);
		}

		/// <summary>Rolls back in the current <see cref="Stream"/> the specified number of positions.</summary>
		public void Back (long pos)
		{
			this.Stream.Seek (-pos, SeekOrigin.Current);
		}

		/// <summary>Moves forward in the current <see cref="Stream"/> the specified number of positions.</summary>
		public void Forward (long pos)
		{
			this.Stream.Seek (pos, SeekOrigin.Current);
		}

		/// <summary>
		/// Rolls back in the current <see cref="Stream"/> by one byte
		/// </summary>
		public void BackOnePosition ()
		{
			Back (1);
		}
		#endregion


		#region higher level io
		/// <summary>
		/// Reads white spaces in the current <see cref="Stream"/> 
		/// </summary>
		public int ReadWhiteSpaces ()
		{
			int b = -1;
			int count = 0;

			// Stops on the first non-white byte and steps back so it is left unread; returns -1
			// when the end was reached instead of a count.
			while ((b = ReadByte ()) != -1) {

				if (!IsWhiteSpace ((byte)b)) {
					BackOnePosition ();
					break;
				}

				count++;
			}

			if (b == -1) {
				return b;
			}

			return count;

		}

		/// <summary>
		/// Gets the char in the relative current poisition 
		/// (check if is white with char.IsWhite...)
		/// </summary>
		public char CurrentChar ()
		{
			return (char)CurrentByte ();
		}

		/// <summary>
		/// Gets the byte in the relative current poisition 
		/// (check if is white with char.IsWhite...)
		/// </summary>
		public byte CurrentByte ()
		{
			// Peeks without consuming: reads one byte and steps back. At end of stream it throws
			// instead of returning -1.
			int b = ReadByte ();
			if (b != -1) {
				BackOnePosition ();
				return (byte)b;
			}
			throw new EndOfStreamException ();
		}

		public byte[] ReadBytesToWhiteSpaceOrDelimiter (bool readWhiteSpacesBefore, int maxCount)
		{
			if (readWhiteSpacesBefore && ReadWhiteSpaces () == -1)
				throw new EndOfStreamException ();

			int b;

			List<byte> bytes = new List<byte> ();

			while ((b = ReadByte ()) != -1) {
				if (IsWhiteSpace ((byte)b) || IsDelimiter ((byte)b))
					break;

				bytes.Add ((byte)b);
				// With maxCount reached the terminator is not looked at, so the stream stays right
				// after the last byte taken, e.g. "trueX" with max 5 still ends after "trueX".
				if (maxCount != -1 && bytes.Count >= maxCount)
					return bytes.ToArray ();
			}

			if (b == -1) {
				return bytes.ToArray ();
			}

			// Steps back so the white space or delimiter that ended the token is left for the next
			// reader.
			Back ();
			return bytes.ToArray ();
		}

		public string ReadStringToWhiteSpaceOrDelimiter (bool readWhiteSpacesBefore, int max)
		{
			byte[] bytes = ReadBytesToWhiteSpaceOrDelimiter (readWhiteSpacesBefore, max);

			return Encoding.ASCII.GetString (bytes);
		}

		/// <summary>
		/// Called with the position on the first octal digit, which is always taken; up to two more
		/// are read, e.g. "\0533" yields char 43 and leaves "3" unread.
		/// </summary>
		public char ReadOctal ()
		{
			int count = 1;
			int b = -1;
			string temp = CurrentChar ().ToString ();
			Forward ();

			while ((b = ReadByte ()) != -1) {
				if (!IsOctal ((byte)b)) {
					Back ();
					break;
				}

				temp += ((char)b).ToString ();
				count++;
				if (count == 3)
					break;
			}

			return (char)OctStrToDecimal(temp);

		}
		#endregion higher level io

		#region tokens

		/// <summary>
		/// Reads bytes to the next white space[ included] in the current <see cref="Stream"/> 
		/// </summary>
		public byte[] ReadBytesToWhiteSpace (bool readWhiteSpacesBefore, int maxCount)
		{
			if (readWhiteSpacesBefore && ReadWhiteSpaces () == -1)
				throw new EndOfStreamException ();

			int b;

			List<byte> bytes = new List<byte> ();

			// The ending white space is consumed here, and running into end of stream throws even
			// if bytes were collected.
			while ((b = ReadByte ()) != -1) {
				if (IsWhiteSpace ((byte)b))
					break;

				bytes.Add ((byte)b);

				if (maxCount != -1 && bytes.Count >= maxCount)
					break;
			}

			if (b == -1) {
				throw new EndOfStreamException ();
			}

			return bytes.ToArray ();
		}

		/// <summary>
		/// Reads bytes to the next white space[ included] in the current <see cref="Stream"/> 
		/// </summary>
		public byte[] ReadBytesToWhiteSpace (bool readWhiteSpacesBefore)
		{
			return ReadBytesToWhiteSpace (readWhiteSpacesBefore, -1);
		}

		public string ReadStringToWhiteSpace (bool readWhiteSpacesBefore, int maxCount)
		{
			byte[] bytes = ReadBytesToWhiteSpace (readWhiteSpacesBefore, maxCount);
			return Encoding.ASCII.GetString (bytes);
		}

		public string ReadStringToWhiteSpace (bool readWhiteSpacesBefore)
		{
			return ReadStringToWhiteSpace (readWhiteSpacesBefore, -1);
		}
		#endregion

		#region Simple Objects

		public PdfNumber ReadNumber ()
		{
			// Accepts forms like "12", "-3.5", ".5" and "4."; a second dot or a sign after a
			// leading minus gives PdfNumber.Invalid instead of throwing.
			ReadWhiteSpaces (); //just in case

			bool isNegative = false;
			bool hasDot = false;
			string sNr = "";
			int fb = 0;
			while ((fb = ReadByte ()) != -1) {
				if (!IsDigit ((byte)fb, true))
					break;

				char c = (char)fb;
				if (sNr.Length == 0) {
					if (IsSign ((byte)c))
						isNegative = true;
				} else if (IsSign ((byte)c)) {
					if (isNegative)
						return PdfNumber.Invalid;
				}

				if (IsDot ((byte)c)) {
					if (hasDot)
						return PdfNumber.Invalid;
					hasDot = true;
				}

				sNr += c.ToString ();
			}

			// A number running up to the end of the stream throws, since the byte that ended it is
			// needed.
			if (fb == -1) {
				throw new EndOfStreamException ();
			}

			if (sNr.Length == 0)
				return PdfNumber.Invalid;

			bool isPositive = true;
			if (isNegative) {
				if (sNr [0] == '-')
					isPositive = false;
				sNr = sNr.Substring (1);
			}

			double result = 0.0;
			// Pads a bare leading or trailing dot, e.g. ".5" becomes "0.5" and "4." becomes "4.0",
			// before parsing.
			if (hasDot) {
				if (sNr.StartsWith (".")) {
					sNr = "0" + sNr;
				} else if (sNr.EndsWith (".")) {
					sNr += "0";
				}
			}
			result = double.Parse (sNr, System.Globalization.CultureInfo.InvariantCulture);

			if (!isPositive)
				result = -result;


			// Puts back the non-digit byte that ended the number.
			Back ();
			return new PdfNumber (result, hasDot);
		}

		/// <summary>
		/// Only PdfReaderException is caught; other exceptions, such as end of stream, still leave
		/// the method.
		/// </summary>
		public bool TryReadNumber (out PdfNumber n)
		{
			long pos = Position;
			n = null;
			try {
				n = ReadNumber ();
				return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		public bool TryReadBoolean (out PdfBoolean b)
		{
			long pos = Position;
			b = null;
			try {
				b = ReadBool ();
				return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		public bool TryReadName (out PdfName n)
		{
			long pos = Position;
			n = null;
			try {
				n = ReadName ();
				return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		public bool TryReadString (out PdfString s)
		{
			long pos = Position;
			s = null;
			try {
				s = ReadString ();
				return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		public bool TryReadNull (out PdfNull n)
		{
			long pos = Position;
			n = null;
			try {
				n = ReadNull ();
				return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		/// <summary>
		/// A null result, like an exception, means "not a reference" and restores the position so
		/// the caller can read a plain number instead.
		/// </summary>
		public bool TryReadIndirectReference (out PdfIndirectReference ir)
		{
			long pos = Position;
			ir = null;
			try {
				ir = ReadIndirectReference ();
				if (ir == null) {
					Position = pos;
				}

				return (ir != null);
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		public bool TryReadDictionary (out PdfDictionary d)
		{
			long pos = Position;
			d = null;
			try {
				d = ReadDictionary ();
				return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}

		/// <summary>
		/// A null array is impossible here, so the false path is reached only through the
		/// exception.
		/// </summary>
		public bool TryReadArray (out PdfArray a)
		{
			long pos = Position;
			a = null;
			try {
				a = ReadArray ();
				if (a != null)
					return true;
			} catch (PdfReaderException) {
				Position = pos;
			}
			return false;
		}
		#endregion

		#region Complex Objects
		/// <summary>
		/// Reads string: 
		/// (bla bla)
		/// <FF>
		/// </summary>
		public PdfString ReadString ()
		{
			bool isHex = false;
			char c = CurrentChar ();
			switch (c) {
				case '(':
				case '<':
					char stopChar = ')';
					int bCount = 1;

					if (c == '<') {
						isHex = true;
						stopChar = '>';
					}

					// Nesting depth starts at 1 for the opening bracket; an unescaped '(' adds one
					// and the stop character removes one, so balanced parentheses stay in the
					// text.
					Forward ();

					int nb = -1;

					List<int> bytes = new List<int> ();

					while ((nb = ReadByte ()) != -1) {
						// After a backslash the escape letter is mapped; an unknown letter is kept
						// as itself, and an octal digit starts a 1-3 digit code read by ReadOctal.
						if ((byte)nb == '\\') {
							//escape - \r, \n, \r\n, \d
							c = CurrentChar ();

							char d = c;
							switch (c) {
								case 'n':
									d = '\n';
									break;
								case 'r':
									d = '\r';
									break;
								case 't':
									d = '\t';
									break;
								case 'b':
									d = '\b';
									break;
								case 'f':
									d = '\f';
									break;
								case '(':
								case ')':
								case '\\':
									d = c;
									break;
								case '\r':
								case '\n':
									// A backslash before an end of line continues the string; both
									// are dropped, CR LF together.
									Forward ();
									if (c == '\r' && CurrentChar () == '\n')
										Forward ();
									continue;
							}

							if (IsOctal ((byte)c))
								d = ReadOctal ();
							else
								Forward ();

							bytes.Add (d);
							continue;
						}

						if ((byte)nb == '(') {
							bCount++;
							bytes.Add ((byte)nb);
							continue;
						}

						if ((byte)nb == stopChar) {
							bCount--;
							if (bCount == 0) {
								break;
							}
							bytes.Add ((byte)nb);
							continue;
						}

						bytes.Add ((byte)nb);


					}

					if (nb == -1) {
						throw new EndOfStreamException ();
					}

					// Hex strings keep their raw digits until here and are then decoded into code
					// values, two digits per value.
					if (isHex)
						bytes = new List<int> (PdfString.HexDecode (bytes));

					return new PdfString (bytes.ToArray (), isHex);
				default:
					break;
			}

			throw new PdfReaderException ("not a valid string");
		}

		/// <summary>
		/// Reads boolean value:
		/// true,false
		/// </summary>
		public PdfBoolean ReadBool ()
		{
			// At most five bytes are taken so "true"/"false" are matched without consuming a
			// longer keyword whole.
			string token = ReadStringToWhiteSpaceOrDelimiter (false, 5);

			if (token == "true" || token == "false")
				return new PdfBoolean (token == "true");

			throw new PdfReaderException ("not valid boolean");

		}

		/// <summary>
		/// Reads name: /Name or /Name#AO#BC...
		/// </summary>
		public PdfName ReadName ()
		{
			if (CurrentChar () != '/')
				throw new PdfReaderException ("invalid name");

			Forward ();
			string nameToken = ReadStringToWhiteSpaceOrDelimiter (false, -1);

			if (string.IsNullOrEmpty (nameToken))
				throw new PdfReaderException ("empty name");

			return new PdfName (nameToken);

		}

		/// <summary>
		/// Reads the parser for a PdfNull Value
		/// </summary>
		public PdfNull ReadNull ()
		{
			string token = ReadStringToWhiteSpaceOrDelimiter (false, 4);

			if (token == "null")
				return new PdfNull ();

			throw new PdfReaderException ("not a null object");
		}


		/// <summary>
		/// Reads an indirect reference at the parser's current position, if there is one.
		/// </summary>
		public PdfIndirectReference ReadIndirectReference ()
		{
			// A reference is "n g R" with a single space (byte 32) after each number; n must be
			// above 0 and g 0 or more.
			IsEOLBeforeCurrent ();

			PdfNumber num1 = ReadNumber ();
			if (!num1.IsValid)
				return null;

			if (!num1.IsPositiveInteger)
				return null;

			// The number is followed by something other than a space, so this is not a reference;
			// the caller's Try wrapper restores the position.
			if (CurrentByte () != 32)
				return null;

			ReadWhiteSpaces (); //skip space

			PdfNumber num2 = ReadNumber ();
			if (!num2.IsValid)
				return null;

			if (!num2.IsPositiveIntegerOrZero)
				return null;

			if (CurrentByte () != 32)
				return null;


			ReadWhiteSpaces (); //skip space

			if (CurrentChar () != 'R') {
				return null;
			}

			Forward ();

			return new PdfIndirectReference (num1.IntegerValue, num2.IntegerValue);
		}

		public bool IsEOLAfterCurrent ()
		{
			string basee = Current (2);
			// Looks at the next two bytes: a CR-LF pair or a CR or LF first means an end of line
			// follows.
			return (basee == CRLF || (basee [0] == '\n' || basee [0] == '\r'));
		}

		public bool IsEOLBeforeCurrent ()
		{
			string basee = Last (2);
			// Looks at the two bytes just before the position.
			return (basee == CRLF || (basee [1] == '\n' || basee [1] == '\r'));
		}

		/// <summary>
		/// Reads a PDF comment e.g. %%EOF
		/// </summary>
		public void ReadComment ()
		{
			// A '%' comment runs to the end of the line; the line break and white space after it
			// are skipped too.
			string s = Current (1);
			if (s == "%") {
				Forward (1);
				while (!IsEOLAfterCurrent ()) {
					Forward (1);
				}
				ReadWhiteSpaces ();
			}
		}

		/// <summary>
		/// Reads a PdfDictionary including all other pdf objects within it.
		/// </summary>
		public PdfDictionary ReadDictionary ()
		{
			PdfDictionary dict = new PdfDictionary ();

			// Each entry is a name key followed by any object; duplicate keys go to
			// PdfDictionary.Add, and a value ReadObject cannot read fails the whole dictionary.
			if (Current (2) != "<<")
				throw new PdfReaderException ("not a dict");

			Forward (2);
			do {
				ReadWhiteSpaces ();
				ReadComment ();
				if (Current (2) == ">>") {
					Forward (2);
					return dict;
				}

				PdfName key = null;
				if (!TryReadName (out key))
					throw new PdfReaderException ("invalid dict");

				ReadWhiteSpaces ();
				currentZone = Current (25);
				PdfObject obj = ReadObject ();

				if (obj == null)
					throw new PdfReaderException ("invalid dict");

				dict.Add (key, obj);

				ReadWhiteSpaces ();
			} while (Current (2) != ">>");


			Forward (2);

			//read stream
			long pos = Position;
			// The look-ahead for stream data is wrapped so the position always returns to just
			// after ">>", whether or not a stream was read.
			try {
				ReadWhiteSpaces ();

				string s = Current (8);
				if (s.StartsWith (PdfKeywords.stream.ToString ())) {

					//The keyword stream that follows the stream dictionary shall be followed by an end-of-line marker consisting of 
					//either a CARRIAGE RETURN and a LINE FEED or just a LINE FEED, and not by a CARRIAGE RETURN alone.
					long currPos = Position;
					try {
						Forward (PdfKeywords.stream.Length);
						if (Current (2) != CRLF) {
							CurrentChar ();
						}
					} finally {
						Position = currPos;
					}

					PdfNumber streamLen = null;

					//Keyword Length is mandatory
					if (!dict.ContainsKey (PdfName.Length))
						throw new PdfReaderException ("Error reading stream");

					// /Length may be a reference, so it is resolved through the reader before use.
					streamLen = reader.GetPdfObject (dict [PdfName.Length]) as PdfNumber;

					if (streamLen == null)
						throw new PdfReaderException ("Error reading stream. The stream length was not specified");


					s = s.Substring (PdfKeywords.stream.Length);
					// After "stream" the data starts after CRLF or LF; a lone CR or anything else
					// is rejected.
					if ((s [0] == '\r' && s [1] == '\n') || s [0] == '\n') {
						int incr = (s [0] == '\n' ? 1 : 2);
						long streamStart = Position + PdfKeywords.stream.Length + incr;

						int streamLength = streamLen.IntegerValue;
						// Rejects a negative length or one reaching past the end of the file, e.g.
						// start 100, length 50, file 120 fails.
						if (streamLength < 0 || streamStart > this.Stream.Length || streamLength > this.Stream.Length - streamStart)
							throw new PdfReaderException ("Error reading stream");
						Position = streamStart;
						byte[] bytes = new byte[streamLength];
						if (Read (bytes, 0, streamLength) != streamLength)
							throw new PdfReaderException ("Error reading stream");

						PdfStream str = new PdfStream (dict, bytes, reader);
						dict = str;

						//fix for incorrectly defined streams - last position
						string endstream = "\rendstream";
						string endstream2 = "\nendstream";
						string endstream3 = "\r\nendstream";
						string c = Current (endstream.Length);
						// Steps past an end of line before "endstream"; since the finally block
						// resets the position, this look-ahead does not move the caller.
						if (c == endstream || c == endstream2 || Current (endstream3.Length) == endstream3) {
							ReadWhiteSpaces ();
						}
						if (IsEOLBeforeCurrent ()) {
							ReadWhiteSpaces ();
							//must have 'endstream' 
							string current = Current (PdfKeywords.endstream.Length);

							if (current == PdfKeywords.endstream.ToString ()) {
								Forward (PdfKeywords.endstream.Length);
								ReadWhiteSpaces ();
								//with CRLF so we can forward 'endobj'
								IsEOLBeforeCurrent ();
								ReadWhiteSpaces ();
								current = Current (PdfKeywords.endobj.Length);

								if (current == PdfKeywords.endobj.ToString ())
									IsEOLBeforeCurrent ();
							}
						}
					} else {
						throw new PdfReaderException ("Error reading stream");
					}
				}
			} finally {
				Position = pos;
			}

			return dict;
		}

		/// <summary>
		/// Reads a Pdf object.
		/// </summary>
		public PdfObject ReadObject ()
		{
			// Dispatches on the first one or two bytes; "<<" is checked before '<' so a dictionary
			// is not taken for a hex string.
			PdfNull pdfNull = null;
			PdfNumber num = null;
			PdfBoolean pdfBool = null;
			PdfIndirectReference indRef = null;


			string start = Current (2);
			if (start == "<<") { //dictionary
				return ReadDictionary ();
			}
			if (start [0] == '[') { //array
				return ReadArray ();
			}
			if (start [0] == '(' || start [0] == '<') { //string
				return ReadString ();
			}
			if (start [0] == '/') { //name
				return ReadName ();
			}
			// A leading digit, sign or dot is tried as a reference first, then as a plain number,
			// since "1 0 R" also starts with a number.
			if (IsDigit ((byte)start [0], true)) { //kids
				if (TryReadIndirectReference (out indRef)) {
					return indRef;
				}
				if (TryReadNumber (out num)) {
					return num;
				}
			} else { //special keywords
				if (TryReadBoolean (out pdfBool)) {
					return pdfBool;
				}
				if (TryReadNull (out pdfNull)) {
					return pdfNull;
				}
			}

			// Null means nothing here was recognized; callers treat that as a malformed container.
			return null;
		}		

		/// <summary>
		/// Reads a Pdf array.
		/// </summary>
		public PdfArray ReadArray ()
		{
			if (CurrentChar () != '[')
				throw new PdfReaderException ("invalid array");

			Forward ();

			PdfArray arr = new PdfArray ();

			if(CurrentChar() != ']') {
				PdfObject obj;
				char c;

				do {
					ReadWhiteSpaces ();
					obj = ReadObject ();
					if (obj != null)
						arr.Add (obj);
					ReadWhiteSpaces ();//just in case
					c = CurrentChar ();
					// An unreadable element is an error unless it is the closing bracket, which
					// lets an empty or white-space-only array end.
					if (obj == null && c != ']')
						throw new PdfReaderException ("invalid array");
				} while (c != ']');
			}

			Forward ();

			return arr;
		}

		/// <summary>
		/// Reads "n g obj" and, when readDirect, the object body; pos records where the header
		/// starts, including any leading white space.
		/// </summary>
		public PdfIndirectObject ReadIndirectObject (bool readDirect)
		{
			long pos = Position;
			ReadWhiteSpaces ();
			IsEOLBeforeCurrent ();

			//x y obj x y R
			PdfNumber num1 = ReadNumber ();
			if (!num1.IsValid || !num1.IsPositiveInteger)
				throw new PdfReaderException ("invalid indirect object");

			ReadWhiteSpaces (); //skip space

			PdfNumber num2 = ReadNumber ();
			if (!num2.IsValid || !num2.IsPositiveIntegerOrZero)
				throw new PdfReaderException ("invalid indirect object");

			ReadWhiteSpaces (); //skip space

			if (Current (3) != "obj")
				throw new PdfReaderException ("invalid indirect object");

			Forward (3);

			IsEOLAfterCurrent ();

			ReadWhiteSpaces (); //skip space

			PdfObject obj = null;

			if (readDirect) {
				obj = ReadObject ();
			}

			if (readDirect) {
				ReadWhiteSpaces ();
				if (Current (6) == "endobj") {
					IsEOLBeforeCurrent ();
				}
			}
			return new PdfIndirectObject (num1.IntegerValue, num2.IntegerValue, obj, pos);
		}

		/// <summary>
		/// Reads at a given offset and then always restores the caller's position.
		/// </summary>
		public PdfIndirectObject ReadIndirectObjectFrom (long offset, bool readDirect)
		{
			long pos = Position;
			try {
				Position = offset;
				return ReadIndirectObject (readDirect);
			} finally {
				Position = pos;
			}
		}
		#endregion


		#region parser supporting methods
		/// <summary>
		/// Gets the specified amount of characters in the current poisition.
		/// Positions back the position in the stream to the location it was before this call
		/// </summary>
		/// <param name="count">Count of bytes/chars to get</param>
		public string Current (int count)
		{
			// Peeks count bytes and restores the position. Near the end the array is padded with
			// zero bytes rather than shortened.
			long pos = Position;
			try {
				byte[] bytes = new byte[count];
				Read (bytes, 0, count);

				return Encoding.ASCII.GetString (bytes);
			} finally {
				Position = pos;
			}
		}

		public string Last (int count)
		{
			long pos = Position;
			try {
				// Near the start the array is padded with zero bytes in front rather than shortened.
				int n = (int)Math.Min (count, Position);
				Position -= n;
				byte[] bytes = new byte[count];
				Read (bytes, count - n, n);

				return (System.Text.Encoding.ASCII.GetString (bytes));
			} finally {
				Position = pos;
			}
		}

		/// <summary>The Stream associated with this parser</summary>
		public Stream Stream {
			get { return this.stm; }
		}

		/// <summary>
		/// Releases all resources used by the parser
		/// </summary>
		public void Dispose ()
		{
			if (closeStream) {
				if (this.stm != null) {
					this.stm.Dispose ();
				}
			}
		}
		#endregion
	}
	#endregion
}

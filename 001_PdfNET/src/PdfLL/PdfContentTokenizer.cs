/*
 * Splits decoded content-stream bytes into PdfToken objects, raising a Token event for each as it
 * is read and collecting them in order in Tokens. Tokenize loops: skip whitespace, look at the
 * current character, then pick a reader for a dictionary, array, string, name, number or bare
 * keyword. Array elements are flattened into separate tokens, framed by two events with a null
 * token, the first flagged as a start. Each event's Pos is the token's index in Tokens, so
 * handlers can look back at earlier operands. Inline image data from BI through EI is skipped, and
 * BI itself is not recorded.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace PdfLL
{
    public class PdfContentTokenizer : Parser
    {

        /// <summary>
        /// Decodes the stream's filters first. When Decode returns null, the byte[] constructor
        /// passes null to MemoryStream, which throws ArgumentNullException.
        /// </summary>
        public PdfContentTokenizer(PdfStream stm)
            : this(stm.Decode())
        {
        }

        /// <summary>
        /// Every recorded token in read order; event Pos values index into this list.
        /// </summary>
        List<PdfToken> tokens = new List<PdfToken>();

        public PdfContentTokenizer(byte[] data)
            : base(new MemoryStream(data), true)
        {
            long l = this.Stream.Length;
        }


        public void Tokenize()
        {
            try
            {
                while (true)
                {
                    // A -1 result ends the loop, and that is its only normal exit.
                    int result = ReadWhiteSpaces();
                    if (result == -1)
                        break;

                    char ch = CurrentChar();
                    // Offset where this token starts, passed with every event raised for it,
                    // including each element of a flattened array.
                    int streamPos = (int)Position;
                    //read next token object

                    if (Current(2) == "<<")
                    {
                        // The whole dictionary becomes a single token, with no framing events
                        // around it.
                        PdfToken tk = new PdfToken(ReadDictionary());
                        tokens.Add(tk);

                        ProcessToken(tk, tokens.Count - 1, false, streamPos);
                    }
                    else if (ch == '[')
                    {
                        // A null-token event with the start flag set marks the array opening; the
                        // matching end event below has the flag cleared.
                        ProcessToken(null, -1, true, streamPos);
                        // Nested arrays stay single PdfArray tokens; only the outermost level is
                        // flattened.
                        PdfArray array = ReadArray();
                        foreach (PdfObject op in array)
                        {
                            PdfToken tk = new PdfToken(op);
                            tokens.Add(tk);
                            ProcessToken(tk, tokens.Count - 1, false, streamPos);
                        }
                        ProcessToken(null, -1, false, streamPos);
                    }
                    else if (ch == '(' || ch == '<')
                    {
                        // A lone '<' here is a hex string, because "<<" was tested first.
                        PdfToken tk = new PdfToken(ReadString());
                        tokens.Add(tk);
                        ProcessToken(tk, tokens.Count - 1, false, streamPos);
                    }
                    else if (ch == '/')
                    {
                        PdfToken tk = new PdfToken(ReadName());
                        tokens.Add(tk);
                        ProcessToken(tk, tokens.Count - 1, false, streamPos);
                    }
                    else if (PdfLex.IsDigit((byte)ch,true))
                    {
                        PdfNumber num = ReadNumber();
                        // A number that is not valid is dropped, with no token and no event.
                        if (num.IsValid)
                        {
                            PdfToken tk = new PdfToken(num);
                            tokens.Add(tk);
                            ProcessToken(tk, tokens.Count - 1, false, streamPos);
                        }
                    }
                    //process the keyword
                    else
                    {
                        // Saved so that an empty read can rewind and step over one byte.
                        long p = Position;
                        PdfToken tk = ReadToken();

                        if (tk.Token == "BI")
                        {
                            // Scans byte by byte for EI followed by whitespace. An EI followed by
                            // anything else is passed over, and reaching the end of the stream
                            // stops the scan.
                            while (true)
                            {
                                if (Position >= Stream.Length)
                                    break;

                                if (Current(2) == "EI")
                                {
                                    Forward(2);
                                    if (PdfLex.IsWhiteSpace(CurrentByte()))
                                    {
                                        Forward();
                                        break;
                                    }
                                    continue;
                                }
                                Forward();
                            }
                        }
                        else if (tk.IsEmpty)
                        {
                            // Rewinding and then advancing one byte stops a character that yields
                            // no token from stalling the loop.
                            Position = p;
                            Forward();
                            continue;
                        }
                        else
                        {
                            tokens.Add(tk);
                            ProcessToken(tk, tokens.Count - 1, false, streamPos);
                        }
                    }
                }

            }
            catch (Exception err)
            {
                throw err;
            }
        }

        private PdfToken ReadToken()
        {
            string token = ReadStringToWhiteSpaceOrDelimiter(false, -1);
			
            return new PdfToken( token );
        }

        public IList<PdfToken> Tokens
        {
            get
            {
                return tokens;
            }
        }
        public event EventHandler<PdfContentTokenizerEventArgs> Token;
        /// <summary>
        /// A null Token means there are no subscribers. Handler exceptions are swallowed, so a
        /// failing listener never stops tokenizing.
        /// </summary>
        protected virtual void OnToken(PdfContentTokenizerEventArgs e)
        {
            if (Token != null)
            {
                try
                {
                    Token(this, e);
                }
                catch
                {

                }
            }
        }
        private void ProcessToken(PdfToken t, int pos, bool startArrayOrDict, int streamPos)
        {
            OnToken(new PdfContentTokenizerEventArgs(t, pos, startArrayOrDict, streamPos));
        }
    }

    /// <summary>
    /// For the array framing events Token is null and Pos is -1; StreamPos is the array's start
    /// offset in both.
    /// </summary>
    public class PdfContentTokenizerEventArgs : EventArgs
    {
        private int pos = -1;
        private PdfToken token;
        private bool startArrayOrDict;
        private int streamPos = -1;
        public PdfContentTokenizerEventArgs(PdfToken token, int pos, bool startArray, int streamPos)
        {
            this.token = token;
            this.pos = pos;
            this.startArrayOrDict = startArray;
            this.streamPos = streamPos;
        }

        public PdfToken Token
        {
            get { return token; }
        }
        public int Pos
        {
            get { return pos; }
        }

        public bool IsStartArrayOrDictionary
        {
            get { return this.startArrayOrDict; }
        }

        public int StreamPos
        {
            get { return this.streamPos; }
        }
    }
}

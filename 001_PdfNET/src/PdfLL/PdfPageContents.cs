/*
 * Turns a page's content streams into text. ExtractText tokenizes each stream in order and listens
 * to the Token event to track BT/ET nesting, the font chosen by Tf, and the line-moving operators.
 * String operands shown inside a text object are decoded with the page's ResourceFont for the
 * current font. Results collect in one ExtractedContent as raw text, text chunks (decoded strings
 * and line breaks) and all tokens. Font and nesting state carry over between the streams of one
 * page.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PdfLL
{
    /// <summary>
    /// Getters return the live lists and builder, not copies.
    /// </summary>
    public class ExtractedContent
    {
        private List<PdfToken> tokens;
        private List<TextChunk> chunks;
        private StringBuilder rawText;

        internal ExtractedContent()
        {
            tokens = new List<PdfToken>();
            chunks = new List<TextChunk>();
            rawText = new StringBuilder();
        }

        internal List<PdfToken> InternalTokens
        {
            get { return tokens; }
        }

        public StringBuilder RawText
        {
            get { return rawText; }
        }
        public IList<TextChunk> TextChunks
        {
            get { return chunks; }
        }

        public IList<PdfToken> Tokens
        {
            get { return tokens; }
        }
    }
    public class PdfPageContents
    {
        PdfPage page;
        List<PdfStream> streams = new List<PdfStream>();

        internal PdfPageContents(PdfPage page)
        {
            this.page = page;
        }
        internal PdfPageContents(PdfPage page, List<PdfStream> streams)
            : this(page)
        {
            this.streams.AddRange(streams);
        }
        internal PdfPageContents(PdfPage page, PdfStream stm)
            : this(page)
        {
            this.streams.Add(stm);
        }
        public PdfStream[] Streams
        {
            get
            {
                // Builds a new array on each call, so changes to it do not affect the page's list.
                return streams.ToArray();
            }
        }
        public ExtractedContent ExtractText(DecodeOptions decodeOptions)
        {
            ExtractedContent extractedContent = new ExtractedContent();
         
            //tokenize whole contents

            try
            {
                PdfName lastFontName = null;
                // Nesting depth of BT. Text is taken only while it is above zero, and an unmatched
                // ET clamps it at zero.
                int beginText = 0;

                //loop through each stream(the content might be comprised of more streams
                bool beginArray = false;
                // The handler closes over the locals above, so the current font and the BT depth
                // from one stream still apply in the next.
                foreach (PdfStream stm in streams)
                {
                    // using disposes each tokenizer once its stream has been processed.
                    using (PdfContentTokenizer ctok = new PdfContentTokenizer(stm))
                    {
                        //add the listener event

                        try
                        {
                            ctok.Token += new EventHandler<PdfContentTokenizerEventArgs>(
                                delegate(object sender, PdfContentTokenizerEventArgs e)
                                {


                                    // Null tokens are the array framing events; the handler only
                                    // updates beginArray for them.
                                    if (e.Token == null)
                                    {
                                        //start array/dictionary or end array/dictionary
                                        if (e.IsStartArrayOrDictionary)
                                            beginArray = true;
                                        else
                                            beginArray = false;
                                        return;
                                    }
                                    
                                    if (e.Token.Equals(PdfKeywords.BT))//beginning of a text
                                        beginText++;
                                    else if (e.Token.Equals(PdfKeywords.ET))//end of a text
                                    {
                                        beginText--;
                                        if (beginText < 0)
                                            beginText = 0;
                                        // Each ET appends a space, so text from consecutive text
                                        // objects is separated.
                                        extractedContent.RawText.Append(" ");
                                    }
                                    if (e.Token.IsToken)
                                    {
                                        if (e.Token.Equals(PdfKeywords.Tf))//Text font
                                            lastFontName = ctok.Tokens[e.Pos - 2].Obj as PdfName;
                                        else if (e.Token.Equals(PdfKeywords.TAsterisk))//move text to the next line
                                        {
                                            extractedContent.RawText.Append("\r\n");
                                            extractedContent.TextChunks.Add(new TextChunk("\r\n"));
                                        }
                                        else if (e.Token.Equals(PdfKeywords.DoubleQuote))//move text to the next line and show text
                                        {
                                            // For ' and " the string operand is read before the
                                            // operator, so its text lands before this line break.
                                            extractedContent.RawText.Append("\r\n");
                                            extractedContent.TextChunks.Add(new TextChunk("\r\n"));
                                        }
                                        else if (e.Token.Equals(PdfKeywords.Quote))//move text to the next line and show text
                                        {
                                            extractedContent.RawText.Append("\r\n");
                                            extractedContent.TextChunks.Add(new TextChunk("\r\n"));
                                        }
                                    }
                                    if (beginText > 0)
                                    {

                                        // Strings inside a TJ array arrive one by one as flattened
                                        // elements, so each becomes its own chunk.
                                        if (e.Token.IsString && lastFontName != null)
                                        {
                                            // An unknown font name, or a failure while decoding,
                                            // throws inside the handler. OnToken swallows it, so
                                            // only that string is skipped.
                                            TextChunk chunk = new TextChunk(page.ResourceFonts[lastFontName], e.Token.Obj as PdfString, decodeOptions);

                                            extractedContent.TextChunks.Add(chunk);
                                            extractedContent.RawText.Append(chunk.ToString());
                                        }
                                    }
                                }
                            );
                            ctok.Tokenize();
                            // Tokens are appended after each stream is fully read, which keeps
                            // stream order.
                            extractedContent.InternalTokens.AddRange(ctok.Tokens);
                        }
                        catch (Exception e)
                        {
                            // A failure in one stream is wrapped here and then wrapped again by
                            // the outer catch.
                            throw new PdfException("Failed to parse the content stream",e);
                        }
                    }
                }
                return extractedContent;
            }
            catch (Exception e)
            {
                throw new PdfException("Failed to parse the content stream",e);
            }
        }
    }
}

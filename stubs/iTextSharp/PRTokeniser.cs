// Stands in for the iTextSharp 4 PRTokeniser that PdfNET calls, over the served
// iTextSharp.LGPLv2.Core's PrTokeniser: it adds LastStringStart and LastStringEnd, the offsets of
// the last string token's first byte after its opening delimiter and of the byte after its
// closing one.
namespace iTextSharp.text.pdf
{
    internal class PRTokeniser : PrTokeniser
    {
        private byte[] data;

        public PRTokeniser(byte[] data) : base(data)
        {
            this.data = data;
        }

        public int LastStringStart { get; private set; }

        public int LastStringEnd { get; private set; }

        public new bool NextToken()
        {
            int position = FilePointer;
            bool next = base.NextToken();
            if (next && TokenType == TK_STRING)
            {
                // White space and comments before the token are passed over to its delimiter.
                while (position < data.Length && (IsWhitespace(data[position]) || data[position] == '%'))
                {
                    if (data[position] == '%')
                    {
                        while (position < data.Length && data[position] != '\n' && data[position] != '\r')
                            position++;
                    }
                    else
                    {
                        position++;
                    }
                }
                LastStringStart = position + 1;
                LastStringEnd = FilePointer;
            }
            return next;
        }
    }
}

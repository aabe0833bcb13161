/*
 * Holds one piece of extracted text: either a fixed string such as a line break, or a PDF string
 * decoded at construction with its font.
 */
namespace PdfLL
{
    public class TextChunk
    {
        private ResourceFont rf;
        private PdfString str;
        private string text = "";

        internal TextChunk(string text)
        {
            this.text = text;
        }
        internal TextChunk(ResourceFont rf, PdfString str, DecodeOptions options)
        {
            this.rf = rf;
            this.str = str;

            this.text = rf.Decode(str, options);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

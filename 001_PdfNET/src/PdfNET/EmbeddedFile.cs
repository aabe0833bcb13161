/*
 * Wraps one file attachment inside a PDF being edited through a PdfStamper, exposing its raw bytes
 * and letting callers rewrite its relationship, name and description entries. Every change writes
 * into the shared dictionary and then passes that dictionary to the stamper's MarkUsedByCyvebex.
 * Name gives the string form of the object it was built with, not the F/UF value.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace PdfNET
{
    public class EmbeddedFile
    {
        private PdfObject objName;
        private PdfDictionary dict;
        private byte[] bytes;
        private PdfStamper stamper;

        internal EmbeddedFile(PdfObject objName, PdfDictionary dict, byte[] bytes, PdfStamper stamper)
        {
            this.stamper = stamper;
            this.objName = objName;
            this.dict = dict;
            this.bytes = bytes;
        }

        public byte[] GetStreamBytes()
        {
            return bytes;
        }

        public void ChangeAFRelationship(AFRelationship af)
        {
            dict.Put(new PdfName("AFRelationship"), new PdfName(af.ToString()));
            stamper.MarkUsedByCyvebex(dict);
        }

        public void ChangeName(string name)
        {
            // The same text goes into both the F and UF entries, so the two names stay identical
            // after a rename.
            dict.Put(new PdfName("F"), new PdfString(name));
            dict.Put(new PdfName("UF"), new PdfString(name));
            stamper.MarkUsedByCyvebex(dict);
        }

        public void ChangeDesc(string desc)
        {
            dict.Put(PdfName.DESC, new PdfString(desc));
            stamper.MarkUsedByCyvebex(dict);
        }

        public string Name
        {
            get { return objName.ToString(); }
        }
    }
}

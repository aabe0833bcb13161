/*
 * Checks whether the document catalog has a Metadata entry that resolves to a stream, and only
 * then creates an XML document and keeps the reader. HasXmp is true only when both were set.
 */
using System.Xml;

namespace PdfLL {
    public class XmpMetadata {
        private PdfReader reader;

        //XML
        private System.Xml.XmlDocument xmpDoc;

        //DOCUMENT ID
        private const string PacketID  = "W5M0MpCehiHzreSzNTczkc9";
        private const string RDF       = "";

        internal XmpMetadata(PdfReader reader) {

            PdfDictionary catalog = reader.GetCatalog();
            if (!catalog.ContainsKey(PdfName.Metadata)) return;

            PdfStream xmp = reader.GetPdfObject(catalog[PdfName.Metadata]) as PdfStream;
            if (xmp == null) return;

            try {
                xmpDoc = new System.Xml.XmlDocument();

                this.reader = reader;
            } catch {
                xmpDoc = null;
                reader = null;
            }
        }

        public bool HasXmp {
            get { return reader != null && xmpDoc != null; }
        }
    }
}

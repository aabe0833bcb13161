/*
 * Wraps one embedded file of a PDF opened through a PdfStamper. It keeps the file's specification
 * dictionary, its bytes (read in advance), and the array holding the file's name together with the
 * index of that name. Each edit writes into the dictionary, and for renames into the array too,
 * and then passes every changed object to the stamper's MarkUsedByCyvebex.
 */
using System;
using iTextSharp.text.pdf;


namespace PdfNET
{
    /// <summary>
    /// Represents a file embedded in a PDF document.
    /// </summary>
    public class EmbeddedFile
    {
        private PdfObject objName;
        private PdfDictionary dict;
        private byte[] bytes;
        private PdfStamper stamper;

        private PdfArray ar;
        /// <summary>
        /// Slot in ar that ChangeName overwrites with the new name.
        /// </summary>
        private int nameIndex;

        private string mimeType = "";

        internal EmbeddedFile(PdfObject objName, PdfDictionary dict, byte[] bytes, PdfStamper stamper, PdfArray ar, int index, string mime)
        {
            this.stamper = stamper;
            this.objName = objName;
            this.dict = dict;
            this.bytes = bytes;
            this.ar = ar;
            this.nameIndex = index;

            if (!string.IsNullOrEmpty(mime))
            {
                // A MIME type kept as a PDF name arrives with "/" escaped as "#2f" and a leading
                // slash. For example, "/application#2fpdf" becomes "application/pdf". The match is
                // case sensitive, so "#2F" is left as it is, and a null or empty mime leaves
                // mimeType as "".
                mimeType = mime.Replace("#2f", "/");
                if (mimeType.StartsWith("/"))
                {
                    mimeType = mimeType.Substring(1);
                }
            }
        }

        public byte[] GetStreamBytes()
        {
            return bytes;
        }

        /// <summary>
        /// Change file AF relationship
        /// </summary>
        public void ChangeAFRelationship(AFRelationship af)
        {
            dict.Put(new PdfName("AFRelationship"), new PdfName(af.ToString()));
            stamper.MarkUsedByCyvebex(dict);
        }

        /// <summary>
        /// Change file name
        /// </summary>
        public void ChangeName(string name)
        {
            // F and UF get the same string, and the entry in ar is replaced as well, so all three
            // places carry the same name after the call.
            dict.Put(new PdfName("F"), new PdfString(name));
            dict.Put(new PdfName("UF"), new PdfString(name));

            ar.ArrayList[nameIndex] = new PdfString(name);

            stamper.MarkUsedByCyvebex(ar);
            stamper.MarkUsedByCyvebex(dict);
        }

        /// <summary>
        /// Change file description
        /// </summary>
        public void ChangeDesc(string desc)
        {
            // Like the other edits, the dictionary is marked for the stamper.
            dict.Put(PdfName.DESC, new PdfString(desc));
            stamper.MarkUsedByCyvebex(dict);
        }

        public string Name
        {
            // Reads objName, which only the constructor sets; ChangeName writes to dict and ar,
            // not to objName. A PdfString is decoded with ToUnicodeString, and any other object
            // falls back to ToString.
            get { return objName is PdfString s ? s.ToUnicodeString() : objName.ToString(); }
        }

        public string MimeType
        {
            get { return mimeType; }
        }
    }

}

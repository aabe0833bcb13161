/*
 * Represents one page as a copy of its page dictionary plus the reader that resolves indirect
 * references. Contents and ResourceFonts are built on first access and cached. Contents turns the
 * Contents entry into one or more streams. ResourceFonts maps each name in the Resources Font
 * dictionary to a ResourceFont.
 */
using System.Collections.Generic;

namespace PdfLL
{
    public class PdfPage:PdfDictionary
    {
        private PdfReader reader;
        internal PdfReader Reader
        {
            get{return reader;}
        }
        public PdfPage(PdfDictionary pageDict,PdfReader reader)
        {
            CopyFrom(pageDict);
            this.reader = reader;
        }

        private PdfPageContents contents;
        public PdfPageContents Contents
	    {
		    get
		    {
                // A null result from GetContents is not cached, so a page without Contents is
                // checked again on every access.
                if (contents != null)
                    return contents;
                return contents = GetContents();
            }
	    }
        private Dictionary<PdfName, ResourceFont> resourceFonts;
        public IDictionary<PdfName, ResourceFont> ResourceFonts
        {
            get
            {
                if (resourceFonts == null)
                {
                    //Collect page fonts
                    resourceFonts = new Dictionary<PdfName, ResourceFont>();

                    // The Resources and Font entries may be indirect, so each is resolved through
                    // the reader before the cast.
                    PdfDictionary resources = reader.GetPdfObject(this[PdfName.Resources]) as PdfDictionary;
                    if (resources != null)
                    {
                        PdfDictionary fonts = reader.GetPdfObject(resources[PdfName.Font]) as PdfDictionary;
                        if (fonts != null)
                        {
                            foreach (PdfName name in fonts.Keys)
                            {
                                // A font entry that does not resolve to a dictionary is left out
                                // of the map.
                                PdfDictionary font = reader.GetPdfObject(fonts[name]) as PdfDictionary;
                                if (font != null)
                                {
                                    resourceFonts.Add(name, new ResourceFont(name, font, reader));
                                }
                            }
                        }
                    }
                }
                return resourceFonts;
            }
        }


        private PdfPageContents GetContents()
        {
            if (!this.ContainsKey(PdfName.Contents))
                return null;
            // Contents may be a single stream or an array of streams; a null resolution yields a
            // contents object with no streams.
            PdfObject contnts = reader.GetPdfObject(this[PdfName.Contents]);
            if (contnts == null)
            {
                return new PdfPageContents(this);
            }
            else if (contnts.IsStream())
            {
                return new PdfPageContents(this, contnts as PdfStream);
            }
            else if (contnts.IsArray)
            {
                PdfArray array = contnts as PdfArray;
                List<PdfStream> strms = new List<PdfStream>();

                foreach (PdfObject obj in array)
                {
                    // Any array element that is not a stream aborts the whole lookup with
                    // PdfReaderException.
                    PdfStream temp = reader.GetPdfObject(obj) as PdfStream;
                    if (temp != null)
                        strms.Add(temp);
                    else
                        throw new PdfReaderException("Can;t get the stream");
                }

                return new PdfPageContents(this, strms);
            }

            // Any other object type for Contents is rejected.
            throw new PdfReaderException("Unable to get the page contents");


        }
    }

}

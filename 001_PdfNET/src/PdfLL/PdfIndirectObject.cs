/*
 * Models PDF indirect references, written "n g R", and indirect objects, written "n g obj", which
 * wrap an inner object found at a file offset. An indirect object built from an offset alone
 * starts unread, with number and generation zero. CopyFrom later fills it from another instance
 * and marks it read, and the internal setter on Direct attaches the inner object.
 */
namespace PdfLL
{
    #region PdfIndirectReference
    public class PdfIndirectReference : PdfObject
    {
        private int nr,gen;

	    public PdfIndirectReference( int nr, int gen )
	    {
		    this.nr = nr;
            this.gen = gen;
	    }
	    public override string ToString()
	    {
		    return string.Format( "{0} {1} R", nr, gen);
	    }

	    public int Number
	    {
		    get
		    {
			    return nr;
		    }
	    }

        public int Generation
	    {
		    get
		    {
			    return gen;
		    }
	    }
    }
    #endregion
    #region PdfIndirectObject
    public class PdfIndirectObject : PdfObject
    {
        /// <summary>
        /// isread is true unless the offset-only constructor is used.
        /// </summary>
        private int nr = 0,gen=0;
        private PdfObject inner = null;
        private long offset;
        private bool isread = true;
	    public PdfIndirectObject( int nr, int gen )
	    {
		    this.nr = nr;
		    this.gen = gen;
	    }
	    public PdfIndirectObject( int nr, int gen, PdfObject inner, long offset )
            :this(nr,gen)
	    {
		    this.inner = inner;
		    this.offset = offset;
	    }
        public PdfIndirectObject(long offset)
        {
            this.offset = offset;
            isread = false;
        }

        internal bool IsRead
        {
            get{return isread;}
        }
        /// <summary>
        /// Takes every field from other and marks this instance read.
        /// </summary>
        internal void CopyFrom( PdfIndirectObject other )
        {
            nr = other.nr;
            gen = other.gen;
            offset = other.offset;
            inner = other.inner;
            isread = true;
        }
	    public int Number
	    {
		    get
		    {
			    return nr;
		    }
	    }

	    public int Generation
	    {
		    get
		    {
			    return gen;
		    }
	    }

	    public long Offset
	    {
		    get
		    {
			    return offset;
		    }
	    }
	
	    public PdfObject Direct
	    {
		    get
		    {
			    return inner;
		    }
		    internal set
		    {
			    inner = value;
			
		    }
	    }
	    public override string ToString()
	    {
		    return string.Format( "{0} {1} obj", nr, gen );
	    }

	    /// <summary>
	    /// The hash uses only the number, while Equals also checks the generation. Equal objects
	    /// therefore always hash alike, and objects that differ only in generation share a bucket.
	    /// </summary>
	    public override int GetHashCode()
	    {
		    return nr.GetHashCode();
	    }
	    public override bool Equals(object obj)
	    {
		    PdfIndirectObject other = obj as PdfIndirectObject;
		    return (other != null && other.gen == gen && other.nr == nr);
	    }
    }
    #endregion
}

/*
 * Implements PDF dictionaries and streams. PdfDictionary forwards IDictionary members to a private
 * Dictionary keyed by PdfName, so key lookup depends on PdfName's own equality. It adds merge
 * helpers, numeric accumulation and a label for ToString. PdfStream extends it with raw bytes and
 * a reader used to resolve the Filter entry. Decode applies Flate or ASCII85 decoding in the
 * listed order and returns null for any filter it does not handle.
 */
using System;
using System.Collections.Generic;

namespace PdfLL
{
    #region PdfDictionary
    public class PdfDictionary : PdfObject, IDictionary<PdfName, PdfObject>
    {
        /// <summary>
        /// Backing store. Add throws on a duplicate key, while the indexer setter replaces the
        /// value.
        /// </summary>
        private Dictionary<PdfName, PdfObject> entries = new Dictionary<PdfName, PdfObject>();

        public void Add(PdfName key, PdfObject value)
        {
            entries.Add( key, value);
        }

        public bool ContainsKey(PdfName key)
        {
            return entries.ContainsKey(key);
        }

        public bool ContainsKey(string name)
        {
		    return ContainsKey( new PdfName( name ) );
        }

        public ICollection<PdfName> Keys
        {
            get { return entries.Keys; }
        }

        public bool Remove(PdfName key)
        {
            return entries.Remove(key);
        }

        public bool TryGetValue(PdfName key, out PdfObject value)
        {
            return entries.TryGetValue(key, out value);
        }

        public ICollection<PdfObject> Values
        {
            get { return entries.Values; }
        }

        public PdfObject this[PdfName key]
        {
            get
            {
                return entries[key];
            }
            set
            {
                entries[key] = value;
            }
        }

        public void Add(KeyValuePair<PdfName, PdfObject> item)
        {
            entries.Add( item.Key, item.Value );
        }

        public void Clear()
        {
            entries.Clear();
        }

        public bool Contains(KeyValuePair<PdfName, PdfObject> item)
        {
            // Both the key and the stored value must match, and the value is compared with the ==
            // operator rather than Equals.
            return entries.ContainsKey(item.Key) && item.Value == entries[item.Key];
        }

        /// <summary>
        /// Writes entries in key enumeration order, starting at arrayIndex. The array needs room
        /// for Count entries from there, or the write throws IndexOutOfRangeException.
        /// </summary>
        public void CopyTo(KeyValuePair<PdfName, PdfObject>[] array, int arrayIndex)
        {
            foreach (PdfName key in Keys)
            {
			    array[ arrayIndex++ ] = new KeyValuePair<PdfName, PdfObject>( key, entries[ key ] );
            }
        }

        public int Count
        {
            get { return entries.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<PdfName, PdfObject> item)
        {
            // Removes by key alone; item.Value is not compared.
            return entries.Remove(item.Key);
        }

        public IEnumerator<KeyValuePair<PdfName, PdfObject>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return entries.GetEnumerator();
        }

	    /// <summary>
	    /// Adds every entry of other, sharing the value references. Because Add is used, a key
	    /// already present throws ArgumentException, so this suits freshly built dictionaries, as
	    /// in the PdfStream, PdfPage and ResourceFont constructors.
	    /// </summary>
	    public void CopyFrom( PdfDictionary other )
	    {
		    foreach( PdfName key in other.Keys )
		    {
			    Add( key, other[ key ] );
		    }
	    }

        /// <summary>
        /// overwrite decides whether existing keys take the other value; copyNewItems decides whether
        /// absent keys are added.
        /// </summary>
        public void CopyFrom(PdfDictionary other, bool copyNewItems, bool overwrite)
        {
            // Example: with this = {A:1} and other = {A:2, B:3}, (true, false) gives {A:1, B:3},
            // and (false, true) gives {A:2}.
            foreach (PdfName key in other.Keys)
            {
                if (!ContainsKey(key))
                {
                    if (copyNewItems == true)
                        Add(key, other[key]);
                }
                else if (overwrite)
                {
                    this[key] = other[key];
                }
            }
        }

        /// <summary>
        /// For an existing name where both values are PdfNumber, the stored number is increased in
        /// place: a stored 2 after AddTo with 3 becomes 5, and every holder of that number object
        /// sees it. If either value is not a number, nothing happens. A new name stores obj itself.
        /// </summary>
        public void AddTo( PdfName name, PdfObject obj )
	    {
            if (ContainsKey(name))
            {
			    PdfNumber cur = this[name] as PdfNumber;
			    PdfNumber n = obj as PdfNumber;
			    if( n != null && cur != null)
			    {
			        cur.DoubleValue += n.DoubleValue;
			    }	
            }
            else
            {
                Add(name, obj);
            }

	    }

        /// <summary>
        /// A missing key or a null stored value gives false; otherwise the result is the stored
        /// object's Equals applied to obj.
        /// </summary>
        public bool ContainsAndEqualsWith(PdfName name, PdfObject obj)
        {
            PdfObject o = null;
            if (this.TryGetValue(name, out o))
            {
                if (o != null)
                {
                    if (o.Equals(obj))
                        return true; 
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first present of Type, S or Subtype as a label, or an empty string when none
        /// exists.
        /// </summary>
        public override string ToString()
        {
		    if( ContainsKey( PdfName.Type ) )
		    {
			    return this[ PdfName.Type ].ToString();
		    }
		    if( ContainsKey( PdfName.S ) )
		    {
			    return this[ PdfName.S ].ToString();
		    }
		    if( ContainsKey( PdfName.Subtype ) )
		    {
			    return this[ PdfName.Subtype ].ToString();
		    }
		    return "";
	    }
    }
    #endregion

    #region PdfStream object
    /// <summary>
    /// The dictionary part holds the stream's entries. rawData and reader are set only by the
    /// three-argument constructor, and Decode needs the reader whenever Filter is present.
    /// </summary>
    public class PdfStream : PdfDictionary
    {
	    private byte[] rawData;
	    private PdfReader reader;
	    public PdfStream()
	    {
	    }
	    public PdfStream( PdfDictionary dict )
	    {	    
		    CopyFrom( dict );
	    }
	    public PdfStream( PdfDictionary dict, byte[] data, PdfReader reader )
            :this(dict)
	    {
		    rawData = data;
		    this.reader = reader;
	    }

	    /// <summary>
	    /// Gets or sets the stream's data as it appears in the file (after any global compression).
	    /// </summary>
	    public byte[] RawData
	    {
		    get
		    {
			    return rawData;
		    }
		    set
		    {
			    rawData = value;
		    }
	    }
	
	    /// <summary>
	    /// Gets the stream data, decoded if it was compressed.
	    /// </summary>
	    /// <returns>Decoded stream data.</returns>
	    public byte[] Decode()
	    {
		    // IsCompressed is also true for FFilter alone, but only Filter is handled, so such a
		    // stream returns null.
		    if( IsCompressed )
		    {
                if (ContainsKey(PdfName.Filter))
                {
                    // Filter may be an indirect reference, so it is resolved through the reader
                    // first.
                    PdfObject filter = reader.GetPdfObject(this[PdfName.Filter]);
                    if (filter == null)
                        return null;
                    // Filters in an array are applied in order, each stage feeding the next. For
                    // [/ASCII85Decode /FlateDecode], rawData is ASCII85-decoded and then inflated.
                    // Any other name makes the whole result null, and a non-name element throws
                    // InvalidCastException in the foreach.
                    if (filter is PdfArray)
                    {
                        byte[] stage = rawData;

                        PdfArray array = (PdfArray)filter;
                        foreach (PdfName name in array)
                        {
                            if (name.Equals(PdfName.FlateDecode))
                            {
                                Filters.FlateDecodeFilter df = new Filters.FlateDecodeFilter(stage);
                                stage = df.Decode();
                            }                           
                            else if (name.Equals(new PdfName("ASCII85Decode")))
                            {
                                Filters.ASCII85DecodeFilter df = new Filters.ASCII85DecodeFilter(stage);
                                stage = df.Decode();
                            }
                            else
                            {
                                return null;
                            }
                        }

                        return stage;
                    }
                    else
                    {
                        // A single filter name is decoded only when it is FlateDecode; anything
                        // else falls through to null.
                        if (filter.IsName)
                        {
                            if (filter.Equals(PdfName.FlateDecode))
                            {
                                Filters.FlateDecodeFilter df = new Filters.FlateDecodeFilter(rawData);
                                return df.Decode();
                            }
                        }
                    }
                }
                return null;
            }
            else
            {
                // Returns the same array instance as RawData, not a copy.
                return rawData;
            }
	    }

	    /// <summary>
	    /// Tells whether the stream is compressed.
	    /// </summary>
        public bool IsCompressed
        {
            get
            {
                return ContainsKey(PdfName.Filter) || ContainsKey(PdfName.FFilter);
            }
        }

	    /// <summary>
	    /// Tells whether the stream is stored externally.
	    /// </summary>
	    public bool IsExternal
	    {
		    get
		    {
			    return ContainsKey( PdfName.F );
		    }
	    }
    }
    #endregion
}

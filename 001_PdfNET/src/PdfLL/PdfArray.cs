/*
 * Gives PDF array objects list behaviour. A PdfArray is a PdfObject that forwards every
 * IList<PdfObject> member to a private List, so items keep insertion order and accept duplicates
 * and null. Index errors surface as the List's own exceptions.
 */
using System;
using System.Collections.Generic;

namespace PdfLL
{
    public class PdfArray : PdfObject, IList<PdfObject>
    {
        /// <summary>
        /// Backing store for all members. It is created with the object and never replaced, so a
        /// new array starts with Count zero.
        /// </summary>
        private List<PdfObject> items = new List<PdfObject>();

        public int IndexOf(PdfObject item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, PdfObject item)
        {
            items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public PdfObject this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                items[index] = value;
            }
        }

        public void Add(PdfObject item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Contains(PdfObject item)
        {
            return items.Contains(item);
        }

        public void CopyTo(PdfObject[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Always reports writable, because every mutator forwards straight to the list.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(PdfObject item)
        {
            return items.Remove(item);
        }

        /// <summary>
        /// Adding or removing items while enumerating makes the List enumerator throw on its next
        /// MoveNext.
        /// </summary>
        public IEnumerator<PdfObject> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}

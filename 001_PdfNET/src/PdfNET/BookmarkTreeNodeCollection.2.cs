/*
 * Keeps a node's children in a list and sets the owning node as the ParentNode of each child that
 * is added, inserted or assigned, which is how the tree gets its upward links. Lookups such as
 * Contains, IndexOf and Remove go through BookmarkTreeNode.Equals, so they match by
 * case-insensitive text rather than by reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PdfNET
{
    /// <summary>
    /// Represents a collection of tree nodes
    /// </summary>
    [ComVisible(false)]
    public class BookmarkTreeNodeCollection : IList<BookmarkTreeNode>
    {
        private BookmarkTreeNode node;
        private List<BookmarkTreeNode> nodes = new List<BookmarkTreeNode>();

        /// <summary>
        /// The constructor is internal, so only code in this assembly, such as the BookmarkTreeNode
        /// constructor, binds a collection to its owner.
        /// </summary>
        internal BookmarkTreeNodeCollection(BookmarkTreeNode node)
        {
            this.node = node;
        }

        public int IndexOf(BookmarkTreeNode item)
        {
            return nodes.IndexOf(item);
        }

        public void Insert(int index, BookmarkTreeNode item)
        {
            nodes.Insert(index, item);
            item.ParentNode = this.node;
        }

        public void RemoveAt(int index)
        {
            nodes.RemoveAt(index);
        }

        public BookmarkTreeNode this[int index]
        {
            get
            { 
				return nodes[index]; 
			}
			set
            { 
				// After assignment, the stored item is read back so its parent link can be set to
				// the owning node, as Add and Insert do.
				nodes[index] = value;
                nodes[index].ParentNode = this.node;
			}
        }

        public void Add(BookmarkTreeNode item)
        {
            nodes.Add(item);
            item.ParentNode = this.node;
        }

        public void Clear()
        {
           nodes.Clear();
        }

        public bool Contains(BookmarkTreeNode item)
        {
            return nodes.Contains(item);
        }

        public void CopyTo(BookmarkTreeNode[] array, int arrayIndex)
        {
            nodes.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(BookmarkTreeNode item)
        {
            return nodes.Remove(item);
        }

        public IEnumerator<BookmarkTreeNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return nodes.GetEnumerator();
        }
    }
}

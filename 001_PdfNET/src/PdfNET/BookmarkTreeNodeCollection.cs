/*
 * Wraps a List of bookmark nodes for one owning node and passes every operation through to that
 * list. On Add, Insert and indexer assignment it also sets the inserted node's ParentNode to the
 * owner. Lookups such as Contains and IndexOf use the nodes' case-insensitive text equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PdfNET
{
    [ComVisible(false)]
	public class BookmarkTreeNodeCollection : IList<BookmarkTreeNode>
	{
		private List<BookmarkTreeNode> nodes = new List<BookmarkTreeNode>();
		private BookmarkTreeNode node;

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
			item.ParentNode = node;
		}

		/// <summary>
		/// Removal does not reset ParentNode; RemoveAt, Remove and Clear leave the removed nodes
		/// pointing at their former owner.
		/// </summary>
		public void RemoveAt(int index)
		{
			nodes.RemoveAt(index);
		}

		public BookmarkTreeNode this[int index] {
			get { return nodes[index]; }
			set {
				nodes[index] = value;
				nodes[index].ParentNode = node;
			}
		}

		public void Add(BookmarkTreeNode item)
		{
			nodes.Add(item);
			item.ParentNode = node;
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

		public int Count {
			get { return nodes.Count; }
		}

		public bool IsReadOnly {
			get { return false; }
		}

		public bool Remove(BookmarkTreeNode item)
		{
			return nodes.Remove(item);
		}

        public IEnumerator<BookmarkTreeNode> GetEnumerator()
        {
            return nodes.GetEnumerator() as IEnumerator<BookmarkTreeNode>;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return nodes.GetEnumerator();
        }
	}
}

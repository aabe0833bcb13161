/*
 * Represents one bookmark in the tree: display text, destination path, child list and parent link.
 * Equality and hashing rest only on a lower-cased copy of the text, which lets collections treat
 * "A" and "a" as the same node.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PdfNET
{
    [ComVisible(false)]
	public class BookmarkTreeNode
	{

		private string _text = "";
		private string _path = "";
		private string _lowerPath = "";

		public string Text {
			get {
				return _text;
			}
			internal set {
				_text = value;
			}
		}

		public string Path {
			get {
				return _path;
			}
			internal set {
				_path = value;
			}
		}

		private IList<BookmarkTreeNode> _nodes;

		public IList<BookmarkTreeNode> Nodes {
			get {
				return _nodes;
			}
			private set {
				_nodes = value;
			}
		}

		#region Internal

		private BookmarkTreeNode _parentNode;

		public BookmarkTreeNode ParentNode {
			get {
				return _parentNode;
			}
			internal set {
				_parentNode = value;
			}
		}

		#endregion

		private string LowerText {
			get {
				return _lowerPath;
			}
			set {
				_lowerPath = value;
			}
		}

		public BookmarkTreeNode(string text, string path)
		{
			Text = text;
			Path = path;
			// The child collection is tied to this node, so adding children through it sets their
			// ParentNode to this node.
			Nodes = new BookmarkTreeNodeCollection(this);
			// The lower-cased key is taken once here; later changes to Text through the internal
			// setter do not alter equality or the hash code.
			LowerText = Text.ToLower();
		}

		public BookmarkTreeNode(string text) : this(text, "")
		{
		}

		public override int GetHashCode()
		{
			return LowerText.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			BookmarkTreeNode tn = obj as BookmarkTreeNode;
            if (tn == null)
                return false;
			return tn.LowerText == LowerText;
		}

        public override string ToString()
        {
            return Text + "Dest: " + Path;
        }
	}
}

/*
 * Represents one bookmark in the tree that BookmarkTreeBuilder builds: a display text, a path (set
 * on leaves and filled in on folders later), a child list and a parent link. The child list is a
 * BookmarkTreeNodeCollection bound to this node, so adding a child sets its ParentNode. Two nodes
 * are equal when their lowercased texts match. This lets the builder find an existing sibling with
 * Contains and IndexOf, and merge repeated path segments such as "Docs" and "docs" into one node.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PdfNET
{
    /// <summary>
    /// Class representing node in tree
    /// </summary>
    [ComVisible(false)]
    public class BookmarkTreeNode
    {
        private string _text = "";
        private string _path = "";
        /// <summary>
        /// Holds the lowercased text that LowerText exposes for equality and hashing.
        /// </summary>
        private string _lowerPath = "";

        /// <summary>
        /// True if node represents folder
        /// </summary>
        public bool IsFolder { get; set; }

        /// <summary>
        /// Node text
        /// </summary>
        public string Text
        {
            get { return _text; }
            internal set { _text = value; }
        }

        /// <summary>
        /// Node path
        /// </summary>
        public string Path
        {
            get { return _path; }
            internal set { _path = value; }
        }

        private string LowerText
        {
            get { return _lowerPath; }
            set { _lowerPath = value; }
        }

        private IList<BookmarkTreeNode> _nodes;
        /// <summary>
        /// Child nodes
        /// </summary>
        public IList<BookmarkTreeNode> Nodes
        {
            get { return _nodes; }
            private set { _nodes = value; }
        }



        private BookmarkTreeNode _parentNode;
        /// <summary>
        /// Parent node
        /// </summary>
        public BookmarkTreeNode ParentNode
        {
            get { return _parentNode; }
            internal set { _parentNode = value; }
        }

        /// <summary>
        /// Initialize an instance of BookmarkTreeNode
        /// </summary>
        public BookmarkTreeNode(string text, string path)
        {
            Text = text;
            Path = path;
            Nodes = new BookmarkTreeNodeCollection(this);
            // This is captured once, here. Later changes to Text through the internal setter do
            // not alter equality, so a node renamed from the bookmark dictionary still matches by
            // its original segment.
            LowerText = Text.ToLower();
        }

        /// <summary>
        /// Initialize an instance of BookmarkTreeNode
        /// </summary>
        public BookmarkTreeNode(string text) : this(text, "")
        { }

        public override int GetHashCode()
        {
            return LowerText.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var btn = (obj as BookmarkTreeNode);
            if (btn != null)
            {
                return btn.LowerText == LowerText;
            }
            return false;
        }

        public override string ToString()
        {
            // There is no separator before "Dest:", so text "Intro" and path "\a\b.pdf" give
            // "IntroDest: \a\b.pdf".
            return Text + "Dest: " + this.Path;
        }

       

    }
}

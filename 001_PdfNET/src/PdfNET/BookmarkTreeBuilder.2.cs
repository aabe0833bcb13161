using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;


namespace PdfNET
{
    /// <summary>
    /// Parses file paths and creates tree like structure
    /// </summary>
    [ComVisible(false)]
    public class BookmarkTreeBuilder
    {
        private char _sep = '\\';
        private string[] _paths = new string[0];
        private string _root = "";

        private string _rootName = "";
        /// <summary>
        /// Text of root node (if empty path itself is used)
        /// </summary>
        public string RootName
        {
            get { return _rootName; }
            set { _rootName = value; }
        }

        /// <summary>
        /// Paths separator
        /// </summary>
        public char Separator
        {
            get { return _sep; }
            private set { _sep = value; }
        }

        /// <summary>
        /// All processed paths
        /// </summary>
        public string[] Paths
        {
            get { return _paths; }
            private set { _paths = value; }
        }

        /// <summary>
        /// Path to relative part
        /// </summary>
        public string Root
        {
            get { return _root; }
            private set { _root = value; }
        }

        /// <summary>
        /// found bookmarks
        /// </summary>
        internal Dictionary<string, string> _dictBookmarks;
        public Dictionary<string, string> PdfToOrig { get; set; }



        /// <summary>
        /// Initializes BookmarkTreeBuilder
        /// </summary>
        public BookmarkTreeBuilder(string[] paths, string root, char separator)
        {
            Paths = paths;
            Separator = separator;
            Root = root.TrimEnd(separator);

            // Root name is the last segment of the trimmed root, e.g. "C:\Docs\Reports\" gives
            // "Reports"; a root with no separator is used whole.
            int i = Root.LastIndexOf(separator);
            if (i >= 0)
            {
                _rootName = Root.Substring(i + 1);
            }
            else
            {
                _rootName = Root;
            }
        }

        /// <summary>
        /// Initializes BookmarkTreeBuilder
        /// </summary>
        public BookmarkTreeBuilder(string[] paths, string root) : this(paths, root, '\\') 
        { }

        /// <summary>
        /// Initializes BookmarkTreeBuilder
        /// </summary>
        public BookmarkTreeBuilder(string[] paths, string root, Dictionary<string, string> bookmarks)
            : this(paths, root, '\\') 
        { 
            _dictBookmarks = bookmarks;          
        }

        /// <summary>
        /// Builds node tree from arrays of paths
        /// </summary>
        public BookmarkTreeNode[] Build()
        {
            var roots = new List<BookmarkTreeNode>();

            foreach (var path in Paths)
            {
                ProcessPath(path , roots);
            }

            // Runs only after all paths are inserted, because a folder node takes its path from
            // whichever leaf is adjusted first.
            foreach (var root in roots.ToArray())
            {
                AdjustPath(root);
            }

            // Root is not included in paths
            // Replace node text with root name
            if (roots.Count == 1 && !string.IsNullOrEmpty(RootName))
            {
                roots[0].Text = RootName;
            }

            return roots.ToArray();
        }

        private void AdjustPath(BookmarkTreeNode tn)
        {
            if (!string.IsNullOrEmpty(tn.Path))
            {
                var node = tn.ParentNode;
                while (node != null)
                {
                    // Only ancestors without a path are filled, so the first leaf reached under a
                    // folder decides the folder's path and bookmark text.
                    if (string.IsNullOrEmpty(node.Path))
                    {
                        node.IsFolder = true;
                        node.Path = tn.Path;

                        try
                        {
                            // Rebuilds the absolute path of the leaf and takes off one segment for
                            // each level up to this node, so that it matches the folder's key in the
                            // bookmark dictionary.
                            var s = Root.TrimEnd('\\') + '\\' + tn.Path.TrimStart('\\');
                            for (var n = tn; n != node; n = n.ParentNode)
                                s = s.Substring(0, s.LastIndexOf('\\'));

                            if (_dictBookmarks != null && _dictBookmarks.ContainsKey(s))
                            {
                                node.Text = _dictBookmarks[s];
                            }
                        }
                        catch
                        {
                        }   
                    }

                    node = node.ParentNode;
                }
            }
            else
            {
                // A node without a path is an inner node; recurse first so its descendants can
                // assign it a path, then mark it as a folder.
                foreach (var child in tn.Nodes)
                {
                    AdjustPath(child);
                }

                tn.IsFolder = true;
            }
        }

        private void ProcessPath(string path, IList<BookmarkTreeNode> roots)
        {
            var orig = path;
            // Every occurrence of Root is removed, not just a leading one, so "C:\A\x.pdf" with
            // root "C:\A" becomes "\x.pdf".
            if (Root.Length > 0)
                path = path.Replace(Root, "");
            path = path.TrimEnd(this.Separator);

            var split = path.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < split.Length; i++)
            {
                BookmarkTreeNode newNode = new BookmarkTreeNode(split[i]);
                // The lookup uses the full original path and renames the leaf; folders take their
                // titles in AdjustPath.
                if (i == split.Length - 1 && _dictBookmarks != null && _dictBookmarks.ContainsKey(orig))
                {
                    newNode.Text = _dictBookmarks[orig];
                }
                // Contains and IndexOf use node equality, which ignores case, so "Docs" and "docs"
                // merge into one node and the first spelling is kept.
                if (!roots.Contains(newNode))
                {
                    roots.Add(newNode);
                }

                newNode = roots[roots.IndexOf(newNode)];

                // Set path only when we are at the end of path
                if (i == split.Length - 1)
                {
                    // Only the leaf carries a path; intermediate nodes stay empty until AdjustPath
                    // fills them.
                    newNode.Path = path;
                }

                // Descend into the matched node's children so the next segment is added one level
                // deeper.
                roots = newNode.Nodes;
            }
        }
    }
}

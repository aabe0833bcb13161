/*
 * Turns a flat list of separator-delimited file paths into a forest of bookmark nodes, with one
 * node per path segment and segments that match case-insensitively merged into one node. Build
 * first passes every path through ProcessPath, which strips the common Root and then walks or
 * creates nodes level by level. It then runs AdjustPath so that folder nodes without a destination
 * borrow one from a descendant. Finally it renames a lone top node to RootName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PdfNET
{
    [ComVisible(false)]
	public class BookmarkTreeBuilder
	{
		private char _sep = '\\';
		private string[] _paths = new string[0];
		private string _root = "";
		private string _rootName = "";


		public char Separator {
			get {
				return _sep;
			}
			private set {
				_sep = value;
			}
		}

		public string[] Paths {
			get {
				return _paths;
			}
			private set {
				_paths = value;
			}
		}

		public string Root {
			get {
				return _root;
			}
			private set {
				_root = value;
			}
		}

		public string RootName {
			get {
				return _rootName;
			}
			set {
				_rootName = value;
			}
		}

		/// <summary>
		/// Trailing separators are dropped before the last segment is taken, so root "C:\docs\"
		/// gives Root "C:\docs" and RootName "docs"; a root with no separator becomes its own
		/// RootName.
		/// </summary>
		public BookmarkTreeBuilder(string[] paths, string root, char separator)
		{
			this.Paths = paths;
			this.Separator = separator;
			this.Root = root.TrimEnd(new char[] { separator });

			int i = Root.LastIndexOf(separator);
			if (i >= 0) {
				_rootName = Root.Substring(i + 1);
			} else {
				_rootName = Root;
			}
		}

		public BookmarkTreeBuilder(string[] paths, string root) : this(paths, root, '\\')
		{
		}

		public BookmarkTreeNode[] Build()
		{
			List<BookmarkTreeNode> roots = new List<BookmarkTreeNode>();

			foreach (string path in Paths) {
				ProcessPath(path, roots);
			}

			foreach (var tn in roots.ToArray()) {
				AdjustPath(tn);
			}

			if (roots.Count == 1 & !string.IsNullOrEmpty(RootName)) {
				roots[0].Text = RootName;
			}

			return roots.ToArray();
		}

		/// <summary>
		/// Adjust path
		/// </summary>
		/// <param name="tn"></param>
		private void AdjustPath(BookmarkTreeNode tn)
		{
			// A node that already has a Path hands it to every ancestor whose Path is still empty,
			// and nodes with a Path are not descended into. Because ancestors are filled first by
			// earlier walks, a folder ends up with the Path of the first file reached in
			// depth-first order. Top-level nodes have no ParentNode, since the plain List they sit
			// in sets none.
			if (!string.IsNullOrEmpty(tn.Path)) {
				for (BookmarkTreeNode tt = tn.ParentNode; tt != null; tt = tt.ParentNode) {
					if (string.IsNullOrEmpty(tt.Path)) {
						tt.Path = tn.Path;
					}
				}
			} else {
				foreach (BookmarkTreeNode tnt in tn.Nodes) {
					AdjustPath(tnt);
				}
			}
		}

        private void ProcessPath(string path, IList<BookmarkTreeNode> roots)
		{
            // Every occurrence of Root is removed. With Root "C:\docs", the path "C:\docs\a\b.pdf"
            // becomes "\a\b.pdf" and splits into "a" and "b.pdf", and the "b.pdf" node under "a"
            // gets Path "\a\b.pdf".
            if (Root.Length > 0)
                path = path.Replace(Root, "");
			path = path.TrimEnd(new char[] { Separator });
			string[] paths = path.Split(new char[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
            
			for (int i = 0; i < paths.Length; i++) {
				BookmarkTreeNode tn = new BookmarkTreeNode(paths[i]);

				// Equality is by lower-cased text, so an existing node with the same name is
				// reused and the fresh one discarded; at child levels Add also sets ParentNode.
				if (!roots.Contains(tn)) {
					roots.Add(tn);
				}

				tn = roots[roots.IndexOf(tn)];

				if (i == paths.Length - 1) {
					tn.Path = path;
				}

				roots = tn.Nodes;
			}
		}

		public Dictionary<string, string> PdfToOrig { get; set; }
	}
}

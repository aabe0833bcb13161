/*
 * Builds a bookmark tree in which each node has a title, an Action that defaults to going to page
 * 1, and children kept in the order they were appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PdfNET
{
    public class Bookmark
    {
        private List<Bookmark> children = new List<Bookmark>();

        public String Title { get; set; }
        public Action Action { get; set; }

        /// <summary>
        /// ToArray returns a copy, so callers cannot change the child list through it.
        /// </summary>
        internal Bookmark[] _GetChildren() { return children.ToArray(); }

        public Bookmark()
        {
            this.Action = new Action();
        }

        /// <summary>
        /// Append child bookmark
        /// </summary>
        /// <param name="bm">Child bookmark</param>
        public void AppendChild(Bookmark bm)
        {
            children.Add(bm);
        }

    }
}

/*
 * Holds six document-information strings and copies the non-empty ones into a PDF being written or
 * stamped. Both Apply overloads go through the same Entries dictionary. A newly written document
 * gets PDF name keys with Unicode text strings. A stamped document gets its stamper's MoreInfo
 * dictionary filled instead.
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;

namespace PdfNET
{
    /// <summary>
    /// The document information of a resulting PDF document.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Metadata : ICloneable
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string Keywords { get; set; }
        public string Creator { get; set; }
        public string Producer { get; set; }

        public object Clone()
        {
            // MemberwiseClone is a shallow copy, but every field is an immutable string, so
            // changing the clone never changes the original.
            return MemberwiseClone();
        }

        /// <summary>
        /// Keys are the standard document-information entry names, so they can be used directly as
        /// PDF names or MoreInfo keys.
        /// </summary>
        private Dictionary<string, string> Entries()
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            entries["Title"] = Title;
            entries["Subject"] = Subject;
            entries["Author"] = Author;
            entries["Keywords"] = Keywords;
            entries["Creator"] = Creator;
            entries["Producer"] = Producer;
            return entries;
        }

        /// <summary>
        /// Writes each value that is set into the document information.
        /// </summary>
        internal void Apply(PdfWriter writer)
        {
            foreach (KeyValuePair<string, string> entry in Entries())
            {
                // Null and empty values are skipped, so an unset property adds no entry at all
                // rather than an empty one.
                if (!String.IsNullOrEmpty(entry.Value))
                {
                    writer.Info.Put(new PdfName(entry.Key), new PdfString(entry.Value, PdfObject.TEXT_UNICODE));
                }
            }
        }

        internal void Apply(PdfStamper stamper)
        {
            if (stamper.MoreInfo == null)
            {
                // The stamper may start with no MoreInfo, so one is created before the indexer
                // assignments below.
                stamper.MoreInfo = new System.util.NullValueDictionary<string, string>();
            }
            foreach (KeyValuePair<string, string> entry in Entries())
            {
                if (!String.IsNullOrEmpty(entry.Value))
                {
                    stamper.MoreInfo[entry.Key] = entry.Value;
                }
            }
        }
    }
}

/*
 * Holds the title and description shown in an image's hover note, plus a static counter shared by
 * every instance.
 */
using System;

namespace PdfNET
{
    public class Tooltip
    {
        internal static int Counter;

        internal int GetID()
        {
            return ++Counter;
        }
        //Title of tooltip
        public String Title { get; set; }
        //Description of tooltip
        public String Description { get; set; }

        public Tooltip()
        {
            // Empty defaults keep the Length checks in AddImage off null.
            Title =Description = "";
        }
    }
}

using System.Linq;

namespace PdfNET
{
    /// <summary>
    /// Represents an text stamp.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Stamp
    {
        public Stamp(string text, StampAlignment location)
        {
            this.text = text;
            this.location = location;
        }

        /// <summary>
        /// Defaults to empty text at the top-left corner, with both offsets at 0 mm.
        /// </summary>
        public Stamp()
            : this("", StampAlignment.TopLeft)
        {
        }

        StampAlignment location;
        int x;
        int y;
        string text = "";

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public StampAlignment Align
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Stamp relative horizontal position (mm)
        /// the coordinates depend on the Align.
        /// ex: if StampAlignment is TopRight than x means distance from right
        /// </summary>
        public int RelativeX
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Stamp relative vertical position (mm)
        /// the coordinates depend on the Align
        /// ex: if StampAlignment is TopRight than y means distance from top
        /// </summary>
        public int RelativeY
        {
            get { return y; }
            set { y = value; }
        }
    }
}

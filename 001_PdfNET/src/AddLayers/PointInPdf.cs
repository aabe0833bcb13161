namespace AddLayers
{
    /// <summary>
    /// The position of the secondary pdf, taking the primary as a reference: a plain X/Y pair;
    /// both coordinates start at 0.
    /// </summary>
    class PointInPdf
    {
        private float x = 0;

        public float X
        {
            get { return x; }
            set { x = value; }
        }

        private float y = 0;

        public float Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}

/*
 * Holds the six coefficients of a 2D affine transform, all zero by default. It exposes them as a
 * 3×3 row-major array whose last column is fixed at 0, 0, 1.
 */
using iTextSharp.text.pdf;
using System.Drawing.Drawing2D;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TransformationMatrix
    {
        private float a;
        private float b;
        private float c;
        private float d;
        private float e;
        private float f;
        public TransformationMatrix() { }
        /// <summary>
        /// True only when all six coefficients are zero, which is what the constructor and Empty
        /// produce. An identity matrix, with a and d equal to 1, is not empty.
        /// </summary>
        public bool IsEmpty { get{return this.a == 0 && this.b == 0 && this.c == 0 && this.d == 0 && this.e == 0 && this.f == 0;} }

        public float A{get{return this.a;}set{this.a = value;}}
        public float B { get { return this.b; } set { this.b = value; } }
        public float C { get { return this.c; } set { this.c = value; } }
        public float D { get { return this.d; } set { this.d = value; } }
        public float E { get { return this.e; } set { this.e = value; } }
        public float F { get { return this.f; } set { this.f = value; } }

        /// <summary>
        /// Each read builds a new array, so changing that array does not alter the matrix.
        /// </summary>
        public float[] Elements { get { return new float[]{a, b, 0, c, d, 0, e, f, 1}; } } 


        public static TransformationMatrix Scale(float scaleX, float scaleY)
        {
            // Example: Scale(2, 3) sets a to 2 and d to 3 and leaves the rest zero, so Elements
            // gives 2,0,0, 0,3,0, 0,0,1.
            return new TransformationMatrix { a=scaleX, d=scaleY };
        }

        public static TransformationMatrix Empty
        {
            // Returns a new instance per call, so a caller may change it without affecting others.
            get { return new TransformationMatrix(); }
        }
    }
}

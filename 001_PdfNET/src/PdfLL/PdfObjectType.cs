namespace PdfLL
{
    /// <summary>Possible pdf object datatypes</summary>
    public enum PdfObjectType
    {
        /// <summary>Pdf null type</summary>
        PdfNull = 0,
        /// <summary>Pdf boolean type</summary>
        PdfBoolean = 1,
        /// <summary>Pdf number type</summary>
        PdfNumber = 2,
        /// <summary>Pdf string type</summary>
        PdfString = 3,
        /// <summary>Pdf stream type</summary>
        PdfStream = 4,
        /// <summary> Pdf name type</summary>
        PdfName = 5,
        /// <summary>Pdf indirect reference type</summary>
        PdfIndirectReference = 6,
        /// <summary>Pdf dictionary type</summary>
        PdfDictionary = 7,
        /// <summary>Pdf array type</summary>
        PdfArray = 8
    }
}

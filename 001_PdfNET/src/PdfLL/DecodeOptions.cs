namespace PdfLL
{
    /// <summary> Specifies the decode options used when converting a pdf to text</summary>
    public enum DecodeOptions
    {
        /// <summary> No decode options are applied</summary>
        None = 0x00,

        /// <summary> Default decode options are applied</summary>
        Default = 0x01,

        /// <summary> Uses the win ansi encoding when converting a pdf to text</summary>
        WinAnsiEncoding = 0x02,

        /// <summary> Uses the mac roman encoding when converting a pdf to text</summary>
        MacRomanEncoding = 0x03,

        /// <summary> Uses the standard encoding when converting a pdf to text</summary>
        StandardEncoding = 0x04,

        /// <summary> Uses the pdf doc encoding when converting a pdf to text</summary>
        PDFDocEncoding = 0x05,
    }
}

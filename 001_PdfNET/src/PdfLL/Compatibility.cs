/*
 * Lists PDF versions 1.0 through 1.7, with Unknown as the first value.
 */
namespace PdfLL
{
    /// <summary> Pdf compatibility levels</summary>
    public enum Compatibility
    {
        Unknown,
        Pdf10,
        Pdf11,
        Pdf12,
        Pdf13,
        Pdf14,
        Pdf15,
        Pdf16,
        Pdf17
    }
}

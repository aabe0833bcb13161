namespace PdfLL
{
    /// <summary> Possible pdf document delimiters</summary>
    public enum Delimiter : byte
    {
        /// <summary> Left parenthesis - '('</summary>
        LeftPar = 0x28,

        /// <summary> Right parenthesis - ')'</summary>
        RightPar = 0x29,

        // <summary> Less than - '<'</summary>
        LT = 0x3C,
        // <summary> Greater than - '>'</summary>
        GT = 0x3E,
        // <summary> Left square parenthesis - '['</summary>
        LeftSqPar = 0x5B,
        // <summary> Right square parenthesis - ']'</summary>
        RightSqPar = 0x5D,
        // <summary> Left brace - '{'</summary>
        LeftBr = 0x7B,

        // <summary> Right brace - '}'</summary>
        RightBr = 0x7D,
        // <summary> Slash - '/'</summary>
        Slash = 0x2F,

        // <summary> Percent - '%'</summary>
        Percent = 0x25
    }
}

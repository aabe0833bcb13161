namespace PdfLL
{
    /// <summary> Pdf white space characters</summary>
    public enum WhiteSpace : byte
    {
        /// <summary> Null - '\0'</summary>
        Null = 0x00,

        /// <summary> Tab = '\t'</summary>
        Tab = 0x09,

        /// <summary> Newline - '\n'</summary>
        LF = 0x0A,

        /// <summary> Form feed - '\f'</summary>
        FF = 0x0c,

        /// <summary>Carriage return - '\r'</summary>
        CR = 0x0D,

        /// <summary> Space - ' '</summary>
        SP = 0x20
    }
}

/*
 * Classifies single bytes of PDF source as white space, delimiter, regular, digit, octal, sign or
 * dot. The white-space and delimiter sets are the underlying byte values of the WhiteSpace and
 * Delimiter enums, copied once into lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PdfLL
{
    public class PdfLex
    {
        /// <summary>
        /// Static field initializers run before this body, so both lists already exist here.
        /// </summary>
        static PdfLex()
        {
            foreach (byte val in System.Enum.GetValues(typeof(WhiteSpace)))
                whiteSpaces.Add(val);
            foreach (byte val in System.Enum.GetValues(typeof(Delimiter)))
                delimiters.Add(val);
        }

        private static List<byte> whiteSpaces = new List<byte>();
        private static List<byte> delimiters = new List<byte>();

        /// <summary>
        /// Each get builds a new array, so callers cannot change the shared lists through it.
        /// </summary>
        public static byte[] WhiteSpaces { get { return whiteSpaces.ToArray(); } }
        public static byte[] Delimiters { get { return delimiters.ToArray(); } }

        public static bool IsWhiteSpace(byte c)
        {
            return whiteSpaces.Contains(c);
        }

        public static bool IsDelimiter(byte c)
        {
            return delimiters.Contains(c);
        }

        /// <summary>
        /// Regular means any byte that is neither white space nor a delimiter.
        /// </summary>
        public static bool IsRegular(byte c)
        {
            return (!IsWhiteSpace(c) && !IsDelimiter(c));
        }

        /// <summary>
        /// With operators set, '+', '-' and '.' also pass, so every byte of a number such as "-.5"
        /// counts.
        /// </summary>
        public static bool IsDigit(byte c, bool operators)
        {
            char ch = (char)c;

            if ((ch >= '0') && (ch <= '9'))
                return true;

            if (!operators)
                return false;

            switch (ch)
            {
                case '+':
                case '-':
                case '.':
                    return true;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// True only for '0' through '7', the digits of PDF string escapes such as \053.
        /// </summary>
        public static bool IsOctal(byte c)
        {
            char ch = (char)c;

            if ((ch < '0') || (ch > '7'))
                return false;

            return true;
        }

        public static bool IsSign(byte c)
        {
            return ((c == '+') || (c == '-'));
        }

        public static bool IsDot(byte c)
        {
            return (c == '.');
        }

        public static string CRLF { get { return '\r'.ToString() + '\n'.ToString(); } }
        public static string LF { get { return '\n'.ToString(); } }
    }
}

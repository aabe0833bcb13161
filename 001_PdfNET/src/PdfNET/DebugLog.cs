/*
 * Static logging entry points tied to a fixed folder path; the type initializer calls CreateDir
 * once, before any Append or CopyTo call runs.
 */
using System;


namespace PdfNET
{
    class DebugLog
    {
        static string xx = "DebugLog";

        static string debugFolder = "c:\\temp\\pdfnetdebug";

        static DebugLog()
        {
            CreateDir();
        }


        public static void Append( string x )
        {
        }

        public static void Append(string x, Exception ex)
        {
        }


        public static void CopyTo(string filePath)
        {
        }

        public static void CreateDir()
        {
        }
    }
}

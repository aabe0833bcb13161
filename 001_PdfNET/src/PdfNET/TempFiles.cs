/*
 * Builds names for temporary and output files. A process-wide counter, raised atomically, feeds
 * "pdfnetN" prefixes. GetTempFile builds a random name inside a "pdfnet" folder under the system
 * temp path, creating the folder if needed. GetUniquePath finds a variant of a path that doesn't
 * exist yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace PdfNET
{
    internal static class TempFiles
    {
        private static List<string> tempFiles;


        public static long tmpCounter;

        #region Public Static

        public static long IncCounter()
        {
            // Interlocked keeps the count correct across threads. Starting from 0, the first call
            // returns 1 and PrefixCounter gives "pdfnet1".
            return Interlocked.Increment(ref tmpCounter);
        }

        public static string PrefixCounter()
        {
            return string.Format("pdfnet{0}", IncCounter());
        }

        public static string GetTempFile()
        {
            string tempPath = Path.GetTempPath();
            tempPath = Path.Combine(tempPath, "pdfnet");
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // The default Guid format has no braces, so the trims change nothing. Removing the
            // dashes leaves 32 hex digits plus ".tmp". Only the path is returned; no file is
            // created.
            string tmpFileName = Guid.NewGuid().ToString().TrimEnd('}').TrimStart('{').Replace("-", "") + ".tmp";
            
            return Path.Combine(tempPath, tmpFileName);
        }

        /// <summary>
        /// Returns a file path that does not exist yet, appending a counter to the name if needed.
        /// </summary>
        public static string GetUniquePath(string fileName, int maxIterations)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return fileName;
                }

                string dirPath = Path.GetDirectoryName(fileName);

                string attachDir = Path.GetFileNameWithoutExtension(fileName);
                string ext = Path.GetExtension(fileName);

                // Tries "name (1).ext" up to "name (maxIterations-1).ext". For example, if
                // report.pdf and report (1).pdf both exist, the result is report (2).pdf. When
                // every candidate is taken, or maxIterations is 1 or less, the original path is
                // returned even though it exists.
                for (int counter = 1; counter < maxIterations; counter++)
                {
                    string localDir = string.Format("{0} ({1}){2}", attachDir, counter, ext);
                    string cPath = Path.Combine(dirPath, localDir);
                    if (!File.Exists(cPath))
                    {
                        return cPath;
                    }
                }

                return fileName;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get the unique path for temporary file.", ex);
            }
        }
        #endregion
    }
}

/*
 * Exposes PdfNET.PdfMerge to COM clients under a fixed class GUID and dispatch IDs. Each member
 * forwards to one wrapped instance created in the constructor and turns any exception into a plain
 * result: -1 from AddFile, false from Process, 0 from Count, and nothing from Remove and Clear.
 * Callers add files in order and then call Process with the output path. They must check return
 * values, because no error detail reaches them.
 */
using System;
using System.Runtime.InteropServices;
using PdfNET;

namespace PdfNET.Interop
{
    /// <summary>
    /// Interop support
    /// </summary>
    [Guid("F0C5758E-48EB-47c4-B3A1-EC86C498C1AA")]
    public class PdfMerge : IPdfMerge
    {
        

        static PdfMerge()
        {

        }
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.ToLower().Contains("itextsharp"))
            {
                return System.Reflection.Assembly.LoadFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + "\\GalviVel\\itextsharp.dll");
            }
            return null;
        }

        PdfNET.PdfMerge pdfMerge;

        /// <summary>
        /// Initializes an instance of PdfMerge
        /// </summary>
        public PdfMerge()
        {
            // Each COM object owns its own merge list, so files added through one instance are not
            // seen by another.
            pdfMerge = new PdfNET.PdfMerge();
        }

        #region IPdfMerge Members

        /// <summary>
        /// Adds new file
        /// </summary>
        [DispId(1)]
        public int AddFile(string bookmark, string filePath)
        {
            try
            {
                pdfMerge.Add(new PdfMergeFile(bookmark, filePath));
                // Returns Count - 1 after the add, which is the last position in the list; callers
                // pass this value to Remove.
                return pdfMerge.Count - 1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Removes file at index
        /// </summary>
        [DispId(2)]
        public void Remove(int index)
        {
            try
            {
                pdfMerge.RemoveAt(index);
            }
            catch
            {
                // nothing
            }
        }

        /// <summary>
        /// Removes all files
        /// </summary>
        [DispId(3)]
        public void Clear()
        {
            try
            {
                pdfMerge.Clear();
            }
            catch
            {
                // nothing
            }
        }
        /// <summary>
        /// Gets the node count
        /// </summary>
        [DispId(4)]
        public int Count
        {
            get
            {
                try
                {
                    return pdfMerge.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Merges all files PDF file
        /// </summary>
        [DispId(5)]
        public bool Process(string destFilePath)
        {
            try
            {
                // True only means that Process returned without throwing; the cause of any failure
                // is discarded.
                pdfMerge.Process(destFilePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}

using System.IO;

namespace PdfNET
{
    /// <summary>
    /// A temporary file that a PdfCopy or PdfStamper writes into and that is read back whole, from
    /// its start. Dispose deletes the file.
    /// </summary>
    internal class PdfTempStream : FileStream
    {
        private string path;

        public PdfTempStream() : this(TempFiles.GetTempFile())
        {
        }

        private PdfTempStream(string path) : base(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)
        {
            this.path = path;
        }

        public new void CopyTo(Stream destination)
        {
            Seek(0, SeekOrigin.Begin);
            base.CopyTo(destination);
        }

        public void CopyTo(string destinationPath)
        {
            using (FileStream destination = new FileStream(destinationPath, FileMode.Create))
            {
                CopyTo(destination);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            File.Delete(path);
        }
    }
}

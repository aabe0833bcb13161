/*
 * Extracts the ZUGFeRD invoice XML embedded in a PDF, given as the only command-line argument, and
 * writes it beside the PDF. Main first hooks assembly resolution so that referenced assemblies can
 * be loaded from byte arrays in the project resources. Any failure during extraction is silently
 * ignored.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using PdfNET;

namespace ExtractZugferdXML
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // This is registered before ExtractZUGFERD runs, so a PDF library assembly the runtime
            // cannot find is looked up here.
            System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            if (args.Length == 1)
            {
                string arg = args[0];
                if (arg != string.Empty && File.Exists(arg))
                {
                    ExtractZUGFERD(arg);
                }
            }
        }

        static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // For example, "Some.Lib, Version=..." becomes "Some_Lib" after the dots are replaced
            // and the text is cut at the first comma.
            string resourceName = args.Name.Replace('.', '_');

            // the assemblyname may be revised by appending version information etc.
            int p = resourceName.IndexOf(',');
            if (p > 0)
                resourceName = resourceName.Substring(0, p);

            // try to load the specified assembly from resource 
            byte[] data = (byte[])Properties.Resources.ResourceManager.GetObject(resourceName, System.Globalization.CultureInfo.InvariantCulture);
            // Returning null lets the runtime report the load failure as usual.
            if (data != null && data.Length > 0)
                return System.Reflection.Assembly.Load(data);
            else
                return null;
        }

        static void ExtractZUGFERD(string pdfFilePath)
        {
            try
            {
                using (PdfDocument pdfDocument = PdfDocument.Open(pdfFilePath, true))
                {
                    foreach (EmbeddedFile file in pdfDocument.GetEmbeddedFiles())
                    {
                        if (file.Name == "ZUGFeRD-invoice.xml")
                        {
                            // For example, invoice.pdf becomes invoice.xml, and an existing file
                            // there is overwritten; only the first matching attachment is written.
                            File.WriteAllBytes(Path.ChangeExtension(pdfFilePath, ".xml"), file.GetStreamBytes());
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

    }
}

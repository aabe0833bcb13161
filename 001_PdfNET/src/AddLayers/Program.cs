/*
 * Lays one page of a second PDF over or under pages of a main PDF, choosing the method on
 * BasicAddUnderOverLay by name. The method's further arguments are typed from the rest of the
 * command line. The readers and the stamper are set on one BasicAddUnderOverLay instance before
 * the method runs. Closing the stamper afterwards writes the output file. Any failure prints only
 * its message on standard error and gives exit code 1.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using iTextSharp.text.pdf;

namespace AddLayers
{
    /// <summary>
    /// AddLayers.exe Method main.pdf layer.pdf out.pdf [the method's arguments in its order]:
    /// lays pages of layer.pdf over (a method ending in Overlay) or under the pages of main.pdf.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            try
            {
                if (args.Length < 4)
                    throw new ArgumentException("Usage: AddLayers.exe Method main.pdf layer.pdf out.pdf [arguments of the method]");

                // GetMethod(string) finds public methods only and matches the name
                // case-sensitively, so "onepageoddoverlay" is reported as no such method.
                MethodInfo method = typeof(BasicAddUnderOverLay).GetMethod(args[0]);
                if (method == null)
                    throw new ArgumentException("No such method: " + args[0]);
                ParameterInfo[] parameters = method.GetParameters();
                // The count must match exactly: the first four arguments are fixed, so a method
                // with six parameters needs ten arguments in all.
                if (parameters.Length != args.Length - 4)
                    throw new ArgumentException(args[0] + " takes " + parameters.Length + " arguments");

                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    // Nullable parameters are converted to their underlying type. Enums are parsed
                    // ignoring case, so "middle" works. Everything else is converted with the
                    // invariant culture, so "0.5" parses as a half whatever the machine's locale.
                    Type type = Nullable.GetUnderlyingType(parameters[i].ParameterType) ?? parameters[i].ParameterType;
                    values[i] = type.IsEnum ? Enum.Parse(type, args[i + 4], true) : Convert.ChangeType(args[i + 4], type, CultureInfo.InvariantCulture);
                }

                BasicAddUnderOverLay layers = new BasicAddUnderOverLay();
                layers.MainPdfReader = new PdfReader(args[1]);
                // Only the name's ending picks the reader: "...Underlay" fills UnderlayPdfReader
                // and every other name fills OverlayPdfReader.
                if (args[0].EndsWith("Underlay"))
                    layers.UnderlayPdfReader = new PdfReader(args[2]);
                else
                    layers.OverlayPdfReader = new PdfReader(args[2]);

                using (FileStream output = new FileStream(args[3], FileMode.Create))
                {
                    // The stamper must exist before Invoke because the invoked method draws
                    // through it; Close is what writes the stamped PDF into the stream.
                    layers.MainPdfStamper = new PdfStamper(layers.MainPdfReader, output);
                    method.Invoke(layers, values);
                    layers.MainPdfStamper.Close();
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Invoke wraps the method's own exception in TargetInvocationException, so it is
                // unwrapped to print the message the method threw rather than the reflection
                // wrapper's.
                Console.Error.WriteLine((ex is TargetInvocationException ? ex.InnerException : ex).Message);
                return 1;
            }
        }
    }
}

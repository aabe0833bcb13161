/*
 * Records process-wide licensing state. Unlock(uint, string) stores an id and key in internal
 * static fields that PdfNETLicenseProvider and PdfNETLicenseImpl read. The parameterless Unlock
 * and Lock split the calling assembly's full name into its simple name and public key token, then
 * store the token under that name (Unlock) or an empty string (Lock) as AppDomain data.
 * UnlockService sets PdfDemo.isService from the caller's identity, while UnlockDemo and
 * GetDemoText forward to PdfDemo.
 */
using System;
using System.Reflection;
using System.Linq;

namespace PdfNET
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class License
    {
        internal static uint licenseID = 0;
        internal static string licenseKey = "XXXX-XXXX-XXXX-XXXX-XXXX";

        public static void Unlock(uint licID, string licKey)
        {
            licenseID = licID;
            licenseKey = licKey;
        }

        public static void Unlock()
        {
            // GetCallingAssembly gives the assembly of the method that called Unlock, so the
            // result depends on the caller. For example, "MyApp, Culture=neutral,
            // PublicKeyToken=abc123" splits on commas into the name "MyApp" and the part "
            // PublicKeyToken=abc123", which yields the token.
            string strName = Assembly.GetCallingAssembly().GetName().ToString();
            string[] parts = strName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string name = "";
            string prtoken = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if (i == 0)
                {
                    name = parts[i];
                }
                else if (parts[i].Contains("PublicKeyToken"))
                {
                    // For an unsigned assembly the part reads "PublicKeyToken=null", so prtoken
                    // becomes the text "null" rather than staying empty.
                    prtoken = parts[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[1];
                }
            }

            // With a missing name or token, the method throws only when the current minute is
            // divisible by 3. Otherwise it goes on and stores whatever values were parsed.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(prtoken))
            {
                if (System.DateTime.Now.Minute % 3 == 0)
                {
                    throw new InvalidOperationException();
                }
            }

            // Trim removes the leading spaces that the comma split leaves on each part.
            AppDomain.CurrentDomain.SetData(name.Trim(), prtoken.Trim());
        }

        public static void UnlockService()
        {
            try
            {
                string strName = Assembly.GetCallingAssembly().GetName().ToString();
                string[] parts = strName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                string name = "";
                string prtoken = "";
                for (int i = 0; i < parts.Length; i++)
                {
                    if (i == 0)
                    {
                        name = parts[i];
                    }
                    else if (parts[i].Contains("PublicKeyToken"))
                    {
                        prtoken = parts[i].Split(new char[] { '=' },
                            StringSplitOptions.RemoveEmptyEntries)[1];
                    }
                }

                // Two routes set isService to true: the fixed name/token pair and a
                // PdfDemo.CheckFontMap match. Every other outcome, including an exception while
                // parsing, ends with false.
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(prtoken))
                {
                    if (name.ToLower() == "pdfaservice" && prtoken.ToLower() == "e04463ffd7ed4f35")
                    {
                        PdfDemo.isService = true;
                        return;
                    }
                    else if (PdfDemo.CheckFontMap(name, prtoken))
                    {
                        PdfDemo.isService = true;
                        return;
                    }
                }

                PdfDemo.isService = false;
            }
            catch
            {
                PdfDemo.isService = false;
            }
        }

        public static void UnlockDemo(string key)
        {
            PdfDemo.SetText(key);
        }

        public static void Lock()
        {
            string strName = Assembly.GetCallingAssembly().GetName().ToString();
            string[] parts = strName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string name = "";
            string prtoken = "";
            for (int i = 0; i < parts.Length; i++)
            {
                if (i == 0)
                {
                    name = parts[i];
                }
                else if (parts[i].Contains("PublicKeyToken"))
                {
                    prtoken = parts[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[1];
                }
            }

            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(prtoken))
            {

                if (System.DateTime.Now.Minute % 3 == 0)
                {
                    throw new InvalidOperationException();
                }
            }

            // Parses the caller exactly as Unlock does but stores an empty string under the name.
            AppDomain.CurrentDomain.SetData(name.Trim(), "");
        }

        public static string GetDemoText()
        {
            return PdfDemo.GetDemoText();
        }
    }
}

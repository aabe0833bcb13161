/*
 * PdfNETLicenseProvider hands out PdfNETLicenseImpl instances built from the id and key last
 * stored by License.Unlock. If construction fails, it rethrows or returns null depending on
 * allowExceptions. PdfNETLicenseImpl checks a dash-separated hex key: CheckFeature runs Check,
 * which verifies a checksum and the id and then returns the key's feature bits for a mask test.
 * Any parse or check failure comes out as "Invalid license key".
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace PdfNET
{
    /// <summary>
    /// PdfNET licenser (returns always valid license)
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class PdfNETLicenseProvider : LicenseProvider
    {
        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            try
            {
                return new PdfNETLicenseImpl(License.licenseID, License.licenseKey);
            }
            catch (Exception ex)
            {
                if (allowExceptions)
                {
                    throw ex;
                }

                return null;
            }
        }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    internal class PdfNETLicenseImpl : System.ComponentModel.License
    {
        #region License feature codes
        /// <summary>
        /// Clears this instance's key and id; a later CheckFeature then runs Check on "" and
        /// throws.
        /// </summary>
        public override void Dispose()
        {
            key = "";
            id = 0;
        }

        public override string LicenseKey
        {
            // Reads the static License.licenseKey, not this instance's key field.
            get { return License.licenseKey; }
        }


        private uint id;

        #endregion

        private string key = "";

        public PdfNETLicenseImpl(uint id, string key)
            : this()
        {
            this.id = id;
            this.key = key;
        }

        public PdfNETLicenseImpl()
        {
        }

        private static Features Check(string licenseKey, uint id, uint free)
        {
            try
            {
                // With the dashes removed, the key is cut by position: 0–3 checksum, 4–7 id, 8–11
                // free count, 12–19 features. A key shorter than 20 characters makes Substring
                // throw, and that error is caught below.
                string key = licenseKey.Replace("-", "");
                string hexFeatures = key.Substring(12, 8);
                string hexFreeInstances = key.Substring(8, 4);
                string hexID = key.Substring(4, 4);
                string xx = hexID + hexFreeInstances + hexFeatures;
                int a = 0;
                // The checksum is the sum of the character codes of the id, free and feature
                // fields, compared with the decoded first four characters. For example, "0" counts
                // as 48 and "A" as 65.
                foreach (char ch in xx)
                {
                    a += ch;
                }
                if (DecodeUint(key.Substring(0, 4)) != a)
                {
                    throw new Exception();
                }
                // A zero id or free count skips that comparison; CheckFeature always passes 0 for
                // free.
                if ((id != 0) && (DecodeUint(hexID) != id))
                {
                    throw new Exception();
                }
                if ((free != 0) && (DecodeUint(hexFreeInstances) != free))
                {
                    throw new Exception();
                }

                return (Features)DecodeUint(hexFeatures);
            }
            catch
            {
                throw new Exception("Invalid license key");
            }
        }

        private static uint DecodeUint(string str)
        {
            string str2 = str.Replace("-", "");
            string str3 = "";
            foreach (char ch in str2)
            {
                // Any character above 'F' becomes '0'. That includes lowercase a–f, since their
                // codes are higher than 'F'. For example, "1G2H" parses as 0x1020 = 4128. Other
                // characters below 'A' that aren't digits stay in the string and make uint.Parse
                // throw.
                if (ch > 'F')
                {
                    str3 = str3 + "0";
                }
                else
                {
                    str3 = str3 + ch.ToString();
                }
            }
            return uint.Parse(str3, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
        }

        internal bool CheckFeature(Features f)
        {
            // True only when every bit of f is set in the decoded features. A bad key throws
            // instead of returning false.
            return ((Check(key, id, 0) & f) == f);
        }
    }
}

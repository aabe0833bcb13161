using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace PdfLL {
    public class PdfDecryptor {
        private MD5CryptoServiceProvider md5;
        private PdfReader reader;

        private static readonly byte[] pad = {
                                                 (byte) 0x28, (byte) 0xBF, (byte) 0x4E, (byte) 0x5E, (byte) 0x4E, (byte) 0x75,
                                                 (byte) 0x8A, (byte) 0x41, (byte) 0x64, (byte) 0x00, (byte) 0x4E, (byte) 0x56,
                                                 (byte) 0xFF, (byte) 0xFA, (byte) 0x01, (byte) 0x08, (byte) 0x2E, (byte) 0x2E,
                                                 (byte) 0x00, (byte) 0xB6, (byte) 0xD0, (byte) 0x68, (byte) 0x3E, (byte) 0x80,
                                                 (byte) 0x2F, (byte) 0x0C, (byte) 0xA9, (byte) 0xFE, (byte) 0x64, (byte) 0x53,
                                                 (byte) 0x69, (byte) 0x7A
                                             };

        private static byte[] PadPassword(byte[] password) {
            byte[] result = new byte[32];

            List<byte> foo = new List<byte>(password);
            foo.AddRange(pad);

            foo.CopyTo(0, result, 0, 32);
            return result;
        }
        
        
        public PdfDecryptor(PdfReader reader) {
            if(reader == null)
                throw new ArgumentNullException("reader");

            this.md5 = new MD5CryptoServiceProvider();
            this.md5.Initialize();
            this.reader = reader;
        }


        public int ValidatePassword(string inputPassword) {
            return 0;
        }
    }
}

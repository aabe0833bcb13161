/*
 * Holds an MD5 hasher and the reader whose document is to be decrypted, and pads password bytes to
 * a fixed length of 32 with a built-in table.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace PdfLL {
    public class PdfDecryptor {
        private MD5CryptoServiceProvider md5;
        private PdfReader reader;

        /// <summary>
        /// Thirty-two fixed bytes that PadPassword places after the password to fill it out.
        /// </summary>
        private static readonly byte[] pad = {
                                                 0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75,
                                                 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56,
                                                 0xFF, 0xFA, 0x01, 0x08, 0x2E, 0x2E,
                                                 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80,
                                                 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53,
                                                 0x69, 0x7A
                                             };

        /// <summary>
        /// Appends the table to the password and keeps the first 32 bytes. A 5-byte password gives
        /// its 5 bytes followed by the first 27 table bytes. An empty password gives the table
        /// itself. A password of 32 bytes or more keeps only its first 32 bytes. A null password
        /// throws from the List constructor.
        /// </summary>
        private static byte[] PadPassword(byte[] password) {
            byte[] result = new byte[32];

            List<byte> padded = new List<byte>(password);
            padded.AddRange(pad);

            padded.CopyTo(0, result, 0, 32);
            return result;
        }
        
        
        public PdfDecryptor(PdfReader reader) {
            if(reader == null)
                throw new ArgumentNullException("reader");

            // The hasher is created and initialized once per decryptor and is tied to this reader.
            this.md5 = new MD5CryptoServiceProvider();
            this.md5.Initialize();
            this.reader = reader;
        }


        public int ValidatePassword(string inputPassword) {
            return 0;
        }
    }
}

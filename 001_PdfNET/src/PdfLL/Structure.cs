/*
 * Holds the structural pieces the reader fills while opening a file: the version from the header,
 * the xref entries with the indirect objects found at their offsets, and the merged trailer. When
 * the trailer has an Encrypt entry, a PdfEncryption checks whether the dictionary describes one of
 * the two supported standard settings. PdfReader creates PdfXref and PdfTrailer before reading and
 * calls FinalizeRead once every xref section is merged.
 */
using System;
using System.Collections.Generic;

namespace PdfLL {
    public class PdfVersionException : PdfException {
        public PdfVersionException(string message) : base(message) { }
    }

    public class PdfVersion {
        private Compatibility ver;

        private string unknownVersion = "";

        /// <summary>
        /// Unknown is refused here, since a known version is expected from this public constructor.
        /// </summary>
        public PdfVersion(Compatibility v) {
            if (v == Compatibility.Unknown)
                throw new ArgumentOutOfRangeException("v");
            ver = v;
        }

        internal PdfVersion(string v) {
            try {
                // The minor digits map one above their value: PDF-1.4 gives vNum 4 and
                // Compatibility value 5, and ToString subtracts the 1 again. Text without the
                // PDF-1. prefix is kept as is and leaves ver at its default. A non-numeric suffix
                // becomes a PdfVersionException, which Open reports as an invalid version.
                if (v.StartsWith("PDF-1.")) {
                    int vNum = int.Parse(v.Substring(6));

                    ver = (Compatibility)(vNum + 1);
                } else {
                    unknownVersion = v;
                }
            } catch {
                throw new PdfVersionException("Invalid PDF version");
            }
        }

        public override string ToString() {
            if (ver == Compatibility.Unknown)
                return unknownVersion;
            return string.Format("PDF-1.{0}", ((int)ver - 1));
        }

        public Compatibility Compatibility {
            get { return ver; }
        }
    }

    public class PdfXrefEntry {
        private long offset;
        private long generation;
        private bool free;

        public PdfXrefEntry(long offset, long generation, bool free) {
            this.offset = offset;
            this.generation = generation;
            this.free = free;
        }

        public PdfXrefEntry(long offset, long generation) : this(offset, generation, false) { }

        public long Offset {
            get { return offset; }
        }

        public long Generation {
            get { return generation; }
        }

        public bool IsFree {
            get { return free; }
        }

        public override string ToString() {
            // Formats the entry like a table line: offset 17, generation 0, in use gives
            // 0000000017 00000 n.
            return String.Format("{0:D10} {1:D5} {2}", offset, generation, free ? 'f' : 'n');
        }
    }

    public class PdfXref {
        private PdfReader reader;

        /// <summary>
        /// Both lists are filled by PdfReader.ReadXref. GetPdfObject searches IndirectObjects and
        /// caches parsed values on its items.
        /// </summary>
        private List<PdfXrefEntry> entries = new List<PdfXrefEntry>();
        private List<PdfIndirectObject> indirectObjects = new List<PdfIndirectObject>();

        internal PdfXref(PdfReader reader) {
            this.reader = reader;
        }

        internal void SolveIndirectObjects() {
        }

        public IList<PdfXrefEntry> Entries {
            get { return entries; }
        }

        public IList<PdfIndirectObject> IndirectObjects {
            get { return indirectObjects; }
        }
    }

    public class PdfTrailer : PdfDictionary {
        private PdfReader reader;
        private PdfEncryption encrypt;

        internal PdfTrailer(PdfReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Resolves Encrypt only after the xref lists are complete. encrypt stays null unless the
        /// entry resolves to a dictionary.
        /// </summary>
        internal void FinalizeRead() {

            if (ContainsKey(PdfName.Encrypt)) {
                PdfDictionary tmpencr = reader.GetPdfObject(this[PdfName.Encrypt]) as PdfDictionary;
                if (tmpencr != null)
                    encrypt = new PdfEncryption(tmpencr, reader);
            }
        }

        public PdfEncryption Encrypt {
            get { return encrypt; }
        }

        /// <summary>
        /// True whenever an encryption dictionary was found, even if PdfEncryption marked it
        /// unsupported.
        /// </summary>
        public bool IsEncrypted {
            get { return Encrypt != null; }
        }
    }
    public class PdfEncryption : PdfDictionary {
        private PdfName filter;
        private PdfNumber v;
        private PdfNumber length;
        private PdfString o;
        private PdfString u;
        private PdfNumber p;
        private PdfBoolean encryptMetadata;
        private PdfReader reader;
        private bool isUnsupported = true;


        /// <summary>
        /// Copies the dictionary, then checks Filter, V and Length in turn. Any missing value, or
        /// any value outside the accepted pairs, returns early with isUnsupported still true and P,
        /// O, U and EncryptMetadata left null.
        /// </summary>
        internal PdfEncryption(PdfDictionary other, PdfReader reader) {
            this.reader = reader;
            this.CopyFrom(other);

            filter = reader.GetPdfObject(this[PdfName.Filter]) as PdfName;
            if (filter == null) return;

            v = reader.GetPdfObject(this[PdfName.V]) as PdfNumber;
            if (v == null) return;

            length = reader.GetPdfObject(this[PdfName.Length]) as PdfNumber;
            if (length == null) return;

            // V=2 with Length 40 passes these two checks but matches neither IsStd40 nor IsStd128,
            // so it stays unsupported.
            if (v.IntegerValue != 1 && v.IntegerValue != 2) return;
            if (length.IntegerValue != 40 && length.IntegerValue != 128) return;

            if (!this.IsStd128 && !this.IsStd40) return;

            p = reader.GetPdfObject(this[PdfName.P]) as PdfNumber;
            o = reader.GetPdfObject(this[PdfName.O]) as PdfString;
            u = reader.GetPdfObject(this[PdfName.U]) as PdfString;
            // A dictionary without EncryptMetadata is treated as true.
            if (this.ContainsKey(PdfName.EncryptMetadata))
                encryptMetadata = reader.GetPdfObject(this[PdfName.EncryptMetadata]) as PdfBoolean;
            else
                encryptMetadata = new PdfBoolean(true); //By default

            isUnsupported = false;
        }

        /// <summary>
        /// Needs V and Length to have been found, since both are read here.
        /// </summary>
        public bool IsStd40 {
            get { return v.IntegerValue == 1 && length.IntegerValue == 40; }
        }

        public bool IsStd128 {
            get { return v.IntegerValue == 2 && length.IntegerValue == 128; }
        }

        public bool IsSupported {
            get { return !isUnsupported; }
        }

        public PdfString O {
            get { return o; }
        }

        public PdfString U {
            get { return u; }
        }

        public PdfNumber P {
            get { return p; }
        }

        public PdfNumber V {
            get { return v; }
        }

        public PdfBoolean EncryptMetadata {
            get { return encryptMetadata; }
        }

    }

}

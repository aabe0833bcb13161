// Stands in for the iTextSharp 4 type names that PdfNET calls and the served iTextSharp.LGPLv2.Core
// renamed.
global using ICC_Profile = iTextSharp.text.pdf.IccProfile;
global using PdfICCBased = iTextSharp.text.pdf.PdfIccBased;
global using PRIndirectReference = iTextSharp.text.pdf.PrIndirectReference;
global using PRStream = iTextSharp.text.pdf.PrStream;
global using PRAcroForm = iTextSharp.text.pdf.PrAcroForm;

using System;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa
{
	/// <summary> PDF/A-1 compliance errors</summary>
	[ComVisible(false)]
	public enum PdfAError
	{
		/// <summary>PDF/A conversion error</summary>
		ConversionError,
		/// <summary>Implementation required to determine compliance</summary>
		NotImplemented,

		/// <summary>File Trailer Dictionary - shall not contain the Encrypt key</summary>
		TrailerEncrypted,
		/// <summary>File Trailer Dictionary - ID shall be present (Table 15)</summary>
		TrailerIDMissing,

		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogAdditionalActions,
		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogLangMissing,
		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogMetadata,
		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogNamesEmbeddedFiles,
		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogNamesJavaScript,
		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogOptionalContent,
		/// <summary>Catalog Dictionary (Table 7)</summary>
		CatalogOutputIntentsMissing,

		/// <summary>Output Intents Dictionary (Table 14)</summary>
		OutputIntentSubtype,
		/// <summary>Output Intents Dictionary (Table 14)</summary>
		OutputConditionIdentifierMissing,
		/// <summary>Output Intents Dictionary (Table 14)</summary>
		OutputConditionIdentifierInfoMissing,
		/// <summary>Output Intents Dictionary (Table 14)</summary>
		OutputProfileMissing,

		/// <summary>Color Profile definitions should be clear (6.2.3)</summary>
		ColorProfileNotClear,

		/// <summary>StructTreeRoot (6.8)</summary>
		CatalogStructTreeRootMissing,

		/// <summary>Font dictionary (6.3.2)</summary>
		FontDictionary,
		/// <summary>Font dictionary (6.3.2)</summary>
		FontUnknown,
		/// <summary>Font dictionary (6.3.2)</summary>
		FontNotEmbedded,
		/// <summary>Font dictionary (6.3.2)</summary>
		FontDescriptor,
		/// <summary>Font dictionary (6.3.2)</summary>
		FontEmbeddedIncorrect,
		/// <summary>Font dictionary (6.3.2)</summary>
		FontToUnicode,

		/// <summary>AcroForm dictionary (6.9)</summary>
		AcroFormNeedAppearance,
		/// <summary>AcroForm dictionary (6.9)</summary>
		AcroFormFieldAA,

		/// <summary>Annot dictionary (6.5)</summary>
		AnnotDictionary,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotNotSupported,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotProhibited,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotAdditionalAction,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotTransparency,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotFlag,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotContents,
		/// <summary>Annot dictionary (6.5)</summary>
		AnnotIC,

		/// <summary>Action dictionary (6.6)</summary>
		ActionDictionary,
		/// <summary>Action dictionary (6.6)</summary>
		ActionNotSupported,
		/// <summary>Action dictionary (6.6)</summary>
		ActionProhibited,

		/// <summary>Outline dictionary (6.7.2)</summary>
		OutlineDictionary,

		/// <summary>Use of non-conforming extended graphics state resource
		/// dictionary (6.4)</summary>
		ExtGState,

		/// <summary>Use of prohibited XObjects (6.2.4)</summary>
		XObject,

		/// <summary>Use of non-conforming rendering intent (6.2.5)</summary>
		RenderingIntent,

		/// <summary>Use of non-conforming content streams (6.2.2)</summary>
		ContentStreamOperator,
		/// <summary>Use of non-conforming content streams (6.2.2)</summary>
		ContentStreamDictionary,
		/// <summary>Use of non-conforming content streams (6.2.2)</summary>
		XObjectImage,
		/// <summary>Use of non-conforming LZWDecode filter (6.1.10)</summary>
		FilterNotSupported,
		
		/// <summary>Use of non-conforming transparency group (6.4)</summary>
		TransparencyGroup,

		/// <summary>Use of all pages object in object catalog (6.1.9)</summary>
		PageAdditionalAction,
		
		/// <summary>Check if all colors have been converted</summary>
		ColorInfoNotClear,

		/// <summary>Glyph stream is not false embedded (6.3.6)</summary>
		CIDToGIDMapMissing,
		/// <summary>Glyph set is not false embedded (6.3.5)</summary>
		CIDSetMissing,
		/// <summary>Glypf set is not false embedded (6.3.5)</summary>
		CharSetMissing,
		/// <summary>Widths array for font is missing (6.3.6)</summary>
		FontWidthsMissing
	}
}

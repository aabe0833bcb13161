using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PdfNET.Pdfa {
    
    /// <summary>
    /// Represents PDF/A converter other options
    /// </summary>
    [ComVisible(false)]
    public class OtherOptions {
        /// <summary>
        /// Every option defaults to true, so a new instance removes or adjusts all it can.
        /// </summary>
        bool recompressStreams = true;
        bool removeEmbeddedFiles = true;
        /// <summary>
        /// Stored only; the property is marked Obsolete.
        /// </summary>
        bool removeExternalRefs = true;
        bool removeTransparency = true;
        /// <summary>
        /// Stored only; the property is marked Obsolete.
        /// </summary>
        bool removeMultimediaElements = true;
        bool removeJS = true;
        bool removeNotAllowedActions = true;
        bool removeAdditionalActions = true;
        bool removeOptionalContent = true;
        bool adjustAnnotations = true;
        bool removeNotAllowedAnnotations = true;
        bool adjustBookmark = true;
        bool adjustExtGS = true;


        /// <summary>
        /// Initialize instance with default values
        /// </summary>
        public OtherOptions() {
            
        }

        /// <summary>
        /// Gets or sets if streams want to recompress as FlateDecodes
        /// </summary>
        public bool RecompressStreams {
            // Carries no DisplayName, unlike the other options.
            get {
                return recompressStreams;
            }
            set {
                recompressStreams = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if emdeded files want to remove
        /// </summary>
        [DisplayName("Remove embeded files")]
        public bool RemoveEmbeddedFiles {
            get {
                return removeEmbeddedFiles;
            }
            set {
                removeEmbeddedFiles = value;
            }
        }
        
        /// <summary>
        /// Not used
        /// </summary>
        [System.Obsolete("This property is not used")]
        public bool RemoveExternalReferences {
            get {
                return removeExternalRefs;
            }
            set {
                removeExternalRefs = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if transparency want to remove
        /// </summary>
        [DisplayName("Remove transparency")]
        public bool RemoveTransparency {
            get {
                return removeTransparency;
            }
            set {
                removeTransparency = value;
            }
        }
        
        /// <summary>
        /// Not used
        /// </summary>
        [System.Obsolete("This property is not used")]
        public bool RemoveMultimediaElements {
            get {
                return removeMultimediaElements;
            }
            set {
                removeMultimediaElements = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if JavaScripts want to remove
        /// </summary>
        [DisplayName("Remove JavaScript")]
        public bool RemoveJavaScript {
            get {
                return removeJS;
            }
            set {
                removeJS = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if not A1 complaint actions want to remove
        /// </summary>
        [DisplayName("Remove not allowed actions")]
        public bool RemoveNotAllowedActions {
            get {
                return removeNotAllowedActions;
            }
            set {
                removeNotAllowedActions = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if additional actions want to remove
        /// </summary>
        [DisplayName("Remove additional actions")]
        public bool RemoveAdditionalActions {
            get {
                return removeAdditionalActions;
            }
            set {
                removeAdditionalActions = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if optional content want to remove
        /// </summary>
        [DisplayName("Remove optional content")]
        public bool RemoveOptionalContent {
            get {
                return removeOptionalContent;
            }
            set {
                removeOptionalContent = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if annotations want to adjust. Currently only adjusts Widget-s.
        /// </summary>
        [DisplayName("Adjust annotations")]
        public bool AdjustAnnotations {
            get {
                return adjustAnnotations;
            }
            set {
                adjustAnnotations = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if not allowed annotations want to remove
        /// </summary>
        [DisplayName("Remove not allowed annotations")]
        public bool RemoveNotAllowedAnnotations {
            get {
                return removeNotAllowedAnnotations;
            }
            set {
                removeNotAllowedAnnotations = value;
            }
        }
        
        /// <summary>
        /// Gets or sets if bookmarks want to adjust. Adds destination if implicit GoTo action is used
        /// </summary>
        [DisplayName("Adjust bookmarks")]
        public bool AdjustBookmarks {
            get {
                return adjustBookmark;
            }
            set {
                adjustBookmark = value;
            }
        }

        /// <summary>
        /// Gets or sets if ExtGState want to adjust. Converts halftone to halftone dictionary
        /// </summary>
        [DisplayName("Adjust ExtGState")]
        public bool AdjustExtGState {
            get {
                return adjustExtGS;
            }
            set {
                adjustExtGS = value;
            }
        }
    }
}

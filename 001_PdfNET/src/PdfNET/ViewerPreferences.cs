using System.Drawing.Printing;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace PdfNET
{
  /// <summary>
  /// Specifies how the PDF should be displayed when opened in a viewer application.
  /// </summary>
  public class ViewerPreferences
  {
    #region Properties

    /// <summary>
    /// Gets or sets the page layout to use when the PDF is opened in a viewer application.
    /// </summary>
    public PageLayoutMode PageLayout
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets a value indicating if and how the navigation pane is displayed
    /// when the PDF is oppened in a viewer application.
    /// </summary>
    public PageMode PageMode
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the visual preferences to apply when the PDF is oppened in a viewer application.
    /// </summary>
    public ReaderPreferences Preferences
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets how the document is to be displayed when first open in the viewer.
    /// </summary>
    public PageFitMode FitMode
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the page number to open the PDF to when it is opened in the viewer.
    /// </summary>
    public int OpenToPage
    {
      get;
      set;
    }

    #endregion

    #region Construction

    /// <summary>
    /// Creates a new instance of the ViewerPreferences class.
    /// </summary>
    public ViewerPreferences()
    {
      // NotSet values add nothing to the output, so the reader's own defaults stay in force.
      this.PageLayout = PageLayoutMode.NotSet;
      this.PageMode = PageMode.NotSet;
      this.Preferences = ReaderPreferences.NotSet;
      this.FitMode = PageFitMode.NotSet;
      // Page numbers are one-based, so the default opens at the first page.
      this.OpenToPage = 1;
    }

    #endregion

    /// <summary>
    /// Applies the settings to a stamped PDF when stamper is set, otherwise to a new PDF through
    /// writer. reader may be null for a new PDF, in which case pageHeight gives the page height.
    /// writer must be non-null whenever FitMode is set, even on the stamper path.
    /// </summary>
    internal void Apply(PdfStamper stamper, PdfWriter writer, PdfReader reader, float pageHeight)
    {
      bool needToApply = false;
      if (this.FitMode != PageFitMode.NotSet)
      {
        PdfDestination destination = null;
        switch (this.FitMode)
        {
          case PageFitMode.FitWidth:
            // FITH takes the top coordinate of the view. Placing it 10 units above page 1's height
            // shows the whole top edge, e.g. 792 + 10 = 802 for a Letter page. The height always
            // comes from page 1, even when OpenToPage points elsewhere.
            destination = new PdfDestination(PdfDestination.FITH, (reader != null ? reader.GetPageSizeWithRotation(1).Height : pageHeight) + 10f);
            break;

          case PageFitMode.FitHeight:     // Fit Height
            // FITV takes the left coordinate, so 0 keeps the left edge in view.
            destination = new PdfDestination(PdfDestination.FITV, 0f);
            break;

          case PageFitMode.BestFit:
            destination = new PdfDestination(PdfDestination.FIT);
            break;
        }
        // An enum value with no case leaves destination null, and no open action is set.
        if (destination != null)
        {
          // The open action targets OpenToPage, which is not checked against the page count.
          var page = iTextSharp.text.pdf.PdfAction.GotoLocalPage(this.OpenToPage, destination, writer);
          writer.SetOpenAction(page);
          needToApply = true;
        }
      }

      // Layout, page mode and reader flags are combined into one bit mask. If it stays zero, the
      // existing viewer preferences are never overwritten.
      var viewerPrefs = 0;
      if (this.PageLayout != PageLayoutMode.NotSet)
      {
        switch (this.PageLayout)
        {
          case PageLayoutMode.OneColumn:
            viewerPrefs |= PdfWriter.PageLayoutOneColumn;
            break;

          case PageLayoutMode.SinglePage:
            viewerPrefs |= PdfWriter.PageLayoutSinglePage;
            break;

          case PageLayoutMode.TwoColumnLeft:
            viewerPrefs |= PdfWriter.PageLayoutTwoColumnLeft;
            break;

          case PageLayoutMode.TwoColumnRight:
            viewerPrefs |= PdfWriter.PageLayoutTwoColumnRight;
            break;

          case PageLayoutMode.TwoPageLeft:
            viewerPrefs |= PdfWriter.PageLayoutTwoPageLeft;
            break;

          case PageLayoutMode.TwoPageRight:
            viewerPrefs |= PdfWriter.PageLayoutTwoPageRight;
            break;
        }
      }

      if (this.PageMode != PageMode.NotSet)
      {
        switch (this.PageMode)
        {
          case PageMode.UseNone:
            viewerPrefs |= PdfWriter.PageModeUseNone;
            break;

          case PageMode.UseOutlines:
            viewerPrefs |= PdfWriter.PageModeUseOutlines;
            break;

          case PageMode.UseThumbs:
            viewerPrefs |= PdfWriter.PageModeUseThumbs;
            break;

          case PageMode.FullScreen:
            viewerPrefs |= PdfWriter.PageModeFullScreen;
            break;

          case PageMode.UseLayers:
            viewerPrefs |= PdfWriter.PageModeUseOC;
            break;

          case PageMode.UseAttachments:
            viewerPrefs |= PdfWriter.PageModeUseAttachments;
            break;
        }
      }

      // Each flag is tested on its own, so any combination of reader preferences can be set
      // together.
      if ((this.Preferences & ReaderPreferences.CenterWindow) == ReaderPreferences.CenterWindow)
        viewerPrefs |= PdfWriter.CenterWindow;

      if ((this.Preferences & ReaderPreferences.DisplayDocTitle) == ReaderPreferences.DisplayDocTitle)
        viewerPrefs |= PdfWriter.DisplayDocTitle;

      if ((this.Preferences & ReaderPreferences.FitWindow) == ReaderPreferences.FitWindow)
        viewerPrefs |= PdfWriter.FitWindow;

      if ((this.Preferences & ReaderPreferences.HideMenubar) == ReaderPreferences.HideMenubar)
        viewerPrefs |= PdfWriter.HideMenubar;

      if ((this.Preferences & ReaderPreferences.HideToolbar) == ReaderPreferences.HideToolbar)
        viewerPrefs |= PdfWriter.HideToolbar;

      if ((this.Preferences & ReaderPreferences.HideWindowUI) == ReaderPreferences.HideWindowUI)
        viewerPrefs |= PdfWriter.HideWindowUI;


      if (stamper != null)
      {
        // The stamper is only touched when an open action or at least one preference was set.
        if (needToApply || viewerPrefs != 0)
        {
          if (viewerPrefs != 0)
            stamper.ViewerPreferences = viewerPrefs;
          stamper.MarkUsedByZforis(reader.Catalog);
        }
      }
      else if (writer != null)
      {
        if (viewerPrefs != 0)
          writer.ViewerPreferences = viewerPrefs;
      }

    }
  }
}

using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Framework;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Skinning;
using Point = Eto.Drawing.Point;
using Grasshopper2.Eto.Forms;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// A small, frameless search popup for inserting <see cref="Function"/>s into a
  /// <see cref="FunctionEditorControl"/>. Mirrors the over-canvas add box in intent but carries no
  /// <see cref="Editor"/>/owner context; the insertion is handed back as a <see cref="Type"/>.
  /// </summary>
  internal sealed class FunctionSearchPopup : Form
  {
    #region Constants
    #region Fields
    private const int MaximumResults = 6;
    private const int ContentWidth = 250;
    private const float CardRadius = 8.0f;
    private const int CardInset = 4;
    private const int SearchGap = 4;
    private readonly PointF _anchor;
    private readonly Action<Type> _insert;
    private readonly TextBox _searchBox;
    private readonly PopupSearchResults _results;
    private readonly Panel _resultsPanel;
    #endregion

    #region Preview rendering
    /// <summary>
    /// The width in pixels of a rendered <see cref="Function"/> preview.
    /// </summary>
    private const int PreviewWidth = 200;

    /// <summary>
    /// The height in pixels of a rendered <see cref="Function"/> preview.
    /// </summary>
    private const int PreviewHeight = 130;

    /// <summary>
    /// The oversampling factor applied to every preview, scaling world coordinates and hairline
    /// widths up so the bitmap stays crisp once it is scaled to the results panel.
    /// </summary>
    private const float PreviewScale = 2;

    /// <summary>
    /// Previews flattened onto the background they were last drawn against.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<Guid, Bitmap> _previews =
      new System.Collections.Generic.Dictionary<Guid, Bitmap>();

    /// <summary>
    /// The background that <see cref="_previews"/> were composited against. A theme change
    /// invalidates the cache.
    /// </summary>
    private static Color _previewBackground;
    #endregion
    #endregion

    #region Constructors
    /// <summary>
    /// Instantiate a new search popup. The window and every result row are built up front and kept
    /// alive; only <see cref="Form.Location"/>, <see cref="Form.ClientSize"/> and the result rows
    /// change as the query does.
    /// </summary>
    /// <param name="anchor">The canvas position about which the popup will be centred.</param>
    /// <param name="initialSearch">An opening search string for the box, or null or empty.</param>
    /// <param name="insert">The action invoked with the selected <see cref="Type"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="insert"/> is null.</exception>
    public FunctionSearchPopup(PointF anchor, string initialSearch, Action<Type> insert)
    {
      _anchor = anchor;
      _insert = insert ?? throw new ArgumentNullException(nameof(insert));

      Resizable = false;
      ShowActivated = true;
      ShowInTaskbar = false;
      WindowStyle = WindowStyle.None;

      _searchBox = CreateSearchBox(initialSearch);
      _results = new PopupSearchResults
      {
        CornerRadius = 4f,
        FramelessPreviews = true
      };
      // Any mouse press on the results inserts whatever entry is currently indicated.
      _results.MouseDown += (_, _) => InsertFunction();
      _resultsPanel = new Panel
      {
        Content = _results,
        Padding = new Padding(0, 0, 0, SearchGap),
        Visible = false
      };

      var layout = new StackLayout
      {
        Padding = 0,
        Spacing = 0,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new StackLayoutItem(_resultsPanel, true),
          new StackLayoutItem(_searchBox)
        }
      };

      // The opening size uses the search box alone; ResizePopup then grows it upward as results
      // appear.
      BorderlessPopup.Dress(this, layout, new Size(ContentWidth, HeightDueToSearch), CardRadius, CardInset);

      _searchBox.Focus();
      LostFocus += LostFocusHandler;
      // Resized again once loaded, because the box's real height may only be known after layout.
      LoadComplete += (_, _) => ResizePopup();
      Shown += (_, _) => UpdateSearch();
      ResizePopup();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Create the search input box, mirroring the over-canvas add box's text and key handling.
    /// </summary>
    private TextBox CreateSearchBox(string initialSearch)
    {
      var box = new TextBox
      {
        Text = initialSearch ?? string.Empty,
        PlaceholderText = "Search functions",
        TextAlignment = TextAlignment.Center
      };
      // The caret is placed at the end so typing continues the initial search rather than
      // replacing it.
      box.Selection = new Range<int>(box.Text.Length, box.Text.Length);
      box.KeyDown += TextKeyDownHandler;
      box.TextChanged += (_, _) => UpdateSearch();
      box.Height = (int)box.GetPreferredSize().Height;
      box.Width = ContentWidth;
      return box;
    }

    /// <summary>
    /// Refresh the search results against the current text.
    /// </summary>
    private void UpdateSearch()
    {
      _results.Clear();

      var terms = ObjectProxies.SanitiseSearchQuery(_searchBox.Text, out var includeHidden, out var includeObsolete);
      // An empty or sanitised-away query leaves the list cleared and loads no results.
      if (terms.Length > 0)
      {
        // At most MaximumResults entries with the best scores are kept.
        var proxies = new Maths.MaximumSearchMultiple<FunctionProxy>(MaximumResults);
        foreach (var proxy in FunctionProxies.Proxies)
        {
          if (proxy.Obsolete && !includeObsolete)
            continue;
          if (proxy.Nomen.Rank == Rank.Hidden && !includeHidden)
            continue;

          proxies.Consider(proxy.SearchableNomen.Valence(terms).Valence, proxy);
        }

        foreach (var proxy in proxies.Values)
          _results.LoadFunctions([proxy]);
      }

      if (_results.Count == 0)
        _results.HidePreview();

      _results.InvalidateSafe();

      ResizePopup();
    }

    /// <summary>
    /// The grid drawn behind every <see cref="Function"/> preview. A tight, unthemed grid is used.
    /// </summary>
    private static OrthoGrid PreviewGrid
    {
      get
      {
        var line = LineStyle.DefaultTight
          .WithSpacing(4)
          .WithFrequency(5);
        return OrthoGrid.DefaultTight
          .WithLines(line, line)
          .WithAxisColours(Colors.DimGray, Colors.DimGray);
      }
    }

    /// <summary>
    /// Draw a preview of a <see cref="Function"/> over a grid. Previews are cached per
    /// <see cref="FunctionProxy"/> until the background colour changes.
    /// </summary>
    /// <param name="proxy">The Function to preview.</param>
    /// <returns>The rendered preview.</returns>
    internal static Bitmap DrawPreview(FunctionProxy proxy)
    {
      var background = SystemColors.Control;
      // Previews are baked onto the background, so a theme change would leave stale ones; the
      // whole cache is dropped whenever the colour differs.
      if (background != _previewBackground)
      {
        _previews.Clear();
        _previewBackground = background;
      }

      if (_previews.TryGetValue(proxy.Id, out var cached))
        return cached;

      // The bitmap is oversampled; for example 200 by 130 at a scale of 2 gives a 400 by 260 pixel
      // image.
      var bitmap = new Bitmap((int)(PreviewWidth * PreviewScale), (int)(PreviewHeight * PreviewScale), PixelFormat.Format32bppRgba);
      using (var graphics = new Graphics(bitmap))
      {
        graphics.AntiAlias = true;
        graphics.FillRectangle(background, 0, 0, bitmap.Width, bitmap.Height);
        graphics.ScaleTransform(PreviewScale, PreviewScale);

        try
        {
          // Functions that cannot be created, or that have no Ui, leave a bitmap filled with the
          // background only.
          if (Activator.CreateInstance(proxy.Type) is Function function && function.Ui != null)
          {
            function.DomainEstimate(out var xMin, out var xMax, out var yMin, out var yMax);

            // A disposable editor sized like the preview.
            var editor = new FunctionEditorBase(new FrameF(
              new RectangleF(0, 0, PreviewWidth, PreviewHeight),
              xMin, xMax, yMin, yMax))
            {
              ShowGrips = false
            };
            editor.Add(new[] { function.Ui });
            editor.DrawGridAndGraphs(Eto.Drawing.Context.CreateFromGraphics(graphics, background), PreviewGrid);
          }
        }
        catch (Exception exception)
        {
          Logger.Add(exception, "FunctionSearchPopup.DrawPreview(" + proxy.Nomen.Name + ")");
        }
      }

      _previews[proxy.Id] = bitmap;
      return bitmap;
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Handle the key presses delegated to the search box (arrows and page keys move the result
    /// selection, enter inserts, escape closes).
    /// </summary>
    private void TextKeyDownHandler(object sender, KeyEventArgs e)
    {
      switch (e.Key)
      {
        // Up selects the next entry and Down the previous one, since results are stacked above the
        // search box.
        case Keys.Up:
          _results.SelectNext();
          e.Handled = true;
          break;
        case Keys.Down:
          _results.SelectPrev();
          e.Handled = true;
          break;
        case Keys.PageUp:
          _results.SelectFirst();
          e.Handled = true;
          break;
        case Keys.PageDown:
          _results.SelectLast();
          e.Handled = true;
          break;
        case Keys.Enter:
          InsertFunction();
          e.Handled = true;
          break;
        case Keys.Escape:
          e.Handled = true;
          Close();
          break;
      }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Size the window to its current content and re-anchor it so the search box stays centred
    /// on <see cref="_anchor"/> as the result count grows upwards.
    /// </summary>
    private void ResizePopup()
    {
      var results = _results.Count;
      // Each result row is taken as 26 pixels high, plus one gap above the box; for example 3
      // results give 82 pixels.
      var resultsHeight = results > 0 ? results * 26 + SearchGap : 0;
      var searchHeight = HeightDueToSearch;

      _resultsPanel.Visible = results > 0;

      var size = BorderlessPopup.FrameSize(new Size(ContentWidth, resultsHeight + searchHeight), CardInset);

      // Empty pixels between the card's visible top edge and the canvas anchor.
      var breathingGap = CardInset + BorderlessPopup.ShadowMargin;

      var left = (int)Math.Round(_anchor.X) - size.Width / 2;
      // The top moves up by the results height, so the search box stays centred on the anchor
      // while results grow above it.
      var top = (int)Math.Round(_anchor.Y) - searchHeight / 2 - resultsHeight - breathingGap;

      Location = new Point(left, top);
      if (Content != null)
        Content.Size = size;
      ClientSize = size;
    }

    /// <summary>
    /// Fetch the real vertical extent of the search control.
    /// </summary>
    private int HeightDueToSearch => Math.Max(20, _searchBox.Height);

    /// <summary>
    /// Pull, close (before calling insert of course) and report the selected Function.
    /// </summary>
    private void InsertFunction()
    {
      var exists = _results.IndicatedFunction(out var proxy);
      // Detached first so closing does not also trigger the lost-focus close while the insert
      // runs.
      LostFocus -= LostFocusHandler;
      if (exists)
        _insert.Invoke(proxy.Type);
      Close();
    }

    /// <summary>
    /// Handles LostFocus and closes the popup.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LostFocusHandler(object sender, EventArgs e)
    {
      Close();
    }
    #endregion
  }
}

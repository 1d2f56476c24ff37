using System;
using System.IO;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>
  /// One project drawn as a rounded card. The top row holds the active checkbox, the name
  /// field and the colour, folder and remove buttons, and the folder caption sits below it.
  /// The card is filled with the project's colour, leaving a strip down the left edge that
  /// also serves as the grip for dragging the card to another position. The colour button
  /// opens a palette of swatches under the caption.
  /// </summary>
  sealed class ProjectCard : Drawable
  {
    // Fixed widths keep every card's controls lined up.
    const int ButtonWidth = 72;
    /// <summary>
    /// The colour button is narrower than the other buttons because it shows only a swatch of the
    /// fill, no text.
    /// </summary>
    const int ColourWidth = 40;
    /// <summary>
    /// Width of the coloured strip on the left; the body is painted from here, so this is also how
    /// much of the project colour shows.
    /// </summary>
    const int EdgeWidth = 10;
    const int Inset = 8;
    const int TextGap = 4;
    const int RowGap = 8;
    const int ButtonGap = 6;

    /// <summary>
    /// The body is inset by one pixel and rounded at one less than this, so the strip's curve runs
    /// parallel to the outer edge.
    /// </summary>
    const int Radius = 6;

    // Height of a row when no control could be measured, so a drawn card never collapses.
    const int FallbackRowHeight = 26;

    DocumentationProject project;

    /// <summary>
    /// True only while ShowProject sets the checkbox, so the CheckedChanged it raises is not passed
    /// on as a user toggle.
    /// </summary>
    bool showing;
    /// <summary>
    /// Cached by ShowProject so Paint never touches the file system.
    /// </summary>
    bool folderExists;
    bool paletteOpen;

    // Where the name field begins, so the folder caption lines up under it.
    int nameLeft;

    // The measured height of the top row; zero until the card has loaded.
    int rowHeight;

    // Eto raises CheckedChanged from programmatic updates as well as user clicks,
    // so only the latter should reach the store.
    readonly CheckBox active;
    readonly TextBox name;

    // This card's palette button.
    readonly Button colour;
    readonly Button folder;
    readonly Button remove;
    readonly PixelLayout layout;

    const int SwatchSize = 22;
    const int SwatchGap = 4;
    const int SwatchRadius = 4;

    // Whether the grip is being dragged.
    bool dragging;

    // The swatch under the pointer, for a hover ring; -1 when there is none.
    int hoveredSwatch = -1;

    public ProjectCard(DocumentationProject project)
    {
      // Every later member reads project without a null check, so a card must start with one.
      if (project is null)
        throw new ArgumentNullException(nameof(project));

      this.project = project;

      active = new CheckBox();
      active.CheckedChanged += ActiveChangedHandler;

      name = new TextBox
      {
        Text = project.Name,
        PlaceholderText = "Project Name",
        ToolTip = "Name of this documentation project."
      };
      name.TextChanged += NameChangedHandler;

      colour = new Button
      {
        ToolTip = "Pick a colour for this project.",
        MinimumSize = new Size(ColourWidth, 0),
        Width = ColourWidth
      };
      // Toggling the palette changes the card's height, and the well reflows through
      // HeightChanged.
      colour.Click += (_, __) => PaletteOpen = !PaletteOpen;

      folder = Push("Folder…", "View or edit the folder structure for this project.");
      folder.Click += (_, __) => FolderRequested?.Invoke(this, EventArgs.Empty);

      remove = Push("Remove", "Take this project off the list. Its folder and files are left intact.");
      remove.Click += (_, __) => RemoveRequested?.Invoke(this, EventArgs.Empty);

      // Every control starts at the origin; Arrange moves them once a width and the measured row
      // height are known.
      layout = new PixelLayout();
      layout.Add(active, 0, 0);
      layout.Add(name, 0, 0);
      layout.Add(colour, 0, 0);
      layout.Add(folder, 0, 0);
      layout.Add(remove, 0, 0);

      Content = layout;
      // Set before load using the fallback row height, so the card has a usable height before any
      // control can be measured.
      Height = MeasureHeight();

      ShowProject();
    }

    static Button Push(string text, string tooltip) => new Button
    {
      Text = text,
      ToolTip = tooltip,
      MinimumSize = new Size(ButtonWidth, 0)
    };

    /// <summary>
    /// The project this card currently shows.
    /// </summary>
    public DocumentationProject Project => project;

    /// <summary>
    /// The user toggled the active checkbox.
    /// </summary>
    public event EventHandler ActivateRequested;

    /// <summary>
    /// The user asked for this card to go.
    /// </summary>
    public event EventHandler RemoveRequested;

    /// <summary>
    /// The user asked to pick a folder for this card.
    /// </summary>
    public event EventHandler FolderRequested;

    /// <summary>
    /// The card's height changed, so the well's arrangement is stale.
    /// </summary>
    public event EventHandler HeightChanged;

    /// <summary>
    /// The user grabbed the card for dragging, at this screen Y.
    /// </summary>
    public event EventHandler<float> DragStarted;

    /// <summary>
    /// The card was dragged to this screen Y.
    /// </summary>
    public event EventHandler<float> Dragging;

    /// <summary>
    /// The drag ended.
    /// </summary>
    public event EventHandler DragEnded;

    /// <summary>
    /// Sets the project the card shows. A null project is ignored.
    /// </summary>
    public void Show(DocumentationProject project)
    {
      if (project is null)
        return;

      this.project = project;
      ShowProject();
    }

    /// <summary>
    /// Writes one edit of the project through the store and shows the result. An edit the
    /// store refuses is not kept.
    /// </summary>
    void Edit(DocumentationProject edited)
    {
      // The store compares against the project as it was, so project changes only after the store
      // accepts the edit; a refusal leaves the old value showing.
      if (DocumentationProjects.Replace(project, edited))
        project = edited;

      ShowProject();
    }

    /// <summary>
    /// Updates the card from the current project without resizing it.
    /// </summary>
    public void ShowProject()
    {
      // Later reads use this local, so a reassignment of project during the method cannot mix two
      // projects into one refresh.
      var value = project;            // snapshot for the whole method
      var isActive = value.IsActive;

      var fill = value.Colour;

      colour.BackgroundColor = fill;

      // The checked state lives on the project and the checkbox only mirrors it, so a
      // refresh that re-checks it must not read as a request to switch.
      showing = true;
      // The finally clears the flag even when setting Checked throws, otherwise every later user
      // toggle would be swallowed.
      try
      {
        active.Checked = isActive;
      }
      finally
      {
        showing = false;
      }

      active.ToolTip = isActive
        ? "Stop authoring documentation. Editing tools are hidden until a project is activated."
        : "Write new and edited documentation to this project's folder.";

      // Bold marks the project you are authoring.
      name.Font = Grasshopper2.Eto.Drawing.StandardFonts.Sans(
        Grasshopper2.Eto.Drawing.FontSize.Normal,
        isActive ? FontStyle.Bold : FontStyle.None);

      // The name field follows the project, and is only set when it differs so the caret is not
      // moved while the text already matches.
      if (!string.Equals(name.Text ?? string.Empty, value.Name ?? string.Empty, StringComparison.Ordinal))
        name.Text = value.Name;

      // Checked once per show, since Paint runs far more often than this.
      folderExists = !string.IsNullOrWhiteSpace(value.Folder) && Directory.Exists(value.Folder);
      // The card's tooltip is the folder tree, rebuilt on every show so it follows the folder as
      // it changes.
      ToolTip = Grasshopper2.DocumentationEditor.FolderSurvey.TreeText(
        Grasshopper2.DocumentationEditor.FolderSurvey.Tree(
          DocumentationProjects.BaseOf(value.Folder),
          value.Folder));

      Invalidate();
    }

    void ActiveChangedHandler(object sender, EventArgs e)
    {
      if (!showing)
        ActivateRequested?.Invoke(this, EventArgs.Empty);
    }

    void NameChangedHandler(object sender, EventArgs e)
    {
      var text = name.Text ?? string.Empty;
      // Refreshing the text from the project raises TextChanged too; an unchanged name stops here
      // so it does not write back to the store.
      if (string.Equals(text, project.Name, StringComparison.Ordinal))
        return;

      // Unlike Edit, this does not call ShowProject, so the text box is not reset while the user
      // is still typing in it.
      var edited = project.WithName(text);
      if (DocumentationProjects.Replace(project, edited))
        project = edited;
    }

    /// <summary>
    /// Whether the palette is showing under the card.
    /// </summary>
    bool PaletteOpen
    {
      get => paletteOpen;
      set
      {
        // Reopening an open palette returns here, so HeightChanged fires only on a real change.
        if (paletteOpen == value)
          return;

        paletteOpen = value;
        // The old hover index could point at a swatch that is no longer drawn, so it is cleared.
        hoveredSwatch = -1;

        UpdateHeight();
        Invalidate();
      }
    }

    /// <summary>
    /// Where one swatch sits: one column per family and one row per shade, under the
    /// folder caption.
    /// </summary>
    RectangleF SwatchBounds(int index)
    {
      // The first Families.Length indices fill the light row and the rest the dark row; with 8
      // families, index 10 is column 2, row 1.
      var column = index % DocumentationProjects.Families.Length;
      var row = index / DocumentationProjects.Families.Length;

      // The pitch is FallbackRowHeight (26), the 22-pixel swatch plus a 4-pixel gap, so the
      // swatches line up with the gap used in MeasureHeight.
      var x = ContentLeft + column * FallbackRowHeight;
      var y = PaletteTop + row * FallbackRowHeight;
      return new RectangleF(x, y, SwatchSize, SwatchSize);
    }

    /// <summary>
    /// Light then dark for every family.
    /// </summary>
    int SwatchCount => DocumentationProjects.Families.Length * 2;

    int SwatchAt(PointF point)
    {
      if (!paletteOpen)
        return -1;

      for (var i = 0; i < SwatchCount; i++)
      {
        if (SwatchBounds(i).Contains(point))
          return i;
      }

      return -1;
    }

    void SwatchDecode(int index, out Grasshopper2.Eto.Drawing.OpenColor.Family family, out bool dark)
    {
      family = DocumentationProjects.Families[index % DocumentationProjects.Families.Length];
      // The second half of the indices is the dark row, matching the row that SwatchBounds draws
      // it on.
      dark = index >= DocumentationProjects.Families.Length;
    }

    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);

      try
      {
        // The taller of a button and the name field sets the row height.
        var measured = Math.Max(Measure(remove).Height, Measure(name).Height);
        // A failed measurement keeps rowHeight at zero, so RowHeight falls back instead of laying
        // the row out at no height.
        if (measured > 0)
          rowHeight = measured;

        // Height comes before Arrange because the row height just measured changes where the
        // caption and the palette sit.
        UpdateHeight();
        Arrange();
      }
      catch (Exception ex)
      {
        // An exception is logged rather than thrown so one card that fails to measure does not
        // stop the dialog from loading.
        Grasshopper2.Diagnostics.Logger.Add(ex, $"{nameof(ProjectCard)}.{nameof(OnLoadComplete)}()");
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      Arrange();
    }

    /// <summary>
    /// Sets the card to the layout's height and announces a change, so the well can
    /// reflow. Only a real change is announced.
    /// </summary>
    void UpdateHeight()
    {
      var wanted = MeasureHeight();
      if (wanted == Height)
        return;

      Height = wanted;
      HeightChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// What the card needs for its content and margins: the row, the gap and the folder
    /// caption below it, and the margin. An open palette adds its two rows of swatches
    /// and the gap above them.
    /// </summary>
    int MeasureHeight()
    {
      // With a 26-pixel row and an 18-pixel caption: text top 8 + 26 + 4 = 38, plus 18, plus 8
      // gives a height of 64.
      var height = (int)Math.Ceiling(TextTop + TextHeight) + Inset;
      if (paletteOpen)
        height += RowGap + SwatchSize * 2 + SwatchGap;

      return height;
    }

    void Arrange()
    {
      // Eto can raise SizeChanged before the layout exists or while the width is still zero, so
      // there is nothing to arrange then.
      if (layout is null || Width < 1)
        return;

      var sizes = Measure(active);
      var removeSize = Measure(remove);
      var folderSize = Measure(folder);

      // Fixed width, measured height.
      var colourSize = new Size(ColourWidth, Measure(colour).Height);

      // The buttons are placed from the right edge inward, so they keep their spot when the card
      // is resized and the name field takes up the change.
      var x = Width - Inset - removeSize.Width;
      var fold = x - ButtonGap - folderSize.Width;
      var colourX = fold - ButtonGap - colourSize.Width;
      Place(active, ContentLeft, sizes);
      Place(remove, x, removeSize);
      Place(folder, fold, folderSize);
      Place(colour, colourX, colourSize);

      // The name field fills what is left between the checkbox and the buttons.
      nameLeft = (int)ContentLeft + sizes.Width + ButtonGap;

      // The name field never shrinks below the width of the colour button, even if that makes it
      // overlap the buttons on a very narrow card.
      var width = Math.Max(ColourWidth, colourX - ButtonGap - nameLeft);
      var height = Measure(name).Height;

      // Setting Width is needed too, since Place only moves the control and never resizes it.
      name.Width = width;
      Place(name, nameLeft, new Size(width, height));
      Invalidate();
    }

    /// <summary>
    /// The size a control wants at its current font. Rounding up keeps a fraction-taller
    /// preferred size from clipping its text.
    /// </summary>
    static Size Measure(Control control)
    {
      var preferred = control.GetPreferredSize();
      return new Size((int)Math.Ceiling(preferred.Width), (int)Math.Ceiling(preferred.Height));
    }

    void Place(Control control, float x, Size size)
    {
      // Centres each control within the row vertically, so controls of different heights share a
      // middle line.
      var top = Inset + (RowHeight - size.Height) / 2f;

      layout.Move(control, (int)Math.Round(x), (int)Math.Round(top));
    }

    int RowHeight => rowHeight > 0 ? rowHeight : FallbackRowHeight;

    static Font FolderFont => Grasshopper2.Eto.Drawing.StandardFonts.Sans(Grasshopper2.Eto.Drawing.FontSize.Normal, FontStyle.None);

    float TextTop => Inset + RowHeight + TextGap;
    static float TextHeight => (float)Math.Ceiling(FolderFont.LineHeight);
    float PaletteTop => TextTop + TextHeight + RowGap;

    /// <summary>
    /// Where the controls and folder caption begin: past the strip, so the grip's dots sit
    /// clear of them.
    /// </summary>
    static float ContentLeft => EdgeWidth + Inset;
    /// <summary>
    /// The grip is a little wider than the 10-pixel strip, giving a larger target to grab.
    /// </summary>
    RectangleF GripBounds => new RectangleF(0, 0, 13, Height);

    protected override void OnPaint(PaintEventArgs e)
    {
      var graphics = e.Graphics;

      // One snapshot of the project for the whole paint.
      var value = project;
      var fill = value.Colour;
      var isActive = value.IsActive;

      // Clearing to the well colour makes the rounded corners outside the path blend into the
      // well.
      graphics.Clear(ProjectWell.WellColour);

      // The body is the window colour, moved towards the project colour while the
      // project is active.
      var fillColour = isActive
        ? Grasshopper2.Eto.Drawing.OsColours.WindowBackground.MoveTo(fill, 0.12f, true)
        : Grasshopper2.Eto.Drawing.OsColours.WindowBackground;

      var outer = new RectangleF(0, 0, Width, Height);
      var inner = RectangleF.FromSides(EdgeWidth, 1, Width - 1, Height - 1);

      // The whole card in the project colour, then the body over it, leaving a strip of
      // the colour down the left edge.
      using (var path = outer.ToRoundedRectangle(Radius))
        graphics.FillPath(fill, path);

      using (var path = inner.ToRoundedRectangle(Radius - 1))
        graphics.FillPath(fillColour, path);

      // Dimples on the strip mark it as the drag grip.
      var middle = new PointF(EdgeWidth / 2f - 0.5f, (Inset + TextTop + TextHeight) / 2f);
      graphics.DrawBarDimples(middle, true);

      DrawFolder(graphics, fillColour);

      if (paletteOpen)
        DrawPalette(graphics, fillColour);

      base.OnPaint(e);
    }

    /// <summary>
    /// Draws the project's folder under the top row, fainter while the folder does not exist.
    /// </summary>
    void DrawFolder(Graphics graphics, Color background)
    {
      // Before the first Arrange nameLeft is zero, and the caption starts at ContentLeft instead.
      var bounds = RectangleF.FromSides(nameLeft > 0 ? nameLeft : ContentLeft,
        TextTop, Width - Inset, TextTop + TextHeight);
      // A card too narrow for even a sliver of text draws no caption at all.
      if (bounds.Width < 2)
        return;

      var text = FolderPreviewForm.Display(project.Folder);

      // Greyed until a folder exists, so the empty state reads as a value waiting on one.
      var colour = background.Contrast(folderExists ? 0.65f : 0.45f);
      if (string.IsNullOrWhiteSpace(text))
      {
        text = "No folder";
        colour = background.Contrast(0.4f);
      }

      graphics.DrawTextInFrame(FolderFont, colour, text, bounds,
        TextAlignment.Left);
    }

    /// <summary>
    /// Every family in its light and dark shade, light on the first row and dark on the
    /// second. The project's own colour wears a ring in the background's contrast colour,
    /// and the swatch under the pointer one in the highlight colour.
    /// </summary>
    void DrawPalette(Graphics graphics, Color background)
    {
      var value = project;
      for (var i = 0; i < SwatchCount; i++)
      {
        SwatchDecode(i, out var family, out var dark);
        var bounds = SwatchBounds(i);
        var colour = DocumentationProject.ColourOf(family, dark);

        using (var path = bounds.ToRoundedRectangle(SwatchRadius))
        {
          graphics.FillPath(colour, path);

          // The current colour's ring wins over hover, so the selection stays visible under the
          // pointer.
          if (family == value.Family && dark == value.Dark)
          {
            using (var ring = new Pen(background.Contrast(0.9f), 2))
              graphics.DrawPath(ring, path);
          }
          else if (i == hoveredSwatch)
          {
            using (var ring = new Pen(SystemColors.Highlight, 2))
              graphics.DrawPath(ring, path);
          }
        }
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      // Only a plain primary press counts; a press with another button, or with two buttons
      // together, is ignored.
      if (e.Buttons != MouseButtons.Primary)
        return;

      // The palette is tested before the grip, so a swatch click can never start a drag.
      var hit = SwatchAt(e.Location);
      if (hit >= 0)
      {
        SwatchDecode(hit, out var family, out var dark);
        Edit(project.WithColour(family, dark));
        // Closing after the edit reflows the card to its shorter height once the new colour is in
        // place.
        PaletteOpen = false;
        e.Handled = true;
        return;
      }

      if (GripBounds.Contains(e.Location))
      {
        dragging = true;
        // Reports screen coordinates because the card moves during the drag, so its own
        // coordinates would shift under the pointer.
        DragStarted?.Invoke(this, PointToScreen(e.Location).Y);
        e.Handled = true;
      }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // While dragging, hover and cursor updates are skipped.
      if (dragging)
      {
        Dragging?.Invoke(this, PointToScreen(e.Location).Y);
        e.Handled = true;
        return;
      }

      var hovered = SwatchAt(e.Location);
      if (hovered != hoveredSwatch)
      {
        hoveredSwatch = hovered;
        Invalidate();
      }

      if (hovered >= 0)
        Cursor = Cursors.Pointer;
      else
        Cursor = GripBounds.Contains(e.Location) ? Cursors.Move : Cursors.Default;
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (!dragging)
        return;

      // Cleared before raising the event, so a handler that runs more code finds no drag in
      // progress.
      dragging = false;
      DragEnded?.Invoke(this, EventArgs.Empty);
      e.Handled = true;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);

      if (hoveredSwatch >= 0)
      {
        hoveredSwatch = -1;
        Invalidate();
      }
    }
  }
}

/*
 * Shows two documents compared side by side in one pannable, zoomable control. HarvestDifferences
 * runs on construction and whenever either document is replaced. It builds one hoverable shape per
 * object, wire and modifier difference. Mouse movement stores the nearest shape in ShapeIndex,
 * which drives both the overlay drawing and the hover tooltip. Painting renders each document to a
 * bitmap at the screen's pixel density, combines the two in a cached DiffImage, and draws the
 * highlighted shape on top. The cache is dropped when a document changes, when both are solved, or
 * when the image is no longer compatible with the control. Static helpers open two files and wrap
 * the canvas in a form, optionally with a textual diff tab.
 */
using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Diagnostics;

using Grasshopper.Doc;
using Grasshopper.Doc.Attributes;
using Grasshopper.Extensions;
using Grasshopper.SpecialObjects;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Tooltip;

using GrasshopperIO.DataBase;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using AllowScrolling = Grasshopper.UI.Flex.AllowScrolling;

namespace Grasshopper.UI.Canvas {
  public class DiffCanvas : FlexControl {
    /// <summary>
    /// Differences are harvested before the event handlers are attached, so _shapes exists before
    /// any mouse or draw handler runs. Leaving the control resets the hover index to -1, which
    /// removes the overlay.
    /// </summary>
    public DiffCanvas(Doc.Document documentA, Doc.Document documentB) {
      DocumentA = documentA ?? throw new ArgumentNullException(nameof(documentA));
      DocumentB = documentB ?? throw new ArgumentNullException(nameof(documentB));

      HarvestDifferences();

      AllowPan = true;
      AllowZoom = true;
      ResizeBehaviour = ContentResizeBehaviour.RetainCentre;
      MinimumZoom = 0.05f;
      MaximumZoom = 20.0f;

      Draw += DrawHandler;
      MouseMove += MouseMoveHandler;
      MouseLeave += (_, __) => ShapeIndex = -1;
      MouseHover += MouseHoverHandler;
    }

    /// <summary>
    /// The two top-left buttons replace document A or B, and their tooltips come from
    /// FloatingButtonTooltipOverride. The top-right button solves both documents.
    /// </summary>
    protected override void CreateFloatingButtons() {
      var colorA = new Color(1.0f, 0.90f, 0.8f);
      FloatingButtons.Add(FloatingPosition.TopLeft, "Document A", "Click here to choose a different 'A' document to compare.", colorA, AbstractIcon.FromName("DiffA"), OpenNewADocument);

      var colorB = new Color(0.8f, 0.90f, 1.00f);
      FloatingButtons.Add(FloatingPosition.TopLeft, "Document B", "Click here to choose a different 'B' document to compare.", colorB, AbstractIcon.FromName("DiffB"), OpenNewBDocument);

      var icon = AbstractIcon.FromName("DiffSolver");
      FloatingButtons.Add(FloatingPosition.TopRight, "Solve Documents", "Click here to solve both documents.", new Color(0.4f, 0.4f, 0.4f), icon, SolveDocuments);
    }

    #region Members

    public Doc.Document DocumentA { get; private set; }
    public Doc.Document DocumentB { get; private set; }

    /// <summary>
    /// The dialog opens at the current A path. A blank result or the same path changes nothing. On
    /// a successful open, the shapes are re-harvested and the cached image is cleared so the next
    /// paint rebuilds both bitmaps. A failed open keeps the old document.
    /// </summary>
    Response OpenNewADocument(FloatingButton button, MouseEventArgs e) {
      var path = DocumentIO.ShowOpenDialog(this.ParentWindow, $"Load a new 'A' file for difference comparison.", DocumentA.File.Path);
      if (string.IsNullOrWhiteSpace(path))
        return Response.Handled;
      if (string.Equals(path, DocumentA.File.Path, StringComparison.Ordinal))
        return Response.Handled;

      var io = new DocumentIO(null, true, true, false);
      if (io.Open(path, null, null) && io.Document != null) {
        DocumentA = io.Document;
        HarvestDifferences();
        _image = null;
        Invalidate();
      }

      return Response.Handled;
    }
    /// <summary>
    /// Same steps as OpenNewADocument, applied to document B.
    /// </summary>
    Response OpenNewBDocument(FloatingButton button, MouseEventArgs e) {
      var path = DocumentIO.ShowOpenDialog(this.ParentWindow, $"Load a new 'B' file for difference comparison.", DocumentB.File.Path);
      if (string.IsNullOrWhiteSpace(path))
        return Response.Handled;
      if (string.Equals(path, DocumentB.File.Path, StringComparison.Ordinal))
        return Response.Handled;

      var io = new DocumentIO(null, true, true, false);
      if (io.Open(path, null, null) && io.Document != null) {
        DocumentB = io.Document;
        HarvestDifferences();
        _image = null;
        Invalidate();
      }

      return Response.Handled;
    }
    /// <summary>
    /// Blocks until both solutions have finished. Afterwards the cached image is cleared whether or
    /// not solving threw, so the solved state gets repainted.
    /// </summary>
    Response SolveDocuments(FloatingButton button, MouseEventArgs e) {
      try {
        var a = DocumentA?.Solution.Start();
        var b = DocumentB?.Solution.Start();
        Task.WaitAll(new Task[] { a, b });
      }
      catch {
        // We're going to ignore all solution errors. This is not a graph you
        // edit, we just want it solved so the differences can be seen reliable.
      }

      _image = null;
      Invalidate();
      return Response.Handled;
    }

    #endregion

    #region Differences

    /// <summary>
    /// Shapes are stored as objects first, then wires, then modifiers, and ShapeIndex points into
    /// that order. Differences and _shapes are replaced together. ShapeIndex is reset to -1 so an
    /// index into the old array is never used against the new one.
    /// </summary>
    void HarvestDifferences() {
      var differences = new Doc.Differences(DocumentA, DocumentB);
      var shapes = new List<IDiffShape>(differences.Count);
      foreach (var difference in differences.Some(DiffType.Object))
        shapes.Add(new DiffShapeObject(this, difference as ObjectDifference));
      foreach (var difference in differences.Some(DiffType.Wire))
        shapes.Add(new DiffShapeWire(this, difference as WireDifference));
      foreach (var difference in differences.Some(DiffType.Modifiers))
        shapes.Add(new DiffShapeModifiers(this, difference as ModifierDifference));

      Differences = differences;
      _shapes = shapes.ToArray();
      ShapeIndex = -1;
    }
    public Doc.Differences Differences { get; private set; }

    IDiffShape[] _shapes;

    /// <summary>
    /// A value of -1 means no shape is highlighted. Setting the current value again skips
    /// Invalidate, so moving within the same shape causes no repaint.
    /// </summary>
    int _shapeIndex;
    int ShapeIndex {
      get => _shapeIndex;
      set {
        if (value == _shapeIndex)
          return;

        _shapeIndex = value;
        Invalidate();
      }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Picks the shape with the smallest DistanceTo the cursor. It is highlighted only if that
    /// distance is below 10000, otherwise the index becomes -1. The local copy keeps the loop on a
    /// single array even if _shapes is replaced meanwhile.
    /// </summary>
    void MouseMoveHandler(object sender, MouseEventArgs e) {
      var loc = e.Location;
      var shapes = _shapes;

      if (shapes.IsNullOrEmpty()) {
        ShapeIndex = -1;
        return;
      }

      var mDist = new Maths.MinimumSearch<int>();
      for (var i = 0; i < shapes.Length; i++) {
        var shape = shapes[i];
        mDist.Consider(shape.DistanceTo(this, loc), i);
      }

      if (mDist.HasInstance && shapes[mDist.Instance].DistanceTo(this, loc) < 10000) {
        ShapeIndex = mDist.Instance;
        return;
      }

      ShapeIndex = -1;
    }
    /// <summary>
    /// Shows the tooltip of the highlighted shape, provided the index is within range.
    /// </summary>
    void MouseHoverHandler(object sender, MouseHoverEventArgs e) {
      var shapes = _shapes;

      if (!shapes.IsNullOrEmpty()) {
        var index = ShapeIndex;
        if (index >= 0 && index < shapes.Length)
          _shapes[index].ShowTooltip(this);
      }
    }

    /// <summary>
    /// FileDescription returns null when the path is blank or the file no longer exists, so the
    /// tooltip then has no detail lines. Otherwise it lists the path, a type chosen by lower-cased
    /// extension, and the last write time. A time in the past becomes an age string such as "…
    /// ago."; a later time shows as a long date plus a short time. The method returns true for the
    /// two document buttons and false for any other button, which keeps its default tooltip.
    /// </summary>
    protected override bool FloatingButtonTooltipOverride(FloatingButton button) {
      static LazyStrings[] FileDescription(Doc.Document doc) {
        var path = doc.File.Path;
        if (string.IsNullOrWhiteSpace(path))
          return null;
        if (!System.IO.File.Exists(path))
          return null;
        var ext = System.IO.Path.GetExtension(path);
        var type = "";
        switch(ext.ToLowerInvariant()) {
          case ".gh":
            type = "Grasshopper 1 Binary file";
            break;
          case ".ghx":
            type = "Grasshopper 1 Xml file";
            break;
          case ".ghz":
            type = "Grasshopper 2 file";
            break;
          case ".ghautosave":
            type = "Grasshopper 2 Autosave file";
            break;
          case ".ghbackup":
            type = "Grasshopper 2 Backup file";
            break;
          default:
            type = $"Unrecognised Extension";
            break;
        }

        var t = System.IO.File.GetLastWriteTimeUtc(path);
        var time = t.ToLongDateString() + " " + t.ToShortTimeString();
        if (t < DateTime.UtcNow)
          time = (DateTime.UtcNow - t).ToAgeString() + " ago.";

        return new LazyStrings[] {
        path.ToLazyStrings(),
        ("Type: " + type).ToLazyStrings(),
        ("Time: " + time).ToLazyStrings(),
      };
      }

      if (button.Name == "Document A") {
        Frame.Show(button.Icon, button.Name, button.Info, FileDescription(DocumentA), false);
        return true;
      }
      if (button.Name == "Document B") {
        Frame.Show(button.Icon, button.Name, button.Info, FileDescription(DocumentB), false);
        return true;
      }

      return false;
    }

    Skin Skin {
      get {
        var skin = Skin.DefaultLit;
        if (skin.Fades.Form < 1.0f)
          skin.WithShape(skin.Shape.WithCorners(skin.Shape.Corners * skin.Fades.Form));
        return skin;
      }
    }

    /// <summary>
    /// The document image is drawn first and the hover overlay on top of it.
    /// </summary>
    void DrawHandler(object sender, ControlDrawEventArgs e) {
      DrawDiffImage(e.Graphics.Control);
      DrawDiffOverlay(e.Graphics.ControlContext);
    }

    DiffImage _image;
    /// <summary>
    /// The cached image is reused while compatible; otherwise it is cancelled and rebuilt. The
    /// bitmap size is the control size times the screen's logical pixel size, e.g. a 600×500
    /// control at 2.0 gives 1200×1000 bitmaps for both documents. Interpolation is switched off
    /// while the image is drawn and then reset to the default. Exceptions are logged rather than
    /// thrown out of the Draw handler.
    /// </summary>
    void DrawDiffImage(Eto.Drawing.Graphics graphics) {
      try {
        var image = _image;
        if (image != null && !image.IsCompatible(this)) {
          image.Cancel();
          image = null;
          _image = null;
        }

        if (image is null) {
          var rect = this.Map(new Rectangle(0, 0, Width, Height), CoordinateSystem.Control, CoordinateSystem.Screen);
          var screen = Screen.FromRectangle(rect);
          var logicalPixel = screen.LogicalPixelSize;
          var size = new Size((int)(logicalPixel * Width), (int)(logicalPixel * Height));
          var bitmapA = DocumentToBitmap(Skin, DocumentA, size);
          var bitmapB = DocumentToBitmap(Skin, DocumentB, size);
          image = new DiffImage(this, bitmapA, bitmapB);
          _image = image;
        }

        graphics.ImageInterpolation = ImageInterpolation.None;
        graphics.DrawImage(image.Image, 0.0f, 0.0f, Width, Height);
        graphics.ImageInterpolation = ImageInterpolation.Default;
      }
      catch (Exception ex) {
        Logger.Add(ex, "DiffCanvas.DrawDiffImage()");
      }
    }
    /// <summary>
    /// Draws nothing when no shape is highlighted or the index is outside the array.
    /// </summary>
    void DrawDiffOverlay(Context context) {
      var shapes = _shapes;
      var index = ShapeIndex;

      if (shapes.IsNullOrEmpty())
        return;
      if (index < 0 || index >= shapes.Length)
        return;

      _shapes[index].Draw(this, context);
    }
    /// <summary>
    /// Drawing order sets the layering: background, then groups, then wires, then objects. Layout
    /// runs first because the visible set and the wires depend on the bounds it computes.
    /// </summary>
    Bitmap DocumentToBitmap(Skin skin, Doc.Document doc, Size size) {
      var bitmap = new Bitmap(size, PixelFormat.Format32bppRgba);
      using (var graphics = AttachGraphics(bitmap)) {
        graphics.Clear(skin.Canvasses[CanvasKind.Normal].Background);
        var visibleAttributes = LayoutAttributes(skin, doc);
        var context = Context.CreateFromGraphics(graphics);
        DrawGroups(context, skin, doc);
        DrawWires(context, skin, doc, visibleAttributes);
        DrawObjects(context, skin, visibleAttributes);
        graphics.Flush();
      }

      return bitmap;
    }
    /// <summary>
    /// Applies the control-to-content transform, then scales by bitmap width divided by control
    /// width. A 1200-pixel bitmap for a 600-wide control scales by 2, so content fills the bitmap
    /// exactly. The caller owns and disposes the returned Graphics.
    /// </summary>
    Graphics AttachGraphics(Bitmap bitmap) {
      var matrix = ControlToContent.Clone();
      var scale = (float)bitmap.Width / Width;

      matrix.Append(Matrix.FromScaleAt(new SizeF(scale, scale), new PointF(0, 0)));
      var graphics = new Graphics(bitmap);
      graphics.MultiplyTransform(matrix);
      return graphics;
    }
    /// <summary>
    /// Objects above wires are laid out first, then those below wires, and all groups in this pass
    /// share one timestamp. Only attributes whose bounds intersect the visible frame adjusted by 50
    /// on each side are returned, so the other objects are not drawn.
    /// </summary>
    Doc.IAttributes[] LayoutAttributes(Skin skin, Doc.Document doc) {
      foreach (var obj in doc.Objects.ObjectsAboveWires(false)) {
        obj.Attributes.Layout(skin.Shape);
      }

      var groupTime = DateTime.Now.Ticks;
      foreach (var obj in doc.Objects.ObjectsBelowWires(true)) {
        var attr = obj.Attributes;
        if (attr is GroupAttributes g)
          g.Layout(skin.Shape, groupTime);
        else
          attr.Layout(skin.Shape);
      }

      var bounds = VisibleFrame.AdjustSides(50.0f);
      var list = new List<Doc.IAttributes>(doc.Objects.Count);
      foreach (var obj in doc.Objects.Objects) {
        if (obj.Attributes.Bounds.Intersects(bounds))
          list.Add(obj.Attributes);
      }
      return list.ToArray();
    }
    void DrawGroups(Context context, Skin skin, Doc.Document doc) {
      foreach (var group in doc.Objects.Groups) {
        group.Attributes.Draw(context, skin);
      }
    }
    /// <summary>
    /// A fresh wire repository is built for each document and given the visible frame, the same
    /// adjusted frame and the visible attributes.
    /// </summary>
    void DrawWires(Context context, Skin skin, Doc.Document doc, Doc.IAttributes[] visibleAttributes) {
      var repository = new WireRepository(doc);
      repository.DrawWires(context, skin, VisibleFrame, VisibleFrame.AdjustSides(50.0f), visibleAttributes);
    }
    /// <summary>
    /// Each object is drawn in its own try block, so one failure is logged and the remaining
    /// objects are still drawn.
    /// </summary>
    void DrawObjects(Context context, Skin skin, Doc.IAttributes[] visibleAttributes) {
      foreach (var attr in visibleAttributes) {
        try {
          attr.Draw(context, skin);
        }
        catch (Exception e) {
          Logger.Add(e, "DiffCanvas.DrawObjects()");
        }
      }
    }
    #endregion

    #region Static Control Creator

    /// <summary>
    /// Returns null when either file does not yield a document. The textual comparison flag goes to
    /// both DocumentIO instances.
    /// </summary>
    public static Control CreateFileCompareControl(string fileA, string fileB, bool includeTextualComparison) {
      var ioa = new DocumentIO(null, false, true, includeTextualComparison);
      var iob = new DocumentIO(null, false, true, includeTextualComparison);

      ioa.Open(fileA, null, null);
      iob.Open(fileB, null, null);

      if (ioa.Document is null) return null;
      if (iob.Document is null) return null;

      return CreateFileCompareControl(ioa, iob);
    }
    /// <summary>
    /// Throws when either instance has no document. Without both document roots, only the visual
    /// canvas is returned. Otherwise the two node trees are compared at structure level, with
    /// objects matched by the object node matcher. The result is formatted with A and B markers, or
    /// reads "Files are identical." when nothing differs, and the two views go into Visual and
    /// Textual tabs.
    /// </summary>
    public static Control CreateFileCompareControl(DocumentIO ioa, DocumentIO iob) {
      if (ioa.Document is null) throw new ArgumentException($"DocumentIO instance must contain a non-null document.");
      if (iob.Document is null) throw new ArgumentException($"DocumentIO instance must contain a non-null document.");

      var visualControl = new DiffCanvas(ioa.Document, iob.Document);
      if (ioa.DocumentRoot is null || iob.DocumentRoot is null)
        return visualControl;

      var diff = Node.FindDifferences(ioa.DocumentRoot, iob.DocumentRoot, EqualityLevel.Structure, new NodeMatcher[] { new DocumentIO.ObjectNodeMatcher() });
      var text = "Files are identical.";
      if (diff.Count > 0)
        text = diff.Format("🅰", "🅱");

      var textualControl = new TextArea() {
        Font = StandardFonts.Mono(FontSize.Normal),
        ReadOnly = true,
        Text = text
      };

      return new TabControl() {
        Pages = {
          new TabPage() { Text = "Visual", Content = visualControl},
          new TabPage() { Text = "Textual", Content = textualControl }
        }
      };
    }

    /// <summary>
    /// A null control from a failed open passes through CreateForm, so the caller gets null instead
    /// of a form.
    /// </summary>
    public static Form ShowFileCompareForm(string fileA, string fileB, bool includeTextualComparison) {
      var control = CreateFileCompareControl(fileA, fileB, includeTextualComparison);
      return CreateForm(control);
    }
    public static Form ShowFileCompareForm(DocumentIO a, DocumentIO b) {
      var control = CreateFileCompareControl(a, b);
      return CreateForm(control);
    }

    /// <summary>
    /// The window is owned by the editor or Rhino. When there is no owner it appears in the
    /// taskbar. It is shown modelessly and returned.
    /// </summary>
    static Form CreateForm(Eto.Forms.Control control) {
      if (control is null) return null;
      var window = new Form {
        Width = 600,
        Height = 500,
        Padding = 5,
        Content = control,
        Resizable = true,
        ShowInTaskbar = false,
        Title = "File Differences",
        Owner = Editor.ThisOrRhino
      };

      if (window.Owner is null)
        window.ShowInTaskbar = true;

      window.Show();
      return window;
    }

    #endregion
  }
}

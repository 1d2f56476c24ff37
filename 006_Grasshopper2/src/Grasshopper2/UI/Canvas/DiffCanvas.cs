/*
 * Shows two documents as one overlaid difference image, plus an interactive marker for each
 * detected change. Building the canvas or replacing a document runs HarvestDifferences, which
 * turns the Differences between DocumentA and DocumentB into one shape per object, wire or
 * modifier difference. On each paint the canvas reuses or rebuilds a DiffImage from offscreen
 * renders of both documents at the current view, then draws the highlighted shape on top. Mouse
 * movement picks the nearest shape into ShapeIndex and dwelling shows its tooltip. The static
 * helpers open two files and wrap the canvas in a tabbed control and a form.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.SpecialObjects;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Tooltip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Canvas {

  /// <summary>
  /// A Canvas that displays the differences between two documents.
  /// </summary>
  public class DiffCanvas : FlexControl {

    /// <summary>
    /// Construct a new diff canvas from two documents.
    /// </summary>
    public DiffCanvas(Document documentA, Document documentB) {
      // Null documents become inert empty documents, so the difference harvest and the File.Path
      // lookups in the open dialogs and tooltips always have an object to work with.
      DocumentA = documentA ?? Document.NewInertDocument();
      DocumentB = documentB ?? Document.NewInertDocument();
      // Shapes are harvested before any handler is attached, so the first mouse move or paint
      // already has _shapes to search.
      HarvestDifferences();
      //
      // Default "Canvas" properties.
      //
      AllowPan      = true;
      AllowZoom     = true;
      ResizeBehaviour  = ContentResizeBehaviour.RetainCentre;
      MinimumZoom   = 0.05f;
      MaximumZoom   = 20.0f;
      //
      // Add event handlers to this control.
      //
      Draw       += DrawHandler;
      MouseMove  += MouseMoveHandler;
      // Leaving the control clears the highlight; the ShapeIndex setter repaints only when the
      // value actually changes.
      MouseLeave += (object _, MouseEventArgs __) => ShapeIndex = -1;
      MouseDwell += MouseDwellHandler;
    }

    /// <summary>
    /// The document on the left side of the comparison.
    /// </summary>
    public Document DocumentA { get; private set; }

    /// <summary>
    /// The document on the right side of the comparison.
    /// </summary>
    public Document DocumentB { get; private set; }

    /// <summary>
    /// Replace the compared with something else.
    /// </summary>
    public void ReplaceDocumentA(Document doc) {
      // Dropping the cached image makes DrawDiffImage render both documents again on the next
      // paint, because the old bitmaps show the previous document.
      _image     = null;
      DocumentA  = doc ?? Document.NewInertDocument();
      HarvestDifferences();
      Invalidate();
    }

    /// <summary>
    /// Replace the compared with something else.
    /// </summary>
    public void ReplaceDocumentB(Document doc) {
      _image     = null;
      DocumentB  = doc ?? Document.NewInertDocument();
      HarvestDifferences();
      Invalidate();
    }

    Response OpenNewADocument(FloatingButton button, MouseEventArgs e) {
      // If the user chooses cancel this returns null.
      string path = DocumentIO.ShowOpenDialog(ParentWindow, "Load a new 'A' file for difference comparison.", DocumentA.File.Path);
      // An empty path from a cancelled dialog, or picking the file already loaded, leaves the
      // comparison as it is.
      if (string.IsNullOrWhiteSpace(path) || string.Equals(path, DocumentA.File.Path, StringComparison.Ordinal))
        return Response.Handled;
      DocumentIO openIO = new(null, true, true, false, true);
      // The document is swapped only when opening succeeds and yields a document; a failed load
      // keeps the current comparison.
      if (openIO.Open(path, null, null) && openIO.Document != null) {
        ReplaceDocumentA(openIO.Document);
      }
      return Response.Handled;
    }

    Response OpenNewBDocument(FloatingButton button, MouseEventArgs e) {
      // If the user chooses cancel this returns null.
      string path = DocumentIO.ShowOpenDialog(ParentWindow, "Load a new 'B' file for difference comparison.", DocumentB.File.Path);
      if (string.IsNullOrWhiteSpace(path) || string.Equals(path, DocumentB.File.Path, StringComparison.Ordinal))
        return Response.Handled;
      DocumentIO openIO = new(null, true, true, false, true);
      if (openIO.Open(path, null, null) && openIO.Document != null) {
        // These are the same steps as ReplaceDocumentB: new document, fresh harvest, cached image
        // dropped, then a repaint.
        DocumentB = openIO.Document;
        HarvestDifferences();
        _image = null;
        Invalidate();
      }
      return Response.Handled;
    }

    Response SolveDocuments(FloatingButton button, MouseEventArgs e) {
      try {
        // Both solutions start before the wait so they can run side by side; the call blocks until
        // both tasks end, and any exception from starting or waiting is swallowed.
        Task<Solution>? solveA = DocumentA?.Solution.Start(SolutionMode.Regular);
        Task<Solution>? solveB = DocumentB?.Solution.Start(SolutionMode.Regular);
        Task.WaitAll(solveA, solveB);
      } catch { }
      // The cached image is discarded either way, so the next paint renders the documents in their
      // current solved state.
      _image = null;
      Invalidate();
      return Response.Handled;
    }

    /// <summary>
    /// Builds one shape per difference: objects first, then wires, then modifiers. The list is
    /// presized from the total count of differences.
    /// </summary>
    void HarvestDifferences() {
      Differences shapeSource = new(DocumentA, DocumentB);
      List<IDiffShape> harvest = new(shapeSource.Count);
      foreach (var diff in shapeSource.Some(DiffType.Object)) {
        harvest.Add(new DiffShapeObject(this, (ObjectDifference)diff));
      }
      foreach (var diff in shapeSource.Some(DiffType.Wire)) {
        harvest.Add(new DiffShapeWire(this, (WireDifference)diff));
      }
      foreach (var diff in shapeSource.Some(DiffType.Modifiers)) {
        harvest.Add(new DiffShapeModifiers(this, (ModifierDifference)diff));
      }
      Differences = shapeSource;
      _shapes     = harvest.ToArray();
      // ShapeIndex goes back to -1 because an index into the old shape array has no meaning in the
      // new one.
      ShapeIndex  = -1;
    }
    public Differences Differences { get; private set; }
    IDiffShape[] _shapes;

    /// <summary>
    /// Index into _shapes of the shape nearest the mouse, or -1 for none. Setting a new value
    /// repaints, so the overlay follows the highlight.
    /// </summary>
    int ShapeIndex {
      get => _shapeIndex;
      set {
        if (value != _shapeIndex) {
          _shapeIndex = value;
          Invalidate();
        }
      }
    }
    int _shapeIndex;

    #region Floating Buttons
    /// <summary>
    /// Choose to show the the file name buttons on both sides.
    /// </summary>
    public bool ShowDocumentButtons {
      get => _showDocumentButtons;
      set {
        // Returning on an unchanged value keeps the two buttons from being added twice.
        if (value == _showDocumentButtons) return;
        if (value) {
          FloatingButtons.Add(FloatingPosition.TopLeft,  "Document A", "Click here to choose a different 'A' document to compare.", new Color(1f, 0.9f, 0.8f, 1f), AbstractIcon.FromName("DiffA"), OpenNewADocument);
          FloatingButtons.Add(FloatingPosition.TopLeft,  "Document B", "Click here to choose a different 'B' document to compare.", new Color(0.8f, 0.9f, 1f, 1f), AbstractIcon.FromName("DiffB"), OpenNewBDocument);
        } else {
          // Buttons are removed by the same names they were added under, and
          // FloatingButtonTooltipOverride recognises them by those names too.
          FloatingButtons.Close("Document A", "Document B");
        }
        _showDocumentButtons = value;
      }
    }
    bool _showDocumentButtons;

    /// <summary>
    /// Choose to show the button that solves both documents.
    /// </summary>
    public bool ShowSolverButton {
      get => _showSolverButton;
      set {
        if (value == _showSolverButton) return;
        if (value) {
          IIcon icon = AbstractIcon.FromName("DiffSolver");
          FloatingButtons.Add(FloatingPosition.TopRight, "Solve Documents", "Click here to solve both documents.", new Color(0.4f, 0.4f, 0.4f, 1.0f), icon, SolveDocuments);
        } else {
          FloatingButtons.Close("Solve Documents");
        }
        _showSolverButton = value;
      }
    }
    bool _showSolverButton;

    void MouseMoveHandler(object sender, MouseEventArgs e) {
      PointF pt = e.Location;
      IDiffShape[]? shapes = _shapes;
      if (shapes.IsNullOrEmpty()) {
        ShapeIndex = -1;
        return;
      }
      // We are now checking every frame with only small numbers of shapes.  But we could add a RTree of these if it became an optimization task.
      Maths.MinimumSearch<int> ms = new();
      for (int i = 0; i < shapes.Length; ++i) {
        ms.Consider(shapes[i].DistanceTo(this, pt), i);
      }
      // The nearest shape counts only when its distance is below 10000. DistanceToRectangle, for
      // example, returns positive infinity outside its rectangle, so when every shape is that far
      // the highlight clears. With distances 40, infinity and 12, index 2 is chosen.
      if (ms.HasInstance && shapes[ms.Instance].DistanceTo(this, pt) < 10000f) {
        ShapeIndex = ms.Instance;
      } else {
        ShapeIndex = -1;
      }
    }

    void MouseDwellHandler(object sender, MouseDwellEventArgs e) {
      IDiffShape[]? shapes = _shapes;
      if (!shapes.IsNullOrEmpty()) {
        int shapeIndex = ShapeIndex;
        // The bounds check covers an array that was replaced by a harvest with fewer shapes.
        if (shapeIndex >= 0 && shapeIndex < shapes.Length) {
          shapes[shapeIndex].ShowTooltip(this);
        }
      }
    }

    /// <summary>
    /// Replaces the tooltip of the two document buttons with a description of their files,
    /// returning true. It returns false for any other button.
    /// </summary>
    protected override bool FloatingButtonTooltipOverride(FloatingButton button) {
      static LazyStrings[]? FileDescription(Document doc) {
        string path = doc.File.Path;
        // No description lines are passed when the document has no path or the file no longer
        // exists.
        if (string.IsNullOrWhiteSpace(path))
          return null;

        if (!File.Exists(path))
          return null;

        string type;
        // The type label comes only from the lower-cased extension, so a name ending in .GHX still
        // maps to the Xml label.
        switch (Path.GetExtension(path).ToLowerInvariant()) {
          case ".gh":           type = "Grasshopper 1 Binary file";     break;
          case ".ghx":          type = "Grasshopper 1 Xml file";        break;
          case ".ghz":          type = "Grasshopper 2 file";            break;
          case ".ghautosave":   type = "Grasshopper 2 Autosave file";   break;
          case ".ghbackup":     type = "Grasshopper 2 Backup file";     break;
          default:              type = "Unrecognised Extension";        break;
        };

        DateTime lastMod = File.GetLastWriteTimeUtc(path);
        string diff = lastMod.ToLongDateString() + " " + lastMod.ToShortTimeString();
        // A write time earlier than now is replaced by a relative age followed by " ago."; a time
        // at or after now keeps the absolute date and time.
        if (lastMod < DateTime.UtcNow)
          diff = (DateTime.UtcNow - lastMod).ToAgeString() + " ago.";

        // The description has three lines: full path, type and time.
        return new LazyStrings[] { path, "Type: " + type, "Time: " + diff };
      }
      if (button.Name == "Document A") {
        Frame.Show(button.Icon, button.Name, button.Info, FileDescription(DocumentA));
        return true;
      } else if (button.Name == "Document B") {
        Frame.Show(button.Icon, button.Name, button.Info, FileDescription(DocumentB));
        return true;
      }
      return false;
    }

    #endregion Floating Buttons

    #region Drawing

    Skin Skin {
      get {
        // Always create a little inertia by modifying skin and drawing based on docking radius and style.
        Skin skin = Skin.Current;
        if (skin.Fades.Form < 1f) {
          skin.WithShape(skin.Shape.WithCorners(skin.Shape.Corners * skin.Fades.Form));
        }
        return skin;
      }
    }

    void DrawHandler(object sender, ControlDrawEventArgs e) {
      // The difference image is drawn in control coordinates first, then the highlighted shape is
      // drawn on the overlay context.
      DrawDiffImage(e.Graphics.Control);
      DrawDiffOverlay(e.Graphics.ControlContext);
    }

    void DrawDiffImage(Graphics graphics) {
      try {
        DiffImage? image = _image;
        // The cached image matches only the size, zoom and origin it was built for. After a pan,
        // zoom or resize, its refinement is cancelled and it is rebuilt.
        if (image != null && !image.IsCompatible(this)) {
          image.Cancel();
          image   = null;
          _image  = null;
        }
        if (image == null) {
          // Offscreen bitmaps are sized in physical pixels of the screen the control is on. An 800
          // by 600 control at a logical pixel size of 1.5 gives 1200 by 900 bitmaps.
          global::Eto.Forms.Screen screen = Screen.FromRectangle(Map(new Rectangle(0, 0, Width, Height), CoordinateSystem.Control, CoordinateSystem.Screen));
          Size size               = new Size((int)(screen.LogicalPixelSize * Width), (int)(screen.LogicalPixelSize * Height));
          Bitmap imageA           = DocumentToBitmap(Skin, DocumentA, size);
          Bitmap imageB           = DocumentToBitmap(Skin, DocumentB, size);
          image                   = new DiffImage(this, imageA, imageB);
          _image                  = image;
        }
        // Stretching without interpolation shows the coarse early passes of DiffImage as sharp
        // blocks; the default mode is restored afterwards.
        graphics.ImageInterpolation = ImageInterpolation.None;
        graphics.DrawImage(image.Image, 0f, 0f, Width, Height);
        graphics.ImageInterpolation = ImageInterpolation.Default;
      } catch (Exception ex) {
        // Any failure is logged, and the paint still goes on to draw the overlay.
        Logger.Add(ex, "DiffCanvas.DrawDiffImage()");
      }
    }

    DiffImage? _image;

    void DrawDiffOverlay(Context context) {
      IDiffShape[]? shapes = _shapes;
      int   shapeIndex     = ShapeIndex;
      if (shapes.IsNullOrEmpty())
        return;
      if (shapeIndex < 0 || shapeIndex >= shapes.Length)
        return;
      _shapes[shapeIndex].Draw(this, context);
    }

    /// <summary>
    /// Renders one document as the canvas currently sees it: clear to the background, then groups,
    /// wires and finally objects, so objects paint over wires and groups.
    /// </summary>
    Bitmap DocumentToBitmap(Skin skin, Document doc, Size size) {
      Bitmap bitmap = new(size, PixelFormat.Format32bppRgba);
      Graphics graphics = AttachGraphics(bitmap);
      Color clearColour = skin.Canvas.Background;
      graphics.Clear(clearColour);
      IAttributes[]? visibleAttributes  = LayoutAttributes(skin, doc);
      Context context                   = Context.CreateFromGraphics(graphics, clearColour);
      DrawGroups(context, skin, doc);
      DrawWires(context, skin, doc, visibleAttributes);
      DrawObjects(context, skin, visibleAttributes);
      // The graphics is flushed and disposed before the bitmap goes to DiffImage, which locks and
      // reads its pixels.
      graphics.Flush();
      graphics.Dispose();
      return bitmap;
    }

    Graphics AttachGraphics(Bitmap bitmap) {
      // Clone and transform the control to content matrix for the offscreen bitmap.
      // Offscreen "1 pixel" when zoomed out 4x wide is going to be 4x fatter.
      IMatrix matrix        = ControlToContent.Clone();
      // The scale factor is bitmap width over control width. A 1200-pixel bitmap for an 800-wide
      // control gives 1.5, which is appended to the cloned view matrix, scaling about the origin.
      float   offscreenZoom = bitmap.Width / (float)Width;
      matrix.Append(Matrix.FromScaleAt(new SizeF(offscreenZoom, offscreenZoom), new PointF(0.0f, 0.0f)));
      Graphics graphics = new Graphics(bitmap);
      graphics.MultiplyTransform(matrix);
      return graphics;
    }

    /// <summary>
    /// Lays out every object, then keeps only the attributes whose bounds intersect the visible
    /// frame adjusted by 50 units, in forward document order.
    /// </summary>
    IAttributes[] LayoutAttributes(Skin skin, Document doc) {
      //
      // Layout all attributes, then collect those within the visible frame.
      //
      foreach (IDocumentObject w in doc.Objects.ObjectsAboveWires(false)) {
        w.Attributes.Layout(skin.Shape);
      }
      // Group attributes in the below-wires pass get an extra argument taken from the current
      // clock ticks, and the same value goes to every group in that pass.
      long culture = DateTime.Now.Ticks;
      foreach (IDocumentObject e in doc.Objects.ObjectsBelowWires(true)) {
        IAttributes attr = e.Attributes;
        if (attr is GroupAttributes group) {
          group.Layout(skin.Shape, culture);
        } else {
          attr.Layout(skin.Shape);
        }
      }
      RectangleF canvasFrame  = VisibleFrame.AdjustSides(50.0f);
      List<IAttributes> atts  = new List<IAttributes>(doc.Objects.Count);
      foreach (IDocumentObject item in doc.Objects.Forwards) {
        if (item.Attributes.Bounds.Intersects(canvasFrame)) {
          atts.Add(item.Attributes);
        }
      }
      return atts.ToArray();
    }

    void DrawGroups(Context context, Skin skin, Document doc) {
      foreach (GroupObject group in doc.Objects.Groups) {
        group.Attributes.Draw(context, skin);
      }
    }

    void DrawWires(Context context, Skin skin, Document doc, IAttributes[] visibleAttributes) {
      // A new wire repository is built from the document for each render. It receives the visible
      // frame, that frame adjusted by 50, and the visible attributes.
      WireRepository wireRepository = new(doc);
      wireRepository.DrawWires(context, skin, VisibleFrame, VisibleFrame.AdjustSides(50.0f), visibleAttributes);
    }

    void DrawObjects(Context context, Skin skin, IAttributes[] visibleAttributes) {
      foreach (IAttributes attributes in visibleAttributes) {
        // An object that fails to draw is logged and skipped, so the rest of the document still
        // renders.
        try { attributes.Draw(context, skin); }
        catch (Exception ex) { Logger.Add(ex, "DiffCanvas.DrawObjects()"); }
      }
    }

    #endregion Drawing

    /// <summary>
    /// Returns null when either file fails to produce a document.
    /// </summary>
    public static global::Eto.Forms.Control? CreateFileCompareControl(string fileA, string fileB, bool includeTextualComparison) {
      DocumentIO docIO_A = new(null, false, true, includeTextualComparison, false);
      DocumentIO docIO_B = new(null, false, true, includeTextualComparison, false);
      docIO_A.Open(fileA, null, null);
      docIO_B.Open(fileB, null, null);
      if (docIO_A.Document == null)
        return null;
      if (docIO_B.Document == null)
        return null;

      return CreateFileCompareControl(docIO_A, docIO_B);
    }

    public static global::Eto.Forms.Control? CreateFileCompareControl(DocumentIO docIO_A, DocumentIO docIO_B) {
      // Both documents are required here, whereas the string overload returns null before calling
      // this one.
      if (docIO_A.Document == null) throw new ArgumentException("DocumentIO instance must contain a non-null document.");
      if (docIO_B.Document == null) throw new ArgumentException("DocumentIO instance must contain a non-null document.");

      DiffCanvas diffCanvas = new(docIO_A.Document, docIO_B.Document) {
        ShowDocumentButtons = true,
        ShowSolverButton    = true
      };

      // Text Differences.
      if (docIO_A.DocumentRoot == null || docIO_B.DocumentRoot == null)
        return diffCanvas;

      DocumentIO.ObjectNodeMatcher nodeMatcher = new();
      // Compares the two raw document trees at item data level, with the node matcher as the only
      // matcher.
      var diffs = GrasshopperIO.DataBase.Node.FindDifferences(docIO_A.DocumentRoot, docIO_B.DocumentRoot, GrasshopperIO.DataBase.EqualityLevel.ItemData, new GrasshopperIO.DataBase.NodeMatcher[] { nodeMatcher });

      string text = "Textual diffs aren't working yet.";
      if (diffs.Count > 0) {
        diffs.Format("🅰", "🅱");
      }

      TextArea textControl = new() {
        ReadOnly  = true,
        Font      = StandardFonts.Mono(),
        Text      = text
      };

      // With both roots present, the canvas goes on a "Visual" tab and the read-only text area on
      // a "Textual" tab.
      return new TabControl() { 
        Pages = {
          new TabPage {
            Content     = diffCanvas,
            Text        = "Visual"
          },
          new TabPage {
            Content     = textControl,
            Text        = "Textual"
          },
        } 
      };
    }

    /// <summary>
    /// Utility method to create a form comparing files.
    /// </summary>
    public static Form? ShowFileCompareForm(string fileA, string fileB, bool includeTextualComparison) {
      global::Eto.Forms.Control? control = CreateFileCompareControl(fileA, fileB, includeTextualComparison);
      return CreateForm(control);
    }

    /// <summary>
    /// Utility method to create a form comparing files.
    /// </summary>
    public static Form? ShowFileCompareForm(DocumentIO docIO_A, DocumentIO docIO_B) {
      global::Eto.Forms.Control? control = CreateFileCompareControl(docIO_A, docIO_B);
      return CreateForm(control);
    }

    static Form? CreateForm(global::Eto.Forms.Control? control) {
      // A null control, such as one from a failed file load, means no form is created.
      if (control == null)
        return null;

      Form form = new() {
        Width       = 600,
        Height      = 500,
        Padding     = 5,
        Content     = control,
        Resizable   = true,
        ShowInTaskbar = false,
        Title       = "File Differences",
        Owner       = Editor.ThisOrRhino,
      };
      // A form without an owner is shown in the taskbar so it can still be reached; an owned form
      // stays out of it.
      if (form.Owner == null)
        form.ShowInTaskbar = true;
      // The form is shown non-modally and returned straight away.
      form.Show();

      return form;
    }

  }
}

using Grasshopper2.Doc;
using Grasshopper2.UI.Flex;
using System;
using System.Collections.Generic;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Animation;
using Grasshopper2.Extensions;
using System.Linq;
using Grasshopper2.Eto.Forms;
using Point = Eto.Drawing.Point;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Canvas;

#pragma warning disable CA1416

// ReSharper disable CompareOfFloatsByEqualityOperator

/// <summary>
/// A tile is a small canvas element for handling common file operations.
/// </summary>
public abstract class Tile
{
  /// <summary>
  /// The rotation starts already finished at 1, so a new tile draws its front face flat without
  /// animating.
  /// </summary>
  private Animated<float> _rotation = Animators.Finished
  (
    value: 1.0F,
    Duration.Normal,
    Motion.EaseInOut
  );
  protected const int FrontFace = 0;
  private int _shown;
  private int _target;

  protected Tile(TileKind kind)
  {
    Kind = kind;
    Colour = OpenColor.Pink8;
  }

  /// <summary>
  /// Gets the kind of tile.
  /// </summary>
  public TileKind Kind { get; }

  /// <summary>
  /// Gets or sets the base colour of this tile.
  /// </summary>
  public Color Colour { get; set; }

  /// <summary>
  /// Gets or sets the handler to request that a re-draw happens.
  /// </summary>
  internal Action Invalidate { get; set; }

  /// <summary>
  /// Returns true when this suite of tiles supports rotation.
  /// </summary>
  internal bool CanRotate
  {
    get { switch (Kind)
      {
        case TileKind.CommandRestore:
        case TileKind.CommandOpen:
        case TileKind.CommandSandbox:
        case TileKind.FileRecent:
        case TileKind.FileTutorial:
          return true;

        default:
          return false;
      }
    }
  }

  /// <summary>
  /// Gets whether this tile is actively rotating.
  /// </summary>
  internal bool IsRotating => _rotation.State != State.Finished;
  
  /// <summary>
  /// If rotation can be active and is at <paramref name="point"/> (in the
  /// local coordinate space of this tile) then start rotating to a back face.
  /// </summary>
  /// <param name="point">Relative to canvas.</param>
  internal void Rotate(PointF point)
  {
    if (!CanRotate)
      return;

    var face = BackFaceAt(point);
    if (HasBackFace(face))
      FlipTo(face);
  }

  /// <summary>
  /// Start rotating toward the front face. Does not do anything unless the tile
  /// can rotate.
  /// </summary>
  internal void Unrotate()
  {
    if (CanRotate)
      FlipTo(FrontFace);
  }

  /// <summary>
  /// Begins or changes rotation to show a given <paramref name="face"/>.
  /// </summary>
  /// <param name="face">Zero for front, otherwise back.</param>
  private void FlipTo(int face)
  {
    // Repeated mouse moves over the same face must not restart the animation.
    if (face == _target)
      return;

    var recent = _rotation.ValueNow;

    // A tile at rest begins a full turn, from 0 towards 1, away from the face it last reached.
    if (!IsRotating)
    {
      _shown = _target;
      _target = face;
      _rotation = Animators
        .Finished(value: 0.0F, Duration.Normal, Motion.EaseInOut);
      _rotation += 1.0F;
    }
    else if (recent < 0.5F && face != _shown)
    {
      _target = face;
    }
    else
    {
      _shown = _target;
      _target = face;
      _rotation = Animators
        .Finished(value: 1.0F - recent, Duration.Normal, Motion.EaseInOut);
      _rotation += 1.0F;
    }

    Invalidate?.Invoke();
  }

  /// <summary>
  /// Determines whether the click (in the local coordinate space of the tile)
  /// is within the region to show the back face.
  /// </summary>
  /// <param name="point">The click.</param>
  /// <returns>FrontFace is front face; otherwise back face.</returns>
  protected virtual int BackFaceAt(PointF point) => 1;

  /// <summary>
  /// Determines whether the tile should rotate to a given face.
  /// </summary>
  /// <param name="face">A face as specified by <see cref="BackFaceAt"/>.</param>
  /// <returns>False to prevent rotation.</returns>
  protected virtual bool HasBackFace(int face) => true;

  /// <summary>
  /// Gets the last specified back face.
  /// </summary>
  protected int BackFace { get; private set; }

  /// <summary>
  /// Gets or sets the region of the tile. Expected but not required to draw
  /// within the <see cref="Canvas"/> at <see cref="Grasshopper2.UI.Canvas.Tile.Bounds"/>.
  /// </summary>
  public RectangleF Bounds { get; set; }

  /// <summary>
  /// Gets the last dereference of the rotation animation angle being applied
  /// to this tile.
  /// </summary>
  protected float RotationAngle => _rotation.ValueNow;

  /// <summary>
  /// Draws the tile.
  /// </summary>
  /// <param name="context">Context with graphics.</param>
  public void Draw(Context context)
  {
    var back = Colour;
    var fore = back.Contrast(0.9F);
    var angle = context.Animate(_rotation);

    // The thresholds leave the face flat close to either end of the animation.
    if (angle >= 0.990F)
    {
      DrawFlat(context, _target, back, fore);
    }
    else if (angle <= 0.010F)
    {
      DrawFlat(context, _shown, back, fore);
    }
    else if (angle <= 0.500F)
    {
      DrawFolding(context, _shown, back, fore, angle);
    }
    else
    {
      DrawUnfolding(context, _target, back, fore, angle);
    }
  }

  /// <summary>
  /// Paints a <paramref name="face"/> in a given bounding box.
  /// </summary>
  /// <param name="face">Zero for front, otherwise back.</param>
  /// <param name="graphics">Graphics canvas.</param>
  /// <param name="frame">Frame box in which to draw the face.</param>
  /// <param name="back">Background colour.</param>
  /// <param name="fore">Foreground colour.</param>
  private void PaintFace(int face, Graphics graphics, RectangleF frame, Color back, Color fore)
  {
    if (face == FrontFace)
    {
      DrawFaceA(graphics, frame, back, fore);
      return;
    }

    // BackFace records the last back face painted, so subclasses can read which face is currently
    // showing.
    BackFace = face;
    DrawFaceB(graphics, frame, back, fore);
  }

  /// <summary>
  /// Draws the front or back face of the tile, not rotating. <paramref
  /// name="face"/> indicates which face to draw.
  /// </summary>
  /// <param name="face">Zero for front, otherwise back.</param>
  /// <param name="context">Context with graphics.</param>
  /// <param name="back">Background colour.</param>
  /// <param name="fore">Foreground colour.</param>
  private void DrawFlat(Context context, int face, Color back, Color fore)
  {
    RectangleF frame = Bounds.AdjustSides(-3.0F);

    // fill background
    context.Graphics.FillRectangle(back, Bounds);
    context.Graphics.SetClip(frame);

    PaintFace(face, context.Graphics, frame, back, fore);
    context.Graphics.ResetClip();
  }

  /// <summary>
  /// Applies transformations to the graphics context as the tile rotates.
  /// </summary>
  /// <param name="face">Zero for front, otherwise back.</param>
  /// <param name="context">Context with graphics.</param>
  /// <param name="back">Background colour.</param>
  /// <param name="fore">Foreground colour.</param>
  /// <param name="angle">Animation rotation amount.</param>
  private void DrawFolding(Context context, int face, Color back, Color fore, float angle)
  {
    Rotation(angle, Bounds, out var upperL, out var lowerL, out var upperR, out var lowerR);
    // The colour darkens as the face turns away, by up to half at the midpoint. DrawUnfolding
    // lightens it by the matching amount, so the shading is continuous across 0.5.
    back = back.Darken(angle * 0.5F);
    fore = fore.Darken(angle * 0.5F);
    DrawTurning(context, face, back, fore, upperL, upperR, lowerR, lowerL);
  }

  /// <summary>
  /// Applies transformations to the graphics context as the tile unrotates.
  /// </summary>
  /// <param name="face">Zero for front, otherwise back.</param>
  /// <param name="context">Context with graphics.</param>
  /// <param name="back">Background colour.</param>
  /// <param name="fore">Foreground colour.</param>
  /// <param name="angle">Animation rotation amount.</param>
  private void DrawUnfolding(Context context, int face, Color back, Color fore, float angle)
  {
    Rotation(angle, Bounds, out var upperL, out var lowerL, out var upperR, out var lowerR);
    back = back.Lighten(0.5F * (1.0F - angle));
    fore = fore.Lighten(0.5F * (1.0F - angle));
    // The corners go in mirrored order here, so the second half of the turn is drawn with left and
    // right swapped. The face then emerges from the edge where the folding face disappeared.
    DrawTurning(context, face, back, fore, upperR, upperL, lowerL, lowerR);
  }

    /// <summary>
  /// Draw a quadrilateral with points clockwise from upper left.
  /// </summary>
  /// <param name="context">Context with graphics.</param>
  /// <param name="face">Zero for front, otherwise back.</param>
  /// <param name="back">Background colour.</param>
  /// <param name="fore">Foreground colour.</param>
  /// <param name="ul">Upper-left.</param>
  /// <param name="ur">Upper-right.</param>
  /// <param name="lr">Lower-right.</param>
  /// <param name="ll">Lower-left.</param>
  private void DrawTurning
  (
    Context context,
    int face, Color back, Color fore,
    PointF ul, PointF ur, PointF lr, PointF ll
  )
  {
    RectangleF frame = Bounds;

    context.Graphics.FillPolygon
    (
      back,
      new[] { ul, ur, lr, ll }
    );

    // The transform and clip are restored when the block exits, so the squeeze never leaks into
    // later tiles.
    using (context.Graphics.SaveTransformState())
    using (var path = new GraphicsPath())
    {
      // This is the fraction of the full width the quad currently spans. The face is painted at
      // full size and then squeezed horizontally about the centre by this factor, and the
      // horizontal inset shrinks with it so the border stays 3 pixels after scaling.
      var scale = (ur.X - ul.X) / frame.Width;
      var vert = 3;
      var side = scale * vert;
      var pull = frame.AdjustSides(-side, -vert);

      path.AddLines(
        ul.Move(side, +vert),
        ur.Move(-side, +vert),
        lr.Move(-side, -vert),
        ll.Move(side, -vert)
      );
      path.CloseFigure();
      
      context.Graphics.SetClip(path);
      context.Graphics.MultiplyTransform(Matrix.FromScaleAt(new(scale, 1.0F), frame.Center));

      PaintFace(face, context.Graphics, pull, back, fore);
      context.Graphics.ResetClip();
    }
  }

  /// <summary>
  /// Gets corner points which should be drawn with a slight eccentric elongation
  /// resulting in a surface which appears to turn as it rotates.
  /// </summary>
  /// <param name="angle">Rotation angle animator summation.</param>
  /// <param name="box">Bounding box of tile to pinch.</param>
  /// <param name="upperL">Upper-left corner.</param>
  /// <param name="lowerL">Lower-left corner.</param>
  /// <param name="upperR">Upper-right corner.</param>
  /// <param name="lowerR">Lower-right corner.</param>
  private void Rotation(float angle, RectangleF box, out PointF upperL, out PointF lowerL, out PointF upperR, out PointF lowerR)
  {
    upperL = box.TopLeft;
    upperR = box.TopRight;
    lowerL = box.BottomLeft;
    lowerR = box.BottomRight;

    // The moving point travels along a flat ellipse across the top edge. Its minor axis is a tenth
    // of the half-width, so the corners dip slightly as well as closing in. For example, at angle
    // 0.5 the parameter is pi/2, so the point sits at the centre and both sides collapse to the
    // middle.
    PointF center = 0.50F * upperL + 0.50F * upperR;
    float diam = 0.50F * (upperR.X - upperL.X);
    var circ = new EllipseF(center, diam, 0.10F * diam);
    var para = circ.ParametericEquation;
    var mobile = para.Evaluate(angle * (float)Math.PI);

    // Offsets measure how far the moving point has swept in from the upper-right corner. The same
    // amounts are mirrored onto all four corners, which keeps the quad symmetric about the tile's
    // vertical axis.
    var horzEcc = upperR.X - mobile.X;
    var vertEcc = upperR.Y - mobile.Y;

    // Eccentric extension
    upperL.Offset(horzEcc, vertEcc);
    upperR.Offset(-horzEcc, -vertEcc);
    lowerL.Offset(horzEcc, -vertEcc);
    lowerR.Offset(-horzEcc, vertEcc);
  }

  protected abstract void DrawFaceA(Graphics graphics, RectangleF frame, Color back, Color fore);
  protected abstract void DrawFaceB(Graphics graphics, RectangleF frame, Color back, Color fore);
  public abstract void Click(Canvas canvas, DocumentBag bag, MouseEventArgs e);
  public abstract void ShowTooltip(PointF point);
}

/// <summary>
/// A collection of <see cref="CommandTile"/>'s and <see cref="FileTile"/>'s
/// communicating with a specific <see cref="Canvas"/>.
/// </summary>
public sealed partial class TileSet : IDisposable
{
  private Canvas _canvas;
  private readonly string MostRecentActiveDoc;
  private readonly string[] MostRecentLoadedDocs;

  private readonly List<FileTile> _tiles = new();
  internal const int RotateMargin = 6;

  /// <summary>
  /// Constructs a new TileSet hosted by a given <paramref name="canvas"/>.
  /// </summary>
  /// <param name="canvas">Host.</param>
  /// <exception cref="ArgumentNullException">Throws ArgumentNullException if the
  /// <paramref name="canvas"/> is null.</exception>
  public TileSet(Canvas canvas)
  {
    _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));

    State = Animators.Finished(
      value: 0.0F,
      Duration.Normal,
      Motion.EaseInOut
    );

    // State is evaluated once before subscribing, so the initial show or hide reflects the current
    // document.
    EvaluateState(canvas, EventArgs.Empty);

    _canvas.DocumentChanged += EvaluateState;
    _canvas.DocumentModified += EvaluateState;

    TileRestore = CommandTile.CreateRestore();
    TileOpen = CommandTile.CreateOpen();
    TileSand = CommandTile.CreateOpenSandBox();

    CreateFileTiles();

    MostRecentActiveDoc = Editor.Instance?.MostRecentActiveDocument ?? string.Empty;
    MostRecentLoadedDocs = Editor.Instance?.MostRecentLoadedDocuments ?? Array.Empty<string>();
  }

  /// <summary>
  /// Rebuilds the file tiles from the recent file records, newest first, at most one per slot.
  /// </summary>
  private void CreateFileTiles()
  {
    _tiles.Clear();
    foreach (var file in RecentFiles.GetFiles())
    {
      if (_tiles.Count == 9)
        break;
      _tiles.Add(FileTile.CreateRecent(file.Path));
    }
  }

  /// <summary>
  /// Determines the state of the tiles when the document has changed.
  /// </summary>
  private void EvaluateState(object sender, EventArgs e)
  {
    Canvas canvas = _canvas;
    if (canvas is null)
    {
      Hide();
      return;
    }

    var doc = canvas.Document;
    if (doc is null || doc.IsEmpty)
      Show();
    else
      Hide();
  }

  /// <summary>
  /// Frees unmanaged resources associated with this instance.
  /// </summary>
  public void Dispose()
  {
    if (_canvas is not null)
    {
      _canvas.DocumentChanged -= EvaluateState;
      _canvas.DocumentModified -= EvaluateState;
      _canvas = null;
    }

    // Setting State to 0 this way replaces the animation rather than easing toward 0.
    State = 0.0F;
    _tiles.Clear();
  }

  /// <summary>
  /// Gets the <see cref="Canvas"/> which owns this <see cref="TileSet"/>;
  /// </summary>
  public Canvas Canvas => _canvas;

  /// <summary>
  /// Gets the context for this tile set.
  /// </summary>
  public DocumentBag Documents => (_canvas?.ParentWindow as Editor)?.Documents ?? Editor.Instance?.Documents;

  /// <summary>
  /// Gets a tile which restores the last document the user had open.
  /// </summary>
  public CommandTile TileRestore { get; }

  /// <summary>
  /// Gets a tile which opens an arbitrary document.
  /// </summary>
  public CommandTile TileOpen { get; }

  /// <summary>
  /// Gets a tile which switches to sandbox mode and opens an arbitrary document.
  /// </summary>
  public CommandTile TileSand { get; }

  /// <summary>
  /// Gets the count of tiles in the set, including command tiles and file tiles.
  /// </summary>
  public int Count => FileCount + 3;

  /// <summary>
  /// Gets the number of <see cref="FileTile"/> tiles.
  /// </summary>
  public int FileCount => _tiles.Count;

  /// <summary>
  /// Gets a tile at index.
  /// </summary>
  public Tile this[int index]
  {
    get
    {
      switch (index)
      {
        case 0:
          return TileRestore;

        case 1:
          return TileOpen;

        case 2:
          return TileSand;

        default:
          return _tiles[index - 3];
      }
    }
  }

  /// <summary>
  /// Find the index of the tile at the given point, or -1 if none.
  /// </summary>
  private int TileAt(PointF point)
  {
    for (int i = 0; i < Count; i++)
      if (this[i].Bounds.Contains(point))
        return i;

    return -1;
  }

  /// <summary>
  /// If a tile is under <paramref name="point"/> then a tooltip describing the
  /// tile will be offered and true will be returned.
  /// </summary>
  /// <param name="point">Tooltip coordinate.</param>
  /// <returns>True to provide tooltip</returns>
  public bool ShowTooltip(PointF point)
  {
    var index = TileAt(point);
    if (index < 0)
      return false;

    this[index].ShowTooltip(point);
    return true;
  }

  /// <summary>
  /// Tells tiles to examine themselves and potentially rotate back.
  /// </summary>
  public Response RespondToMouseMove(MouseEventArgs e)
  {
    bool claim = false;

    for (var i = 0; i < Count; i++)
    {
      var tile = this[i];

      // The hover region is inset by RotateMargin, so a pointer on a tile's edge or in the gap
      // between tiles unrotates it instead of flipping it.
      var margin = tile.Bounds.AdjustSides(-RotateMargin);
      if (margin.Contains(e.Location))
      {
        claim = true;
        tile.Rotate(e.Location);
      }
      else
      {
        tile.Unrotate();
      }
    }

    return claim ? Response.Handled : Response.Ignored;
  }

  /// <summary>
  /// Tells tiles to handle a mouse down event.
  /// </summary>
  /// <param name="e">Mouse click event.</param>
  /// <returns>If mouse down was a handled by tiles.</returns>
  public Response RespondToMouseDown(ResponseMouseArgs e)
  {
    var index = TileAt(e.ControlLocation);
    if (index < 0)
      return Response.Ignored;

    this[index].Click(Canvas, Documents, e.UnderlyingEtoEventArgs);
    e.Handled = true;
    return Response.Handled;
  }

  public void PopulateMenu(ContextMenu menu, PointF location)
  {
    var index = TileAt(location);
    if (index < 0)
      return;

    PopulateTileMenu(menu, this[index]);
  }

  private void PopulateTileMenu(ContextMenu menu, Tile tile)
  {
    switch (tile.Kind)
    {
      default:
        return;

      case TileKind.FileRecent:
      case TileKind.FileTutorial:
        if (tile is FileTile fileTile)
        {
          menu.AddItem(Cmd.Create("Sandbox", "Switch to Sandbox mode before opening this file.", (_, _) =>
          {
            Settings.SandBox = true;
            if (Canvas?.ParentWindow is Editor editor)
              editor.Documents.TryOpenDocument(fileTile.Path, OpenDocumentOptions.Default);
          }));
          menu.AddItem(Cmd.Create("Examine…", "Examine the contents of this file.", (_, _) =>
          {
            var doc = new DocumentIO(null, true, true, false, true);
            doc.Examine(fileTile.Path, false);
          }));

          menu.AddItem(Cmd.Create("Compare…", "Compare this file to another.", (_, _) =>
          {
            var target = DocumentIO.ShowOpenDialog(null, "File to compare to", fileTile.Path);
            if (string.IsNullOrWhiteSpace(target))
              return;
            // Comparing a file with itself is skipped. The comparison is ordinal and
            // case-sensitive.
            if (string.Equals(fileTile.Path, target))
              return;
            DiffCanvas.ShowFileCompareForm(fileTile.Path, target, true);
          }));

          menu.AddItem(Cmd.Create("Show In Folder…", "Open the folder which contains this file.", (_, _) =>
          {
            Folders.ShowFileInOsFileViewer(fileTile.Path);
          }));

          menu.AddSeparator();

          menu.AddItem(Cmd.Create("Purge", "Remove this file from the history records.", (_, _) =>
          {
            RecentFiles.PurgeFile(fileTile.Path);
            // The tiles are rebuilt so the purged file disappears at once.
            CreateFileTiles();
            Canvas.Invalidate();
          }));
        }

        break;
    }
  }

  private void Layout(float state)
  {
    Canvas canvas = _canvas;
    if (canvas is null)
      return;

    // Tiles are capped at 140 by 80 and otherwise split the canvas into thirds after margins. The
    // 24-pixel command row sits above the 3 by 3 file grid.
    int width = Math.Min(140, (canvas.Width - 48) / 3);
    int height = Math.Min(80, (canvas.Height - 72) / 3);

    Point center = new Point(canvas.Width / 2, canvas.Height / 2 + 12);
    // At state 0 the whole arrangement sits one canvas height lower, off the bottom edge, and it
    // slides up into place as the state reaches 1.
    center.Y += (int)((1.0F - state) * canvas.Height);

    Point point = center.Move((int)(-1.5 * width), (int)(-1.5 * height) - 24);

    TileRestore.Bounds = new RectangleF(point.X, point.Y, width, 24).AdjustSides(-1.0F);
    TileOpen.Bounds = new RectangleF(point.X + width, point.Y, width, 24).AdjustSides(-1.0F);
    TileSand.Bounds = new RectangleF(point.X + 2 * width, point.Y, width, 24).AdjustSides(-1.0F);

    TileRestore.Colour = OpenColor.Yellow8;
    TileOpen.Colour = OpenColor.Orange8;
    TileSand.Colour = OpenColor.Red8;

    point.Y += 24;

    // There are only nine slots, so more than nine file tiles would index past this array.
    var lslot = new[]
    {
      (0, 0), (1, 0), (2, 0),
      (0, 1), (1, 1), (2, 1),
      (0, 2), (1, 2), (2, 2),
    };

    for (var i = 0; i < _tiles.Count; i++)
    {
      // The path is lowercased and then compared case-insensitively against the recent-document
      // records.
      var name = _tiles[i].Path.ToLowerInvariant();
      var slot = lslot[i];
      OpenColor.Family col = OpenColor.Family.Gray;

      if (_tiles[i].Kind is TileKind.FileRecent or TileKind.FileTutorial)

      {
        // An auto-save wins over being the last active document, and that in turn wins over having
        // been loaded recently.
        if (_tiles[i].HasAutoSave)
          col = OpenColor.Family.Pink;
        else if(string.Equals(MostRecentActiveDoc, name, StringComparison.OrdinalIgnoreCase))
          col = OpenColor.Family.Indigo;
        else if (MostRecentLoadedDocs.Contains(name, StringComparer.OrdinalIgnoreCase))
          col = OpenColor.Family.Blue;
        else
          col = OpenColor.Family.Cyan;
      }

      _tiles[i].Bounds = new RectangleF
      (
        point.X + slot.Item1 * width,
        point.Y + slot.Item2 * height,
        width,
        height
      ).AdjustSides(-1.0F);
      _tiles[i].Colour = OpenColor.Create(col, 7);
    }
  }

  /// <summary>
  /// Gets the animation state. 0.0F if tiles are not being displayed.
  /// </summary>
  public Animated<float> State { get; private set; }

  /// <summary>
  /// Begins or continues to show the tiles.
  /// </summary>
  public void Show()
  {
    if (State is null)
    {
      State = Animators.Finished(
        value: 1.0F,
        Duration.Normal,
        Motion.EaseInOut
      );
    }
    else if (State.Value1 != 1.0F)
    {
      State += 1.0F;
      _canvas?.InvalidateSafe();
    }
  }

  /// <summary>
  /// Transitions the tiles to be fully hidden.
  /// </summary>
  public void Hide()
  {
    if (State is null)
    {
      State = Animators.Finished(
        value: 0.0F,
        Duration.Normal,
        Motion.EaseInOut
      );
    }
    else if(State.Value1 != 0.0F)
    {
      State += 0.0F;
      _canvas?.InvalidateSafe();
    }
  }

  /// <summary>
  /// Tiles are completely obscured and should not accept input.
  /// </summary>
  public void Bury()
  {
    if (State is null)
      return;

    // A tiny non-zero target keeps the set alive, with tiles pushed almost a full canvas height
    // down. It avoids 0, which Draw treats as the point to dispose.
    const float value = 0.003F;
    if (State.Value1 != value)
    {
      State += value;
      _canvas?.InvalidateSafe();
    }
  }

  /// <summary>
  /// Draws the tiles.
  /// </summary>
  /// <param name="context">Context with graphics.</param>
  public void Draw(Context context)
  {
    Canvas canvas = _canvas;
    if (canvas is null)
      return;

    if (canvas.Document is not null && !canvas.Document.IsEmpty)
      Hide();

    var state = context.Animate(State);

    // The set disposes itself only once both the current value and the target are zero. This
    // prevents a hide that is still in progress from being cut short.
    if (state <= 0.0F && State.Value1 <= 0.0F)
    {
      // The canvas's reference is cleared only if it still points at this set, so a newer set
      // stays in place.
      if (canvas.Tiles == this)
        canvas.Tiles = null;
      Dispose();
      return;
    }

    Layout(state);

    TileRestore.Draw(context);
    TileOpen.Draw(context);
    TileSand.Draw(context);

    // The array is a copy, so entries can be nulled out for the second pass without touching the
    // list.
    var tiles = _tiles.ToArray();
    for (var i = 0; i < tiles.Length; i++)
    {
      if (tiles[i].IsRotating)
        continue;

      var tile = tiles[i];
      // Static tiles are nulled once drawn, so the second loop paints only the rotating ones.
      tiles[i] = null;
      tile.Draw(context);
    }

    // Drawing rotating tiles last, so they are on top.
    foreach (var tile in tiles)
      tile?.Draw(context);
  }
}

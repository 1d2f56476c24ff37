/*
 * Models a colour space as a unit cube and lets the user pick a colour from it. Derived classes
 * map colours to and from a four-component coordinate, with every component clipped to 0..1. X and
 * Z place the pivot inside a slice of the cube, Y chooses the depth of that slice, and W sets the
 * slice opacity when transparency is on. Draw is the only place that sets Cube, Slice and Zoom,
 * and the mouse handlers hit-test against those values. A mouse-down returns a record, and each
 * later move uses that record to update Coordinate and rebuild Colour through ToColour.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Imaging;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI.Icon;
using Rhino.Geometry;
using Math = System.Math;

namespace Grasshopper2.UI.ColourPicker.Models;

/// <summary>
/// Provides an abstract base class for colour spaces that can be modeled as a cube.
/// </summary>
public abstract class AbstractColourCube : IColourSpace {
  #region Private fields 

  /// <summary>
  /// Snapshot taken at mouse-down. Moves measure offsets from Down and add them to the stored
  /// Coordinate, so a drag always starts again from the state at press time rather than adding up
  /// step by step.
  /// </summary>
  private class MouseRecord {
    public BoxFAxo Cube { get; set; }
    public Point4d Coordinate { get; set; }
    public PointF Down { get; set; }
    public bool DragPivot { get; set; }
    public bool DragSlice { get; set; }
  }

  #endregion

  #region New signatures

  /// <summary>
  /// SetColour compares the coordinate from this mapping with Coordinate to decide whether anything
  /// changed.
  /// </summary>
  protected abstract Point4d ToPoint(Colour colour);

  /// <summary>
  /// Called after every drag step to work out the new Colour from the clipped coordinate.
  /// </summary>
  protected abstract Colour ToColour(Point4d point);

  public abstract IIcon Icon { get; }

  public abstract string Format { get; }

  public abstract NamedPalette? Filter { get; set; }

  public abstract void GetChannels(out UiNumber channel1, out UiNumber channel2, out UiNumber channel3);

  public abstract void SetChannels(UiNumber channel1, UiNumber channel2, UiNumber channel3);

  /// <summary>
  /// Fetched on every DrawSlice call. A texture whose quality is not Pretty sets
  /// visuals.RedrawRequired.
  /// </summary>
  protected abstract IMultiResolutionTexture GetTexture();

  #endregion

  #region Constructor 

  /// <summary>
  /// Clips each component to 0..1, so (1.2, -0.1, 0.5, 1) is stored as (1, 0, 0.5, 1). A null nomen
  /// or colour throws.
  /// </summary>
  protected AbstractColourCube(Nomen nomen, Point4d point, Colour colour) {
    point.X = point.X.Clip(0, 1);
    point.Y = point.Y.Clip(0, 1);
    point.Z = point.Z.Clip(0, 1);
    point.W = point.W.Clip(0, 1);
    Coordinate = point;
    Nomen = nomen ?? throw new ArgumentNullException(nameof(nomen));
    Colour = colour ?? throw new ArgumentNullException(nameof(colour));
  }

  /// <summary>
  /// Stores both values as given, with no clipping. Callers here pass either a ToPoint result or
  /// coordinates already clipped during a drag.
  /// </summary>
  protected void AssignCubeState(Point4d point, Colour colour) {
    Coordinate = point;
    Colour = colour;
  }

  #endregion

  #region Public properties 

  public Nomen Nomen { get; }

  public Colour Colour { get; private set; }

  public Point4d Coordinate { get; private set; }

  /// <summary>
  /// Coordinate X runs left to right across the slice, and Z is flipped so that Z = 1 sits at the
  /// top. For example, X = 0.25 and Z = 0.75 gives Slice.PointAt(0.25, 0.25).
  /// </summary>
  public PointF Pivot {
    get {
      var x = (float)Coordinate.X;
      var y = 1f - (float)Coordinate.Z;
      return Slice.PointAt(x, y);
    }
  }

  /// <summary>
  /// Cube, Slice and Zoom change only inside Draw. Mouse-down returns null while Cube is empty.
  /// </summary>
  public BoxFAxo Cube { get; private set; }

  public RectangleF Slice { get; private set; }

  public float Zoom { get; private set; }

  #endregion

  #region Set pivot 

  /// <summary>
  /// If the new colour maps to the current coordinate, the method returns early and Colour keeps
  /// its previous instance.
  /// </summary>
  public void SetColour(Colour colour) {
    var coordinate = this.ToPoint(colour);
    if (coordinate.Equals(Coordinate))
      return;
    AssignCubeState(coordinate, colour);
  }

  #endregion

  #region Mouse support 

  /// <summary>
  /// The pivot is tested before the slice, so a press near both starts a pivot drag. A hit counts
  /// if either the raw distance or the distance times Zoom is within the threshold. At Zoom 0.5, a
  /// distance of 12 gives 6, which is within 8 and counts as a hit.
  /// </summary>
  object? IColourSpace.RespondToMouseDown(PointF mouse, MouseButtons buttons) {
    var cube = Cube;
    if (cube.IsEmpty)
      return default;

    var distanceToPivot = Pivot.Distance(mouse);
    if (distanceToPivot <= 8 || distanceToPivot * Zoom <= 8)
      return new MouseRecord {
        Cube = cube,
        Down = mouse,
        Coordinate = Coordinate,
        DragPivot = true,
        DragSlice = false,
      };

    // The slice needs a closer press than the pivot, within 3 units instead of 8.
    float distanceToSlice = (float)Slice.DistanceTo(mouse);
    if (distanceToSlice <= 3 | distanceToSlice * Zoom <= 3)
      return new MouseRecord {
        Cube = cube,
        Down = mouse,
        Coordinate = Coordinate,
        DragPivot = false,
        DragSlice = true,
      };

    return default;
  }

  /// <summary>
  /// During a pivot drag, pixel offsets are divided by the cube's front width (cube[0] to cube[1])
  /// and height (cube[0] to cube[4]). dy is negated because screen y grows downward while Z grows
  /// upward. With a width of 200, a 50 px drag to the right adds 0.25 to X.
  /// </summary>
  void IColourSpace.RespondToMouseMove(object? mouseRecord, PointF mouse, MouseButtons buttons, Keys keys) {
    if (mouseRecord is MouseRecord data) {
      if (data.DragPivot) {
        double dx = (mouse.X - data.Down.X);
        double dy = (mouse.Y - data.Down.Y);

        // Only Shift on its own, with no other modifier, locks the drag to whichever axis moved
        // further.
        if (keys == Keys.Shift) {
          if (Math.Abs(dx) > Math.Abs(dy))
            dy = 0;
          else
            dx = 0;
        }

        dx /= data.Cube[0].Distance(data.Cube[1]);
        dy = -dy / data.Cube[0].Distance(data.Cube[4]);

        var coordinate = data.Coordinate;
        coordinate.X = (coordinate.X + dx).Clip(0, 1);
        coordinate.Z = (coordinate.Z + dy).Clip(0, 1);
        if (coordinate != Coordinate) {
          AssignCubeState(coordinate, this.ToColour(coordinate));
        }
      }

      // Projects both the press point and the current point onto the depth edge from cube[0] to
      // cube[3] in 2D. The parameter runs from 0 at cube[0] to 1 at cube[3], so the difference is
      // a fraction of the depth and is added to Y.
      if (data.DragSlice) {
        var l = new Line(data.Cube[0].X, data.Cube[0].Y, 0, data.Cube[3].X, data.Cube[3].Y, 0);

        var t0 = l.ClosestParameter(data.Down.To3d());
        var t1 = l.ClosestParameter(mouse.To3d());
        var t = t1 - t0;

        var coordinate = data.Coordinate;
        coordinate.Y = (coordinate.Y + t).Clip(0, 1);
        if (coordinate != Coordinate) {
          AssignCubeState(coordinate, this.ToColour(coordinate));
        }
      }
    }
  }

  /// <summary>
  /// Nothing happens on release, because each move has already committed Coordinate and Colour.
  /// </summary>
  void IColourSpace.RespondToMouseUp(object? motionData, PointF mouse, MouseButtons buttons, Keys keys) {
  }

  #endregion

  #region Draw helpers 

  /// <summary>
  /// Builds a five-point floor shadow that runs from front corner cube[0] to cube[7] and cube[4].
  /// The offsets scale with front width g, so g = 180 gives offsets (130, -30) and (160, -60).
  /// </summary>
  private static PointF[] CreateCubeDropShadow(BoxFAxo cube) {
    float g = cube[1].X - cube[0].X;

    float x56 = g * (13f / 18f);
    float y56 = g * (1f / 6f);
    float x52 = g * (8f / 9f);
    float y52 = g * (1f / 3f);

    return new PointF[] {
      cube[0],
      cube[0] + new SizeF(x56, -y56),
      cube[0] + new SizeF(x52, -y52),
      cube[7],
      cube[4],
    };
  }

  /// <summary>
  /// Returns null when the slice bottom lies less than one unit above cube[0].Y, or below it. A
  /// slice above the cube shadow's second point casts a triangle. Otherwise the shadow becomes a
  /// quad whose edge is cut by the cube shadow's first edge.
  /// </summary>
  private static PointF[]? CreateSliceDropShadow(BoxFAxo cube, RectangleF slice, PointF[] cubeShadow) {
    if (slice.Bottom >= cube[0].Y - 1)
      return default;

    PointF[] shadow;
    if (slice.Bottom <= cubeShadow[1].Y) {
      float g = cube[1].X - cube[0].X;
      float x592 = g * (5f / 9f);

      shadow = new[] {
        slice.BottomLeft,
        slice.BottomLeft + new SizeF(x592, 0),
        slice.TopLeft,
      };

      return shadow;
    } else {
      // These offsets are fixed drawing units and, unlike g above, do not scale with the cube.
      float x13 = 5f;
      float y1 = 9f;
      float y0 = 10f;

      var v0a = Intersect(
        cubeShadow[0], cubeShadow[1],
        slice.BottomLeft, slice.BottomRight);

      var v0b = Intersect(
        v0a, v0a + new SizeF(0, y0),
        slice.TopLeft, slice.TopLeft + new SizeF(x13, y1));

      shadow = new[] {
        slice.BottomLeft,
        v0a,
        v0b,
        slice.TopLeft,
      };

      return shadow;
    }
  }

  /// <summary>
  /// LineLine gives the closest parameters on each infinite line. The midpoint of the two closest
  /// points is returned, and for crossing lines in the plane both points are the same.
  /// </summary>
  private static PointF Intersect(PointF a0, PointF a1, PointF b0, PointF b1) {
    var a = new Line(a0.To3d(), a1.To3d());
    var b = new Line(b0.To3d(), b1.To3d());

    Rhino.Geometry.Intersect.Intersection.LineLine(a, b, out double ta, out double tb);
    var va = a.PointAt(ta);
    var vb = b.PointAt(tb);

    return (0.5 * va + 0.5 * vb).ToPointF();
  }

  #endregion

  #region Drawing 

  /// <summary>
  /// Sets Zoom, Cube (from bounds with factor 0.25) and Slice at depth Coordinate.Y first, because
  /// every helper reads them. Layers then paint from back to front: back faces, cube shadows and
  /// back edges, then the slice and its decorations, then front edges, silhouette and pivot. Later
  /// layers cover earlier ones.
  /// </summary>
  public void Draw(Context context, RectangleF bounds, ColourModelVisuals visuals) {
    if (context is null) throw new ArgumentNullException(nameof(context));
    if (visuals is null) throw new ArgumentNullException(nameof(visuals));
    Zoom = context.Zoom;

    Cube = new BoxFAxo(bounds, 0.25f);
    var cube = Cube;
    Slice = cube.YSliceAt((float)Coordinate.Y);

    DrawBackFaces(context, visuals);

    DrawDropShadow(context, visuals);
    DrawEdgeShadows(context, visuals);
    DrawBackEdges(context, visuals);

    DrawSlice(context, visuals);
    DrawSliceGrid(context, visuals);
    DrawSliceEdgeShadows(context, visuals);
    DrawSliceDropShadow(context, visuals);
    DrawSliceSilhouette(context, visuals);

    DrawForeEdges(context, visuals);
    DrawCubeSilhouette(context, visuals);
    DrawPivotAxes(context, visuals);
    DrawPivotAxes(context, visuals);
    DrawPivot(context, visuals);
  }

  /// <summary>
  /// Depends on PrimaryEdges, and fills the same six-corner outline that DrawCubeSilhouette
  /// strokes.
  /// </summary>
  private void DrawBackFaces(Context context, ColourModelVisuals visuals) {
    if (!visuals.PrimaryEdges)
      return;

    var cube = Cube;
    context.Graphics.FillPolygon(visuals.BackColour, new[] { cube[0], cube[1], cube[2], cube[6], cube[7], cube[4] });
  }

  private void DrawDropShadow(Context context, ColourModelVisuals visuals) {
    if (!visuals.DirectIllumination)
      return;

    var cube = Cube;
    var dropShadow = CreateCubeDropShadow(cube);

    // The gradient runs horizontally from cube[0] to cube[2]'s x at cube[0]'s height. Pad keeps
    // the end colours solid beyond that span.
    var p0 = cube[0];
    var p1 = cube[2];
    p1.Y = p0.Y;

    var brush = new LinearGradientBrush(
      new Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthDark),
      new Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthLight),
      p0, p1) {
      Wrap = GradientWrapMode.Pad
    };

    context.Graphics.FillPolygon(brush, dropShadow);
    brush.Dispose();
  }

  private void DrawSliceDropShadow(Context context, ColourModelVisuals visuals) {
    if (!visuals.DirectIllumination)
      return;

    var cube = Cube;
    var cubeShadow = CreateCubeDropShadow(cube);
    var dropShadow = CreateSliceDropShadow(cube, Slice, cubeShadow);

    // A shape with fewer than two points is not worth filling.
    if (dropShadow is null || dropShadow.Length < 2)
      return;

    var p0 = cube[0];
    var p1 = cube[2];
    p1.Y = p0.Y;

    var brush = new LinearGradientBrush(
      new Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthDark),
      new Color(0.04f, 0.04f, 0.45f, visuals.ShadowStrengthLight),
      p0, p1) {
      Wrap = GradientWrapMode.Pad
    };

    context.Graphics.FillPolygon(brush, dropShadow);
    brush.Dispose();
  }

  private void DrawEdgeShadows(Context context, ColourModelVisuals visuals) {
    if (!visuals.IndirectIllumination)
      return;

    var cube = Cube;
    // Strips are 10% of the front width, and diagonal offsets use 0.75 of that on each axis. Each
    // of the three back edges from cube[3] gets a strip on both sides.
    float shadow = 0.10f * (cube[1].X - cube[0].X);
    float shadow045 = shadow * 0.75f;

    DrawEdgeShadow(context.Graphics, cube[3], cube[0], new SizeF(0, -shadow));
    DrawEdgeShadow(context.Graphics, cube[3], cube[0], new SizeF(shadow, 0));
    DrawEdgeShadow(context.Graphics, cube[3], cube[2], new SizeF(-shadow045, shadow045));
    DrawEdgeShadow(context.Graphics, cube[3], cube[2], new SizeF(0, -shadow));
    DrawEdgeShadow(context.Graphics, cube[3], cube[7], new SizeF(shadow, 0));
    DrawEdgeShadow(context.Graphics, cube[3], cube[7], new SizeF(-shadow045, shadow045));
  }

  private void DrawBackEdges(Context context, ColourModelVisuals visuals) {
    if (!visuals.SecondaryEdges)
      return;

    using var pen = new Pen(visuals.SecondaryEdgeColour, 1);
    pen.DashStyle = new DashStyle(3, 2, 2);

    var cube = Cube;
    context.Graphics.DrawLine(pen, cube[3], cube[2]);
    context.Graphics.DrawLine(pen, cube[3], cube[7]);
    context.Graphics.DrawLine(pen, cube[3], cube[0]);
  }

  private void DrawSlice(Context context, ColourModelVisuals visuals) {
    if (!visuals.Texture)
      return;

    // Opacity comes from W, snapped to 1 above 0.995 and to 0 below 0.01. Any opacity below 1
    // first lays 20% white under the slice. For example, W = 0.998 draws fully opaque with no
    // white backing.
    float opacity = 1;
    if (visuals.Transparency) {
      opacity = (float)Coordinate.W;
      if (opacity > 0.995f)
        opacity = 1;
      if (opacity < 0.010f)
        opacity = 0;
      if (opacity < 1) {
        context.Graphics.FillRectangle(new Color(1, 1, 1, 0.2f), Slice);
      }
    }

    var texture = GetTexture();
    if (texture.Quality != MultiResolutionQuality.Pretty)
      visuals.RedrawRequired = true;

    var img = texture.Texture;
    context.Graphics.DrawImageWithPadding(img, opacity, Slice, texture.Padding);
  }

  private void DrawSliceGrid(Context context, ColourModelVisuals visuals) {
    if (!visuals.PrimaryGrid)
      return;

    if (!visuals.Texture)
      return;

    using (var pen = new Pen(visuals.PrimaryGridColour, 1)) {
      // Primary lines sit at quarters 0.25, 0.5 and 0.75 in both directions. Secondary lines sit
      // at odd eighths, so the two sets never overlap.
      for (int i = 1; i < 4; i++) {
        float y = 0.25f * i;
        var p0 = Slice.PointAt(0, y);
        var p1 = Slice.PointAt(1, y);
        var p2 = Slice.PointAt(y, 0);
        var p3 = Slice.PointAt(y, 1);
        context.Graphics.DrawLine(pen, p0, p1);
        context.Graphics.DrawLine(pen, p2, p3);
      }
    }

    if (visuals.SecondaryGrid) {
      using (var pen = new Pen(visuals.SecondaryGridColour, 1)) {
        for (int i = 1; i < 8; i += 2) {
          float y = 0.125f * i;
          var p0 = Slice.PointAt(0, y);
          var p1 = Slice.PointAt(1, y);
          var p2 = Slice.PointAt(y, 0);
          var p3 = Slice.PointAt(y, 1);
          context.Graphics.DrawLine(pen, p0, p1);
          context.Graphics.DrawLine(pen, p2, p3);
        }
      }
    }
  }

  private void DrawSliceEdgeShadows(Context context, ColourModelVisuals visuals) {
    if (!visuals.IndirectIllumination)
      return;

    if (!visuals.Texture)
      return;

    // Slice strips are wider than cube strips, at 15% of the front width, and lie along the
    // slice's bottom and left edges.
    float shadow = 0.15f * (Cube[1].X - Cube[0].X);
    float shadow045 = shadow * 0.75f;

    DrawEdgeShadow(context.Graphics, Slice.BottomLeft, Slice.BottomRight, new SizeF(-shadow045, shadow045));
    DrawEdgeShadow(context.Graphics, Slice.BottomLeft, Slice.TopLeft, new SizeF(-shadow045, shadow045));
  }

  private void DrawSliceSilhouette(Context context, ColourModelVisuals visuals) {
    if (!visuals.PrimaryEdges)
      return;

    if (!visuals.Texture)
      return;

    context.Graphics.DrawRectangle(visuals.PrimaryEdgeColour, Slice);
  }

  private void DrawForeEdges(Context context, ColourModelVisuals visuals) {
    if (!visuals.SecondaryEdges)
      return;

    using (var pen = new Pen(visuals.SecondaryEdgeColour, 1)) {
      var cube = Cube;
      context.Graphics.DrawLine(pen, cube[1], cube[5]);
      context.Graphics.DrawLine(pen, cube[4], cube[5]);
      context.Graphics.DrawLine(pen, cube[6], cube[5]);
    }
  }

  private void DrawCubeSilhouette(Context context, ColourModelVisuals visuals) {
    if (!visuals.PrimaryEdges)
      return;

    using var pen = new Pen(visuals.PrimaryEdgeColour, 1);
    var cube = Cube;
    context.Graphics.DrawPolygon(pen, new[] { cube[0], cube[1], cube[2], cube[6], cube[7], cube[4], cube[0] });
  }

  private void DrawPivotAxes(Context context, ColourModelVisuals visuals) {
    if (!visuals.PivotAxes)
      return;

    var l = Slice.Left;
    var r = Slice.Right;
    var t = Slice.Top;
    var b = Slice.Bottom;

    var cx = Pivot.X;
    var cy = Pivot.Y;

    using (var pen = new Pen(visuals.PrimaryEdgeColour, 1)) {
      pen.SetDash(2, 2);
      // Each axis line is drawn only when the pivot lies strictly inside the slice, so a pivot on
      // a border draws no line for that axis.
      if (cy > t && cy < b)
        context.Graphics.DrawLine(pen, l, cy, r, cy);
      if (cx > l && cx < r)
        context.Graphics.DrawLine(pen, cx, t, cx, b);
    }
  }

  private void DrawPivot(Context context, ColourModelVisuals visuals) {
    if (!visuals.Pivot)
      return;

    var colour = Colour.ToEto().ToUiColour(true);
    // The size 8 matches the pivot hit threshold in RespondToMouseDown.
    context.Graphics.DrawColourPivot(colour, Pivot, 8f);
  }

  /// <summary>
  /// Fills a quad made from the edge and the same edge moved by the shadow vector. The gradient
  /// runs from edgeStart to its closest point on the moved edge, fading from 8% black at the edge
  /// to clear at the far side.
  /// </summary>
  private static void DrawEdgeShadow(global::Eto.Drawing.Graphics graphics, PointF edgeStart, PointF edgeEnd, SizeF shadow) {
    var s = new PointF[4];
    s[0] = edgeStart;
    s[1] = edgeStart + shadow;
    s[2] = edgeEnd + shadow;
    s[3] = edgeEnd;

    var p0d = new Locus(s[0].X, s[0].Y, 0);
    var p1d = new Locus(s[1].X, s[1].Y, 0);
    var p2d = new Locus(s[2].X, s[2].Y, 0);
    var l12d = new LinearSegment(p1d, p2d);
    var proj0d = l12d.ClosestPoint(p0d);

    var g = new LinearGradientBrush(
      new Color(0, 0, 0, 0.08f),
      new Color(0, 0, 0, 0),
      new PointF((float)p0d.X, (float)p0d.Y),
      new PointF((float)proj0d.X, (float)proj0d.Y)) {
      Wrap = GradientWrapMode.Repeat,
    };

    graphics.FillPolygon(g, s);
    g.Dispose();
  }

  #endregion
}

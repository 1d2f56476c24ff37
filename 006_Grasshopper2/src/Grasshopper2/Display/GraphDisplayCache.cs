/*
 * Holds graph geometry ready for display: edges and nodes are grouped into batches that each share
 * one style, and each batch is drawn with one pipeline call. The two style structs compare by
 * value over their fields. Colours are chosen at draw time from the owning object's selection
 * state and the supplied guises, and edge widths and dash lengths are scaled by _pixelScale.
 */
using System;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display;

internal readonly struct GraphEdgeStyle : IEquatable<GraphEdgeStyle>
{
  /// <summary>
  /// The pattern is flattened at scale 1 and kept only so that Equals can compare dash values one
  /// by one. Drawing rebuilds the dashes at the current pixel scale.
  /// </summary>
  private readonly float[] _dashes;

  public GraphEdgeStyle(float stroke, global::Eto.Drawing.Color? colour, Dash8 pattern)
  {
    Stroke = stroke;
    Colour = colour;
    Pattern = pattern;
    _dashes = pattern?.ToArray(1f);
  }

  public float Stroke { get; }

  public global::Eto.Drawing.Color? Colour { get; }

  public Dash8 Pattern { get; }

  public bool Equals(GraphEdgeStyle other)
  {
    if (Stroke != other.Stroke)
      return false;
    if (Colour != other.Colour)
      return false;
    // Two styles without a pattern are equal. A style with a pattern and one without are never
    // equal.
    if (_dashes is null)
      return other._dashes == null;
    if (other._dashes == null)
      return false;
    if (_dashes.Length != other._dashes.Length)
      return false;
    for (int i = 0; i < _dashes.Length; i++)
    {
      if (_dashes[i] != other._dashes[i])
        return false;
    }
    return true;
  }

  public override bool Equals(object? obj) => obj is GraphEdgeStyle other && Equals(other);

  public override int GetHashCode()
  {
    // Only the dash count goes into the hash, so patterns that differ only in their values share a
    // hash. This still agrees with Equals, because equal patterns always have equal counts.
    int hash = Stroke.GetHashCode() ^ (Colour?.GetHashCode() ?? 0);
    if (_dashes is not null)
      hash ^= _dashes.Length * 397;
    return hash;
  }
}

internal readonly struct GraphNodeStyle : IEquatable<GraphNodeStyle>
{
  public GraphNodeStyle(float diameter, global::Eto.Drawing.Color? colour)
  {
    Diameter = diameter;
    Colour = colour;
  }

  public float Diameter { get; }

  public global::Eto.Drawing.Color? Colour { get; }

  public bool Equals(GraphNodeStyle other) => Diameter == other.Diameter && Colour == other.Colour;

  public override bool Equals(object? obj) => obj is GraphNodeStyle other && Equals(other);

  public override int GetHashCode() => Diameter.GetHashCode() ^ (Colour?.GetHashCode() ?? 0);
}

internal sealed class GraphEdgeBatch
{
  public GraphEdgeBatch(GraphEdgeStyle style, Line[] lines)
  {
    Style = style;
    Lines = lines;
  }

  public GraphEdgeStyle Style { get; }

  public Line[] Lines { get; }
}

internal sealed class GraphNodeBatch
{
  public GraphNodeBatch(GraphNodeStyle style, Point3d[] points)
  {
    Style = style;
    Points = points;
  }

  public GraphNodeStyle Style { get; }

  public Point3d[] Points { get; }
}

internal sealed class GraphDisplayCache : DisplayCache
{
  private readonly GraphEdgeBatch[] _edges;
  private readonly GraphNodeBatch[] _nodes;

  public GraphDisplayCache(Doc.IDocumentObject obj, Doc.SolutionId solution, BoundingBox clipping, GraphEdgeBatch[] edges, GraphNodeBatch[] nodes)
    : base(obj, solution, clipping)
  {
    // Null arrays become empty arrays, so the draw loops need no null checks.
    _edges = edges ?? Array.Empty<GraphEdgeBatch>();
    _nodes = nodes ?? Array.Empty<GraphNodeBatch>();
  }

  public override bool HasFaces => false;

  public override bool HasWires => true;

  internal override void DrawWiresInternal(Rhino.Display.DisplayPipeline pipeline, Guises guises)
  {
    // These stay null unless the object is selected and the selected guise has a colour. A null
    // here lets each ?? chain fall back to the batch's own colour, then to the standard guise
    // colour. When they are set, they override every batch's own colour.
    global::Eto.Drawing.Color? selectedCurveColour = null;
    global::Eto.Drawing.Color? selectedPointColour = null;

    if (Object.FoundingObject.Selected)
    {
      var selCurve = guises.Selected.FindAppropriateGuise(CurveKind.Curve);
      if (selCurve.HasColour)
        selectedCurveColour = selCurve.Colour;

      var selPoints = guises.Selected.Points;
      if (selPoints.HasColour)
        selectedPointColour = selPoints.Colour;
    }

    var standardCurveColour = guises.Standard.FindAppropriateGuise(CurveKind.Curve).Colour;
    foreach (var batch in _edges)
    {
      var style = batch.Style;
      var pen = new Rhino.Display.DisplayPen
      {
        Color = (selectedCurveColour ?? style.Colour ?? standardCurveColour).ToGdi(),
        Thickness = style.Stroke * _pixelScale,
        CapStyle = LineCapStyle.Round,
        JoinStyle = LineJoinStyle.Round,
      };

      if (style.Pattern is not null)
      {
        // The dashes are rebuilt from the pattern at _pixelScale on every draw, and their lengths
        // are in screen pixels rather than world units.
        pen.SetPattern(style.Pattern.ToArray(_pixelScale));
        pen.PatternBySegment = false;
        pen.PatternLengthInWorldUnits = false;
      }

      pipeline.DrawLines(batch.Lines, pen);
    }

    var standardPointColour = guises.Standard.Points.Colour;
    foreach (var batch in _nodes)
    {
      var colour = (selectedPointColour ?? batch.Style.Colour ?? standardPointColour).ToGdi();
      // Half the style diameter is passed as the radius, so a diameter of 6 gives a radius of 3.
      // Stroke and fill use the same colour.
      pipeline.DrawPoints(batch.Points, Rhino.Display.PointStyle.RoundSimple, colour, colour, 0.5f * batch.Style.Diameter, 0f, 0f, 0f, true, true);
    }
  }

  /// <summary>
  /// Graphs have no faces, and HasFaces is false, so there is nothing to draw here.
  /// </summary>
  internal override void DrawFacesInternal(Rhino.Display.DisplayPipeline pipeline, Guises guises)
  {
  }
}

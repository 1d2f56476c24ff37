/*
 * Combines several child shapes into one compound shape whose outlines are appended, in array
 * order, into a single GraphicsPath for filling and stroking. Constructors accept ready shapes,
 * raw Eto geometry turned into shapes by each shape type's Make factory, or a stored array, and
 * MakePolyArc builds the children from a mixed list of points and tangent directions. Draw reuses
 * a path cached for the current icon frame. Update forwards state values to every child and
 * discards that cache, so the next draw rebuilds it. The same children also produce generated C#
 * source text and one joined SVG path string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;

namespace Grasshopper.UI.Icon.Vector
{
  [IoId("00000000-8606-44b1-8c7d-522feb0ea67c")]
  public sealed class Que : IShape, IStateDependent
  {
    #region [Members]

    /// <summary>
    /// Child shapes in drawing order; both array constructors reject null entries.
    /// </summary>
    private readonly IShape[] Shapes;

    #endregion

    #region [Constructors]

    public Que(IEnumerable<IShape> shapes)
      : this(shapes.ToArrayUnsafe())
    { }
    public Que(params IShape[] shapes)
    {
      if (shapes.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(shapes));

      Shapes = shapes.Duplicate();

      foreach (var shape in Shapes)
      {
        if (shape is null)
          throw new ArgumentException("None of the compound elements may be null.");
      }
    }
    /// <summary>
    /// Maps each raw Eto geometry value to the matching shape factory, reading a double[] as flat
    /// x,y pairs and a PointF[] as polyline vertices. A null entry throws, and an entry of any
    /// other type throws with its index and type name.
    /// </summary>
    public Que(params object[] shapes)
    {
      if (shapes is null)
        throw new ArgumentNullException(nameof(shapes));

      var result = new IShape[shapes.Length];

      for (var i = 0; i < shapes.Length; i++)
      {
        if (shapes[i] is null)
          throw new ArgumentException($"At least one of the provided shapes is null.");

        if (shapes[i] is LineF line)
          result[i] = Lin.Make(line);

        else if (shapes[i] is RectangleF rect)
          result[i] = Box.Make(rect);

        else if (shapes[i] is ArcF arc)
          result[i] = Arc.Make(arc);

        else if (shapes[i] is CircleF cir)
          result[i] = Cir.Make(cir);

        else if (shapes[i] is BezierF bez)
          result[i] = Bow.Make(bez);

        else if (shapes[i] is EllipseF ell)
          result[i] = Egg.Make(ell);

        else if (shapes[i] is double[] runCoords)
          result[i] = Run.Make(Run.CoordinatesToPoints(runCoords));

        else if (shapes[i] is PointF[] runPoints)
          result[i] = Run.Make(runPoints);

        else
          throw new ArgumentException($"Shape at index {i} is of an unknown type: {shapes[i].GetType().Name}");
      }

      Shapes = result;
    }
    public Que(IReader reader)
    {
      Shapes = reader.StorableArray<IShape>("Shapes");
    }
    public void Store(IWriter writer)
    {
      writer.StorableArray("Shapes", Shapes);
    }

    #endregion

    #region [Static Methods]

    /// <summary>
    /// Builds a chain of lines and arcs from points mixed with tangent directions (Angle, Size or
    /// SizeF). Each new point is joined to the previous point by a straight line, or by a tangent
    /// arc if a tangent came between them. For example, (0,0), Angle 90°, (10,0) gives an arc that
    /// leaves (0,0) in direction (0,1) and ends at (10,0). A tangent after the last point adds no
    /// segment.
    /// </summary>
    public static Que MakePolyArc(params object[] vertices)
    {
      var list           = new List<IShape>();
      var prevIsTangent  = false;
      // NaN marks that no point has been seen yet, so the first point adds no segment and a
      // tangent placed before it is cleared unused.
      var lastGoodVertex = new PointF(float.NaN, float.NaN);
      var incomingVector = SizeF.Empty;

      for (var i = 0; i < vertices.Length; i++)
      {
        var parseResult  = ParseVertex(vertices[i], out var vertex, out var tangent);
        switch (parseResult)
        {
          // 0 - Unknown vertex data.
          case 0:
            throw new ArgumentException($"Vertex[{i}] is not of a recognised type: '{vertices[i].GetType()}'.");

          // 1 - Point.
          case 1:
            if (!vertex.IsValid())
              throw new ArgumentException("Point vertices must be valid.");

            // A point equal to the previous one adds no segment, but the lines below still clear
            // any pending tangent.
            if (lastGoodVertex.IsValid() && !lastGoodVertex.Equals(vertex))
            {
              if (prevIsTangent)
                list.Add(Arc.Make(ArcF.CreateTangent(lastGoodVertex, vertex, incomingVector)));
              else
                list.Add(Lin.Make(new LineF(lastGoodVertex, vertex)));
            }

            lastGoodVertex = vertex;
            prevIsTangent  = false;
            incomingVector = SizeF.Empty;

            break;

          // 2 - Tangent.
          case 2:
            // Two tangents in a row are rejected, so each arc gets exactly one start direction.
            if (prevIsTangent)
              throw new ArgumentException("Consecutive vertices may not both be tangents.");

            if (tangent.IsZero || !tangent.IsValid())
              throw new ArgumentException("Tangent vectors must be non-zero and valid.");

            prevIsTangent  = true;
            incomingVector = tangent;

            break;

          default:
            throw new ArgumentOutOfRangeException(nameof(i));
        }
      }

      return new Que(list);
    }

    /// <summary>
    /// For polyarc construction.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="vertex"></param>
    /// <param name="tangent"></param>
    /// <returns>0 - Unknown vertex data. 1 - Point. 2 - Tangent.</returns>
    private static int ParseVertex(object value, out PointF vertex, out SizeF tangent)
    {
      vertex  = default(PointF);
      tangent = default(SizeF);

      if (value is Angle ang)
      {
        // An angle becomes a unit direction vector; for example, 0 radians gives (1,0).
        tangent = new SizeF((float) Math.Cos(ang.Radians), (float) Math.Sin(ang.Radians));
        return 2;
      }

      if (value is Size size)
      {
        tangent = size;
        return 2;
      }

      if (value is SizeF sizeF)
      {
        tangent = sizeF;
        return 2;
      }

      if (value is Point point)
      {
        vertex = point;
        return 1;
      }

      if (value is PointF pointF)
      {
        vertex = pointF;
        return 1;
      }

      return 0;
    }

    #endregion

    #region [Rendering]

    [NonSerialized]
    private GraphicsPath _cachedPath;
    [NonSerialized]
    private RectangleF   _cachedFrame;

    /// <summary>
    /// Children transform their coordinates through the context, so a path built for one frame is
    /// disposed and rebuilt when the frame differs from the one it was built for.
    /// </summary>
    private GraphicsPath CachedPath(IconContext context)
    {
      if (_cachedFrame != context.Frame)
      {
        _cachedPath?.Dispose();
        _cachedPath = null;
      }

      if (_cachedPath is GraphicsPath)
        return _cachedPath;

      var path = new GraphicsPath();

      foreach (var shape in Shapes)
        shape.Glue(context, path);

      _cachedFrame = context.Frame;
      _cachedPath  = path;

      return path;
    }

    #endregion

    #region [IShape Implementation]

    /// <summary>
    /// Fills and strokes the whole compound as one path, in the order the style asks for, so all
    /// children share one fill and one stroke.
    /// </summary>
    public void Draw(IconContext context, VectorStyle style)
    {
      var path = CachedPath(context);

      switch (style.Order)
      {
        case FillEdgeOrder.FillFirst:
          if (style.Fill is IVectorPaint fill)
            context.Context.Graphics.FillPath(fill.ToBrush(context), path);

          if (style.Edge is IVectorInk edge)
            context.Context.Graphics.DrawPath(edge.ToPen(context), path);

          break;

        case FillEdgeOrder.EdgeFirst:
          if (style.Edge is IVectorInk edge2)
            context.Context.Graphics.DrawPath(edge2.ToPen(context), path);

          if (style.Fill is IVectorPaint fill2)
            context.Context.Graphics.FillPath(fill2.ToBrush(context), path);

          break;
      }
    }

    /// <summary>
    /// Appends the children to the caller's path without caching, which lets a Que sit inside
    /// another compound's path.
    /// </summary>
    public void Glue(IconContext context, GraphicsPath path)
    {
      foreach (var shape in Shapes)
        shape.Glue(context, path);
    }

    #endregion

    #region [IStateDependent Implementation]

    public void Update(string name, double value)
    {
      for (var i = 0; i < Shapes.Length; i++)
        ((IStateDependent) Shapes[i]).Update(name, value);

      // Clearing the frame forces CachedPath to rebuild even when the frame is unchanged, because
      // the children's geometry may have changed.
      _cachedFrame = RectangleF.Empty;
      _cachedPath?.Dispose();
      _cachedPath = null;
    }

    #endregion

    #region [IShape and IKotline Implementation]

    public void Build(CodeBuilder code, string builder)
    {
      code.AddLine($"{builder}.Curve(new {nameof(Que)}(");
      code.AddMultiLineArgList(Shapes.Convert(s => s.Construct));
      code.AddLine("));");
    }

    public string Construct => "new Que(" + string.Join(", ", Shapes.Convert(s => s.Construct)) + ")";

    /// <summary>
    /// Joins the children into one SVG path string in which every child after the first continues
    /// the previous one; for example, a child code of 'M 1 2 L 3 4' becomes 'L 3 4'.
    /// </summary>
    public string SvgPathCode
    {
      get
      {
        var code = new string[Shapes.Length];

        for (var i = 0; i < code.Length; i++)
        {
          var shapeCode = Shapes[i].SvgPathCode;

          // If not the first element and it begins with M,
          // then remove the code before the 3rd space.
          if (i > 0 && shapeCode.StartsWith("M", StringComparison.Ordinal))
          {
            var firstSpace = shapeCode.IndexOf(' ', 1);
            var thdSpace   = shapeCode.IndexOf(' ', firstSpace + 1);
            var dstSpace   = shapeCode.IndexOf(' ', thdSpace + 1);

            shapeCode = shapeCode.Substring(dstSpace + 1);
          }

          code[i] = shapeCode;
        }

        return string.Join(" ", code);
      }
    }

    #endregion
  }
}

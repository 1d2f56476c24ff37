/*
 * Defines polylines for vector icons: an abstract base that holds the current vertices and writes
 * them as SVG path text, draws them, or appends them to a path, plus three variants created
 * through the Make factories. RunConstant keeps fixed vertices. RunVariable takes its vertices
 * from Dot objects that respond to state updates. RunSpan shows a leading part of its vertices,
 * controlled by one named state value. Each variant also writes C# source that recreates it.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// A polyline, as it is called in Rhinoceros, I am not inventing this.
  /// </summary>
  public abstract class Run : IShape, IStateDependent
  {
    #region [Members]

    /// <summary>
    /// Note that this is the INTERNAL getter/setter ONLY.
    /// It would never make sense for the user to 'set' the
    /// points of a polyline directly in this Icon API.
    /// </summary>
    public PointF[] Value { get; protected set; }


    #endregion

    #region [Constructors]

    protected Run(PointF[] value)
    {
      Value = value;
    }

    /// <summary>
    /// Reader constructor.
    /// </summary>
    /// <param name="reader">Reader to read data from.</param>
    protected Run(IReader reader)
    {
      Value = reader.EtoPointFArray("Value");
    }

    /// <summary>
    /// Writer.
    /// </summary>
    /// <param name="writer">Writer to write data to.</param>
    public virtual void Store(IWriter writer)
    {
      writer.EtoPointFArray("Value", Value);
    }

    #endregion

    #region [Static Members]

    /// <summary>
    /// Pairs up flat coordinates as x,y; integer division drops an odd trailing value, so
    /// {1,2,3,4,5} gives (1,2) and (3,4).
    /// </summary>
    public static PointF[] CoordinatesToPoints(params double[] coordinates)
    {
      var result = new PointF[coordinates.Length / 2];
      for (var i = 0; i < result.Length; i++)
        result[i] = new PointF((float) coordinates[2 * i], (float) coordinates[2 * i + 1]);

      return result;
    }

    /// <summary>
    /// Dot-based points produce a RunVariable that follows state changes, and fewer than two points
    /// throw.
    /// </summary>
    public static Run Make(params Dot[] points)
    {
      if (points.Length < 2)
        throw new ArgumentException("At least two points are required for a run.");

      return new RunVariable(points);
    }

    public static Run Make(params PointF[] points)
    {
      if (points.Length < 2)
        throw new ArgumentException("At least two points are required for a run.");

      return new RunConstant(points);
    }

    /// <summary>
    /// A null state name falls back to a fixed run; otherwise a RunSpan is built without the
    /// two-point check of the other factories.
    /// </summary>
    public static Run Make(string stateName, params PointF[] points)
    {
      if (stateName is null)
      {
        return Run.Make(points);
      }

      return new RunSpan(stateName, points);
    }

    /// <summary>
    /// Outlines a segment as a closed four-sided loop: the unit perpendicular, scaled by half the
    /// thickness, is added at one side and subtracted at the other. So (0,0)-(10,0) with thickness
    /// 2 gives corners 1 unit on either side of the segment, and p11 is repeated to close the loop.
    /// </summary>
    public static Run ThickLine(PointF point0, PointF point1, float thickness)
    {
      var offset = point0.SizeTo(point1)
                         .Unitize()
                         .Perpendicular() * 0.5f * thickness;

      var p11 = point0 + offset;
      var p12 = point1 + offset;
      var p21 = point1 - offset;
      var p22 = point0 - offset;

      return new RunConstant([p11, p12, p21, p22, p11]);
    }

    #endregion

    #region [IShape Implementation]

    /// <summary>
    /// Writes 'M x0 y0' followed by one 'L x y' per remaining vertex, formatted with the invariant
    /// culture so decimals always use a period; a null vertex array gives an empty string.
    /// </summary>
    public virtual string SvgPathCode
    {
      get
      {
        var points    = Value;
        if (points is null)
          return string.Empty;
        var pointsCode = new string[points.Length - 1];
        for (var i = 0; i < pointsCode.Length; i++)
          pointsCode[i] = FormattableString.Invariant($"L {points[i + 1].X} {points[i + 1].Y}");

        return FormattableString.Invariant($"M {points[0].X} {points[0].Y} {string.Join(" ", pointsCode)}");
      }
    }

    /// <summary>
    /// Transforms the vertices into icon space on every call, then fills the polygon and strokes
    /// the open polyline; any order other than FillFirst strokes first.
    /// </summary>
    public void Draw(IconContext context, VectorStyle style)
    {
      var points = Value;

      if (points is null || points.Length < 2)
        return;

      var pointsXF = new PointF[points.Length];

      for (var i = 0; i < points.Length; i++)
        pointsXF[i] = context.Transform(points[i]);

      // Rendering.
      switch (style.Order)
      {
        case FillEdgeOrder.FillFirst:
          if (style.Fill is IVectorPaint fill)
            context.Context.Graphics.FillPolygon(fill.ToBrush(context), pointsXF);

          if (style.Edge is IVectorInk edge)
            context.Context.Graphics.DrawLines(edge.ToPen(context), pointsXF);

          break;

        default:
        {
          if (style.Edge is IVectorInk edge2)
            context.Context.Graphics.DrawLines(edge2.ToPen(context), pointsXF);

          if (style.Fill is IVectorPaint fill2)
            context.Context.Graphics.FillPolygon(fill2.ToBrush(context), pointsXF);

          break;
        }
      }
    }

    public void Glue(IconContext context, GraphicsPath path)
    {
      var value = Value;

      if (value is null || value.Length < 2)
        return;

      var valueXF = new PointF[value.Length];

      for (var i = 0; i < value.Length; i++)
        valueXF[i] = context.Transform(value[i]);

      // A run whose first and last transformed points coincide is treated as closed.
      var isClosed = valueXF[0].Equals(valueXF.Last());

      // Closing the figure beforehand starts the closed outline as its own figure instead of
      // joining earlier segments in the path; closing it afterwards ends it as a loop.
      if (isClosed)
        path.CloseFigure();

      path.AddLines(valueXF);

      if (isClosed)
        path.CloseFigure();
    }

    #endregion

    #region [IStateDependent Implementation]

    public abstract void Update(string name, double value);

    #endregion

    #region [IKotline Implementation]

    public abstract void Build(CodeBuilder code, string builder);

    public abstract string Construct { get; }

    #endregion
  }

  [IoId("00000000-03c1-4323-add5-c8c73fea0b3a")]
  internal sealed class RunConstant : Run
  {
    #region [Constructors]

    public RunConstant(PointF[] points)
      : base(points)
    { }

    public RunConstant(IReader reader)
      : base(reader)
    { }

    #endregion

    #region [IStateDependent Implementation]

    /// <summary>
    /// Fixed vertices never change, so state updates are ignored.
    /// </summary>
    public override void Update(string name, double value)
    {
      ;
    }

    #endregion

    #region [Kotline Implementation]

    public override string Construct
    {
      get
      {
        var coordinates = Value.Convert(p => CodeBuilder.Cs(p));

        return $"{nameof(Icon.Vector.Run)}.Make({string.Join(", ", coordinates)})";
      }
    }

    public override void Build(CodeBuilder code, string builder)
    {
      code.AddLine($"{builder}.Polyline(");
      // Each vertex becomes a flat 'x, y' pair in the generated argument list.
      code.AddMultiLineArgList(Value.Convert(s => $"{CodeBuilder.Cs(s.X)}, {CodeBuilder.Cs(s.Y)}"));
      code.AddLine($");");
    }

    #endregion
  }

  [IoId("00000000-44dd-4c82-a7be-c78fbb614664")]
  internal sealed class RunVariable : Run
  {
    #region [Members]

    /// <summary>
    /// The vertex definitions; Value is recomputed from these after each update.
    /// </summary>
    private readonly Dot[] Points;

    #endregion

    #region [Constructors]

    public RunVariable(params Dot[] points)
      : base(points.Convert(d => d.Value))
    {
      Points = points;
    }

    public RunVariable(IReader reader)
      : base(reader)
    {
      // The base constructor has already read the stored Value, so both the resolved points and
      // the Dot definitions are restored.
      Points = reader.StorableArray<Dot>("Points");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.StorableArray("Points", Points);
    }

    #endregion

    #region [IStateDependent Implementation]

    /// <summary>
    /// Forwards the state to every Dot, then rebuilds Value from their new positions.
    /// </summary>
    public override void Update(string name, double value)
    {
      for (int i = 0; i < Points.Length; i++)
      {
        Points[i].Update(name, value);
      }

      Value = Points.Convert(point => point.Value);
    }

    #endregion

    #region [Kotline Implementation]

    public override string Construct
    {
      get
      {
        var pointCode = Points.Convert(p => p.Constructor);

        return $"{nameof(Icon.Vector.Run)}.Make({string.Join(", ", pointCode)})";
      }
    }

    public override void Build(CodeBuilder code, string builder)
    {
      code.AddLine($"{builder}.Polyline({Construct});");
    }

    #endregion
  }

  [IoId("00000000-c17a-4de3-93e2-6f39abcfc49b")]
  internal sealed class RunSpan : Run
  {
    #region [Members]

    private readonly string State;

    private readonly PointF[] Points;
    /// <summary>
    /// The last state value applied; it starts at 1.0 because a new run shows all of Points.
    /// </summary>
    private          double   StateCached;
    private          PointF[] PointsCached;

    #endregion

    #region [Constructors]

    public RunSpan(string state, params PointF[] points)
      : base(points)

    {
      State        = state;

      Points       = points;
      PointsCached = points;
      StateCached  = 1.0;
    }

    public RunSpan(IReader reader)
      : base(reader)
    {
      State        = reader.String("State");

      Points       = reader.EtoPointFArray("Points");
      StateCached  = 1.0;
      PointsCached = Points;
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.String("State", State);

      writer.EtoPointFArray("Points", Points);
    }

    #endregion

    #region [IStateDependent Implementation]

    /// <summary>
    /// A state has effect only if its name matches exactly, and repeating the last value does
    /// nothing. A value at or below 0 sets Value to null, so Draw and Glue draw nothing and
    /// SvgPathCode is empty. A value at or above 1 restores all points. A value in between, such as
    /// 0.5, passes Points to Trim with 0 and that value.
    /// </summary>
    public override void Update(string name, double value)
    {
      if (!string.Equals(name, State, StringComparison.Ordinal))
        return;

      if (value.Equals(StateCached))
        return;

      StateCached = value;

      if (value <= 0.0)
      {
        PointsCached = null;
      }
      else if (value >= 1.0)
      {
        PointsCached = Points;
      }
      else
      {
        PointsCached = Points.Trim(0.0f, (float) value);
      }

      Value = PointsCached;
    }

    #endregion

    #region [Kotline Implementation]

    public override string Construct
    {
      get
      {
        var stateCode  = CodeBuilder.Cs(State);
        var pointCode  = Points.Convert(p => CodeBuilder.Cs(p));

        return $"{nameof(Icon.Vector.Run)}.Make({stateCode}, {string.Join(", ", pointCode)})";
      }
    }

    public override void Build(CodeBuilder code, string builder)
    {
      code.AddLine($"{builder}.Polyline({Construct});");
    }

    #endregion
  }
}

using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Lin, or line, represents a 2D gradient in a convolution context.
  /// </summary>
  public abstract class Lin : IShape, IStateDependent, IStorable
  {
    #region API

    /// <summary>
    /// Updates the state of this colour dependent object.
    /// </summary>
    /// <param name="name">The name of the state being updated.</param>
    /// <param name="value">The value of the state being updated.</param>
    public abstract void Update(string name, double value);

    /// <summary>
    /// Casts a line instance into an untransformed, non-state-dependent line.
    /// </summary>
    /// <param name="value">The untransformed line.</param>
    public static implicit operator Lin(LineF value)
    {
      // No state name is given, so the line never changes on update.
      return new LinSpan(value, null);
    }

    /// <summary>
    /// The value of this line.
    /// </summary>
    public LineF Value { get; protected set; }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new <see cref="Lin"/> instance.
    /// </summary>
    /// <param name="value">The static line of this lin. If this lin is state dependent, than this value is changed at runtime. Otherwise you can create a variable to hold a 'modded' version of this value should you need to mod it.</param>
    protected Lin(LineF value)
    {
      Value = value;
    }

    /// <summary>
    /// Initializes a new <see cref="Lin"/> instance from deserialisation.
    /// </summary>
    /// <param name="reader">The deserialiser.</param>
    protected Lin(IReader reader)
    {
      Value = reader.EtoLineF("Value");
    }

    /// <summary>
    /// Serializes this <see cref="Lin"/> instance.
    /// </summary>
    /// <param name="writer">The serialiser.</param>
    public virtual void Store(IWriter writer)
    {
      writer.EtoLineF("Value", Value);
    }

    #endregion

    #region Static Constructors

    /// <summary>
    /// Makes a new untransformed line. If a state is supplied, the line grows from its start point towards its end point as the state goes from 0 to 1.
    /// </summary>
    /// <param name="line">The fixed line x0, y0, x1, y1.</param>
    /// <param name="state">Optional name of the state that controls the extent of the line.</param>
    /// <returns>A <see cref="Lin"/> instance.</returns>
    public static Lin Make(LineF line, string state = null)
    {
      return new LinSpan(line, state);
    }

    /// <summary>
    /// Makes a new line between two points. The base value is taken between the points x0, y0, x1, y1. If either of these variables are state dependent, then this instance is also state-dependent.
    /// </summary>
    /// <param name="point0">The first point.</param>
    /// <param name="point1">The second point.</param>
    /// <returns>A <see cref="Lin"/> instance.</returns>
    public static Lin Make(Dot point0, Dot point1)
    {
      // Two constant points cannot change, so a fixed span is used instead of a two-point line
      // that would recompute on every update.
      if (point0 is DotConstant && point1 is DotConstant)
        return new LinSpan(new LineF(point0.Value, point1.Value), null);

      return new LinTwoPoint(point0, point1);
    }

    /// <summary>
    /// Makes a new line from a point in a certain direction. If any of these variables are state dependent, than this instance is also state-dependent.
    /// </summary>
    /// <param name="point">The base point of the line.</param>
    /// <param name="length">The length of the line.</param>
    /// <param name="angle">The angle of the line.</param>
    /// <returns>A <see cref="Lin"/> instance.</returns>
    public static Lin Make(Dot point, Nem length, Nem angle)
    {
      return new LinPolar(point, length, angle);
    }

    #endregion

    #region IShape

    /// <inheritdoc/>
    public void Draw(IconContext context, VectorStyle style)
    {
      // Zero-length or invalid lines are skipped, so no degenerate pen stroke is drawn.
      if(Value.IsZero || !Value.IsValid) return;

      // Without an edge style there is nothing to stroke; fills do not apply to an open line.
      if (style.Edge != null)
      {
        var line = context.Transform(Value);
        context.Context.Graphics.DrawLine(style.Edge.ToPen(context), line.Start, line.End);
      }
    }

    /// <inheritdoc/>
    public void Glue(IconContext context, GraphicsPath path)
    {
      // The check is made after transformation, because the transform itself can make a line
      // degenerate.
      var line = context.Transform(Value);
      if (line.IsZero || !line.IsValid) return;

      path.AddLine(line.Start, line.End);
    }

    /// <summary>
    /// Returns an SVG path segment that represents a decontextualised version of this line.
    /// </summary>
    public virtual string SvgPathCode
    {
      get
      {
        // The untransformed value is used, so coordinates are in icon space rather than in screen
        // space.
        var l = Value;
        return FormattableString.Invariant($"M {l.X0} {l.Y0} L {l.X1} {l.Y1}");
      }
    }

    /// <inheritdoc/>
    public void Build(CodeBuilder code, string builder)
    {
      code.AddLine($"{builder}.Line({BuildArguments});");
    }

    #endregion

    #region Construct

    /// <summary>
    /// File string used in vector serialisation.
    /// </summary>
    public abstract string Construct { get; }

    /// <summary>
    /// Argument string used when building code for this line.
    /// </summary>
    protected abstract string BuildArguments { get; }

    #endregion
  }

  /// <summary>
  /// Span that does not change at all.
  /// </summary>
  [IoId("00000000-c3c0-4872-8229-052ae0dd9fc3")]
  sealed class LinSpan : Lin
  {
    /// <summary>
    /// The full line is kept separately from Value, so partial extents are always measured along
    /// the original line rather than the shortened one.
    /// </summary>
    readonly LineF Line;
    readonly string State;

    internal LinSpan(LineF line, string state) : base(line)
    {
      Line = line;
      State = state;
    }

    public LinSpan(IReader reader) : base(reader)
    {
      Line = reader.EtoLineF("Line");
      // State is optional in files, and a missing entry means a static line.
      State = reader.TryRead<string>("State", (string)null);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.EtoLineF("Line", Line);
      // State is written only when present, which matches the optional read above.
      if (State != null)
        writer.String("State", State);
    }

    public override void Update(string name, double value)
    {
      if (State == null) return;

      if (StringComparer.Ordinal.Equals(name, State))
      {
        // The state value is clipped to 0~1 and used as the fraction along the line. For example,
        // 0.5 ends the line at its midpoint, and values of 1 or more give the full line.
        var p = Line.PointAt((float)value.Clip(0.0, 1.0));
        Value = new LineF(Line.Start, p);
      }
    }

    public override string Construct
    {
      get
      {
        if (State == null)
          return $"{nameof(Lin)}.{nameof(Make)}({CodeBuilder.Cs(Line)})";

        return $"{nameof(Lin)}.{nameof(Make)}({CodeBuilder.Cs(Line)}, {CodeBuilder.Cs(State)})";
      }
    }

    protected override string BuildArguments
    {
      get
      {
        // Coordinates are widened to double before formatting with the double overload of Cs.
        var isx = CodeBuilder.Cs((double)Line.Start.X);
        var isy = CodeBuilder.Cs((double)Line.Start.Y);
        var iex = CodeBuilder.Cs((double)Line.End.X);
        var iey = CodeBuilder.Cs((double)Line.End.Y);

        var ss = $"{isx}, {isy}";
        var ee = $"{iex}, {iey}";

        if (State == null)
          return $"{ss}, {ee}";

        return $"{nameof(Lin)}.{nameof(Make)}({CodeBuilder.Cs(Line)}, {CodeBuilder.Cs(State)})";
      }
    }
  }

  /// <summary>
  /// Span that relies on two dynamic points.
  /// </summary>
  [IoId("00000000-cc56-46f0-91a4-1b837b670e82")]
  sealed class LinTwoPoint : Lin
  {
    readonly Dot A;
    readonly Dot B;

    public LinTwoPoint(Dot a, Dot b) : base(new LineF(a, b))
    {
      // The null checks run after the base constructor has already converted both points, so a
      // null throws there first.
      A = a ?? throw new ArgumentNullException(nameof(a));
      B = b ?? throw new ArgumentNullException(nameof(b));
    }

    public LinTwoPoint(IReader reader) : base(reader)
    {
      A = reader.Storable<Dot>("A");
      B = reader.Storable<Dot>("B");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable("A", A);
      writer.Storable("B", B);
    }

    /// <summary>
    /// Both points are updated before the line is rebuilt, so Value always reflects the latest
    /// state of both points.
    /// </summary>
    public override void Update(string name, double value)
    {
      A.Update(name, value);
      B.Update(name, value);

      Value = new LineF(A, B);
    }

    public override string Construct
    {
      get { return BuildArguments; }
    }

    protected override string BuildArguments
    {
      get
      {
        string a = A.Constructor;
        string b = B.Constructor;

        return $"{nameof(Lin)}.{nameof(Make)}({a}, {b})";
      }
    }
  }

  /// <summary>
  /// Span that is defined by a location, a direction, and a length.
  /// </summary>
  [IoId("00000000-a476-45b7-9fe9-4b0ea2a2676e")]
  sealed class LinPolar : Lin
  {
    readonly Dot Point;
    readonly Nem Angle;
    readonly Nem Length;

    public LinPolar(Dot point, Nem length, Nem angle) : base(new LineF(point, length, angle))
    {
      // Length and angle are passed to the base in the order of the LineF constructor, while the
      // fields are stored under their own names.
      Point = point ?? throw new ArgumentNullException(nameof(point));
      Length = length ?? throw new ArgumentNullException(nameof(length));
      Angle = angle ?? throw new ArgumentNullException(nameof(angle));
    }

    public LinPolar(IReader reader) : base(reader)
    {
      Point = reader.Storable<Dot>("Point");
      Length = reader.Storable<Nem>("Length");
      Angle = reader.Storable<Nem>("Angle");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable("Point", Point);
      writer.Storable("Length", Length);
      writer.Storable("Angle", Angle);
    }

    public override void Update(string name, double value)
    {
      // All three inputs are updated first, then the line is rebuilt from their current values.
      Point.Update(name, value);
      Length.Update(name, value);
      Angle.Update(name, value);

      Value = new LineF(Point, Length, Angle);
    }

    public override string Construct
    {
      get { return BuildArguments; }
    }

    protected override string BuildArguments
    {
      get
      {
        string a = Point.Constructor;
        string b = Length.Constructor;
        string c = Angle.Constructor;

        return $"{nameof(Lin)}.{nameof(Make)}({a}, {b}, {c})";
      }
    }
  }
}

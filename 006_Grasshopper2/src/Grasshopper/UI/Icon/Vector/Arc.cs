/*
 * Vector arcs for icons. An abstract base holds the resolved ArcF in Value, and four subclasses
 * build that value differently: a fixed arc whose optional state scales the sweep, a circle with
 * start and sweep values, two points with a tangent point, or three points. Update recomputes
 * Value from named state values, and drawing, gluing and SVG output all read Value. Store writes
 * Value first and each subclass then adds its own inputs, which its reader constructor reads back
 * under the same keys.
 */
using System.Xml.Linq;
using Grasshopper.Expressions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector;

public abstract class Arc : IShape, IStateDependent, IStorable
{
  public abstract void Update(string name, double value);

  protected abstract string BuildArguments { get; }
  public abstract string Construct { get; }

  /// <summary>
  /// A plain ArcF converts to a fixed arc with no state, so updates never change it.
  /// </summary>
  public static implicit operator Arc(ArcF value) => new ArcSpan(value, null);

  protected Arc(ArcF value) => Value = value;

  protected Arc(IReader reader)
    => Value = reader.EtoArcF("Value");

  public virtual void Store(IWriter writer)
    => writer.EtoArcF("Value", Value);

  #region Static Construction

  public static Arc Make(ArcF arc, string? state = null)
    => new ArcSpan(arc, state);

  public static Arc Make(Cir circle, Nem start, Nem sweep)
    => new ArcAngles(circle, start, sweep);

  public static Arc Make(Dot start, Dot end, Dot tangent)
    => new ArcTangent(start, end, tangent);

  public static Arc Make3Pt(Dot start, Dot middle, Dot end)
    => new ArcThreePoint(start, middle, end);

  #endregion

  /// <summary>
  /// The resolved arc that Draw, Glue and SvgPathCode read. Subclasses replace it in Update.
  /// </summary>
  public ArcF Value { get; protected set; }

  public void Draw(IconContext context, VectorStyle style)
  {
    // Empty or unset arcs draw nothing, and neither does a style with no edge and no fill.
    if (Value is { IsEmpty: true } or { IsUnset: true })
      return;

    if (style.Edge is null && style.Fill is null)
      return;

    var arc = context.Transform(Value);

    // The order decides which layer ends up on top: with FillFirst the edge line is painted over
    // the fill.
    if (style.Order is FillEdgeOrder.FillFirst)
    {
      if (style.Fill is not null)
        context.Context.Graphics.FillArc(style.Fill.ToBrush(context), arc);

      if (style.Edge is not null)
        context.Context.Graphics.DrawArc(style.Edge.ToPen(context), arc);
    }
    else
    {
      if (style.Edge is not null)
        context.Context.Graphics.DrawArc(style.Edge.ToPen(context), arc);

      if (style.Fill is not null)
        context.Context.Graphics.FillArc(style.Fill.ToBrush(context), arc);
    }
  }

  public void Glue(IconContext context, GraphicsPath path)
  {
    if (Value is { IsEmpty: true } or { IsUnset: true })
      return;

    var arc = context.Transform(Value);
    // Sweeps strictly between -360 and 360 are added as an arc. A full turn or more becomes a
    // complete ellipse, with StartFigure on both sides so it stays separate from the segments
    // before and after it.
    if (arc.Sweep is > -360 and < 360)
    {
      path.AddArc(arc);
      return;
    }

    path.StartFigure();
    path.AddEllipse(arc.CircleBounds);
    path.StartFigure();
  }

  public void Build(CodeBuilder code, string builder)
    => code.AddLine($@"{builder}.Arc({BuildArguments});");

  public virtual string SvgPathCode => ArcToSvg(Value, true);

  internal static string ArcToSvg(ArcF arc, bool includeM)
  {
    // The large-arc flag is always written as 0, so any sweep beyond 180 degrees is halved
    // recursively. For example, a 300 degree sweep becomes two 150 degree pieces, and only the
    // first piece emits the M move.
    if (arc.Sweep is < -180 or > 180)
    {
      float sweep = arc.Sweep / 2;
      var left = new ArcF(arc.Centre, arc.Radius, arc.Start, sweep);
      var right = new ArcF(arc.Centre, arc.Radius, arc.Start + sweep, sweep);
      return ArcToSvg(left, includeM) + ArcToSvg(right, false);
    }

    float startAngle = arc.Start;
    float sweepAngle = arc.Sweep;

    float startX = arc.PointAt(startAngle).X;
    float startY = arc.PointAt(startAngle).Y;
    float finalX = arc.PointAt(startAngle + sweepAngle).X;
    float finalY = arc.PointAt(startAngle + sweepAngle).Y;

    // Invariant formatting keeps the decimal point the same whatever the current culture is.
    string Ms = includeM ? FormattableString.Invariant($"M {startX} {startY}") : "";
    string Ws = FormattableString.Invariant($"A {arc.Radius} {arc.Radius}");
    string Vs = FormattableString.Invariant($"{finalX} {finalY}");
    // The SVG sweep flag is 1 for positive sweeps and 0 for negative ones. The x-axis rotation and
    // the large-arc flag are both fixed at 0.
    int    Xs = arc.Sweep < 0 ? 0 : 1;

    return $"{Ms} {Ws} {0} {0} {Xs} {Vs}";
  }
}

#region Utility Classes

[IoId("00000000-85ff-461d-8e67-18447b6b7b93")]
internal sealed class ArcSpan : Arc
{
  /// <summary>
  /// The original arc is kept apart from Value so that each update scales the stored sweep rather
  /// than compounding earlier updates.
  /// </summary>
  private readonly ArcF  Arc;
  private readonly string State;

  internal ArcSpan(ArcF arc, string? state) : base(arc)
  {
    Arc = arc;
    State = state;
  }
  
  public ArcSpan(IReader reader) : base(reader)
  {
    Arc = reader.EtoArcF("Arc");
    // A missing State entry reads back as null, which matches Store writing it only when it is
    // set.
    State = reader.TryRead("State", (string?) null);
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.EtoArcF("Arc", Arc);
    if (State is not null)
      writer.String("State", State);
  }

  public override void Update(string name, double value)
  {
    if (State is null) return;

    // Only the matching state name has any effect. For example, a sweep of 90 with a value of 0.5
    // gives an arc of 45 degrees from the same start.
    if (string.Equals(name, State))
    {
      var arc = Arc;
      arc.Sweep *= (float)value;
      Value = arc;
    }
  }

  public override string Construct => State is null
    ? $"Arc.Make({CodeBuilder.Cs(Arc, -1)})"
    : $"Arc.Make({CodeBuilder.Cs(Arc, -1)}, {CodeBuilder.Cs(State)})";

  protected override string BuildArguments => State is null
    ? $"{CodeBuilder.Cs(Arc, -1)}"
    : $"{CodeBuilder.Cs(Arc, -1)}, {CodeBuilder.Cs(State)}";
}

[IoId("00000000-6662-4817-9a58-485725ac67da")]
internal sealed class ArcAngles : Arc
{
  private readonly Cir Circle;
  private readonly Nem Start;
  private readonly Nem Sweep;

  public ArcAngles(Cir circle, Nem start, Nem sweep)
    : base(new ArcF(circle.Value.Centre, circle.Value.Radius, start, sweep))
  {
    Circle = circle ?? throw new ArgumentNullException(nameof(circle));
    Start = start ?? throw new ArgumentNullException(nameof(circle));
    Sweep = sweep ?? throw new ArgumentNullException(nameof(circle));
  }

  public ArcAngles(IReader reader) : base(reader)
  {
    Circle = reader.Storable<Cir>("Circle");
    Start = reader.Storable<Nem>("Start");
    Sweep = reader.Storable<Nem>("Sweep");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Storable("Circle", Circle);
    writer.Storable("Start", Start);
    writer.Storable("Sweep", Sweep);
  }

  public override void Update(string name, double value)
  {
    Circle.Update(name, value);
    Start.Update(name, value);
    Sweep.Update(name, value);
    // Each input is updated first, so Value is rebuilt from the circle's current centre and radius
    // and the current start and sweep values.
    Value = new ArcF(Circle.Value.Centre, Circle.Value.Radius, Start.Value, Sweep.Value);
  }

  public override string Construct => BuildArguments;

  protected override string BuildArguments
  {
    get
    {
      string cs = Circle.Construct;
      string ss = Start.Constructor;
      string fs = Sweep.Constructor;

      return $"Arc.Make({cs}, {ss}, {fs})";
    }
  }
}

[IoId("00000000-f36f-40f8-ae39-25289eaf1c88")]
internal sealed class ArcTangent : Arc
{
  private readonly Dot A;
  private readonly Dot B;
  private readonly Dot T;

  public ArcTangent(Dot p0, Dot p1, Dot t)
    : base(ArcF.CreateTangent(p0, p1, t))
  {
    A = p0 ?? throw new ArgumentNullException(nameof(p0));
    B = p1 ?? throw new ArgumentNullException(nameof(p1));
    T = t ?? throw new ArgumentNullException(nameof(t));
  }

  public ArcTangent(IReader reader) : base(reader)
  {
    A = reader.Storable<Dot>("A");
    B = reader.Storable<Dot>("B");
    T = reader.Storable<Dot>("T");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Storable("A", A);
    writer.Storable("B", B);
    writer.Storable("T", T);
  }

  public override void Update(string name, double value)
  {
    // All three points are updated before the arc is rebuilt, so any point bound to the named
    // state moves the arc.
    A.Update(name, value);
    B.Update(name, value);
    T.Update(name, value);

    // The tangent point goes to CreateTangent as a point, the same as in the constructor.
    var tangent = T;
    Value = ArcF.CreateTangent(A, B, tangent);
  }

  public override string Construct => BuildArguments;

  protected override string BuildArguments
  {
    get
    {
      string a0 = A.Constructor;
      string a1 = B.Constructor;
      string tt = T.Constructor;

      return $"Arc.Make({a0}, {a1}, {tt})";
    }
  }
}

[IoId("00000000-db06-452c-b54f-3b0edc540fa2")]
internal sealed class ArcThreePoint : Arc
{
  private readonly Dot A;
  private readonly Dot B;
  private readonly Dot C;

  public ArcThreePoint(Dot p0, Dot p1, Dot p2)
    : base(ArcF.CreateThreePoint(p0, p1, p2))
  {
    A = p0 ?? throw new ArgumentNullException(nameof(p0));
    B = p1 ?? throw new ArgumentNullException(nameof(p1));
    C = p2 ?? throw new ArgumentNullException(nameof(p2));
  }

  public ArcThreePoint(IReader reader) : base(reader)
  {
    A = reader.Storable<Dot>("A");
    B = reader.Storable<Dot>("B");
    C = reader.Storable<Dot>("C");
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.Storable("A", A);
    writer.Storable("B", B);
    writer.Storable("C", C);
  }

  public override void Update(string name, double value)
  {
    // All three points are updated before the arc is refitted through them, so any point bound to
    // the named state reshapes it.
    A.Update(name, value);
    B.Update(name, value);
    C.Update(name, value);
    Value = ArcF.CreateThreePoint(A, B, C);
  }

  public override string Construct => BuildArguments;

  protected override string BuildArguments
  {
    get
    {
      string a0 = A.Constructor;
      string a1 = B.Constructor;
      string a2 = C.Constructor;

      return $"Arc.Make3Pt({a0}, {a1}, {a2})";
    }
  }
}

#endregion

/*
 * Vector cubic Bezier curves for icons, built the same way as the arcs. A base holds the resolved
 * BezierF in Value, a fixed form can be trimmed by an optional state, and a four-point form takes
 * its control points from Dot inputs. Draw transforms the four control points into icon space and
 * fills or strokes the curve in the style's order. Glue adds the transformed curve to a shared
 * path. SvgPathCode writes one move and one cubic command from Value.
 */
using System.Xml.Linq;
using Grasshopper.Expressions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector;

public abstract class Bow : IShape, IStateDependent, IStorable
{
  public abstract void Update(string name, double value);

  protected abstract string BuildArguments { get; }
  public abstract string Construct { get; }

  /// <summary>
  /// A plain BezierF converts to a fixed curve with no state, so updates never change it.
  /// </summary>
  public static implicit operator Bow(BezierF value) => new BowSpan(value, null);

  protected Bow(BezierF value) => Value = value;

  protected Bow(IReader reader)
    => Value = reader.EtoBezierF("Value");

  public virtual void Store(IWriter writer)
    => writer.EtoBezierF("Value", Value);

  public static Bow Make(BezierF bezier, string? state = null)
    => new BowSpan(bezier, state);

  public static Bow Make(Dot p0, Dot p1, Dot p2, Dot p3)
    => new Bow4Pt(p0, p1, p2, p3);

  public BezierF Value { get; protected set; }

  public void Build(CodeBuilder code, string builder)
    => code.AddLine($@"{builder}.Bezier({BuildArguments});");

  public virtual string SvgPathCode
  {
    get
    {
      var bezier = Value;
      // Each curve starts with its own M, so in SVG it begins a new subpath. Invariant formatting
      // keeps the decimal point the same whatever the culture.
      return
        FormattableString.Invariant($"M {bezier.P0.X} {bezier.P0.Y} C {bezier.P1.X} {bezier.P1.Y}, {bezier.P2.X} {bezier.P2.Y}, {bezier.P3.X} {bezier.P3.Y}");
    }
  }

  public void Draw(IconContext context, VectorStyle style)
  {
    // Empty curves, and styles with neither fill nor edge, draw nothing.
    if (Value is { IsEmpty: true })
      return;

    if (style.Edge is null && style.Fill is null)
      return;

    // A fresh path holds only this curve and is disposed when Draw returns.
    using var path = new GraphicsPath();
    var bezier = Value;

    var p0 = context.Transform(bezier.P0);
    var p1 = context.Transform(bezier.P1);
    var p2 = context.Transform(bezier.P2);
    var p3 = context.Transform(bezier.P3);

    path.AddBezier(p0, p1, p2, p3);

    if (style.Order is FillEdgeOrder.FillFirst)
    {
      if (style.Fill is not null)
        context.Context.Graphics.FillPath(style.Fill.ToBrush(context), path);

      if (style.Edge is not null)
        context.Context.Graphics.DrawPath(style.Edge.ToPen(context), path);
    }
    else
    {
      if (style.Edge is not null)
        context.Context.Graphics.DrawPath(style.Edge.ToPen(context), path);

      if (style.Fill is not null)
        context.Context.Graphics.FillPath(style.Fill.ToBrush(context), path);
    }
  }

  public void Glue(IconContext context, GraphicsPath path)
  {
    if (Value is { IsEmpty: true })
      return;

    var bow = context.Transform(Value);
    // No new figure is started here, so the curve continues the path's current figure after the
    // shapes glued before it.
    path.AddBezier(bow.P0, bow.P1, bow.P2, bow.P3);
  }
}

#region Utility classes

[IoId("00000000-9ab7-47ee-a459-56c5065a98cc")]
internal sealed class BowSpan : Bow
{
  /// <summary>
  /// The full curve is kept apart from Value so every update trims from the original rather than
  /// from an earlier trim.
  /// </summary>
  private readonly BezierF Bezier;
  private readonly string? State;

  internal BowSpan(BezierF bezier, string? state = null) : base(bezier)
  {
    Bezier = bezier;
    State = state;
  }
  
  public BowSpan(IReader reader) : base(reader)
  {
    Bezier = reader.EtoBezierF("Bezier");
    State = reader.TryRead("State", (string?)null);
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    writer.EtoBezierF("Bezier", Bezier);
    if (State is not null)
      writer.String("State", State);
  }

  public override void Update(string name, double value)
  {
    if (State is null)
      return;

    if (string.Equals(name, State, StringComparison.Ordinal))
    {
      // Example: a value of 0.25 keeps the first quarter of the parameter range through Trim(0,
      // 0.25). At 1 or above the full curve comes back, and at 0 or below it collapses to four
      // copies of P0, a zero-length curve at the start.
      if (value >= 1)
        Value = Bezier;
      else if (value <= 0)
        Value = new BezierF(Bezier.P0, Bezier.P0, Bezier.P0, Bezier.P0);
      else
        Value = Bezier.Trim(0, (float)value);
    }
  }

  public override string Construct => $"Bow.Make({CodeBuilder.Cs(Bezier, -1)}, {CodeBuilder.Cs(State)})";

  protected override string BuildArguments
  {
    get
    {
      // Build writes the four control points as eight separate coordinates, and adds the state
      // name only when one is set.
      string p0 = $"{CodeBuilder.Cs((double)Bezier.P0.X, -1)}, {CodeBuilder.Cs((double)Bezier.P0.Y, -1)}";
      string p1 = $"{CodeBuilder.Cs((double)Bezier.P1.X, -1)}, {CodeBuilder.Cs((double)Bezier.P1.Y, -1)}";
      string p2 = $"{CodeBuilder.Cs((double)Bezier.P2.X, -1)}, {CodeBuilder.Cs((double)Bezier.P2.Y, -1)}";
      string p3 = $"{CodeBuilder.Cs((double)Bezier.P3.X, -1)}, {CodeBuilder.Cs((double)Bezier.P3.Y, -1)}";

      if (State is null)
        return $"{p0}, {p1}, {p2}, {p3}";

      return $"{p0}, {p1}, {p2}, {p3}, {CodeBuilder.Cs(State)}";
    }
  }
}

#endregion

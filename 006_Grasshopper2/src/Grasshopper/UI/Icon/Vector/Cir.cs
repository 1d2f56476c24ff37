/*
 * Base for circle shapes. Subclasses keep their own inputs and recompute the CircleF Value in
 * Update, while this class draws it, adds it to paths, writes its SVG as a full 360-degree arc
 * through Arc.ArcToSvg and emits builder code. Make, Make2Pt and Make3Pt choose the subclass, and
 * a CircleF converts implicitly to a stateless CirSpan. Persistence writes Value under "Value"
 * before any subclass keys.
 */
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a circular shape with a centre point and a radius.
  /// </summary>
  [SuppressMessage("Design", "CA2225: Operator overloads have named alternates", Justification = "There is no need to provide alternate names. This class serves as its own de-facto documentation, in the only place where it matters the most: the code.")]
  public abstract class Cir : IShape, IStateDependent, IStorable
  {
    /// <summary>
    /// The default state is null, so the converted circle ignores every Update.
    /// </summary>
    public static implicit operator Cir(CircleF value) => new CirSpan(value, default);

    protected Cir(CircleF circle) { Value = circle; }
    protected Cir(IReader reader)
    : this(reader.EtoCircleF("Value")) { }

    public virtual void Store(IWriter writer) {
      writer.EtoCircleF("Value", Value);
    }

    public static Cir Make(CircleF circle, string state = null) => new CirSpan(circle, state);
    public static Cir Make(Dot centre, Nem radius) => new CirCentreRadius(centre, radius);
    public static Cir Make(Dot centre, Dot point) => new CirCentrePoint(centre, point);
    public static Cir Make2Pt(Dot point0, Dot point1) => new CirTwoPoint(point0, point1);
    public static Cir Make3Pt(Dot point0, Dot point1, Dot point2) => new CirThreePoint(point0, point1, point2);

    public CircleF Value { get; protected set; }
    public abstract void Update(string name, double value);

    public virtual string SvgPathCode => Arc.ArcToSvg(new ArcF(Value, 0f, 360f), true);

    public void Build(CodeBuilder code, string builder) {
      // BuildArguments supplies the text inside the Circle call; subclasses give either plain
      // numbers or a Cir.Make expression.
      code.AddLine($"{builder}.Circle({BuildArguments});");
    }
    public abstract string Construct { get; }
    protected abstract string BuildArguments { get; }

    public void Draw(IconContext context, VectorStyle style) {
      // An empty or unset circle, or a style with neither fill nor edge, draws nothing.
      if (Value.IsEmpty || Value.IsUnset) return;
      if (null == style.Edge && null == style.Fill) return;
      var circ = context.Transform(Value);
      switch (style.Order)
      {
        case FillEdgeOrder.FillFirst:
          if (null != style.Fill) context.Context.Graphics.FillEllipse(style.Fill.ToBrush(context), circ);
          if (null != style.Edge) context.Context.Graphics.DrawEllipse(style.Edge.ToPen(context), circ);
          return;
        // Any order other than FillFirst draws the edge before the fill.
        default:
        case FillEdgeOrder.EdgeFirst:
          if (null != style.Edge) context.Context.Graphics.DrawEllipse(style.Edge.ToPen(context), circ);
          if (null != style.Fill) context.Context.Graphics.FillEllipse(style.Fill.ToBrush(context), circ);
          return;
      }
    }

    public void Glue(IconContext context, GraphicsPath path) {
      if (Value.IsEmpty || Value.IsUnset) return;
      var circ = context.Transform(Value);
      // Separate figures before and after keep the ellipse from joining neighbouring figures in
      // the path.
      path.StartFigure();
      path.AddEllipse(circ);
      path.StartFigure();
    }
  }
}

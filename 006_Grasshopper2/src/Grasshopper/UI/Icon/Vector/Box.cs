/*
 * Base for rectangle shapes. Each subclass keeps its own inputs and recomputes the RectangleF
 * Value in Update, while this class draws that Value, adds it to paths, writes it as SVG and emits
 * builder code for it. The Make overloads and the implicit conversion choose the subclass.
 * Persistence writes Value under "Value" before any subclass keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  /// <summary>
  /// Defines a rectangular shape as defined by left/right and top/bottom coordinates.
  /// </summary>
  [SuppressMessage("Design", "CA2225: Operator overloads have named alternates", Justification = "There is no need to provide alternate names. This class serves as its own de-facto documentation, in the only place where it matters the most: the code.")]
  public abstract class Box : IShape, IStateDependent, IStorable
  {
    public static implicit operator Box(RectangleF value) => new BoxConstant(value);

    protected Box(RectangleF value) { Value = value; }
    protected Box(IReader reader)
    : this(reader.EtoRectangleF("Value")) { }

    public virtual void Store(IWriter writer) {
      writer.EtoRectangleF("Value", Value);
    }

    public static Box Make(RectangleF rectangle) => new BoxConstant(rectangle);
    public static Box Make(Nem x0, Nem y0, Nem x1, Nem y1) => new BoxSides(x0, y0, x1, y1);
    public static Box Make(Dot centre, Nem width, Nem height) => new BoxCentre(centre, width, height);

    public RectangleF Value { get; protected set; }
    public abstract void Update(string name, double value);

    public void Draw(IconContext context, VectorStyle style) {
      // Skips only when both width and height are zero; a box with a single zero side still goes
      // on to draw.
      if (Value.Width.Equals(0f)) { if (Value.Height.Equals(0f)) return; }
      if (null == style.Edge && null == style.Fill) return;
      var box = context.Transform(Value);
      switch (style.Order)
      {
        case FillEdgeOrder.FillFirst:
          if (null != style.Fill) context.Context.Graphics.FillRectangle(style.Fill.ToBrush(context), box);
          if (null != style.Edge) context.Context.Graphics.DrawRectangle(style.Edge.ToPen(context), box);
          return;
        // An order other than FillFirst falls through to the edge-first case.
        default:
        case FillEdgeOrder.EdgeFirst:
          if (null != style.Edge) context.Context.Graphics.DrawRectangle(style.Edge.ToPen(context), box);
          if (null != style.Fill) context.Context.Graphics.FillRectangle(style.Fill.ToBrush(context), box);
          return;
      }
    }

    public void Glue(IconContext context, GraphicsPath path) {
      if (Value.IsEmpty) return;
      var box = context.Transform(Value);
      // Starting a figure both before and after keeps the rectangle from joining whatever figure
      // the path held before or receives next.
      path.StartFigure();
      path.AddRectangle(box);
      path.StartFigure();
    }

    protected abstract string BuildArguments { get; }
    public abstract string Construct { get; }

    public void Build(CodeBuilder code, string builder) {
      code.AddLine($"{builder}.Box({BuildArguments});");
    }

    public virtual string SvgPathCode {
      get
      {
        var rec = Value;
        // Invariant culture keeps '.' as the decimal separator whatever the locale; a box at left
        // 1, top 2, width 3, height 4 gives "M 1 2 L 4 2 L 4 6 L 1 6 Z".
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "M {0} {1} L {2} {3} L {4} {5} L {6} {7} Z",
          rec.Left, rec.Top,
          rec.Right, rec.Top,
          rec.Right, rec.Bottom,
          rec.Left, rec.Bottom);
      }
    }
  }
}

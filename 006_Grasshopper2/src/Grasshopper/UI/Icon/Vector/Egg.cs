/*
 * Ellipses for vector icons. The base class keeps the current EllipseF and can draw it, add it to
 * a GraphicsPath or write a drawing call, while two variants decide how Value changes. EggSpan
 * holds a fixed ellipse and, when its optional state name is updated, scales both radii by the
 * value. EggVariable builds its ellipse again from a Dot centre and Nem radii and angle after
 * passing each update down to them. Construct and BuildArguments produce C# text that makes the
 * shape again, and each Store pairs with its reader constructor by field name.
 */
using System;
using Eto.Drawing;
using Grasshopper.Expressions;
using Grasshopper.Extensions;
using GrasshopperIO;

namespace Grasshopper.UI.Icon.Vector
{
  public abstract class Egg : IShape, IStateDependent, IStorable
  {
    public static implicit operator Egg(EllipseF value) => Make(value);

    protected Egg(EllipseF value) => this.Value = value;

    protected Egg(IReader reader) => this.Value = reader.EtoEllipseF(nameof(this.Value));

    public virtual void Store(IWriter writer) => writer.EtoEllipseF(nameof(Value), this.Value);

    public static Egg Make(EllipseF ellipse, string? state = null)
      => new EggSpan(ellipse, state);

    public static Egg Make(Dot centre, Nem radiusX, Nem radiusY, Nem angle)
      => new EggVariable(centre, radiusX, radiusY, angle);

    public EllipseF Value { get; protected set; }

    public abstract void Update(string name, double value);

    /// <summary>
    /// Nothing is drawn for an empty or unset ellipse, or when the style has neither edge nor fill.
    /// FillBeforeEdge paints the fill and then strokes the outline; any other order strokes first
    /// and fills afterwards. Each part is skipped if its style member is null.
    /// </summary>
    public void Draw(IconContext context, VectorStyle style)
    {
      if (this.Value.IsEmpty || 
          this.Value.IsUnset) return;

      if (style.Edge is null && 
          style.Fill is null) return;

      var ellipse = context.Transform(this.Value);
      var graphics = context.Context.Graphics;

      if (style.Order == VectorOrder.FillBeforeEdge)
      {
        if (style.Fill is not null)
          graphics.FillEllipse(style.Fill.ToBrush(context), ellipse);

        if (style.Edge is not null)
          graphics.DrawEllipse(style.Edge.ToPen(context), ellipse);
      }
      else
      {
        if (style.Edge is not null)
          graphics.DrawEllipse(style.Edge.ToPen(context), ellipse);

        if (style.Fill is not null)
          graphics.FillEllipse(style.Fill.ToBrush(context), ellipse);
      }
    }

    /// <summary>
    /// Starting a figure before and after the ellipse keeps it a closed figure of its own, not
    /// joined to earlier segments or to whatever is added next.
    /// </summary>
    public void Glue(IconContext context, GraphicsPath path)
    {
      if (this.Value.IsEmpty || 
          this.Value.IsUnset) return;

      var ellipse = context.Transform(this.Value);

      path.StartFigure();
      path.AddEllipse(ellipse);
      path.StartFigure();
    }

    /// <summary>
    /// Writes one statement such as b.Ellipse(1.5, 2, 3, 3); into the code, with the arguments
    /// taken from the subclass's BuildArguments.
    /// </summary>
    public void Build(CodeBuilder code, string builder)
    {
      code.AddLine($"{builder}.Ellipse({this.BuildArguments});");
    }

    protected abstract string BuildArguments { get; }

    public abstract string Construct { get; }

    public virtual string SvgPathCode => string.Empty;
  }

  [IoId("00000000-e8d3-410f-9372-2b3a7eacb8ed")]
  sealed class EggSpan : Egg
  {
    readonly EllipseF Ellipse;
    readonly string? State;

    internal EggSpan(EllipseF ellipse, string? state = null) : base(ellipse)
    {
      this.Ellipse = ellipse;
      this.State = state;
    }

    public EggSpan(IReader reader) : base(reader)
    {
      this.Ellipse = reader.EtoEllipseF(nameof(this.Ellipse));
      // State is optional in stored data, matching Store, which writes it only when it is set.
      this.State = reader.TryRead(nameof(this.State), (string?) null);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoEllipseF(nameof(this.Ellipse), this.Ellipse);
      if (this.State is not null) writer.String(nameof(this.State), this.State);
    }

    /// <summary>
    /// Without a state name the ellipse never changes. The value scales the stored radii directly
    /// while the centre and angle stay fixed. For example, radii 10 and 6 with value 0.5 become 5
    /// and 3, and a value of 2 doubles them.
    /// </summary>
    public override void Update(string name, double value)
    {
      if (this.State is null) return;

      if (string.Equals(name, this.State, StringComparison.Ordinal))
      {
        var rx = this.Ellipse.RadiusX * (float) value;
        var ry = this.Ellipse.RadiusY * (float) value;

        this.Value = new EllipseF(this.Ellipse.Centre, rx, ry, this.Ellipse.Angle);
      }
    }

    /// <summary>
    /// Emits Egg.Make(ellipse) or Egg.Make(ellipse, state), which matches the Make overload with an
    /// optional state.
    /// </summary>
    public override string Construct
    {
      get
      {
        if (this.State is null)
          return $"Egg.Make({CodeBuilder.Cs(this.Ellipse)})";

        return $"Egg.Make({CodeBuilder.Cs(this.Ellipse)}, {CodeBuilder.Cs(this.State)})";
      }
    }

    /// <summary>
    /// An unrotated ellipse is written as centre x, centre y and the two radii. A rotated one is
    /// written as a whole ellipse literal. In both forms the state name follows when it is set.
    /// </summary>
    protected override string BuildArguments
    {
      get
      {
        if (this.Ellipse.Angle.Equals(0))
        {
          var x = CodeBuilder.Cs(this.Ellipse.Centre.X);
          var y = CodeBuilder.Cs(this.Ellipse.Centre.Y);
          var r1 = CodeBuilder.Cs(this.Ellipse.RadiusX);
          var r2 = CodeBuilder.Cs(this.Ellipse.RadiusY);

          return this.State is null
            ? $"{x}, {y}, {r1}, {r2}"
            : $"{x}, {y}, {r1}, {r2}, {CodeBuilder.Cs(this.State)}";
        }

        return this.State is null
          ? $"{CodeBuilder.Cs(this.Ellipse)}"
          : $"{CodeBuilder.Cs(this.Ellipse)}, {CodeBuilder.Cs(this.State)}";
      }
    }
  }

  [IoId("00000000-410e-4543-ba50-4143b0920b79")]
  sealed class EggVariable : Egg
  {
    readonly Dot Centre;
    readonly Nem Angle;
    readonly Nem Rx;
    readonly Nem Ry;

    public EggVariable(Dot centre, Nem radius0, Nem radius1, Nem angle)
      : base(new EllipseF(centre, radius0, radius1, angle))
    {
      this.Centre = centre ?? throw new ArgumentNullException(nameof(centre));
      this.Rx = radius0 ?? throw new ArgumentNullException(nameof(radius0));
      this.Ry = radius1 ?? throw new ArgumentNullException(nameof(radius1));
      this.Angle = angle ?? throw new ArgumentNullException(nameof(angle));
    }

    public EggVariable(IReader reader) : base(reader)
    {
      this.Centre = reader.Storable<Dot>(nameof(this.Centre));
      this.Angle = reader.Storable<Nem>(nameof(this.Angle));
      this.Rx = reader.Storable<Nem>(nameof(this.Rx));
      this.Ry = reader.Storable<Nem>(nameof(this.Ry));
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);

      writer.Storable(nameof(Centre), this.Centre);
      writer.Storable(nameof(Angle), this.Angle);
      writer.Storable(nameof(Rx), this.Rx);
      writer.Storable(nameof(Ry), this.Ry);
    }

    /// <summary>
    /// Centre, angle and radii are updated first; the ellipse is then made again from their current
    /// values through their conversions to PointF and float.
    /// </summary>
    public override void Update(string name, double value)
    {
      this.Centre.Update(name, value);
      this.Angle.Update(name, value);
      this.Rx.Update(name, value);
      this.Ry.Update(name, value);

      var centre = (PointF) this.Centre;
      var r0 = (float) this.Rx;
      var r1 = (float) this.Ry;
      var angle = (float) this.Angle;

      this.Value = new EllipseF(centre, r0, r1, angle);
    }

    public override string Construct => this.BuildArguments;

    /// <summary>
    /// Emits Egg.Make(centre, rx, ry, angle) from each input's Constructor text; Construct returns
    /// this same string.
    /// </summary>
    protected override string BuildArguments
    {
      get
      {
        var centre = this.Centre.Constructor;
        var r0 = this.Rx.Constructor;
        var r1 = this.Ry.Constructor;
        var angle = this.Angle.Constructor;

        return $"Egg.Make({centre}, {r0}, {r1}, {angle})";
      }
    }
  }
}

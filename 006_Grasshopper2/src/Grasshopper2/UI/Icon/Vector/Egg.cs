using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector
{
  /// <summary>
  /// Used in contour drawing (outlines, fills and clip paths) via its <see cref="Glue"/>
  /// method.
  /// </summary>
  public abstract class Egg : IShape, IStateDependent
  {
    public abstract void Update(string name, double value);

    /// <summary>Provide an <see cref="EggSpan"/> conversion.</summary>
    public static implicit operator Egg(EllipseF value) { return Make(value); }

    protected Egg(EllipseF value) { Value = value; }

    protected Egg(IReader reader) { Value = reader.EtoEllipseF("Value"); }

    public virtual void Store(IWriter writer)
    {
      writer.EtoEllipseF("Value", Value);
    }

    /// <summary>Make an <see cref="EggSpan"/> egg from <paramref name="ellipse"/>.</summary>
    /// <param name="ellipse">Ellipse data.</param>
    /// <param name="state">State name; may be null.</param>
    /// <returns>A new egg.</returns>
    public static Egg Make(EllipseF ellipse, string state = null)
    {
      return new EggSpan(ellipse, state);
    }

    /// <summary>Make an <see cref="EggVariable"/> egg from a centre, two radii and an angle.</summary>
    /// <param name="centre">Focal point for the ellipse.</param>
    /// <param name="radiusX">X-axis span of the ellipse.</param>
    /// <param name="radiusY">Y-axis span of the ellipse.</param>
    /// <param name="angle">Angle about the centre at which X-axis should be rotated.</param>
    /// <returns>A new egg.</returns>
    public static Egg Make(Dot centre, Nem radiusX, Nem radiusY, Nem angle)
    {
      return new EggVariable(centre, radiusX, radiusY, angle);
    }

    public EllipseF Value { get; protected set; }

    /// <summary>
    /// Nothing is drawn for an empty or unset ellipse, or when the style has neither edge nor fill.
    /// </summary>
    public void Draw(IconContext context, VectorStyle style)
    {
      if (Value.IsEmpty || Value.IsUnset) return;
      if (style.Edge is null && style.Fill is null) return;

      var m = context.Transform(Value);
      // FillEdge paints the fill first so the stroke sits on top; any other order lets the fill
      // cover the inner half of the stroke.
      if (style.Order == FillEdgeOrder.FillFirst)
      {
        if (style.Fill != null) context.Context.Graphics.FillEllipse(style.Fill.ToBrush(context), m);
        if (style.Edge != null) context.Context.Graphics.DrawEllipse(style.Edge.ToPen(context), m);
      }
      else
      {
        if (style.Edge != null) context.Context.Graphics.DrawEllipse(style.Edge.ToPen(context), m);
        if (style.Fill != null) context.Context.Graphics.FillEllipse(style.Fill.ToBrush(context), m);
      }
    }

    /// <summary>
    /// The ellipse is added as its own closed figure, and a new figure is started afterwards so the
    /// next shape is not joined onto it.
    /// </summary>
    public void Glue(IconContext context, GraphicsPath path)
    {
      if (Value.IsEmpty || Value.IsUnset) return;

      var m = context.Transform(Value);
      path.StartFigure();
      path.AddEllipse(m);
      path.StartFigure();
    }

    /// <summary>
    /// Ellipses give no SVG path text here; the empty string is the default.
    /// </summary>
    public virtual string SvgPathCode => string.Empty;
  }

  /// <summary>
  /// A fixed ellipse whose radii scale with the value of an optional named state.
  /// </summary>
  [IoId("00000000-E8D3-410F-9372-2B3A7EACB8ED")]
  internal sealed class EggSpan : Egg
  {
    readonly EllipseF Ellipse;
    readonly string State;

    internal EggSpan(EllipseF ellipse, string state = null)
      : base(ellipse)
    {
      Ellipse = ellipse;
      State = state;
    }

    public EggSpan(IReader reader)
      : base(reader)
    {
      Ellipse = reader.EtoEllipseF("Ellipse");
      State = reader.TryRead<string>("State", null);
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoEllipseF("Ellipse", Ellipse);
      if (State != null) writer.String("State", State);
    }

    /// <summary>
    /// Without a state name the ellipse never changes after construction.
    /// </summary>
    public override void Update(string name, double value)
    {
      if (State == null) return;
      if (string.Equals(name, State, System.StringComparison.Ordinal))
      {
        // Centre and angle stay the same, only the radii scale.
        float rx = Ellipse.RadiusX * (float)value;
        float ry = Ellipse.RadiusY * (float)value;
        Value = new EllipseF(Ellipse.Centre, rx, ry, Ellipse.Angle);
      }
    }
  }

  /// <summary>
  /// Rotated ellipse whose centre, radii and angle may all depend on
  /// <see cref="Nem"/> and <see cref="Dot"/> settings.
  /// </summary>
  [IoId("00000000-410E-4543-BA50-4143B0920B79")]
  internal sealed class EggVariable : Egg
  {
    readonly Dot Centre;
    readonly Nem Angle;
    readonly Nem Rx;
    readonly Nem Ry;

    public EggVariable(Dot centre, Nem radius0, Nem radius1, Nem angle)
      : base(new EllipseF(centre, radius0, radius1, angle))
    {
      Centre = centre ?? throw new System.ArgumentNullException(nameof(centre));
      Rx = radius0 ?? throw new System.ArgumentNullException(nameof(radius0));
      Ry = radius1 ?? throw new System.ArgumentNullException(nameof(radius1));
      Angle = angle ?? throw new System.ArgumentNullException(nameof(angle));
    }

    public EggVariable(IReader reader)
      : base(reader)
    {
      Centre = reader.Storable<Dot>("Centre");
      Angle = reader.Storable<Nem>("Angle");
      Rx = reader.Storable<Nem>("Rx");
      Ry = reader.Storable<Nem>("Ry");
    }

    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("Centre", Centre);
      writer.Storable("Angle", Angle);
      writer.Storable("Rx", Rx);
      writer.Storable("Ry", Ry);
    }

    /// <summary>
    /// All four parts are updated before the ellipse is rebuilt, so Value always reflects the same
    /// state change.
    /// </summary>
    public override void Update(string name, double value)
    {
      Centre.Update(name, value);
      Angle.Update(name, value);
      Rx.Update(name, value);
      Ry.Update(name, value);
      Value = new EllipseF(Centre, Rx, Ry, Angle);
    }
  }
}

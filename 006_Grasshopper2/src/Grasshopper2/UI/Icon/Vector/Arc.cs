using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector
{
  /// <summary>
  /// Represents a shape that looks like a section of a circle edge (e.g. "C" or "[")
  /// </summary>
  public abstract class Arc : IShape, IStateDependent, IStorable
  {
    #region (de)serialization
    public abstract void Update(string name, double value);

    /// <summary>
    /// A plain ArcF converts to a static ArcSpan with no state, so Update leaves it unchanged.
    /// </summary>
    public static implicit operator Arc(ArcF value) => new ArcSpan(value, null);

    /// <summary>
    /// Initialise this object as a static vector shape
    /// </summary>
    /// <param name="value">Shape definition</param>
    protected Arc(ArcF value)
    {
      this.Value = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Arc" /> class.
    /// </summary>
    /// <param name="reader"></param>
    protected Arc(IReader reader)
    {
      // Derived readers load their own fields after this, and Store in each subclass writes the
      // base value first to keep the same order.
      this.Value = reader.EtoArcF("Value");
    }

    public virtual void Store(IWriter writer)
    {
      writer.EtoArcF("Value", this.Value);
    }
    #endregion

    #region interfaces
    /// <summary>
    /// Create a static arc
    /// </summary>
    /// <param name="arc">Arc definition</param>
    /// <param name="state">State this shape is associated with</param>
    public static Arc Make(ArcF arc, string state = null)
    {
      return new ArcSpan(arc, state);
    }
    public static Arc Make(Cir circle, Nem start, Nem sweep)
    {
      return new ArcAngles(circle, start, sweep);
    }
    /// <summary>
    /// Create an arc from an initial point, end point, and tangent point
    /// </summary>
    /// <param name="start">Initial point on the circle</param>
    /// <param name="end">Ending point on the circle</param>
    /// <param name="tangent">Point on a line tangent to the circle</param>
    public static Arc Make(Dot start, Dot end, Dot tangent)
    {
      return new ArcTangent(start, end, tangent);
    }
    /// <summary>
    /// Create a new instance of NVector arcShape from point format
    /// </summary>
    /// <param name="start">Initial point on the border</param>
    /// <param name="middle">Middle point on the border</param>
    /// <param name="end">Ending point on the border</param>
    public static Arc Make3Pt(Dot start, Dot middle, Dot end)
    {
      return new ArcThreePoint(start, middle, end);
    }
    #endregion

    #region (de)serialization
    public ArcF Value { get; protected set; }

    #endregion

    public void Draw(IconContext context, VectorStyle style)
    {
      // Empty or unset arcs are skipped before any transform or brush is created.
      if (this.Value.IsEmpty || this.Value.IsUnset) return;
      // With neither fill nor edge there is nothing to draw.
      if (style.Edge == null && style.Fill == null) return;

      var arc = context.Transform(this.Value);
      // FillFirst lets the edge sit on top of the fill; the other order lets the fill cover the
      // inner half of the edge.
      if (style.Order == FillEdgeOrder.FillFirst)
      {
        if (style.Fill != null)
        {
          context.Context.Graphics.FillArc(style.Fill.ToBrush(context), arc);
        }
        if (style.Edge != null)
        {
          context.Context.Graphics.DrawArc(style.Edge.ToPen(context), arc);
        }
      }
      else
      {
        if (style.Edge != null)
        {
          context.Context.Graphics.DrawArc(style.Edge.ToPen(context), arc);
        }
        if (style.Fill != null)
        {
          context.Context.Graphics.FillArc(style.Fill.ToBrush(context), arc);
        }
      }
    }
    public void Glue(IconContext context, GraphicsPath path)
    {
      if (this.Value.IsEmpty || this.Value.IsUnset) return;

      var arc = context.Transform(this.Value);
      // Sweeps of 360 degrees or more in either direction are added as a full ellipse.
      if (arc.Sweep > -360 && arc.Sweep < +360)
      {
        // Path is part of an arc
        path.AddArc(arc);
      }
      else
      {
        // Special case for complete circles
        path.StartFigure();
        path.AddEllipse(arc.CircleBounds);
        path.StartFigure();
      }
    }
    public virtual string SvgPathCode => ArcToSvg(this.Value, true);
    internal static string ArcToSvg(ArcF arc, bool includeM)
    {
      // An SVG arc command of more than 180 degrees needs a large-arc flag, so such arcs are
      // halved instead, e.g. a 270 degree sweep becomes two 135 degree pieces.
      if (arc.Sweep < -180 || arc.Sweep > 180)
      {
        // Split large arc into 2 pieces:
        float a = arc.Sweep / 2f;
        var a0 = new ArcF(arc.Centre, arc.Radius, arc.Start, a);
        var a1 = new ArcF(arc.Centre, arc.Radius, arc.Start + a, a);

        // Only the first piece writes the M move, so the second continues from where the first
        // ended.
        return $"{ArcToSvg(a0, includeM)}{ArcToSvg(a1, false)}";
      }
      else
      {
        // Output 1 canned line
        float ang = arc.Start;
        float sweep = arc.Sweep;

        float x0 = arc.PointAt(ang).X;
        float y0 = arc.PointAt(ang).Y;
        float x1 = arc.PointAt(ang + sweep).X;
        float y1 = arc.PointAt(ang + sweep).Y;

        string head = includeM ? FormattableString.Invariant($"M {x0} {y0}") : string.Empty;
        string radii = FormattableString.Invariant($"A {arc.Radius} {arc.Radius}");
        string tail = FormattableString.Invariant($"{x1} {y1}");
        // The large-arc flag is always 0 here because the sweep is at most 180; the sweep flag is
        // 1 for positive sweeps.
        int dir = arc.Sweep < 0 ? 0 : 1;

        // ReSharper disable once UseStringInterpolation
        return string.Format("{0} {1} {2} {3} {4} {5}", head, radii, 0, 0, dir, tail);
      }
    }
  }

  [IoId ("00000000-85ff-461d-8e67-18447b6b7b93")]
  sealed class ArcSpan : Arc
  {
    /// <summary>
    /// The original arc is kept apart from Value so repeated updates always scale the unscaled
    /// sweep rather than compounding.
    /// </summary>
    private readonly ArcF Arc;
    private readonly string State;

    /// <summary>
    /// Initialise this object as a static vector shape
    /// </summary>
    /// <param name="arc">Shape definition</param>
    /// <param name="state">If not null, shape is linked to this state</param>
    internal ArcSpan(ArcF arc, string state)
      : base(arc)
    {
      this.Arc = arc;
      this.State = state;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Arc" /> class.
    /// </summary>
    /// <param name="reader"></param>
    public ArcSpan(IReader reader)
      : base(reader)
    {
      this.Arc = reader.EtoArcF("Arc");
      this.State = reader.TryRead<string>("State", null);
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoArcF("Arc", this.Arc);
      // State is written only when set, and the reader falls back to null when the key is absent.
      if (this.State != null) writer.String("State", this.State);
    }

    public override void Update(string name, double value)
    {
      if (this.State == null) return;
      if (string.Equals(name, this.State))
      {
        var arc = this.Arc;
        // The sweep scales with the state value, e.g. 180 degrees at 0.5 draws 90 degrees.
        arc.Sweep *= (float) value;
        this.Value = arc;
      }
    }
  }

  [IoId ("00000000-6662-4817-9a58-485725ac67da")]
  sealed class ArcAngles : Arc
  {
    private readonly Cir Circle;
    private readonly Nem Start;
    private readonly Nem Sweep;

    public ArcAngles(Cir circle, Nem start, Nem sweep)
      : base(new ArcF(circle.Value.Centre, circle.Value.Radius, start, sweep))
    {
      this.Circle = circle ?? throw new System.ArgumentNullException(nameof(circle));
      this.Start = start ?? throw new System.ArgumentNullException(nameof(circle));
      this.Sweep = sweep ?? throw new System.ArgumentNullException(nameof(circle));
    }

    public ArcAngles(IReader reader)
      : base(reader)
    {
      this.Circle = reader.Storable<Cir>("Circle");
      this.Start = reader.Storable<Nem>("Start");
      this.Sweep = reader.Storable<Nem>("Sweep");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("Circle", this.Circle);
      writer.Storable("Start", this.Start);
      writer.Storable("Sweep", this.Sweep);
    }

    public override void Update(string name, double value)
    {
      this.Circle.Update(name, value);
      this.Start.Update(name, value);
      this.Sweep.Update(name, value);
      // Value is rebuilt after every child update, whether or not the name matched any of them.
      this.Value = new ArcF(this.Circle.Value.Centre, this.Circle.Value.Radius, this.Start.Value, this.Sweep.Value);
    }
  }

  [IoId ("00000000-f36f-40f8-ae39-25289eaf1c88")]
  sealed class ArcTangent : Arc
  {
    private readonly Dot A, B, T;

    public ArcTangent(Dot p0, Dot p1, Dot t)
      : base(ArcF.CreateTangent(p0, p1, t))
    {
      this.A = p0 ?? throw new System.ArgumentNullException(nameof(p0));
      this.B = p1 ?? throw new System.ArgumentNullException(nameof(p1));
      this.T = t ?? throw new System.ArgumentNullException(nameof(t));
    }

    public ArcTangent(IReader reader)
      : base(reader)
    {
      this.A = reader.Storable<Dot>("A");
      this.B = reader.Storable<Dot>("B");
      this.T = reader.Storable<Dot>("T");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("A", this.A);
      writer.Storable("B", this.B);
      writer.Storable("T", this.T);
    }

    public override void Update(string name, double value)
    {
      this.A.Update(name, value);
      this.B.Update(name, value);
      this.T.Update(name, value);

      // The tangent point goes to CreateTangent as a point, the same as in the constructor.
      var tt = this.T;
      this.Value = ArcF.CreateTangent(this.A, this.B, tt);
    }
  }

  [IoId ("00000000-db06-452c-b54f-3b0edc540fa2")]
  sealed class ArcThreePoint : Arc
  {
    private readonly Dot A, B, C;

    public ArcThreePoint(Dot p0, Dot p1, Dot p2)
      : base(ArcF.CreateThreePoint(p0, p1, p2))
    {
      this.A = p0 ?? throw new System.ArgumentNullException(nameof(p0));
      this.B = p1 ?? throw new System.ArgumentNullException(nameof(p1));
      this.C = p2 ?? throw new System.ArgumentNullException(nameof(p2));
    }

    public ArcThreePoint(IReader reader)
      : base(reader)
    {
      this.A = reader.Storable<Dot>("A");
      this.B = reader.Storable<Dot>("B");
      this.C = reader.Storable<Dot>("C");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("A", this.A);
      writer.Storable("B", this.B);
      writer.Storable("C", this.C);
    }

    public override void Update(string name, double value)
    {
      this.A.Update(name, value);
      this.B.Update(name, value);
      this.C.Update(name, value);

      this.Value = ArcF.CreateThreePoint(this.A, this.B, this.C);
    }
  }
}

using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon.Vector
{
  /// <summary>
  /// Defines a Bezier curve shape
  /// </summary>
  public abstract class Bow : IShape, IStateDependent, IStorable
  {
    #region (de)serialization
    public abstract void Update(string name, double value);

    /// <summary>
    /// Convert a cubic Bezier span directly into a NVector.BowSpan
    /// </summary>
    /// <param name="value">Bezier cubic span</param>
    public static implicit operator Bow(BezierF value) => new BowSpan(value);

    /// <summary>
    /// Initialise this object as a static vector shape
    /// </summary>
    /// <param name="value">Shape definition</param>
    protected Bow(BezierF value)
    {
      this.Value = value;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Bow" /> class.
    /// </summary>
    /// <param name="reader"></param>
    protected Bow(IReader reader)
    {
      this.Value = reader.EtoBezierF("Value");
    }

    public virtual void Store(IWriter writer)
    {
      writer.EtoBezierF("Value", this.Value);
    }
    #endregion

    #region interfaces
    /// <summary>
    /// Create an cubic bezier curve shape
    /// </summary>
    /// <param name="bezier">Shape definition</param>
    /// <param name="state">State this shape is associated with</param>
    public static Bow Make(BezierF bezier, string state = null)
    {
      return new BowSpan(bezier, state);
    }
    /// <summary>
    /// Create a bezier curve from 4 points
    /// </summary>
    /// <param name="p0">Initial point on the curve</param>
    /// <param name="p1">First control point</param>
    /// <param name="p2">Second control point</param>
    /// <param name="p3">Ending point on the curve</param>
    public static Bow Make(Dot p0, Dot p1, Dot p2, Dot p3)
    {
      return new Bow4Pt(p0, p1, p2, p3);
    }
    #endregion

    #region (de)serialization
    public BezierF Value { get; protected set; }

    #endregion

    public virtual string SvgPathCode
    {
      get
      {
        var bw = this.Value;
        // The SVG code always starts with its own move to P0, so consecutive bows are never joined
        // into one subpath.
        return FormattableString.Invariant($"M {bw.P0.X} {bw.P0.Y} C {bw.P1.X} {bw.P1.Y}, {bw.P2.X} {bw.P2.Y}, {bw.P3.X} {bw.P3.Y}");
      }
    }

    public void Draw(IconContext context, VectorStyle style)
    {
      if (this.Value.IsEmpty) return;
      if (style.Edge == null && style.Fill == null) return;

      using (var path = new GraphicsPath())
      {
        var bw = this.Value;
        var p0 = context.Transform(bw.P0);
        var p1 = context.Transform(bw.P1);
        var p2 = context.Transform(bw.P2);
        var p3 = context.Transform(bw.P3);
        path.AddBezier(p0, p1, p2, p3);

        if (style.Order == FillEdgeOrder.FillFirst)
        {
          if (style.Fill != null)
          {
            context.Context.Graphics.FillPath(style.Fill.ToBrush(context), path);
          }
          if (style.Edge != null)
          {
            context.Context.Graphics.DrawPath(style.Edge.ToPen(context), path);
          }
        }
        else
        {
          if (style.Edge != null)
          {
            context.Context.Graphics.DrawPath(style.Edge.ToPen(context), path);
          }
          if (style.Fill != null)
          {
            context.Context.Graphics.FillPath(style.Fill.ToBrush(context), path);
          }
        }
      }
    }
    public void Glue(IconContext context, GraphicsPath path)
    {
      if (this.Value.IsEmpty) return;

      var bw = context.Transform(this.Value);
      path.AddBezier(bw.P0, bw.P1, bw.P2, bw.P3);
    }
  }

  [IoId ("00000000-9ab7-47ee-a459-56c5065a98cc")]
  sealed class BowSpan : Bow
  {
    /// <summary>
    /// The full curve is kept apart from Value so each update trims the original rather than an
    /// already trimmed curve.
    /// </summary>
    private readonly BezierF Bezier;
    private readonly string State;

    /// <summary>
    /// Initialise this object as a dynamic vector bezier curve
    /// </summary>
    /// <param name="bezier">Shape definition</param>
    /// <param name="state">State this shape is associated with</param>
    internal BowSpan(BezierF bezier, string state = null)
      : base(bezier)
    {
      this.Bezier = bezier;
      this.State = state;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Bow" /> class.
    /// </summary>
    /// <param name="reader"></param>
    public BowSpan(IReader reader)
      : base(reader)
    {
      this.Bezier = reader.EtoBezierF("Bezier");
      this.State = reader.TryRead<string>("State", null);
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.EtoBezierF("Bezier", this.Bezier);
      if (this.State != null) writer.String("State", this.State);
    }

    public override void Update(string name, double value)
    {
      if (this.State == null) return;
      if (string.Equals(name, this.State, StringComparison.Ordinal))
      {
        // Values of 1 or more show the whole curve and values of 0 or less collapse it to its
        // start point, so only values strictly between are trimmed.
        if (value >= 1)
        {
          this.Value = this.Bezier;
        }
        else if (value <= 0)
        {
          var p0 = this.Bezier.P0;
          this.Value = new BezierF(p0, p0, p0, p0);
        }
        else
        {
          // The curve is cut to the leading fraction given by the state, e.g. 0.25 keeps the first
          // quarter of its parameter range.
          this.Value = this.Bezier.Trim(0, (float) value);
        }
      }
    }
  }

  [IoId ("00000000-e846-4bd1-b89e-c5c7ae8a3b4b")]
  sealed class Bow4Pt : Bow
  {
    private readonly Dot A, B, C, D;

    public Bow4Pt(Dot point0, Dot point1, Dot point2, Dot point3)
      : base(new BezierF(point0, point1, point2, point3))
    {
      this.A = point0 ?? throw new System.ArgumentNullException(nameof(point0));
      this.B = point1 ?? throw new System.ArgumentNullException(nameof(point1));
      this.C = point2 ?? throw new System.ArgumentNullException(nameof(point2));
      this.D = point3 ?? throw new System.ArgumentNullException(nameof(point3));
    }

    public Bow4Pt(IReader reader)
      : base(reader)
    {
      this.A = reader.Storable<Dot>("A");
      this.B = reader.Storable<Dot>("B");
      this.C = reader.Storable<Dot>("C");
      this.D = reader.Storable<Dot>("D");
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Storable("A", this.A);
      writer.Storable("B", this.B);
      writer.Storable("C", this.C);
      writer.Storable("D", this.D);
    }

    public override void Update(string name, double value)
    {
      this.A.Update(name, value);
      this.B.Update(name, value);
      this.C.Update(name, value);
      this.D.Update(name, value);

      // Value is rebuilt from all four points after every update, matched or not.
      this.Value = new BezierF(this.A, this.B, this.C, this.D);
    }
  }
}

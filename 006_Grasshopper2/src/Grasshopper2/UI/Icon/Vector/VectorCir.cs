using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>Describes a circular span, which can be elliptic when stretched.</summary>
  public abstract class Cir : IShape {
    /// <summary>API conversion method of CircleF to Cir.</summary>
    /// <param name="value">CircleF.</param>
    /// <returns>Cir.</returns>
    public static implicit operator Cir(CircleF value) => new CirSpan(value, null);

    /// <inheritdoc cref="Cir()"/>
    protected Cir(CircleF circle) { Value = circle; }

    /// <inheritdoc cref="Cir(IReader)"/>
    protected Cir(IReader reader) { Value = reader.EtoCircleF(nameof(Value)); }

    /// <inheritdoc/>
    public virtual void Store(IWriter writer) { writer.EtoCircleF(nameof(Value), Value); }

    /// <inheritdoc cref="CirSpan(CircleF, string)"/>
    public static Cir Make(CircleF circle, string state = null) => new CirSpan(circle, state);

    /// <inheritdoc cref="CirCentreRadius(Dot, Nem)"/>
    public static Cir Make(Dot centre, Nem radius) => new CirCentreRadius(centre, radius);

    /// <inheritdoc cref="CirCentrePoint(Dot, Dot)"/>
    public static Cir Make(Dot centre, Dot point) => new CirCentrePoint(centre, point);

    /// <inheritdoc cref="CirTwoPoint(Dot, Dot)"/>
    public static Cir Make2Pt(Dot point0, Dot point1) => new CirTwoPoint(point0, point1);

    /// <inheritdoc cref="CirThreePoint(Dot, Dot, Dot)"/>
    public static Cir Make3Pt(Dot point0, Dot point1, Dot point2) => new CirThreePoint(point0, point1, point2);

    /// <summary>Current circle of the shape.</summary>
    public CircleF Value { get; protected set; }
    /// <inheritdoc/>
    public virtual string SvgPathCode => Arc.ArcToSvg(new ArcF(Value, 0, 360), true);
    /// <inheritdoc/>
    public void Draw(IconContext context, VectorStyle style) {
      // Empty or unset circles and styles with neither fill nor edge draw nothing.
      if (Value.IsEmpty || Value.IsUnset) return;
      if (style.Edge == null && style.Fill == null) return;

      var r = context.Transform(Value);
      // The fill and edge order works the same way as in Box.Draw.
      if (style.Order == FillEdgeOrder.FillFirst) {
        if (style.Fill != null)
          context.Context.Graphics.FillEllipse(style.Fill.ToBrush(context), r);
        if (style.Edge != null)
          context.Context.Graphics.DrawEllipse(style.Edge.ToPen(context), r);
      } else {
        if (style.Edge != null)
          context.Context.Graphics.DrawEllipse(style.Edge.ToPen(context), r);
        if (style.Fill != null)
          context.Context.Graphics.FillEllipse(style.Fill.ToBrush(context), r);
      }
    }

    /// <inheritdoc/>
    public void Glue(IconContext context, GraphicsPath path) {
      if (Value.IsEmpty || Value.IsUnset) return;

      var r = context.Transform(Value);
      // These separate figures keep the ellipse from joining the shapes next to it in the shared
      // path.
      path.StartFigure();
      path.AddEllipse(r);
      path.StartFigure();
    }

    /// <inheritdoc/>
    public abstract void Update(string name, double value);
  }

  /// <summary>Described by turning a circle into an ellipse by non-uniform scaling.</summary>
  [IoId("00000000-e050-466b-b57e-e3348d3de3e9")]
  internal sealed class CirSpan : Cir {
    /// <summary>Circle before scaling.</summary>
    private readonly CircleF Circle;

    /// <summary>Name of scaling state.</summary>
    private readonly string State;

    /// <inheritdoc cref="CirSpan(CircleF, CircleF, string)"/>
    internal CirSpan(CircleF circle, string state = null) : base(circle) { Circle = circle; State = state; }

    /// <inheritdoc/>
    public CirSpan(IReader reader) : base(reader) {
      // The state is optional in stored data; a missing entry is read back as a null state, which
      // makes the circle static.
      Circle = reader.EtoCircleF(nameof(Circle));
      State = reader.TryRead<string>(nameof(State), null);
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.EtoCircleF(nameof(Circle), Circle);
      // The state is written only when it is set, so data without one still loads through TryRead.
      if (State != null) writer.String(nameof(State), State);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      // A shape with no state never changes after it is built.
      if (State == null) return;
      if (string.Equals(name, State, StringComparison.Ordinal)) {
        // The state value scales the base radius; for example radius 4 at value 0.5 gives radius
        // 2, with the centre fixed.
        var r = Circle.Radius * (float)value;
        Value = new CircleF(Circle.Centre, r);
      }
    }
  }

  /// <summary>Described by place of centre and radius.</summary>
  [IoId("00000000-c5f8-45b6-bad4-efecf14e1614")]
  internal sealed class CirCentreRadius : Cir {
    /// <summary>Centre of the circle.</summary>
    private readonly Dot Centre;

    /// <summary>Radius of the circle.</summary>
    private readonly Nem Radius;

    /// <inheritdoc cref="CirCentreRadius(Dot, Nem)"/>
    public CirCentreRadius(Dot centre, Nem radius)
      : base(new CircleF(centre, radius)) {
      Centre = centre ?? throw new ArgumentNullException(nameof(centre));
      Radius = radius ?? throw new ArgumentNullException(nameof(radius));
    }

    /// <inheritdoc/>
    public CirCentreRadius(IReader reader) : base(reader) {
      Centre = reader.Storable<Dot>(nameof(Centre));
      Radius = reader.Storable<Nem>(nameof(Radius));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable(nameof(Centre), Centre);
      writer.Storable(nameof(Radius), Radius);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      Centre.Update(name, value);
      Radius.Update(name, value);
      // The circle is rebuilt after both parts update, so a moved centre and a changed radius
      // apply together.
      Value = new CircleF(Centre, Radius);
    }
  }

  /// <summary>Described by place of centre and passage through a point.</summary>
  [IoId("00000000-1d46-413d-88cf-cb98bd4316a1")]
  internal sealed class CirCentrePoint : Cir {
    /// <summary>Centre of the circle.</summary>
    private readonly Dot Centre;

    /// <summary>Point on the circle.</summary>
    private readonly Dot Point;

    /// <inheritdoc cref="CirCentrePoint(Dot, Dot)"/>
    public CirCentrePoint(Dot centre, Dot point)
      : base(new CircleF(centre, centre.Value.Distance(point))) {
      Centre = centre ?? throw new ArgumentNullException(nameof(centre));
      Point = point ?? throw new ArgumentNullException(nameof(point));
    }

    /// <inheritdoc/>
    public CirCentrePoint(IReader reader) : base(reader) {
      Centre = reader.Storable<Dot>(nameof(Centre));
      Point = reader.Storable<Dot>(nameof(Point));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable(nameof(Centre), Centre);
      writer.Storable(nameof(Point), Point);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      Centre.Update(name, value);
      Point.Update(name, value);
      // The radius is the distance from the centre to the point at each update; if the two points
      // meet, the radius is zero and Draw skips a circle whose Value is empty.
      Value = new CircleF(Centre, Centre.Value.Distance(Point));
    }
  }

  /// <summary>Described by two points on diameter.</summary>
  [IoId("00000000-90a9-46fd-a911-a55e423bfffd")]
  internal sealed class CirTwoPoint : Cir {
    /// <summary>One end of the diameter.</summary>
    private readonly Dot A;

    /// <summary>Other end of the diameter.</summary>
    private readonly Dot B;

    /// <inheritdoc cref="CirTwoPoint(Dot, Dot)"/>
    public CirTwoPoint(Dot point0, Dot point1)
      : base(CircleF.ThroughPoints(point0, point1)) {
      A = point0 ?? throw new ArgumentNullException(nameof(point0));
      B = point1 ?? throw new ArgumentNullException(nameof(point1));
    }

    /// <inheritdoc/>
    public CirTwoPoint(IReader reader) : base(reader) {
      A = reader.Storable<Dot>(nameof(A));
      B = reader.Storable<Dot>(nameof(B));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable(nameof(A), A);
      writer.Storable(nameof(B), B);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      A.Update(name, value);
      B.Update(name, value);
      // The two points are the ends of a diameter, so the centre is their midpoint and the radius
      // is half their distance.
      Value = CircleF.ThroughPoints(A, B);
    }
  }

  /// <summary>Described by three points.</summary>
  [IoId("00000000-7e2b-4b83-baa6-e1a9f3b86299")]
  internal sealed class CirThreePoint : Cir {
    /// <summary>One of the three points.</summary>
    private readonly Dot A;

    /// <summary>One of the three points.</summary>
    private readonly Dot B;

    /// <summary>One of the three points.</summary>
    private readonly Dot C;

    /// <inheritdoc cref="CirThreePoint(Dot, Dot, Dot)"/>
    public CirThreePoint(Dot point0, Dot point1, Dot point2)
      : base(CircleF.ThroughPoints(point0, point1, point2)) {
      A = point0 ?? throw new ArgumentNullException(nameof(point0));
      B = point1 ?? throw new ArgumentNullException(nameof(point1));
      C = point2 ?? throw new ArgumentNullException(nameof(point2));
    }

    /// <inheritdoc/>
    public CirThreePoint(IReader reader) : base(reader) {
      A = reader.Storable<Dot>(nameof(A));
      B = reader.Storable<Dot>(nameof(B));
      C = reader.Storable<Dot>(nameof(C));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable(nameof(A), A);
      writer.Storable(nameof(B), B);
      writer.Storable(nameof(C), C);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      A.Update(name, value);
      B.Update(name, value);
      C.Update(name, value);
      // All three points update before the circle is rebuilt through them.
      Value = CircleF.ThroughPoints(A, B, C);
    }
  }
}

/*
 * Defines axis-aligned rectangle shapes for vector icons: an abstract base holding the current
 * rectangle, which draws itself, adds itself to a path, stores itself and emits an SVG path, plus
 * three variants. The constant variant ignores state updates, while the sides variant rebuilds its
 * rectangle from four state-dependent numbers and the centre variant from a state-dependent point,
 * width and height. Value changes only when Update runs, and each variant first passes the state
 * name and value to its parts. When stored, Value is written first and then each variant's parts
 * by name; the reader constructors read them back under those same names.
 */
using System;
using Eto.Drawing;
using GrasshopperIO;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>Rectilinear shape with four sides (left, bottom, right, top) that are parallel to the axes.</summary>
  public abstract class Box : IShape {
    /// <summary>API conversion method of RectangleF to Box.</summary>
    /// <param name="value">RectangleF.</param>
    /// <returns>Box.</returns>
    public static implicit operator Box(RectangleF value) => new BoxConstant(value);

    /// <inheritdoc cref="Box(RectangleF)"/>
    protected Box(RectangleF value) { Value = value; }

    /// <inheritdoc cref="Lin(IReader)"/>
    protected Box(IReader reader) { Value = reader.EtoRectangleF(nameof(Value)); }

    /// <inheritdoc/>
    public virtual void Store(IWriter writer) { writer.EtoRectangleF(nameof(Value), Value); }

    /// <inheritdoc cref="BoxConstant(RectangleF)"/>
    public static Box Make(RectangleF rectangle) => new BoxConstant(rectangle);

    /// <inheritdoc cref="BoxSides(Nem, Nem, Nem, Nem)"/>
    public static Box Make(Nem x0, Nem y0, Nem x1, Nem y1) => new BoxSides(x0, y0, x1, y1);

    /// <inheritdoc cref="BoxCentre(Dot, Nem, Nem)"/>
    public static Box Make(Dot centre, Nem width, Nem height)
      => new BoxCentre(centre, width, height);

    /// <summary>Current rectangle of the box.</summary>
    public RectangleF Value { get; protected set; }
    /// <inheritdoc/>
    public void Draw(IconContext context, VectorStyle style) {
      // Only a box with both width and height zero is skipped, so a zero-width but tall box still
      // reaches the pen and can show as a line.
      if (Value.Width.Equals(0) && Value.Height.Equals(0)) return;
      // With neither edge nor fill nothing would be painted, so the transform and graphics calls
      // are skipped.
      if (style.Edge == null && style.Fill == null) return;

      var r = context.Transform(Value);
      // With FillFirst the edge is drawn over the fill; otherwise the fill is painted after the
      // edge and can cover part of it.
      if (style.Order == FillEdgeOrder.FillFirst) {
        if (style.Fill != null)
          context.Context.Graphics.FillRectangle(style.Fill.ToBrush(context), r);
        if (style.Edge != null)
          context.Context.Graphics.DrawRectangle(style.Edge.ToPen(context), r);
      } else {
        if (style.Edge != null)
          context.Context.Graphics.DrawRectangle(style.Edge.ToPen(context), r);
        if (style.Fill != null)
          context.Context.Graphics.FillRectangle(style.Fill.ToBrush(context), r);
      }
    }

    /// <inheritdoc/>
    public void Glue(IconContext context, GraphicsPath path) {
      // Glue tests IsEmpty rather than the both-zero check used by Draw.
      if (Value.IsEmpty) return;

      var r = context.Transform(Value);
      // Starting a figure before and after the rectangle keeps it separate from segments added to
      // the same path before or after it.
      path.StartFigure();
      path.AddRectangle(r);
      path.StartFigure();
    }

    /// <inheritdoc/>
    public virtual string SvgPathCode {
      get {
        var v = Value;
        // Invariant formatting keeps numbers culture-independent; left 2, top 3, right 10, bottom
        // 8 gives "M 2 3 L 10 3 L 10 8 L 2 8 Z".
        return FormattableString.Invariant($"M {v.Left} {v.Top} L {v.Right} {v.Top} L {v.Right} {v.Bottom} L {v.Left} {v.Bottom} Z");
      }
    }

    /// <inheritdoc/>
    public abstract void Update(string name, double value);
  }

  /// <summary>Constant box where all sides are fixed.</summary>
  [IoId("00000000-4397-448a-820a-0db7b56db949")]
  internal class BoxConstant : Box {
    /// <inheritdoc/>
    public BoxConstant(RectangleF rectangle) : base(rectangle) { }
    /// <inheritdoc/>
    public BoxConstant(IReader reader) : base(reader) { }
    /// <inheritdoc/>
    public override void Update(string name, double value) { }
  }

  /// <summary>Box which is defined as left, top, right, bottom sides.</summary>
  [IoId("00000000-763e-4603-ad0a-df05a6ff160c")]
  internal class BoxSides : Box {
    private readonly Nem L;
    private readonly Nem B;
    private readonly Nem R;
    private readonly Nem T;

    /// <inheritdoc/>
    public BoxSides(Nem x0, Nem y0, Nem x1, Nem y1) : base(RectangleF.FromSides(x0, y0, x1, y1)) {
      // x0 and x1 become left and right, y0 and y1 top and bottom, matching the left, top, right,
      // bottom order FromSides receives in Update.
      L = x0 ?? throw new ArgumentNullException(nameof(x0));
      R = x1 ?? throw new ArgumentNullException(nameof(x1));
      T = y0 ?? throw new ArgumentNullException(nameof(y0));
      B = y1 ?? throw new ArgumentNullException(nameof(y1));
    }

    /// <inheritdoc/>
    public BoxSides(IReader reader) : base(reader) {
      // Parts are read under the same names, and in the same order, that Store writes them.
      L = reader.Storable<Nem>(nameof(L));
      R = reader.Storable<Nem>(nameof(R));
      T = reader.Storable<Nem>(nameof(T));
      B = reader.Storable<Nem>(nameof(B));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable(nameof(L), L);
      writer.Storable(nameof(R), R);
      writer.Storable(nameof(T), T);
      writer.Storable(nameof(B), B);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      // All four sides are updated before FromSides reads them, so the rectangle never mixes old
      // and new sides.
      L.Update(name, value); R.Update(name, value); T.Update(name, value); B.Update(name, value);
      Value = RectangleF.FromSides(L, T, R, B);
    }
  }

  /// <summary>Box which is defined by the place of the centre and width and height.</summary>
  [IoId("00000000-8b29-46c1-a0dd-c1687140143f")]
  internal class BoxCentre : Box {
    private readonly Dot Centre;
    private readonly Nem H;
    private readonly Nem W;

    /// <inheritdoc/>
    public BoxCentre(Dot centre, Nem width, Nem height) : base(RectangleF.FromCenter(centre, new SizeF(width, height))) {
      // Width and height are full sizes spread evenly about the centre: centre (8,8), width 4,
      // height 2 gives left 6, top 7, right 10, bottom 9.
      W = width ?? throw new ArgumentNullException(nameof(width));
      H = height ?? throw new ArgumentNullException(nameof(height));
      Centre = centre ?? throw new ArgumentNullException(nameof(centre));
    }

    /// <inheritdoc/>
    public BoxCentre(IReader reader) : base(reader) {
      Centre = reader.Storable<Dot>(nameof(Centre));
      W = reader.Storable<Nem>(nameof(W));
      H = reader.Storable<Nem>(nameof(H));
    }

    /// <inheritdoc/>
    public override void Store(IWriter writer) {
      base.Store(writer);
      writer.Storable(nameof(Centre), Centre);
      writer.Storable(nameof(W), W);
      writer.Storable(nameof(H), H);
    }

    /// <inheritdoc/>
    public override void Update(string name, double value) {
      // The centre and both sizes are updated before the rectangle is rebuilt from them.
      Centre.Update(name, value); H.Update(name, value); W.Update(name, value);
      Value = RectangleF.FromCenter(Centre, new SizeF(W, H));
    }
  }
}

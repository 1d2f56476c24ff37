using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Icon.Vector {
  /// <summary>Helper for constructing a vector icon.</summary>
  public sealed class Builder {
    /// <summary>
    /// States keep the order in which they are added, and their names are unique under ordinal
    /// comparison.
    /// </summary>
    private readonly List<IconState> _states = new List<IconState>();
    private readonly List<VectorElement> _elements = new List<VectorElement>();

    /// <inheritdoc cref="Builder(int, int)"/>
    public Builder(int size) : this(size, size) { }

    /// <summary>Initializes a new instance of the <see cref="Builder"/> class of user-controlled size.</summary>
    /// <param name="width">Width of the canvas.</param>
    /// <param name="height">Height of the canvas.</param>
    public Builder(int width, int height) {
      // Both sizes must be positive, since the canvas defines the world space every element is
      // drawn in.
      if (width <= 0) throw new ArgumentException("Width may not be zero or negative.");
      if (height <= 0) throw new ArgumentException("Height may not be zero or negative.");
      Size = new Size(width, height);
      CurrentEdge = null;
      CurrentFill = null;
      // With int.MinValue as the default, any rank set explicitly sorts at or above elements added
      // without one.
      CurrentRank = int.MinValue;
      CurrentOrder = FillEdgeOrder.FillFirst;
    }

    /// <summary>The size, or canvas, of the icon.</summary>
    public Size Size { get; }

    /// <summary>
    /// The <see cref="VectorElement.Rank"/> which will be assigned to newly added elements.
    /// Defaults to int.MinValue.
    /// </summary>
    public int CurrentRank { get; internal set; }

    /// <summary>
    /// The <see cref="Edge"/> which will be assigned to newly added elements.
    /// Defaults to empty, meaning no edge.
    /// </summary>
    public Edge CurrentEdge { get; internal set; }

    /// <summary>
    /// The <see cref="Fill"/> which will be assigned to newly added elements.
    /// Defaults to empty, meaning no fill.
    /// </summary>
    public Fill CurrentFill { get; internal set; }

    /// <summary>
    /// The <see cref="FillEdgeOrder"/> which will be assigned to newly added elements.
    /// </summary>
    public FillEdgeOrder CurrentOrder { get; internal set; }

    /// <summary>Gets the <see cref="VectorStyle"/> of the current drawing state.</summary>
    public VectorStyle CurrentStyle => new VectorStyle(CurrentFill, CurrentEdge, CurrentOrder);

    /// <summary>Sets the rank of the current drawing state.</summary>
    /// <param name="rank">New rank.</param>
    /// <returns>A disposable object which returns the builder to its earlier state.</returns>
    public IDisposable WithRank(int rank) => new RankScope(this, rank);

    /// <summary>Sets the <see cref="FillEdgeOrder"/> of the current drawing state.</summary>
    /// <param name="order">New <see cref="FillEdgeOrder"/>.</param>
    /// <returns>A disposable object which returns the builder to its earlier state.</returns>
    public IDisposable WithOrder(FillEdgeOrder order) => new OrderScope(this, order);

    /// <summary>Sets the <see cref="Fill"/> of the current drawing state.</summary>
    /// <param name="fill">New <see cref="Fill"/>.</param>
    /// <returns>A disposable object which returns the builder to its earlier state.</returns>
    public IDisposable WithFill(Fill fill) => new FillScope(this, fill);

#pragma warning disable 1591, 1572, 1573
    /// <summary>
    /// Plain colours are wrapped into a Fill once here, and the scope restores whatever fill came
    /// before.
    /// </summary>
    public IDisposable WithFill(Color colour) => new FillScope(this, Fill.Make(colour));
    public IDisposable WithFill(Kel colour) => new FillScope(this, Fill.Make(colour));
#pragma warning restore 1591, 1572, 1573

    /// <summary>Sets the <see cref="Edge"/> of the current drawing state.</summary>
    /// <param name="thickness">New edge thickness.</param>
    /// <returns>A disposable object which returns the builder to its earlier state.</returns>
    public IDisposable WithEdge(float thickness) => new EdgeScope(this, Edge.Make(SpecialColour.ForegroundFirm, thickness));

    /// <inheritdoc cref="WithEdge(float)"/>
    public IDisposable WithEdge(Edge edge) => new EdgeScope(this, edge);

#pragma warning disable 1591, 1572, 1573
    public IDisposable WithEdge(Color colour, float thickness) => new EdgeScope(this, Edge.Make(colour, thickness));
    /// <summary>
    /// This overload takes animated colour and thickness, so the edge can change with icon states.
    /// </summary>
    public IDisposable WithEdge(Kel colour, Nem thickness) => new EdgeScope(this, Edge.Make(colour, thickness));
#pragma warning restore 1591, 1572, 1573

    /// <summary>Defines a new named <see cref="IconState"/>.</summary>
    /// <param name="name">Name of the state.</param>
    public void State(string name) => State(new IconState(name, 0, 1, 1));

    /// <summary>Adds the <see cref="IconState"/> to the current drawing state.</summary>
    /// <param name="state"><see cref="IconState"/> state.</param>
    public void State(IconState state) {
      // Duplicate names are rejected because updates find states by name, and two states with one
      // name would be ambiguous.
      if (state == null) throw new ArgumentNullException(nameof(state));
      foreach (var s in _states) {
        if (string.Equals(s.Name, state.Name, StringComparison.Ordinal))
          throw new ArgumentException("State with identical name already exists.");
      }
      _states.Add(state);
    }

    /// <summary>Adds a shape to the icon.</summary>
    /// <param name="shape">Shape to add.</param>
    /// <returns>True if successful. False otherwise.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool Element(IShape shape) {
      if (shape == null) throw new ArgumentNullException(nameof(shape));
      // The element captures the style and rank current at the time of the call, so scopes closed
      // later do not change it.
      _elements.Add(new VectorElement(shape, CurrentStyle, CurrentRank));
      return true;
    }

    /// <inheritdoc cref="Line(LineF)"/>
    public void Line(double ax, double ay, double bx, double by, string state = null)
      => Line(new LineF((float)ax, (float)ay, (float)bx, (float)by), state);

    /// <inheritdoc cref="Line(LineF)"/>
    public void Line(PointF a, PointF b, string state = null)
      => Line(new LineF(a, b), state);

    /// <summary>Adds a line to the icon.</summary>
    /// <param name="line">Line to add.</param>
    /// <param name="state">Optional state dependency.</param>
    public void Line(LineF line, string state = null) {
      // Zero-length or invalid lines are dropped without notice and add no element.
      if (line.IsZero || !line.IsValid) return;
      Line(Lin.Make(line, state));
    }

    /// <inheritdoc cref="Element(IShape)"/>
    public void Line(Lin line) => Element(line);

    /// <inheritdoc cref="Circle(CircleF, string)"/>
    public void Circle(double cx, double cy, double radius, string state = null)
      => Circle(new CircleF((float)cx, (float)cy, (float)radius), state);

    /// <summary>Adds a circle to the icon.</summary>
    /// <param name="circle">Circle to add.</param>
    /// <param name="state">Optional state dependency.</param>
    public void Circle(CircleF circle, string state = null) {
      // Empty or unset circles are dropped without notice, as with lines.
      if (circle.IsEmpty || circle.IsUnset) return;
      Element(Cir.Make(circle, state));
    }

    /// <inheritdoc cref="Element(IShape)"/>
    public void Circle(Cir circle) => Element(circle);

    /// <summary>Adds an arc to the icon.</summary>
    /// <param name="arc">Arc to add.</param>
    /// <param name="state">Optional state dependency.</param>
    public void Arc(ArcF arc, string state = null) {
      if (arc.IsEmpty || arc.IsUnset) return;
      Arc(UI.Icon.Vector.Arc.Make(arc, state));
    }

    /// <inheritdoc cref="Element(IShape)"/>
    public void Arc(Arc arc) => Element(arc);

    /// <inheritdoc cref="Que"/>
    public void Lune(CircleF disc, float angle, float width) {
      // The half-disc arc gives the outer rim, and an ellipse narrowed by width along that same
      // angle gives the inner caps.
      ArcF arc = new ArcF(disc, angle, 180);
      EllipseF ellipse = new EllipseF(disc.Centre, disc.Radius, disc.Radius - width, angle);
      PointF[][] beziers = ellipse.BezierPoints();
      // The control points are reversed so each cap runs on from the end of the arc instead of
      // back toward its start.
      Bow startcap = Bow.Make(beziers[1][3], beziers[1][2], beziers[1][1], beziers[1][0]);
      Bow finalcap = Bow.Make(beziers[0][3], beziers[0][2], beziers[0][1], beziers[0][0]);
      Que shape = new Que(UI.Icon.Vector.Arc.Make(arc), startcap, finalcap);
      Element(shape);
    }

    /// <inheritdoc cref="Ellipse(EllipseF, string)"/>
    public void Ellipse(double cx, double cy, double radiusX, double radiusY, string state = null)
      => Ellipse(new EllipseF(new PointF((float)cx, (float)cy), (float)radiusX, (float)radiusY, 0), state);

    /// <summary>Adds an ellipse to the icon.</summary>
    /// <param name="ellipse">Ellipse to add.</param>
    /// <param name="state">Optional state dependency.</param>
    public void Ellipse(EllipseF ellipse, string state = null) {
      if (ellipse.IsEmpty) return;
      Element(Egg.Make(ellipse, state));
    }

    /// <inheritdoc cref="Element(IShape)"/>
    public void Ellipse(Egg ellipse) => Element(ellipse);

    /// <inheritdoc cref="Bezier(BezierF, string)"/>
    public void Bezier(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy, string state = null)
      => Bezier(new BezierF((float)ax, (float)ay, (float)bx, (float)by, (float)cx, (float)cy, (float)dx, (float)dy), state);

    /// <inheritdoc cref="Bezier(BezierF, string)"/>
    public void Bezier(PointF a, PointF b, PointF c, PointF d, string state = null)
      => Bezier(new BezierF(a, b, c, d), state);

    /// <summary>Adds a Bezier curve to the icon.</summary>
    /// <param name="bezier">Bezier to add.</param>
    /// <param name="state">Optional state dependency.</param>
    public void Bezier(BezierF bezier, string state = null) {
      if (bezier.IsEmpty) return;
      // A blank state name counts the same as no state, so the curve stays static.
      if (string.IsNullOrWhiteSpace(state)) {
        Bezier(Bow.Make(bezier));
      } else {
        Bezier(Bow.Make(bezier, state));
      }
    }

    /// <inheritdoc cref="Element(IShape)"/>
    public void Bezier(Bow bezier) => Element(bezier);

    /// <inheritdoc cref="Box(RectangleF, string)"/>
    public void Box(double ax, double ay, double bx, double by, string state = null)
      => Box(RectangleF.FromSides((float)Math.Min(ax, bx), (float)Math.Min(ay, by),
                                  (float)Math.Max(ax, bx), (float)Math.Max(ay, by)), state);

    /// <summary>Adds a box to the icon.</summary>
    /// <param name="box">Box to add.</param>
    /// <param name="state">Optional state dependency.</param>
    public void Box(RectangleF box, string state = null) {
      if (box.IsZero) return;
      // With a state, the full sizes are handed to Nem.Make as the box grows from its centre; how
      // they vary with the state is set there.
      if (state == null) Box(UI.Icon.Vector.Box.Make(box));
      else Box(UI.Icon.Vector.Box.Make(box.Center, Nem.Make(state, 0, 1, 0, box.Width), Nem.Make(state, 0, 1, 0, box.Height)));
    }

    /// <inheritdoc cref="Element(IShape)"/>
    public void Box(Box box) => Element(box);

    /// <summary>
    /// Coordinates come in x,y pairs, and an odd last value is ignored; for example 5 values give 2
    /// points.
    /// </summary>
    private static PointF[] CoordinatesToPoints(double[] c) {
      PointF[] v = new PointF[c.Length / 2];
      for (int i = 0; i < v.Length; i++) {
        var x = c[(i * 2) + 0];
        var y = c[(i * 2) + 1];
        v[i] = new PointF((float)x, (float)y);
      }
      return v;
    }

    /// <inheritdoc cref="Polyline(PointF[])"/>
    public void Polyline(params double[] coordinates)
      => Polyline(CoordinatesToPoints(coordinates));

    /// <inheritdoc cref="Polyline(Run)"/>
    public void Polyline(params PointF[] vertices)
      => Polyline(Run.Make(vertices));

    /// <inheritdoc cref="Element(IShape)"/>
    public void Polyline(Run polyline) => Element(polyline);

    /// <inheritdoc cref="Curve(Que)"/>
    public void Curve(params object[] vertices)
      => Element(Que.MakePolyArc(vertices));

    /// <inheritdoc cref="Element(IShape)"/>
    public void Curve(Que curve) => Element(curve);

    /// <summary>Adds text to the icon.</summary>
    /// <param name="text">Text to add.</param>
    /// <param name="x">Horizontal (left-to-right) world-space coordinate.</param>
    /// <param name="y">Vertical (top-to-bottom) world-space coordinate.</param>
    /// <param name="size">Height of the font in world units.</param>
    public void Text(string text, double x, double y, double size) {
      // Text that is empty or only whitespace adds nothing.
      if (string.IsNullOrWhiteSpace(text)) return;
      var p = new PointF((float)x, (float)y);
      Element(Ink.Make(text, Dot.Make(p), (float)size, FontStyle.None));
    }

    /// <inheritdoc cref="Text"/>
    public void TextBold(string text, double x, double y, double size) {
      if (string.IsNullOrWhiteSpace(text)) return;
      var p = new PointF((float)x, (float)y);
      Element(Ink.Make(text, Dot.Make(p), (float)size, FontStyle.Bold));
    }

    /// <inheritdoc cref="Text"/>
    public void TextItalic(string text, double x, double y, double size) {
      if (string.IsNullOrWhiteSpace(text)) return;
      var p = new PointF((float)x, (float)y);
      Element(Ink.Make(text, Dot.Make(p), (float)size, FontStyle.Italic));
    }

    /// <summary>Adds a little arrow to the icon.</summary>
    /// <param name="tail">Start of the arrow's tail.</param>
    /// <param name="tip">Tip of the arrow.</param>
    /// <param name="size">Size of the arrow head, zero for none.</param>
    /// <returns>True if successful. False otherwise.</returns>
    public bool Arrow(PointF tail, PointF tip, float size) {
      // For the head, the unit vector (vx,vy) is scaled by size, then turned by plus and minus 135
      // degrees from the tip.
      float vx = tip.X - tail.X;
      float vy = tip.Y - tail.Y;
      var m = (float)Math.Sqrt(vx * vx + vy * vy);
      // Below 0.001 the direction is undefined, so no element is added and false is returned.
      if (m < 0.001f) return false;
      var u = size / m;
      vx *= u; vy *= u;
      // For a tail along +x with size 1, p is tip+(-1,-1) and q is tip+(-1,+1), so the barbs point
      // back along the tail.
      var p = tip.Move(vy - vx, -vx - vy);
      var q = tip.Move(-vy - vx, vx - vy);
      Element(Lin.Make(tail, tip));
      // A size of zero adds only the shaft, without the head.
      if (!u.Equals(0)) Element(Run.Make(p, tip, q));
      return true;
    }

    /// <summary>
    /// Copies are returned so that later builder calls do not change an icon that has already been
    /// built.
    /// </summary>
    internal VectorElement[] ToElementArray() => _elements.ToArray();
    internal IconState[] ToStateArray() => _states.ToArray();

    /// <summary>Constructs a delegate for drawing the <see cref="Builder"/>.</summary>
    /// <returns>A delegate which draws the icon into a frame.</returns>
    public Action<Context, Rectangle> PainterDelegate() {
      // The icon is built once from a snapshot, so shapes added after this call do not show up in
      // the delegate.
      var icon = new VectorIcon(this);
      void Callback(Context context, Rectangle frame) {
        // The grey background sets the frame apart, and white is passed to the icon context.
        context.Graphics.FillRectangle(Brushes.LightGrey, frame);
        icon.Draw(new IconContext(context, frame, Colors.White));
      }
      return Callback;
    }

    /// <summary>
    /// Each scope saves the value in place before it and puts it back on Dispose, so nested scopes
    /// must be disposed in reverse order.
    /// </summary>
    private class RankScope : IDisposable {
      private readonly Builder _builder;
      private readonly int _category;
      /// <inheritdoc cref="Builder.WithRank(int)"/>
      public RankScope(Builder builder, int category) {
        _builder = builder;
        // The saved value is the earlier rank, not the new one passed in as category.
        _category = builder.CurrentRank;
        builder.CurrentRank = category;
      }
      /// <summary>Returns the icon builder to its earlier state.</summary>
      public void Dispose() => _builder.CurrentRank = _category;
    }

    private class OrderScope : IDisposable {
      private readonly Builder _builder;
      private readonly FillEdgeOrder _order;
      /// <inheritdoc cref="Builder.WithOrder(FillEdgeOrder)"/>
      public OrderScope(Builder builder, FillEdgeOrder order) {
        _builder = builder;
        _order = builder.CurrentOrder;
        builder.CurrentOrder = order;
      }
      /// <summary>Returns the icon builder to its earlier state.</summary>
      public void Dispose() => _builder.CurrentOrder = _order;
    }

    private class FillScope : IDisposable {
      private readonly Builder _builder;
      private readonly Fill _fill;
      /// <inheritdoc cref="Builder.WithFill(Fill)"/>
      public FillScope(Builder builder, Fill fill) {
        _builder = builder;
        _fill = builder.CurrentFill;
        builder.CurrentFill = fill;
      }
      /// <summary>Returns the icon builder to its earlier state.</summary>
      public void Dispose() => _builder.CurrentFill = _fill;
    }

    private class EdgeScope : IDisposable {
      private readonly Builder _builder;
      private readonly Edge _edge;
      /// <inheritdoc cref="Builder.WithEdge(Edge)"/>
      public EdgeScope(Builder builder, Edge edge) {
        _builder = builder;
        _edge = builder.CurrentEdge;
        builder.CurrentEdge = edge;
      }
      /// <summary>Returns the icon builder to its earlier state.</summary>
      public void Dispose() => _builder.CurrentEdge = _edge;
    }
  }
}

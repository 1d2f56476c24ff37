/*
 * Collects vector icon elements and named states through a drawing-style API. Each shape method
 * checks or converts its input, wraps it in a shape object and passes it to Element. Element
 * records the shape with the fill, edge, order and rank current at that moment. The With methods
 * change those four values and return scopes that restore the prior value when disposed, so nested
 * using blocks unwind in order. The recorded lists reach VectorIcon through the array methods and
 * PainterDelegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Icon.Vector
{
  public sealed class Builder
  {
    /// <summary>
    /// State names stay unique under ordinal comparison; State enforces this.
    /// </summary>
    readonly List<IconState> _states = new List<IconState>();
    readonly List<VectorElement> _elements = new List<VectorElement>();

    public Builder(int size) : this(size, size) { }
    public Builder(int width, int height)
    {
      // Both dimensions must be positive, so Builder(0) throws.
      if (width <= 0) throw new ArgumentException("Width may not be zero or negative.");
      if (height <= 0) throw new ArgumentException("Height may not be zero or negative.");
      Size = new Size(width, height);
      CurrentEdge = default;
      CurrentFill = default;
      // Rank stays at int.MinValue until a WithRank scope sets another.
      CurrentRank = int.MinValue;
      CurrentOrder = FillEdgeOrder.FillFirst;
    }

    public Size Size { get; }
    public int CurrentRank { get; internal set; }
    public Edge CurrentEdge { get; internal set; }
    public Fill CurrentFill { get; internal set; }

    public FillEdgeOrder CurrentOrder { get; internal set; }
    public VectorStyle CurrentStyle {
      get { return new VectorStyle(CurrentFill, CurrentEdge, CurrentOrder); }
    }

    /// <summary>
    /// Saves the rank that is current at construction and puts it back on Dispose; if scopes are
    /// disposed out of order, each one restores what it saved rather than the outermost value.
    /// </summary>
    class RankScope : IDisposable
    {
      readonly Builder _builder;
      readonly int _category;
      public RankScope(Builder builder, int category)
      {
        _builder = builder;
        _category = builder.CurrentRank;
        builder.CurrentRank = category;
      }
      public void Dispose() { _builder.CurrentRank = _category; }
    }
    /// <summary>
    /// Meant for a using block; the rank applies to every element added until the scope is
    /// disposed.
    /// </summary>
    public IDisposable WithRank(int rank) {
      return new RankScope(this, rank);
    }

    class OrderScope : IDisposable
    {
      readonly Builder _builder;
      readonly FillEdgeOrder _order;
      public OrderScope(Builder builder, FillEdgeOrder order)
      {
        _builder = builder;
        _order = builder.CurrentOrder;
        builder.CurrentOrder = order;
      }
      public void Dispose() { _builder.CurrentOrder = _order; }
    }
    public IDisposable WithOrder(FillEdgeOrder order) {
      return new OrderScope(this, order);
    }

    class FillScope : IDisposable
    {
      readonly Builder _builder;
      readonly Fill _fill;
      public FillScope(Builder builder, Fill fill)
      {
        _builder = builder;
        _fill = builder.CurrentFill;
        builder.CurrentFill = fill;
      }
      public void Dispose() { _builder.CurrentFill = _fill; }
    }
    public IDisposable WithFill(Fill fill) {
      return new FillScope(this, fill);
    }
    public IDisposable WithFill(Color colour) {
      return new FillScope(this, Fill.Make(colour));
    }
    public IDisposable WithFill(Kel colour) {
      return new FillScope(this, Fill.Make(colour));
    }

    class EdgeScope : IDisposable
    {
      readonly Builder _builder;
      readonly Edge _edge;
      public EdgeScope(Builder builder, Edge edge)
      {
        _builder = builder;
        _edge = builder.CurrentEdge;
        builder.CurrentEdge = edge;
      }
      public void Dispose() { _builder.CurrentEdge = _edge; }
    }
    public IDisposable WithEdge(float thickness) {
      // A thickness alone uses the firm foreground special colour.
      return new EdgeScope(this, Edge.Make(SpecialColour.ForegroundFirm, thickness));
    }
    public IDisposable WithEdge(Edge edge) {
      return new EdgeScope(this, edge);
    }
    public IDisposable WithEdge(Color colour, float thickness) {
      return new EdgeScope(this, Edge.Make(colour, thickness));
    }
    public IDisposable WithEdge(Kel colour, Nem thickness) {
      return new EdgeScope(this, Edge.Make(colour, thickness));
    }

    /// <summary>
    /// A name alone gets an IconState built with 0, 1 and 1.
    /// </summary>
    public void State(string name) => State(new IconState(name, 0d, 1d, 1d));
    public void State(IconState state) {
      if (null == state) throw new ArgumentNullException(nameof(state));
      // Linear scan: adding "open" twice throws, while "Open" is accepted as a different state.
      foreach (var s in _states) {
        if (string.Equals(s.Name, state.Name, StringComparison.Ordinal))
          throw new ArgumentException($"State with identical name already exists.");
      }
      _states.Add(state);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool Element(IShape shape) {
      if (null == shape) throw new ArgumentNullException(nameof(shape));
      // Style and rank are read now, so later scope changes do not alter elements already added.
      _elements.Add(new VectorElement(shape, CurrentStyle, CurrentRank));
      return true;
    }

    /// <summary>
    /// The double values are narrowed to float before the line is built.
    /// </summary>
    public void Line(double ax, double ay, double bx, double by, string state = null) {
      Line(new LineF((float)ax, (float)ay, (float)bx, (float)by), state);
    }
    public void Line(PointF a, PointF b, string state = null) {
      Line(new LineF(a, b), state);
    }
    public void Line(LineF line, string state = null) {
      // Zero or invalid lines are dropped silently instead of raising an error.
      if (line.IsZero || !line.IsValid) return;
      Line(Lin.Make(line, state));
    }
    public void Line(Lin line) {
      Element(line);
    }

    public void Circle(double cx, double cy, double radius, string state = null) {
      Circle(new CircleF((float)cx, (float)cy, (float)radius), state);
    }
    public void Circle(CircleF circle, string state = null) {
      if (circle.IsEmpty || circle.IsUnset) return;
      Element(Cir.Make(circle, state));
    }
    public void Circle(Cir circle) {
      Element(circle);
    }

    public void Arc(ArcF arc, string state = null) {
      if (arc.IsEmpty || arc.IsUnset) return;
      Arc(Vector.Arc.Make(arc, state));
    }
    public void Arc(Arc arc) {
      Element(arc);
    }

    public void Lune(CircleF disc, float angle, float width) {
      // Half-circle arc that starts at the angle, plus an ellipse on the same centre and angle
      // whose second radius is reduced by width.
      var arc = new ArcF(disc, angle, 180);
      var ell = new EllipseF(disc.Centre, disc.Radius, disc.Radius - width, angle);
      var els = ell.BezierPoints();
      // Both ellipse segments are taken with their four points reversed and joined with the arc
      // into one Que.
      var bow = Bow.Make(els[1][3], els[1][2], els[1][1], els[1][0]);
      var rib = Bow.Make(els[0][3], els[0][2], els[0][1], els[0][0]);
      var lun = new Que(Vector.Arc.Make(arc), bow, rib);
      Element(lun);
    }

    public void Ellipse(double cx, double cy, double radiusX, double radiusY, string state = null) {
      Ellipse(new EllipseF(new PointF((float)cx, (float)cy), (float)radiusX, (float)radiusY, 0f), state);
    }
    public void Ellipse(EllipseF ellipse, string state = null) {
      if (ellipse.IsEmpty) return;
      Element(Egg.Make(ellipse, state));
    }
    public void Ellipse(Egg ellipse) {
      Element(ellipse);
    }

    public void Bezier(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy, string state = null) {
      Bezier(new BezierF((float)ax, (float)ay, (float)bx, (float)by, (float)cx, (float)cy, (float)dx, (float)dy), state);
    }
    public void Bezier(PointF a, PointF b, PointF c, PointF d, string state = null) {
      Bezier(new BezierF(a, b, c, d), state);
    }
    public void Bezier(BezierF bezier, string state = null) {
      if (bezier.IsEmpty) return;
      // A null, empty or blank state makes a stateless curve.
      if (string.IsNullOrWhiteSpace(state)) Bezier(Bow.Make(bezier));
      else Bezier(Bow.Make(bezier, state));
    }
    public void Bezier(Bow bezier) {
      Element(bezier);
    }

    public void Box(double ax, double ay, double bx, double by, string state = null) {
      // Corners may come in any order; (5, 4) and (1, 0) give left 1, top 0, right 5, bottom 4.
      Box(RectangleF.FromSides((float)Math.Min(ax, bx), (float)Math.Min(ay, by), (float)Math.Max(ax, bx), (float)Math.Max(ay, by)), state);
    }
    public void Box(RectangleF box, string state = null) {
      if (box.IsZero) return;
      // Only null picks a constant box. Any other string, even an empty one, makes a centre box
      // whose width and height are Nem values made from the state name and the box size.
      if (null == state) Box(Vector.Box.Make(box));
      else Box(Vector.Box.Make(box.Center, Nem.Make(state, 0f, 1f, 0f, box.Width), Nem.Make(state, 0f, 1f, 0f, box.Height)));
    }
    public void Box(Box box) {
      Element(box);
    }

    /// <summary>
    /// Pairs consecutive values as x and y; an odd count drops the last value, so five numbers give
    /// two points.
    /// </summary>
    static PointF[] CoordinatesToPoints(double[] c)
    {
      var pointArray = new PointF[c.Length / 2];
      for (int i = 0; i < pointArray.Length; i++)
      {
        var pointX = c[i * 2 + 0];
        var pointY = c[i * 2 + 1];
        pointArray[i] = new PointF((float)pointX, (float)pointY);
      }
      return pointArray;
    }
    public void Polyline(params double[] coordinates) {
      Polyline(CoordinatesToPoints(coordinates));
    }
    public void Polyline(params PointF[] vertices) {
      Polyline(Run.Make(vertices));
    }
    public void Polyline(Run polyline) {
      Element(polyline);
    }

    public void Curve(params object[] vertices) {
      // The vertices go as plain objects to Que.MakePolyArc, which decides how they are read.
      Element(Que.MakePolyArc(vertices));
    }
    public void Curve(Que curve) {
      Element(curve);
    }

    public void Text(string text, double x, double y, double size) {
      if (string.IsNullOrWhiteSpace(text)) return;
      var point = new PointF((float)x, (float)y);
      // Blank text is skipped, and the size is narrowed to float before it becomes a Nem.
      Element(Ink.Make(text, Dot.Make(point), (Nem)(float)size, FontStyle.None));
    }
    public void TextBold(string text, double x, double y, double size) {
      if (string.IsNullOrWhiteSpace(text)) return;
      var point = new PointF((float)x, (float)y);
      Element(Ink.Make(text, Dot.Make(point), (Nem)(float)size, FontStyle.Bold));
    }
    public void TextItalic(string text, double x, double y, double size) {
      if (string.IsNullOrWhiteSpace(text)) return;
      var point = new PointF((float)x, (float)y);
      Element(Ink.Make(text, Dot.Make(point), (Nem)(float)size, FontStyle.Italic));
    }

    public bool Arrow(PointF tail, PointF tip, float size)
    {
      var xAxis = tip.X - tail.X;
      var yAxis = tip.Y - tail.Y;
      var length = (float)Math.Sqrt(xAxis * xAxis + yAxis * yAxis);
      if (length < 0.001f) return false;  // Tail and tip are considered to be in the same location.
      // The direction is rescaled to length size. With tail (0, 0), tip (10, 0) and size 2 the
      // axes become 2 and 0, so p and q come from the offsets (-2, -2) and (-2, 2) at the tip.
      var scale = size / length;
      xAxis *= scale; yAxis *= scale;
      var p = tip.Move(yAxis - xAxis, -xAxis - yAxis);
      var q = tip.Move(-yAxis - xAxis, xAxis - yAxis);
      Element(Lin.Make(tail, tip));
      // A size of zero leaves only the shaft, and the method still returns true.
      if (!scale.Equals(0f)) Element(Run.Make(p, tip, q));
      return true;
    }

    /// <summary>
    /// ToArray copies, so later additions to the builder do not change an array already returned.
    /// </summary>
    internal VectorElement[] ToElementArray() => _elements.ToArray();
    internal IconState[] ToStateArray() => _states.ToArray();

    public Action<Context, Rectangle> PainterDelegate() {
      // The icon is built once, when this method runs, and the returned delegate reuses it; each
      // call paints the frame light grey and then draws the icon.
      var icon = new VectorIcon(this);
      return (Context context, Rectangle frame) => {
        context.Graphics.FillRectangle(Brushes.LightGrey, frame);
        icon.Draw(new IconContext(context, frame, Colors.White));
      };
    }
  }
}

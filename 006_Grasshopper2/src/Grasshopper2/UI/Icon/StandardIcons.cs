/*
 * Supplies the program's stock icons in three ways: vector icons drawn on a Builder grid, named
 * icons loaded through FromName, and AbstractIcon subclasses that paint straight onto an
 * IconContext's graphics in DrawInternal. Each vector method creates a Builder, adds shapes inside
 * fill or edge scopes, and wraps the result in a VectorIcon. Named icons are cached in one of
 * three ways: static fields filled with ??= on first request, Lazy values, or static readonly
 * fields of the nested Parameters class. The animated icons work out their frame from the current
 * UTC clock on every draw. The tumbling sphere and tumbling square also call Invalidate on the
 * context after drawing, which asks for the next frame.
 */
using System;
using System.IO;
using DocumentationPlatform;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Components.Standard;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Skinning;
using static Grasshopper2.UI.Icon.AbstractIcon;
using Access = Grasshopper2.Parameters.Access;
using Plane = Rhino.Geometry.Plane;
using Point3d = Rhino.Geometry.Point3d;
using Transform = Rhino.Geometry.Transform;
using Vector3d = Rhino.Geometry.Vector3d;
using Point = Eto.Drawing.Point;
using Arc = Grasshopper2.UI.Icon.Vector.Arc;

namespace Grasshopper2.UI.Icon {

  /// <summary>
  /// Shape coordinates in each vector method lie inside the square set by its Builder constructor
  /// argument. For example, Add centres its cross on (24,24) in a 48-unit builder, and GridSnap
  /// places its marks at 6, 12 and 18 in a 24-unit one.
  /// </summary>
  public static class StandardIcons {

    /// <summary>
    /// The eight compass directions accepted by Arrow, which passes the chosen value unchanged to
    /// ArrowIcon.
    /// </summary>
    public enum ArrowDirection { N, S, E, W, NE, SE, SW, NW }


    /// <summary>
    /// A null content throws before anything else is checked. A missing top colour falls back to
    /// bottom, and to DeepPink when both are null. Bottom is passed on as given, even when null.
    /// With top null and bottom red, both colours become red and the tablet is a solid fill. With
    /// both null, the top is DeepPink and bottom stays null, so TabletIcon draws using the top
    /// colour alone.
    /// </summary>
    public static IIcon CreateSpecialIcon(Kel top, Kel bottom, IIcon content) {
      if (content == null) { throw new ArgumentNullException(nameof(content)); }
      if (top == null) {
        top = bottom;
        if (top == null) { top = Colors.DeepPink; }
      }

      return new TabletIcon(top, bottom, content);
    }
    /// <summary>
    /// A default start means the countdown begins at this call. The start is compared with
    /// DateTime.UtcNow inside CountDownIcon, so a local-time start shifts the countdown by the UTC
    /// offset. A null colour is not replaced here and throws in the CountDownIcon constructor.
    /// </summary>
    public static IIcon AnimatedCountDown(Kel colour, TimeSpan duration, DateTime start = default, string format = "{0:0.0}") {
      if (start == default) { start = DateTime.UtcNow; }
      // A null format becomes empty, so the countdown draws no number.
      if (format == null) { format = string.Empty; }

      return new CountDownIcon(colour, duration, start, format);
    }
    /// <summary>
    /// A null colour is replaced by SpecialColour.Foreground inside the TumblingSphereIcon
    /// constructor.
    /// </summary>
    public static IIcon AnimatedSphere(Kel colour = null) => new TumblingSphereIcon(colour);
    /// <summary>
    /// Null face and axis colours are replaced inside TumblingSquareIcon by Foreground and
    /// ForegroundFirm.
    /// </summary>
    public static IIcon AnimatedSquare(Kel face = null, Kel axis = null) => new TumblingSquareIcon(face, axis);

    #region vectors
    /// <summary>
    /// Gets a plus-shaped icon.
    /// </summary>
    /// <param name="colour">The colour to use for drawing the icon. If null, then <c>SpecialColour.ForegroundFirm</c> is used.</param>
    /// <returns>A vector icon.</returns>
    public static IIcon Add(Kel colour = null) {
      var builder = new Builder(48);
      // The outline of a plus centred on the origin: each arm is 8 units wide and the plus is 24
      // units across. There are 13 points because the last repeats the first, which closes the
      // polyline.
      var points = new PointF[] {
        new PointF(-4.0f, -12.0f),
        new PointF(+4.0f, -12.0f),
        new PointF(+4.0f, -04.0f),
        new PointF(12.0f, -04.0f),
        new PointF(12.0f, +04.0f),
        new PointF(+4.0f, +04.0f),
        new PointF(+4.0f, +12.0f),
        new PointF(-4.0f, +12.0f),
        new PointF(-4.0f, +04.0f),
        new PointF(-12.0f, +04.0f),
        new PointF(-12.0f, -04.0f),
        new PointF(-04.0f, -04.0f),
        new PointF(-04.0f, -12.0f)
      };
      for (int i = 0; i < points.Length; i++) {
        var p = points[i];
        // PointF is a struct, so p is a copy. The write back on the next line is what actually
        // changes the array; without it every point would stay around the origin.
        p.Offset(24.0f, 24.0f);
        points[i] = p;
      }

      // The polyline is added inside a fill scope rather than an edge scope, so the plus is
      // painted as a solid shape, not an outline.
      using (builder.WithFill(colour ?? SpecialColour.ForegroundFirm)) {
        builder.Polyline(points);
      }
      return new VectorIcon(builder);
    }

    /// <summary>
    /// Gets a x-shaped icon.
    /// </summary>
    /// <param name="colour">The colour to use for drawing the icon. If null, then <c>SpecialColour.ForegroundFirm</c> is used.</param>
    /// <returns>A vector icon.</returns>
    public static IIcon Delete(Kel colour = null) {
      // The same plus outline as Add, turned into a cross by rotating it before it is moved.
      var points = new PointF[] {
        new PointF(-4.0f, -12.0f),
        new PointF(+4.0f, -12.0f),
        new PointF(+4.0f, -04.0f),
        new PointF(12.0f, -04.0f),
        new PointF(12.0f, +04.0f),
        new PointF(+4.0f, +04.0f),
        new PointF(+4.0f, +12.0f),
        new PointF(-4.0f, +12.0f),
        new PointF(-4.0f, +04.0f),
        new PointF(-12.0f, +04.0f),
        new PointF(-12.0f, -04.0f),
        new PointF(-04.0f, -04.0f),
        new PointF(-04.0f, -12.0f)
      };
      for (int i = 0; i < points.Length; i++) {
        var p = points[i];
        // The rotation is applied while the point is still relative to the origin. Offsetting
        // first would swing the cross away from the centre (24,24) instead of turning it in place.
        p.Rotate(45.0f);
        p.Offset(24.0f, 24.0f);
        points[i] = p;
      }

      var builder = new Builder(48);
      using (builder.WithFill(colour ?? SpecialColour.ForegroundFirm)) {
        builder.Polyline(points);
      }
      return new VectorIcon(builder);
    }

    /// <summary>
    /// Gets a magnifier icon.
    /// </summary>
    /// <param name="edges">Colour to use as the outline. If not specified, <see cref="SpecialColour.ForegroundFirm"/> is used.</param>
    /// <param name="fill">Colour to use as the fill. If not specified, <see cref="SpecialColour.Background"/> is used.</param>
    /// <returns>Icon.</returns>
    public static IIcon Magnifier(Kel edges = null, Kel fill = null) {
      // The lens is a circle of radius 11 centred at (17,17) on a 48-unit grid.
      var builder = new Builder(48);
      var middle = new PointF(17.0f, 17.0f);
      var start = new PointF(25.5f, 25.5f);
      var end = new PointF(29.5f, 29.5f);
      var handleEnd = new PointF(39.5f, 39.5f);
      // The fill is added before the edges so that the outline and handle are painted over it.
      using (builder.WithFill(fill ?? SpecialColour.Background)) {
        builder.Circle(new CircleF(middle, 11.0f));
      }

      using (builder.WithEdge(edges ?? SpecialColour.ForegroundFirm, 2.0f)) {
        builder.Circle(new CircleF(middle, 11.0f));
        // An inner arc of radius 7 inside the lens, starting at 220° and sweeping 70°.
        builder.Arc(new ArcF(middle, 7.0f, 220.0f, 70.0f));
        // The handle starts at (25.5,25.5), about 12.02 units from the lens centre (8.5·√2), just
        // outside the radius-11 rim. It runs as a 2-unit line for 4 units, then as a 4.25-wide
        // thick line out to (39.5,39.5).
        builder.Line(start, end);
        _ = builder.Element(Run.ThickLine(end, handleEnd, 4.25f));
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// A default poles colour becomes SpanishRed further down. The edge colour is handed to
    /// WithEdge as given.
    /// </summary>
    public static IIcon Magnet(Kel edge = null, Color poles = default) {
      var builder = new Builder(48);
      builder.State(new IconState(string.Empty, 0.0, 1.0, 1.0));

      // Every outline point is an offset from mid (30,30), so the whole magnet moves by changing
      // this one value.
      var mid = new PointF(30.0f, 30.0f);
      var p1 = new PointF(mid.X - 15.0f, mid.Y - 07.0f);
      var p2 = new PointF(mid.X - 11.0f, mid.Y - 03.0f);
      var p3 = new PointF(mid.X - 04.0f, mid.Y + 04.0f);
      var p4 = new PointF(mid.X + 04.0f, mid.Y - 04.0f);
      var p5 = new PointF(mid.X - 03.0f, mid.Y - 11.0f);
      var p6 = new PointF(mid.X - 07.0f, mid.Y - 15.0f);
      var p7 = new PointF(mid.X - 03.0f, mid.Y - 19.0f);
      var p8 = new PointF(mid.X + 01.0f, mid.Y - 15.0f);
      var p9 = new PointF(mid.X + 08.0f, mid.Y - 08.0f);
      var p10 = new PointF(mid.X - 08.0f, mid.Y + 08.0f);
      var p11 = new PointF(mid.X - 15.0f, mid.Y + 01.0f);
      var p12 = new PointF(mid.X - 19.0f, mid.Y - 03.0f);

      var s1 = (Lin)new LineF(p10, p11);
      var s2 = (Lin)new LineF(p11, p2);
      var s3 = (Lin)new LineF(p1, p3);
      // The radius 5.657 ≈ 4·√2 is the distance from mid to p3 (-4,+4) and to p4 (+4,-4), so this
      // arc joins those two points around the inner bend.
      var s4 = (Arc)new ArcF(mid, 5.657f, 145.0f, -180.0f);
      var s5 = (Lin)new LineF(p4, p5);
      var s6 = (Lin)new LineF(p5, p8);
      var s7 = (Lin)new LineF(p7, p9);
      // The radius 11.314 ≈ 8·√2 is the distance from mid to p9 (+8,-8) and to p10 (-8,+8). The
      // outer arc sweeps +180°, against the inner arc's -180°, so the chained path goes out along
      // one side and back along the other.
      var s8 = (Arc)new ArcF(mid, 11.314f, -45.0f, 180.0f);

      // Que chains the eight segments in the order listed into a single shape for the pole fill.
      // Reordering them would change the path that is filled.
      var shape = new Que(new IShape[] { s1, s2, s3, s4, s5, s6, s7, s8 });

      using (builder.WithEdge(edge, 2.0f)) {
        // Color is a struct, so an unspecified poles argument is detected by comparing it with
        // default and then replaced.
        if (poles.Equals(default)) {
          poles = StandardColours.SpanishRed;
        }

        // The plain Color is wrapped in a Kel so that it can go through Fill.Make.
        var polePerm = Kel.Make(string.Empty, poles);
        using (builder.WithFill(Fill.Make(polePerm))) {
          _ = builder.Element(shape);
        }

        // These two polylines outline the two pole tips with the 2-unit edge, on top of the filled
        // body.
        builder.Polyline(p11, p12, p1, p2);
        builder.Polyline(p5, p6, p7, p8);
      }

      // Five short radial ticks, 30° apart, are drawn from radius 7 to radius 10 around each pole
      // tip. The first set is centred at (15,27) and the second at (27,15), each with its own
      // angle range.
      using (builder.WithEdge(edge, 1.5f)) {
        var outer = new CircleF(new PointF(mid.X - 15.0f, mid.Y - 03.0f), 7);
        var inner = new CircleF(outer.Centre, 10);
        var angles = new int[] { 150, 180, 210, 240, 270};
        foreach (var angle in angles) {
          var pointOuter = outer.PointAt(angle);
          var pointInner = inner.PointAt(angle);
          builder.Line(pointOuter, pointInner, string.Empty);
        }

        outer = new CircleF(new PointF(mid.X - 03.0f, mid.Y - 15.0f), 7);
        inner = new CircleF(outer.Centre, 10);
        angles = new int[] { 180, 210, 240, 270, 300};
        foreach (var angle in angles) {
          var pointOuter = outer.PointAt(angle);
          var pointInner = inner.PointAt(angle);
          builder.Line(pointOuter, pointInner, string.Empty);
        }
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Gets a grid-snap icon.
    /// </summary>
    public static IIcon GridSnap(Kel edge = null) {
      // On a 24-unit grid, i and j each take the values 6, 12 and 18, which gives nine marks.
      var builder = new Builder(24);
      builder.State(new IconState(string.Empty, 0, 1, 1));
      using (builder.WithEdge(edge ?? SpecialColour.ForegroundFirm, 1)) {
        for (int i = 6; i < 24; i += 6) {
          for (int j = 6; j < 24; j += 6) {
            // The arm ends lie between 0.5 and 3 units from the grid point. The gap of 0.5 on
            // either side leaves the exact centre empty. The h pair varies the second coordinate
            // and the v pair varies the first.
            var h1 = Dot.Make(i, Nem.Make(string.Empty, 0.0f, 1.0f, j - 0.5f, j - 3.0f));
            var h2 = Dot.Make(i, Nem.Make(string.Empty, 0.0f, 1.0f, j + 0.5f, j + 3.0f));
            var v1 = Dot.Make(Nem.Make(string.Empty, 0.0f, 1.0f, i - 0.5f, i - 3.0f), j);
            var v2 = Dot.Make(Nem.Make(string.Empty, 0.0f, 1.0f, i + 0.5f, i + 3.0f), j);
            builder.Line(Lin.Make(h1, h2));
            builder.Line(Lin.Make(v1, v2));
          }
        }
      }

      return new VectorIcon(builder);
    }

    public static IIcon LightBulb(Kel edges = null, Color fill = default) {
      var builder = new Builder(48);
      builder.State(new IconState(string.Empty, 0.0, 1.0, 1.0));

      // The bulb outline is symmetric about x = 24. For example, arc2 (17.6) and arc4 (30.4) are
      // each 6.4 units from that axis.
      var center = new PointF(20.0f, 37.0f);
      var arc3 = new PointF(20.0f, 32.0f);
      var arc2 = new PointF(17.6f, 24.8f);
      var arc1 = new PointF(24.0f, 12.0f);
      var arc4 = new PointF(30.4f, 24.8f);
      var arc5 = new PointF(28.0f, 32.0f);
      var arc6 = new PointF(28.0f, 37.0f);
      var in2 = new PointF(26.0f, 37.0f);
      var in1 = new PointF(22.0f, 37.0f);
      var out2 = new PointF(26.0f, 39.0f);
      var out1 = new PointF(22.0f, 39.0f);
      var outMid = new PointF(24.0f, 40.0f);

      // Both side arcs leave their lower point heading straight up, direction (0,-1). The top arc
      // passes through arc2, arc1 and arc4 and forms the dome.
      var arc3Span = ArcF.CreateTangent(arc3, arc2, new SizeF(0, -1.0f));
      var arc2Arc1Span = ArcF.CreateThreePoint(arc2, arc1, arc4);
      var arc5Arc4Span = ArcF.CreateTangent(arc5, arc4, new SizeF(0, -1.0f));

      // The right-hand arc is reversed so that it runs from arc4 down to arc5 and continues the
      // path started by the left arc and the dome. The closing line goes from arc5 back to arc3.
      var lightBulb = new Que(new IShape[]{
        Arc.Make(arc3Span),
        Arc.Make(arc2Arc1Span),
        Arc.Make(arc5Arc4Span.Reverse()),
        Lin.Make(arc5, arc3)
      });

      // The screw base runs down from arc5 to arc6 (28,37), rounds two 2-unit corners around in2
      // and in1 along the bottom edge out2–out1, and returns up from center (20,37) to arc3.
      var screwThread = new Que(new IShape[]{
        Lin.Make(arc5, arc6),
        Arc.Make(new ArcF(in2, 2.0f, 0, 90.0f)),
        Lin.Make(out2, out1),
        Arc.Make(new ArcF(in1, 2.0f, 90.0f, 90.0f)),
        Lin.Make(center, arc3)
      });

      // Color is a struct, so an unspecified fill is detected against default and becomes Gold.
      if (fill.Equals(default)) {
        fill = StandardColours.Gold;
      }

      var fillPerm = Kel.Make(string.Empty, fill);
      // The bulb is added twice: filled here first, then stroked in the edge scope below so its
      // outline lies over the fill.
      using (builder.WithFill(Fill.Make(fillPerm))) {
        _ = builder.Element(lightBulb);
      }

      using (builder.WithEdge(edges ?? SpecialColour.Foreground, 2)) {
        _ = builder.Element(lightBulb);
        _ = builder.Element(screwThread);
        // A radius-5 arc inside the dome centred at (24,20), starting at 220° and sweeping 70°.
        builder.Arc(new ArcF(24.0f, 20.0f, 5.0f, 220.0f, 70.0f));
        builder.Arc(ArcF.CreateThreePoint(out1, outMid, out2));
        var c1 = new CircleF(24, 20, 12);
        var c2 = new CircleF(24, 20, 16);
        // i takes the values 135, 180, …, 405, which is seven rays 45° apart; 405 is the same
        // direction as 45. Each ray runs from radius 12 to radius 16 around (24,20), and the 90°
        // direction is left empty.
        for (int i = 135; i <= 405; i += 45) {
          builder.Line(c1.PointAt(i), c2.PointAt(i), string.Empty);
        }
      }

      using (builder.WithEdge(edges, 1.0f)) {
        // Two 1-unit lines cross the screw base. They are slightly slanted because the arc5 end is
        // moved down 2 and 4 units while the arc3 end is moved down 3 and 5 units. For example,
        // the first line runs from (28,34) to (20,35).
        builder.Line(arc5.X, arc5.Y + 2, arc3.X, arc3.Y + 3);
        builder.Line(arc5.X, arc5.Y + 4, arc3.X, arc3.Y + 5);
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// A null colour becomes ForegroundFirm before ArrowIcon is built.
    /// </summary>
    public static IIcon Arrow(Kel colour = null, ArrowDirection direction = ArrowDirection.E) => new ArrowIcon(direction, colour ?? SpecialColour.ForegroundFirm);

    public static IIcon Capsule(Kel colour, IIcon content, float sizeHint) => new CapsuleIcon(content, colour, sizeHint);

    /// <summary>
    /// Returns an icon of a message sign tinted according to the levels.
    /// </summary>
    public static IIcon Message(MessageLevel level, MessagingSkin skin) {
      // Every level other than Warning and Error, including unlisted values, uses the skin's Info
      // colour.
      var colour = skin.Info;
      switch (level) {
        case MessageLevel.Warning:
          colour = skin.Warning;
          break;
        case MessageLevel.Error:
          colour = skin.Error;
          break;
      }

      return Message(colour);
    }

    /// <summary>
    /// Returns an icon of a message sign tinted with the given colour.
    /// </summary>
    public static IIcon Message(Color colour) => new MessageIcon(colour);

    public static IIcon ColourGrid(Func<double, Color> function) => new ColourGridIcon(function);

    public static IIcon ColourSwatch(Color colour) => new ColourSwatchIcon(colour);

    /// <summary>
    /// Gets a splatter-of-colours icon.
    /// </summary>
    /// <param name="colour">The colour to use for drawing the icon. If null, then <c>SpecialColour.ForegroundFirm</c> is used.</param>
    /// <returns>A vector icon.</returns>
    public static VectorIcon ColourSplatter(Kel colour = null) {
      // Ten filled circles, given as x, y and radius, make up the splatter on a 48-unit grid.
      var builder = new Builder(48);
      using (builder.WithFill(colour ?? SpecialColour.ForegroundFirm)) {
        builder.Circle(10, 10, 5);
        builder.Circle(20, 8, 2);
        builder.Circle(37, 10, 4);
        builder.Circle(40, 18, 2);
        builder.Circle(40, 30, 5);
        builder.Circle(25, 20, 10);
        builder.Circle(13, 25, 7);
        builder.Circle(20, 30, 3);
        builder.Circle(04, 31, 2);
        builder.Circle(14, 39, 3);
      }

      // The lines take the state's name, which is the same state registered with the builder just
      // above.
      var state = new IconState(string.Empty, 0.0, 1.0, 1.0);
      builder.State(state);
      // Each drip is vertical because both ends share the same x. For example, (25,28)–(25,41)
      // starts 2 units inside the bottom of the radius-10 circle at (25,20), whose lowest point is
      // y = 30.
      using (builder.WithEdge(Edge.Make(colour ?? SpecialColour.ForegroundFirm, 2))) {
        builder.Line(09, 30, 09, 36, state.Name);
        builder.Line(25, 28, 25, 41, state.Name);
        builder.Line(28, 29, 28, 32, state.Name);
        builder.Line(31, 27, 31, 36, state.Name);
        builder.Line(40, 32, 40, 42, state.Name);
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Gets the standard colour crystal icon.
    /// </summary>
    /// <param name="edge">Colour to use as the outline.</param>
    /// <param name="enabledColours">An array with exactly six colours.</param>
    /// <param name="disabledColours">An optional array with the same length as the "enabled colours" array. If null or empty, greyscale versions of the enabled colours are used; if the length differs, an error is thrown.</param>
    /// <returns>A vector icon.</returns>
    public static VectorIcon ColourCrystal(Kel edge, Color[] enabledColours, Color[] disabledColours = null) {
      // A null enabledColours array throws NullReferenceException here when its Length is read.
      if (enabledColours.Length != 6) { throw new ArgumentException("enabledColours array must contain six colours."); }
      // Each missing disabled colour is a fully opaque grey whose level is the enabled colour's
      // gamma-adjusted YCbCr luminance.
      if (disabledColours.IsNullOrEmpty()) {
        disabledColours = new Color[enabledColours.Length];
        for (int i = 0; i < enabledColours.Length; i++) {
          var lum = enabledColours[i].GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
          disabledColours[i] = Color.FromGrayscale(lum, 1);
        }
      } else if (disabledColours.Length != enabledColours.Length) {
        throw new ArgumentException("disabledColours array must contain the same amount of colours as the enabledColours array.");
      }

      var builder = new Builder(48);
      builder.State(new IconState(string.Empty, 0.0, 1.0, 1.0));
      var middle = new PointF(24.0f, 24.0f);

      // Seven points on a radius-17 circle at -70°, -10°, 50°, 110°, 170°, 230° and 290°. The
      // seventh is 360° past the first, so the wedge loop can always read points[i + 1] and the
      // outline closes.
      var points = new PointF[7];
      var span = new CircleF(middle, 17.0f);
      for (int i = 0; i < 7; i++) {
        points[i] = span.PointAt(-70 + (i * 60));
      }

      for (int i = 0; i < 6; i++) {
        var enabled = enabledColours[i];
        var disabled = disabledColours[i];
        // Each wedge gets a Kel built from its disabled colour and its enabled colour, in that
        // order.
        using (builder.WithFill(Fill.Make(Kel.Make(string.Empty, disabled, enabled)))) {
          builder.Polyline(middle, points[i], points[i + 1], middle);
        }
      }

      // The hexagon outline is drawn after the six wedges so that it lies over their edges.
      using (builder.WithEdge(edge, 2)) {
        builder.Polyline(points);
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Gets a colour palette icon.
    /// </summary>
    /// <param name="colour">The colour to use for drawing the icon. If null, then <c>SpecialColour.ForegroundFirm</c> is used.</param>
    /// <returns>A vector icon.</returns>
    public static VectorIcon ColourPalette(Kel colour = null) {
      var builder = new Builder(48);
      // The palette square runs from 6 to 42 on each axis of a 48-unit grid.
      var tl = new PointF(6, 6);
      var tr = new PointF(42, 6);
      var br = new PointF(42, 42);
      var bl = new PointF(6, 42);
      // There are 16 points, four per side, going clockwise from the top. On each side they sit 3
      // and 12 units in from the corners: indices 0–3 are on the top, 4–7 on the right, 8–11 on
      // the bottom and 12–15 on the left.
      var points = new PointF[] {
        tl + new SizeF(3, 0),
        tl + new SizeF(12, 0),
        tr - new SizeF(12, 0),
        tr - new SizeF(3, 0),
        tr + new SizeF(0, 3),
        tr + new SizeF(0, 12),
        br - new SizeF(0, 12),
        br - new SizeF(0, 3),
        br - new SizeF(3, 0),
        br - new SizeF(12, 0),
        bl + new SizeF(12, 0),
        bl + new SizeF(3, 0),
        bl - new SizeF(0, 3),
        bl - new SizeF(0, 12),
        tl + new SizeF(0, 12),
        tl + new SizeF(0, 3)
      };

      // The straight sides run between the 3-unit insets, leaving the corners open for the arcs.
      var s1 = (Lin)new LineF(points[00], points[03]);
      var s2 = (Lin)new LineF(points[04], points[07]);
      var s3 = (Lin)new LineF(points[08], points[11]);
      var s4 = (Lin)new LineF(points[12], points[15]);

      // Each corner is rounded by an arc between the two 3-unit insets next to it, with the corner
      // point itself passed as the third argument.
      var sc1 = ArcF.CreateTangent(points[03], points[04], tr);
      var sc2 = ArcF.CreateTangent(points[07], points[08], br);
      var sc3 = ArcF.CreateTangent(points[11], points[12], bl);
      var sc4 = ArcF.CreateTangent(points[15], points[00], tl);
      var c1 = (Arc)sc1;
      var c2 = (Arc)sc2;
      var c3 = (Arc)sc3;
      var c4 = (Arc)sc4;

      using (builder.WithEdge(colour ?? SpecialColour.ForegroundFirm, 2)) {
        // The Que alternates side and corner in clockwise order to form one closed rounded square.
        // Changing the order breaks the path.
        _ = builder.Element(new Que(new IShape[] { s1, c1, s2, c2, s3, c3, s4, c4 }));
        // The four lines join the 12-unit insets on opposite sides: x = 18, x = 30, y = 18 and y =
        // 30. They divide the square into a three-by-three grid of 12-unit cells.
        builder.Line(points[01], points[10]);
        builder.Line(points[02], points[09]);
        builder.Line(points[05], points[14]);
        builder.Line(points[06], points[13]);
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Gets a colour pipette icon.
    /// </summary>
    /// <param name="colour">The colour to use for drawing the icon. If null, then <c>SpecialColour.ForegroundFirm</c> is used.</param>
    /// <returns>A vector icon.</returns>
    public static VectorIcon ColourPipette(Kel colour = null) {
      var builder = new Builder(48);
      // Que receives plain ArcF, LineF and PointF[] objects here instead of IShape values, and
      // chains them in order.
      using (builder.WithFill(colour ?? SpecialColour.ForegroundFirm)) {
        // cap
        _ = builder.Element(new Que(new object[]{
            new ArcF(new Point(7, 40), 2.83f, 225, -90),
            new LineF(new Point(5, 42), new Point(6, 43)),
            new ArcF(new Point(8, 41), 2.83f, 135, -90),
            new PointF[] {
              new PointF(10, 43),
              new PointF(19, 34),
              new PointF(09, 34),
              new PointF(05, 38)
            }
          }));

        // barrel
        _ = builder.Element(new Que(new object[]{
            new LineF(new Point(23, 19), new Point(29, 25)),
            new ArcF(new Point(30, 24), 2.00f, 135, -135),
            new ArcF(new Point(36, 24), 4.00f, 180, 090),
            new ArcF(new Point(36, 12), 8.00f, 090, -270),
            new ArcF(new Point(24, 12), 4.00f, 000, 090),
            new ArcF(new Point(24, 18), 2.00f, 270, -135)
          }));
      }

      // tube
      using (builder.WithEdge(colour ?? SpecialColour.ForegroundFirm, 2.0f)) {
        // The tube outline repeats the cap's two arcs and its connecting line, so the stroked edge
        // follows the same curve as the filled cap.
        _ = builder.Element(new Que(new object[]{
            new LineF(new Point(23, 20), new Point(5, 38)),
            new ArcF(new Point(7, 40), 2.83f, 225, -90),
            new LineF(new Point(5, 42), new Point(6, 43)),
            new ArcF(new Point(8, 41), 2.83f, 135, -90),
            new LineF(new Point(10, 43), new Point(28, 25))
          }));
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Unlike the Modifier methods, these store nothing, so every call goes through FromName again.
    /// </summary>
    public static IIcon ColourModelRgb() => FromName("RgbColourModel");
    public static IIcon ColourModelRgbLinear() => FromName("RgbLinearColourModel");
    public static IIcon ColourModelHsv() => FromName("HsvColourModel");
    public static IIcon ColourModelHsl() => FromName("HslColourModel");
    public static IIcon ColourModelLab() => FromName("LabColourModel");
    public static IIcon ColourModelCmy() => FromName("CmyColourModel");
    public static IIcon ColourModelHsp() => FromName("HspColourModel");
    public static IIcon ColourModelXyz() => FromName("XyzColourModel");
    public static IIcon ColourModelYxy() => FromName("YxyColourModel");
    public static IIcon ColourModelIcon() => FromName("IconColourModel");
    public static IIcon SunMoon(Kel sun = null, Kel moon = null) => new SunMoonIcon(sun, moon);

    /// <summary>
    /// Gets a letter-in-a-disc icon.
    /// </summary>
    /// <param name="name">The name of the component, from which the icon acronym is extracted.</param>
    /// <returns>A vector icon.</returns>
    public static IIcon LetterDisc(string name) {
      // The disc is a rounded square on a 24-unit grid.
      var builder = new Builder(24);
      using (builder.WithFill(SpecialColour.ForegroundFirm)) {
        // Four four-point Bow segments join the corners (3,3) → (21,3) → (21,21) → (3,21) → (3,3).
        // Their two inner points are pushed out to 0.5 or 23.5, which bows each side outward.
        _ = builder.Element(new Que(new IShape[] {
          Bow.Make(new PointF(3.00f, 3.00f), new PointF(05.5f, 0.50f), new PointF(18.5f, 0.50f), new PointF(21.0f, 3.00f)),
          Bow.Make(new PointF(21.0f, 3.00f), new PointF(23.5f, 5.50f), new PointF(23.5f, 18.5f), new PointF(21.0f, 21.0f)),
          Bow.Make(new PointF(21.0f, 21.0f), new PointF(18.5f, 23.5f), new PointF(05.5f, 23.5f), new PointF(03.0f, 21.0f)),
          Bow.Make(new PointF(03.0f, 21.0f), new PointF(00.5f, 18.5f), new PointF(00.5f, 05.5f), new PointF(03.0f, 03.0f))
        }));
      }

      // Words come from splitting on spaces only. One word gives its first two letters, padded
      // with '?' when shorter; two or more words give their first initials. A name that is empty
      // or all spaces leaves no words and gives "??".
      var tmp = name.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      string letts;
      if (tmp.Length <= 1) {
        // Padding with "??" before taking two characters keeps Substring in range. For example,
        // "Add" gives "Ad", "x" gives "x?" and an empty list gives "??". A null name throws at
        // Trim above.
        letts = ((tmp.Length == 1 ? tmp[0] : string.Empty) + "??").Substring(0, 2);
      } else {
        // Only the first two words count. For example, "grid snap tool" gives "gs", and the third
        // word is ignored.
        letts = $"{tmp[0][0]}{tmp[1][0]}";
      }

      letts = Prose.ToWordCase(letts);
      using (builder.WithFill(SpecialColour.Background)) {
        builder.TextBold(letts, 12, 12, 0.75);
      }
      return new VectorIcon(builder);
    }
    #endregion

    #region snippets
    /// <summary>
    /// Gets the standard notepad icon.
    /// </summary>
    /// <returns>A notepad icon.</returns>
    public static IIcon Snippet() => FromName("Snippet");
    #endregion

    #region standard Grasshopper icons
    /// <summary>
    /// Gets a GDI icon of Grasshopper 2.
    /// </summary>
    public static System.Drawing.Icon Grasshopper2GdiIcon {
      // A new System.Drawing.Icon is built from the embedded bytes on every read, and nothing is
      // cached. Null is returned when no resource bytes are found.
      get {
        var assembly = typeof(Folders).Assembly;
        var resourceName = Folders.TryFindResourceUri(assembly, "GrasshopperTwo.ico");
        var res = Folders.GetResourceAsBytes(assembly, resourceName);
        if (res == null) { return null; }
        using (var stream = new MemoryStream(res)) {
          return new System.Drawing.Icon(stream);
        }
      }
    }

    /// <summary>
    /// Gets a GDI icon of the icon colour model.
    /// </summary>
    public static System.Drawing.Icon Grasshopper2IconModel {
      // Works the same way as Grasshopper2GdiIcon, reading a different resource name.
      get {
        var assembly = typeof(Folders).Assembly;
        var resourceName = Folders.TryFindResourceUri(assembly, "IconColourModel.ico");
        var res = Folders.GetResourceAsBytes(assembly, resourceName);
        if (res == null) { return null; }
        using (var stream = new MemoryStream(res)) {
          return new System.Drawing.Icon(stream);
        }
      }
    }

    /// <summary>
    /// Gets an icon of Grasshopper 2.
    /// </summary>
    public static global::Eto.Drawing.Icon Grasshopper2Icon {
      // The Eto icon is cached in _gh2 and reused until it is disposed. After that, a read
      // rebuilds it and stores the new instance.
      get {
        var icon = _gh2;
        if (icon != null && icon.IsDisposed) { icon = null; }
        if (icon != null) { return icon; }

        var vectorIcon = AbstractIcon.FromResource("GrasshopperLibrary", typeof(Folders));
        // A failed load returns null without caching, so the next read tries the resource again.
        if (vectorIcon == null) { return null; }
        // Only a 64-pixel frame is produced. Each extra size added to this array becomes one more
        // IconFrame, all at scale 1.
        var sizes = new[] { 64 };
        var frames = new IconFrame[sizes.Length];
        for (int i = 0; i < sizes.Length; i++) {
          var bmp = vectorIcon.DrawToBitmap(new Size(sizes[i], sizes[i]), 0, Colors.White);
          frames[i] = new IconFrame(1.0f, bmp);
        }

        icon = new global::Eto.Drawing.Icon(frames);
        _gh2 = icon;
        return icon;
      }
    }

    #endregion

    #region icons with padding
    /// <summary>
    /// Gets an icon inside a padded rectangle.
    /// </summary>
    public static IIcon PaddedIcon(IIcon icon, int padding) => new IconWithPadding(icon, padding);
    #endregion

    #region Modifiers
    /// <summary>
    /// Cache fields for the Modifier methods below. Each stays null until its method first runs.
    /// </summary>
    private static IIcon _flatten;
    private static IIcon _graft;
    private static IIcon _expression;
    private static IIcon _randomise;
    private static IIcon _reverse;
    private static IIcon _sort;
    private static IIcon _assignMetas;
    private static IIcon _renumber;
    private static IIcon _increment;
    private static IIcon _simplify;
    private static IIcon _trim;
    private static IIcon _removeNulls;
    private static IIcon _removeInvalid;
    private static IIcon _removeEmpty;
    private static IIcon _removeMetas;
    private static IIcon _uppercase;
    private static IIcon _lowercase;
    private static IIcon _wordCase;
    private static IIcon _whiteSpace;
    private static IIcon _autoUpdate;
    private static IIcon _vectorUnitise;
    private static IIcon _normalDomain;
    private static IIcon _lengthDomain;
    private static IIcon _naturalDomain;
    private static IIcon _flipCurve;
    private static IIcon _flipVector;
    private static IIcon _negate;
    private static IIcon _nullToFalse;
    private static IIcon _nullToTrue;
    private static IIcon _angleDegrees;
    private static IIcon _angleRadians;
    private static IIcon _angleTurns;
    private static IIcon _reduceAngles;

    /// <summary>
    /// ??= assigns only when the field is null. If FromName returns null, the next call loads again
    /// instead of keeping the null.
    /// </summary>
    public static IIcon ModifierFlatten() => _flatten ??= FromName("ModifierFlatten");
    public static IIcon ModifierGraft() => _graft ??= FromName("ModifierGraft");
    public static IIcon ModifierExpression() => _expression ??= FromName("ModifierExpression");
    public static IIcon ModifierRandomise() => _randomise ??= FromName("ModifierRandomise");
    public static IIcon ModifierReverse() => _reverse ??= FromName("ModifierReverse");
    public static IIcon ModifierSort() => _sort ??= FromName("ModifierSort");
    public static IIcon ModifierAssignMetas() => _assignMetas ??= FromName("ModifierAssignMetas");
    public static IIcon ModifierRenumber() => _renumber ??= FromName("ModifierRenumber");
    public static IIcon ModifierIncrement() => _increment ??= FromName("ModifierIncrement");
    public static IIcon ModifierSimplify() => _simplify ??= FromName("ModifierSimplify");
    public static IIcon ModifierTrim() => _trim ??= FromName("ModifierTrim");
    public static IIcon ModifierRemoveNulls() => _removeNulls ??= FromName("ModifierRemoveNulls");
    public static IIcon ModifierRemoveInvalid() => _removeInvalid ??= FromName("ModifierRemoveInvalid");
    public static IIcon ModifierRemoveEmpty() => _removeEmpty ??= FromName("ModifierRemoveEmpty");
    public static IIcon ModifierRemoveMetas() => _removeMetas ??= FromName("ModifierRemoveMetas");
    public static IIcon ModifierUppercase() => _uppercase ??= FromName("ModifierUppercase");
    public static IIcon ModifierLowercase() => _lowercase ??= FromName("ModifierLowercase");
    public static IIcon ModifierWordcase() => _wordCase ??= FromName("ModifierWordcase");
    public static IIcon ModifierWhitespace() => _whiteSpace ??= FromName("ModifierWhitespace");
    public static IIcon ModifierAutoUpdate() => _autoUpdate ??= FromName("ModifierAutoUpdate");
    public static IIcon ModifierUnitise() => _vectorUnitise ??= FromName("ModifierUnitise");
    public static IIcon ModifierNormalDomain() => _normalDomain ??= FromName("ModifierNormalDomain");
    public static IIcon ModifierLengthDomain() => _lengthDomain ??= FromName("ModifierLengthDomain");
    public static IIcon ModifierNaturalDomain() => _naturalDomain ??= FromName("ModifierNaturalDomain");
    public static IIcon ModifierFlipCurve() => _flipCurve ??= FromName("ModifierFlipCurve");
    public static IIcon ModifierFlipVector() => _flipVector ??= FromName("ModifierFlipVector");
    public static IIcon ModifierNegate() => _negate ??= FromName("ModifierNegate");
    public static IIcon ModifierNullToFalse() => _nullToFalse ??= FromName("ModifierNullToFalse");
    public static IIcon ModifierNullToTrue() => _nullToTrue ??= FromName("ModifierNullToTrue");
    public static IIcon ModifierAngleDegrees() => _angleDegrees ??= FromName("ModifierAngleDegrees");
    public static IIcon ModifierAngleRadians() => _angleRadians ??= FromName("ModifierAngleRadians");
    public static IIcon ModifierAngleTurns() => _angleTurns ??= FromName("ModifierAngleTurns");
    public static IIcon ModifierReduceAngles() => _reduceAngles ??= FromName("ModifierReduceAngles");
    #endregion

    #region access, repeat and loop icons
    /// <summary>
    /// Cache fields for ParameterRepeat and LoopAccumulation. They follow the same ??= rule as the
    /// modifier cache.
    /// </summary>
    private static IIcon _repeatNone;
    private static IIcon _repeatItem;
    private static IIcon _repeatList;
    private static IIcon _loopNone;
    private static IIcon _loopLast;
    private static IIcon _loopList;
    private static IIcon _loopIter;

    /// <summary>
    /// The template shared by the access icons: every shape is filled with Foreground on a 14-unit
    /// grid. The result is built fresh on each call and is not cached.
    /// </summary>
    private static VectorIcon AccessTemplate(params IShape[] shapes) {
      var builder = new Builder(14);
      using (builder.WithFill(SpecialColour.Foreground)) {
        foreach (var shape in shapes) {
          _ = builder.Element(shape);
        }
      }

      return new VectorIcon(builder);
    }

    public static IIcon AccessItem() {
      // A single dot of radius 3 at the centre (7,7) of the 14-unit grid.
      var item = new CirSpan(new CircleF(7, 7, 3));
      return AccessTemplate(item);
    }

    public static IIcon AccessTwig() {
      // Two dots, the lower-left one larger (radius 3) than the upper-right one (radius 2.5).
      var item0 = new CirSpan(new CircleF(5, 9, 3));
      var item1 = new CirSpan(new CircleF(9.5f, 4.5f, 2.5f));
      return AccessTemplate(item0, item1);
    }

    public static IIcon AccessTree() {
      // Three dots: one of radius 3 at the lower left and two of radius 2.5.
      var item0 = new CirSpan(new CircleF(4, 10, 3));
      var item1 = new CirSpan(new CircleF(10.5f, 7.5f, 2.5f));
      var item2 = new CirSpan(new CircleF(5.5f, 3.5f, 2.5f));
      return AccessTemplate(item0, item1, item2);
    }

    /// <summary>
    /// Values other than Item, Twig and Tree give null instead of throwing.
    /// </summary>
    public static IIcon ParameterAccess(Access access) {
      switch (access) {
        case Access.Item:
          return AccessItem();
        case Access.Twig:
          return AccessTwig();
        case Access.Tree:
          return AccessTree();
        default:
          return null;
      }
    }

    /// <summary>
    /// Tree access maps to the InputRepeatNone resource and Twig to InputRepeatList. Each result is
    /// cached in its own field, and unlisted values give null.
    /// </summary>
    public static IIcon ParameterRepeat(Access access) {
      switch (access) {
        case Access.Item:
          _repeatItem ??= FromName("InputRepeatItem");
          return _repeatItem;
        case Access.Twig:
          _repeatList ??= FromName("InputRepeatList");
          return _repeatList;
        case Access.Tree:
          _repeatNone ??= FromName("InputRepeatNone");
          return _repeatNone;
        default:
          return null;
      }
    }

    /// <summary>
    /// The Layered value loads the LoopAccumulationIterated resource. Unlisted values give null.
    /// </summary>
    public static IIcon LoopAccumulation(Accumulation accumulation) {
      switch (accumulation) {
        case Accumulation.None:
          _loopNone ??= FromName("LoopAccumulationNone");
          return _loopNone;
        case Accumulation.Last:
          _loopLast ??= FromName("LoopAccumulationLast");
          return _loopLast;
        case Accumulation.List:
          _loopList ??= FromName("LoopAccumulationList");
          return _loopList;
        case Accumulation.Layered:
          _loopIter ??= FromName("LoopAccumulationIterated");
          return _loopIter;
        default:
          return null;
      }
    }
    #endregion

    #region activity, preview and pen caps
    /// <summary>
    /// A solid ForegroundFirm disc of radius 8 with a Background disc over it. The inner disc's
    /// radius comes from Nem.Make with the values 5 and 0, so unlike the outer disc it is not one
    /// fixed number.
    /// </summary>
    public static IIcon ActivityIcon() {
      var builder = new Builder(24);
      builder.State(new IconState(string.Empty, 0.0, 1.0, 1.0));
      using (builder.WithFill(SpecialColour.ForegroundFirm)) {
        builder.Circle(12, 12, 8);
      }

      using (builder.WithFill(SpecialColour.Background)) {
        _ = builder.Element(Cir.Make(new PointF(12, 12), Nem.Make(string.Empty, 0.0f, 1.0f, 5.0f, 0.0f)));
      }

      return new VectorIcon(builder);
    }

    public static IIcon PreviewIcon() {
      var builder = new Builder(48);
      builder.State(new IconState(string.Empty, 0.0, 1.0, 1.0));

      // The two three-point arcs meet at (4,24) and (44,24). The upper one bulges to y = 12 and
      // the lower one to y = 32.
      var upper = Arc.Make3Pt(Dot.Make(4, 24), Dot.Make(24, 12), Dot.Make(44, 24));
      var lower = Arc.Make3Pt(Dot.Make(44, 24), Dot.Make(24, 32), Dot.Make(4, 24));

      using (builder.WithFill(SpecialColour.ForegroundFirm)) {
        // A filled radius-4 disc at (8,24), just inside the left meeting point of the arcs.
        builder.Circle(8, 24, 4);
      }

      using (builder.WithEdge(SpecialColour.ForegroundFirm, 5)) {
        _ = builder.Element(new Que(new IShape[] { upper, lower }));
      }

      // Each of left, bottom and right is built from two points, which differ mainly in y. The lid
      // arc passes through them and the rim line closes it back to left.
      var left = Dot.Make(string.Empty, new PointF(15, 13), new PointF(21, 14));
      var bottom = Dot.Make(string.Empty, new PointF(25, 14), new PointF(25, 31));
      var right = Dot.Make(string.Empty, new PointF(35, 13), new PointF(29, 14));
      var lid = Arc.Make3Pt(left, bottom, right);
      var rim = Lin.Make(right, left);

      using (builder.WithFill(SpecialColour.ForegroundFirm)) {
        _ = builder.Element(new Que(new IShape[] { lid, rim }));
      }

      return new VectorIcon(builder);
    }

    /// <summary>
    /// Butt and any unlisted cap both load FlatPenCap. A new FromName call is made each time,
    /// because nothing is cached here.
    /// </summary>
    public static IIcon PenCapIcon(PenLineCap cap) {
      switch (cap) {
        case PenLineCap.Butt:
          return FromName("FlatPenCap");
        case PenLineCap.Round:
          return FromName("RoundPenCap");
        case PenLineCap.Square:
          return FromName("SquarePenCap");
        default:
          return FromName("FlatPenCap");
      }
    }
    #endregion

    #region documentation states
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode runs each factory at most once, even across threads. A
    /// null result is kept too, unlike the ??= fields above, which retry after a null.
    /// </summary>
    private static readonly Lazy<IIcon> _docsCreate = new Lazy<IIcon>(() => FromName("CategoryCreate"));
    private static readonly Lazy<IIcon> _docsWrite = new Lazy<IIcon>(() => FromName("CategoryWrite"));
    private static readonly Lazy<IIcon> _docsProof = new Lazy<IIcon>(() => FromName("CategoryProof"));
    private static readonly Lazy<IIcon> _docsReview = new Lazy<IIcon>(() => FromName("CategoryReview"));
    private static readonly Lazy<IIcon> _docsFinished = new Lazy<IIcon>(() => FromName("CategoryFinished"));
    private static readonly Lazy<IIcon> _docsRewrite = new Lazy<IIcon>(() => FromName("CategoryRewrite"));
    private static readonly Lazy<IIcon> _docsPostpone = new Lazy<IIcon>(() => FromName("CategoryPostpone"));

    /// <summary>
    /// Unlike the other mapping methods here, an unknown state throws instead of returning null.
    /// </summary>
    public static IIcon DocumentationState(ProcessState state) {
      switch (state) {
        case ProcessState.Create:
          return _docsCreate.Value;
        case ProcessState.Write:
          return _docsWrite.Value;
        case ProcessState.Proof:
          return _docsProof.Value;
        case ProcessState.Review:
          return _docsReview.Value;
        case ProcessState.Finished:
          return _docsFinished.Value;
        case ProcessState.Rewrite:
          return _docsRewrite.Value;
        case ProcessState.Postpone:
          return _docsPostpone.Value;
        default:
          throw new ArgumentException("Unknown documentation state: " + state.ToString());
      }
    }
    #endregion


    #region parameters
    /// <summary>
    /// All these static readonly fields are set when the nested class's type initialiser runs,
    /// before any of them is first read. Touching any one field therefore loads every icon in the
    /// list. Several field names differ from their resource names, such as NPoint, MeshFacet,
    /// Language, Tuple and Constructor, so renaming a field does not change what is loaded.
    /// </summary>
    public static class Parameters {
      public static readonly IIcon Generic = FromName("ParameterGeneric");

      public static readonly IIcon Boolean = FromName("ParameterBoolean");
      public static readonly IIcon Integer = FromName("ParameterInteger");
      public static readonly IIcon Number = FromName("ParameterNumber");
      public static readonly IIcon Numeric = FromName("ParameterNumeric");
      public static readonly IIcon Complex = FromName("ParameterComplex");
      public static readonly IIcon Angle = FromName("ParameterAngle");
      public static readonly IIcon Interval = FromName("ParameterInterval");

      public static readonly IIcon Function = FromName("ParameterFunction");
      public static readonly IIcon Colour = FromName("ParameterColour");
      public static readonly IIcon Gradient = FromName("ParameterGradient");
      public static readonly IIcon Lambda = FromName("ParameterLambda");

      public static readonly IIcon Random = FromName("ParameterRandom");
      public static readonly IIcon CDistribution = FromName("ParameterCDistribution");
      public static readonly IIcon DDistribution = FromName("ParameterDDistribution");

      public static readonly IIcon Point = FromName("ParameterPoint");
      public static readonly IIcon Point2 = FromName("ParameterPoint2");
      public static readonly IIcon NPoint = FromName("ParameternPoint");
      public static readonly IIcon Vector = FromName("ParameterVector");
      public static readonly IIcon Plane = FromName("ParameterPlane");
      public static readonly IIcon Field = FromName("ParameterField");
      public static readonly IIcon TextDot = FromName("ParameterTextDot");
      public static readonly IIcon Line = FromName("ParameterLine");
      public static readonly IIcon Polyline = FromName("ParameterPolyline");
      public static readonly IIcon Triangle = FromName("ParameterTriangle");
      public static readonly IIcon Circle = FromName("ParameterCircle");
      public static readonly IIcon Arc = FromName("ParameterArc");
      public static readonly IIcon Rectangle = FromName("ParameterRectangle");
      public static readonly IIcon Curve = FromName("ParameterCurve");
      public static readonly IIcon CurveLocus = FromName("ParameterCurveLocus");
      public static readonly IIcon Region = FromName("ParameterRegion");
      public static readonly IIcon Box = FromName("ParameterBox");
      public static readonly IIcon Sphere = FromName("ParameterSphere");
      public static readonly IIcon Tube = FromName("ParameterTube");
      public static readonly IIcon Surface = FromName("ParameterSurface");
      public static readonly IIcon SurfaceLocus = FromName("ParameterSurfaceLocus");
      public static readonly IIcon Mesh = FromName("ParameterMesh");
      public static readonly IIcon MeshFacet = FromName("ParameterMeshFace");
      public static readonly IIcon Graph = FromName("ParameterGraph");
      public static readonly IIcon Transform = FromName("ParameterTransform");
      public static readonly IIcon Deform = FromName("ParameterDeform");
      public static readonly IIcon Cage = FromName("ParameterCage");

      public static readonly IIcon Text = FromName("ParameterText");
      public static readonly IIcon TextPattern = FromName("ParameterTextPattern");
      public static readonly IIcon Language = FromName("ParameterCulture");
      public static readonly IIcon MetaData = FromName("ParameterMetaData");
      public static readonly IIcon MetaName = FromName("ParameterMetaName");
      public static readonly IIcon Tuple = FromName("ParameterCapsule");

      public static readonly IIcon Constructor = FromName("TypeConstructor");

      public static readonly IIcon Date = FromName("ParameterDate");
      public static readonly IIcon Time = FromName("ParameterTime");
      public static readonly IIcon Guid = FromName("ParameterGuid");
      public static readonly IIcon Site = FromName("ParameterSite");
      public static readonly IIcon Path = FromName("ParameterPath");
      public static readonly IIcon View = FromName("ParameterView");
      public static readonly IIcon Connection = FromName("ParameterConnection");

      public static readonly IIcon Unknown = FromName("ParameterUnknown");
    }

    #endregion

    #region an icon with an animated progress bubble
    /// <summary>
    /// A code-drawn ring that fills clockwise with CurrentStep, with an optional percentage in its
    /// middle. CurrentStep can be set at any time, and the next draw reflects it.
    /// </summary>
    public sealed class Progress : AbstractIcon {
      /// <summary>
      /// Without an explicit format, the text is a whole-number percentage, for example "33%".
      /// </summary>
      public Progress(Kel colour, int maxStep) : this(colour, maxStep, "{0:0}%") { }
      public Progress(Kel colour, int maxStep, string format) : base(IconType.Code) {
        // A blank or whitespace format becomes null, which turns the text off entirely in
        // DrawInternal.
        if (string.IsNullOrWhiteSpace(format)) { format = null; }
        MaximumStep = maxStep;
        CurrentStep = 0;
        Format = format;
        // A null colour throws. Colour can still be set to null later through its setter.
        Colour = colour ?? throw new ArgumentNullException(nameof(colour));
      }

      public int MaximumStep { get; }
      public int CurrentStep { get; set; }
      public string Format { get; }
      public Kel Colour { get; set; }

      protected override void DrawInternal(IconContext context) {
        var frame = context.Frame.ToInnerSquare();
        double step;
        // The step is turned into a percentage clamped to 0–100. For example, 1 of 3 gives 33.3. A
        // MaximumStep of 0 never divides: a non-positive step gives 0, and any positive step is at
        // least the maximum and gives 100.
        if (CurrentStep <= 0) { step = 0; } else if (CurrentStep >= MaximumStep) { step = 100; } else { step = 100.0 * CurrentStep / MaximumStep; }
        // 3.6 degrees per percent, so 33.3 % sweeps 120° and 100 % sweeps the full 360°.
        float sweep = (float)step * 3.6f;

        var colour = Colour.Resolve(context);
        if (sweep > 0.0f) {
          // The pen is 1/12 of the frame width, for example 2 units in a 24-unit frame. The frame
          // is shrunk by 1.5 pen widths, 3 units here, so the stroke and its round caps stay
          // inside the frame.
          var pen = new Pen(colour, frame.Width / 12) { LineCap = PenLineCap.Round };
          var innerFrame = frame.AdjustSides(-1.5f * pen.Thickness);
          // A full sweep is drawn as a closed ellipse rather than a 360° arc.
          if (sweep >= 360.0f) {
            context.Context.Graphics.DrawEllipse(pen, innerFrame);
          } else {
            // In Eto, arc angles are measured clockwise from the x axis, so 270° starts the arc at
            // the top.
            context.Context.Graphics.DrawArc(pen, innerFrame, 270.0f, sweep);
          }
        }

        if (Format != null) {
          // The text shows the clamped percentage, not the raw CurrentStep. A step of 12 of 10
          // therefore reads "100%".
          var text = string.Format(Format, step);
          var font = OsFonts.TitleBar(10);
          var size = context.Context.Graphics.MeasureString(font, text);
          // The text is measured at size 10 and then scaled so that its width is 45 % of the
          // frame. For example, in a 40-unit frame a string 20 units wide gives a ratio of 0.9, a
          // 9-point font and a centred 18-unit-wide text.
          float ratio = 0.45f * frame.Width / size.Width;
          size *= ratio;
          var middle = frame.Center;
          font = OsFonts.TitleBar(10.0f * ratio);
          context.Context.Graphics.DrawText(font, colour, middle.X - (0.5f * size.Width), middle.Y - (0.5f * size.Height), text);
        }
      }
    }
    #endregion

    #region icon for the undo/redo commands
    public sealed class UndoRedoIcon : AbstractIcon {
      /// <summary>
      /// A null colour becomes a Kel of ForegroundFirm.
      /// </summary>
      public UndoRedoIcon(bool undo = true, Kel colour = null) : base(IconType.Code) {
        ShowUndo = undo;
        ArrowColour = colour ?? Kel.Make(SpecialColour.ForegroundFirm);
      }

      public bool ShowUndo { get; set; }
      public Kel ArrowColour { get; set; }

      protected override void DrawInternal(IconContext context) {
        var colour0 = ArrowColour;
        // ArrowColour can be set to null after construction, in which case nothing is drawn.
        if (colour0 == null) { return; }

        var colour = colour0.Resolve(context);
        var frame = context.Frame.ToInnerSquare();
        // The sign flips every x offset. Undo puts the arrowhead on the left, and redo mirrors the
        // whole drawing.
        int direction = ShowUndo ? 1 : -1;
        float x = frame.MiddleX;
        float y = frame.MiddleY;
        // lw is one unit of a 48-unit grid mapped onto the frame. All offsets below are in those
        // units around the frame's middle, and the pen is 6 units wide.
        float lw = frame.Width / 48;

        var g = context.Context.Graphics;

        using (var pen = new Pen(colour, 6 * lw)) {
          pen.LineCap = PenLineCap.Round;

          // A chevron with its tip at (-13,-9), relative to the middle, and arms back to (-5,-17)
          // and (-5,-1). This forms the arrowhead.
          var pts = new PointF[] {
            new PointF(x - (5 * lw * direction), y - (17 * lw)),
            new PointF(x - (13 * lw * direction), y - (09 * lw)),
            new PointF(x - (5 * lw * direction), y - (01 * lw))
          };
          g.DrawLines(pen, pts);

          // The shaft runs from (-9,-9) to (2,-9) and then bends through (13,2) to (2,13). Those
          // three arc points lie on a circle of radius 11 centred at (2,2). A short tail then runs
          // to (-3,13).
          pts = new PointF[] {
            new PointF(x - (09 * lw * direction), y - (09 * lw)),
            new PointF(x + (02 * lw * direction), y - (09 * lw)),
            new PointF(x + (13 * lw * direction), y + (02 * lw)),
            new PointF(x + (02 * lw * direction), y + (13 * lw)),
            new PointF(x - (03 * lw * direction), y + (13 * lw))
          };

          using (var path = new GraphicsPath()) {
            path.AddLine(pts[0], pts[1]);
            path.AddArc(ArcF.CreateThreePoint(pts[1], pts[2], pts[3]));
            path.AddLine(pts[3], pts[4]);
            g.DrawPath(pen, path);
          }
        }
      }
    }
    #endregion

    #region text icons
    /// <summary>
    /// Gets an icon by scaling and centring arbitrary text.
    /// </summary>
    /// <param name="text">Text to display.</param>
    /// <param name="colour">Colour of the text.</param>
    /// <param name="scale"> between 0 and 1 </param>
    public static IIcon Text(string text, Kel colour, float scale) => Text(text, colour, scale, true, false);

    /// <summary>
    /// Gets an icon by scaling and centring arbitrary text.
    /// </summary>
    /// <param name="text">Text to display.</param>
    /// <param name="colour">Colour of the text.</param>
    /// <param name="scale"> between 0 and 1 </param>
    /// <param name="bold">Whether to use a bold font.</param>
    /// <param name="italic">Whether to use an italic font.</param>
    public static IIcon Text(string text, Kel colour, float scale, bool bold, bool italic) => new TextIcon(text, colour, bold, italic, scale);

    /// <summary>
    /// A code-drawn icon that scales a string to fit its frame and centres it.
    /// </summary>
    private sealed class TextIcon : AbstractIcon {
      public TextIcon(string text, Kel colour, bool bold, bool italic, float scale) : base(IconType.Code) {
        // Null, empty or whitespace text becomes empty, and DrawInternal then exits without
        // drawing.
        if (string.IsNullOrWhiteSpace(text)) {
          Text = string.Empty;
        } else {
          Text = text;
        }

        Colour = colour ?? throw new ArgumentNullException(nameof(colour));
        var style = FontStyle.None;
        if (bold) { style |= FontStyle.Bold; }
        if (italic) { style |= FontStyle.Italic; }
        Style = style;
        // The scale is kept between 0.01 and 1. A scale of 0 becomes 0.01 and a scale of 2 becomes
        // 1.
        Scale = FloatingPointExtensionMethods.Clip(scale, 0.01f, 1.0f);
      }

      private Kel Colour { get; }
      private string Text { get; }
      private FontStyle Style { get; }
      private float Scale { get; }

      protected override void DrawInternal(IconContext context) {
        // exit conditions
        if (Text.Length == 0) { return; }
        // Frames smaller than one visual unit are skipped.
        if (context.FrameVisualSize < 1) { return; }

        var font = StandardFonts.Sans(FontSize.Normal, Style);
        var etoSize = context.Context.Graphics.MeasureString(font, Text);
        // The text is measured at normal size, and the tighter of the two fit ratios wins. For
        // example, a 24×24 frame and text measuring 60×15 give wr = 0.4 and hr = 1.6. With a scale
        // of 0.8, the ratio is 0.32.
        float wr = context.Frame.Width / etoSize.Width;
        float hr = context.Frame.Height / etoSize.Height;
        float ratio = Scale * Math.Min(wr, hr);
        etoSize *= ratio;

        font = font.Resize(font.Size * ratio);
        // Horizontal centring uses half the width, but the top edge is placed 0.45 of the height
        // above the middle. The text box therefore sits 5 % of its height below true centre.
        var pt = new PointF(context.Frame.MiddleX - (0.5f * etoSize.Width), context.Frame.MiddleY - (0.45f * etoSize.Height));
        var colour = Colour.Resolve(context);
        context.Context.Graphics.DrawText(font, colour, pt, Text);
      }
    }
    #endregion

    #region keys

    /// <summary>
    /// These range tests depend on Keys.A–Z, D0–D9 and Keypad0–Keypad9 being contiguous enum
    /// values. The interpolated enum gives its name, for example Keys.Q gives "KeyQ". The as cast
    /// gives null when the loaded icon is not a VectorIcon.
    /// </summary>
    public static VectorIcon Key(Keys key) {
      if ((int)Keys.A <= (int)key && (int)key <= (int)Keys.Z) {
        return FromName($"Key{key}") as VectorIcon;
      }

      if ((int)Keys.D0 <= (int)key && (int)key <= (int)Keys.D9) { // ZERO TO NINE
        // The top-row digits and the keypad digits share the same resource. For example, both D7
        // and Keypad7 give "Key7".
        int xx = (int)key - (int)Keys.D0;
        return FromName($"Key{xx}") as VectorIcon;
      }

      if ((int)Keys.Keypad0 <= (int)key && (int)key <= (int)Keys.Keypad9) { // KEYPAD ZERO TO NINE
        int xx = (int)key - (int)Keys.Keypad0;
        return FromName($"Key{xx}") as VectorIcon;
      }

      switch (key) {
        case Keys.LeftShift:
        case Keys.RightShift:
        case Keys.Shift:
          return FromName("KeyShift") as VectorIcon;
        case Keys.LeftControl:
        case Keys.RightControl:
        case Keys.Control:
          return FromName("KeyControl") as VectorIcon;
        case Keys.RightAlt:
        case Keys.LeftAlt:
        case Keys.Alt:
          // The Alt keys load the Option icon when running on macOS, and the Alt icon otherwise.
          if (Rhino.Runtime.HostUtils.RunningOnOSX) {
            return FromName("KeyOption") as VectorIcon;
          }

          return FromName("KeyAlt") as VectorIcon;
        case Keys.LeftApplication:
        case Keys.RightApplication:
        case Keys.Application:
          return FromName("KeyCommand") as VectorIcon;
        case Keys.Space:
          return FromName("KeySpace") as VectorIcon;
        case Keys.Insert:
          return FromName("KeyInsert") as VectorIcon;
        case Keys.Delete:
          return FromName("KeyDelete") as VectorIcon;
        case Keys.Escape:
          return FromName("KeyEscape") as VectorIcon;
        // Any key not handled above gives null.
        default:
          return null;
      }
    }

    /// <summary>
    /// Lower-case letters are upper-cased before lookup, so 'q' and 'Q' give the same icon. Digits
    /// are not handled here: '5' gives null.
    /// </summary>
    public static VectorIcon Key(char key) {
      if ('a' <= key && key <= 'z') {
        return FromName($"Key{char.ToUpperInvariant(key)}") as VectorIcon;
      }

      if ('A' <= key && key <= 'Z') {
        return FromName($"Key{key}") as VectorIcon;
      }

      if (key == '?') {
        return FromName("KeyQuestion") as VectorIcon;
      }

      if (key == '#') {
        return FromName("KeyHash") as VectorIcon;
      }

      if (key == ' ') {
        return FromName("KeySpace") as VectorIcon;
      }

      return null;
    }

    #endregion

    #region fields

    /// <summary>
    /// The cached Eto icon used by Grasshopper2Icon. It is replaced when found disposed.
    /// </summary>
    private static global::Eto.Drawing.Icon _gh2;

    #endregion

    #region private icon types
    /// <summary>
    /// A code-drawn rounded tablet with a solid or vertical-gradient fill, a content icon drawn on
    /// top, a bevel line inside and a darker outer edge.
    /// </summary>
    private sealed class TabletIcon : AbstractIcon {
      public TabletIcon(Kel fill, IIcon content) : this(fill, fill, content) { }
      public TabletIcon(Kel top, Kel bottom, IIcon content) : base(IconType.Code) {
        Top = top;
        Bottom = bottom;
        Content = content;
      }

      public Kel Top { get; }
      public Kel Bottom { get; }
      public IIcon Content { get; }

      protected override void DrawInternal(IconContext context) {
        var rect = context.Frame.ToInnerSquare();
        // The outer shape has a corner radius of 2. The bevel path is inset by 1 unit and has a
        // corner radius of 1.
        var squaredRect = rect.ToRoundedRectangle(2);
        var squaredRectInner = rect.AdjustSides(-1).ToRoundedRectangle(1);

        // Top is always resolved. CreateSpecialIcon never passes a null top, and a null Bottom
        // falls back to the top colour.
        var topColour = Top.Resolve(context);
        var colour2 = topColour;
        if (Bottom != null) { colour2 = Bottom.Resolve(context); }

        // Equal colours get a plain fill. Otherwise a brush is created, running from top to bottom
        // down the left edge, and disposed right after filling.
        if (topColour.Equals(colour2)) {
          context.Context.Graphics.FillPath(topColour, squaredRect);
        } else {
          using (var brush = new LinearGradientBrush(topColour, colour2, rect.TopLeft, rect.BottomLeft)) {
            context.Context.Graphics.FillPath(brush, squaredRect);
          }
        }

        // The content is drawn in the same square, with the colour halfway between top and bottom
        // passed along through the modified context.
        var content = context.Modify(rect, topColour.MoveTo(colour2, 0.5f, true));
        Content.Draw(content);

        // The bevel line fades from 80 %-opaque white at the top to 30 %-opaque black at the
        // bottom.
        using (var brush2 = new LinearGradientBrush(new Color(1.0f, 1.0f, 1.0f, 0.8f), new Color(0.0f, 0.0f, 0.0f, 0.3f), rect.TopLeft, rect.BottomLeft)) {
          using (var pen = new Pen(brush2, 1.0f)) {
            context.Context.Graphics.DrawPath(pen, squaredRectInner);
          }
        }

        // The outer edge is the top colour darkened by half, drawn over everything else.
        var edge = topColour.Darken(0.5f);
        context.Context.Graphics.DrawPath(edge, squaredRect);

        // Both paths are created by this method, so they are disposed here after their last use.
        squaredRect.Dispose();
        squaredRectInner.Dispose();
      }
    }

    private sealed class CountDownIcon : AbstractIcon {
      public CountDownIcon(Kel colour, TimeSpan duration, DateTime start, string format) : base(IconType.Code) {
        Duration = duration;
        Start = start;
        // End is fixed at construction, so later changes to the clock affect only the progress,
        // not the target time.
        End = start + Duration;
        Format = format;
        Colour = colour ?? throw new ArgumentNullException(nameof(colour));
      }

      private TimeSpan Duration { get; }
      private DateTime Start { get; }
      private DateTime End { get; }
      private string Format { get; }
      private Kel Colour { get; }

      protected override void DrawInternal(IconContext context) {
        var frame = context.Frame.ToInnerSquare();

        var now = DateTime.UtcNow;
        // passed is negative before Start, and the remaining time shown can then exceed Duration.
        double passed = (now - Start).TotalSeconds;
        float sweep;
        // For example, with a 10-second duration, 2.5 seconds after Start gives 90°. A zero or
        // negative duration never reaches the division, because End is then at or before Start and
        // every moment falls into one of the first two branches.
        if (now >= End) {
          sweep = 360;
        } else if (now <= Start) {
          sweep = 0;
        } else {
          sweep = 360 * (float)(passed / Duration.TotalSeconds);
        }

        var colour = Colour.Resolve(context);
        if (sweep > 0.0f) {
          var pen = new Pen(colour, frame.Width / 12) { LineCap = PenLineCap.Round };
          var innerFrame = frame.AdjustSides(-1.5f * pen.Thickness);
          if (sweep >= 360.0f) {
            context.Context.Graphics.DrawEllipse(pen, innerFrame);
          } else {
            context.Context.Graphics.DrawArc(pen, innerFrame, 270.0f, sweep);
          }
        }

        if (!string.IsNullOrEmpty(Format)) {
          // The remaining seconds are clamped at 0. For example, 10 seconds minus 2.5 passed shows
          // "7.5" with the default format, and the display stops at "0.0".
          var text = string.Format(Format, Math.Max(0, Duration.TotalSeconds - passed));
          var font = OsFonts.TitleBar(10);
          var size = context.Context.Graphics.MeasureString(font, text);
          float ratio = 0.45f * frame.Width / size.Width;
          size *= ratio;
          var middle = frame.Center;
          font = OsFonts.TitleBar(10.0f * ratio);
          context.Context.Graphics.DrawText(font, colour, middle.X - (0.5f * size.Width), middle.Y - (0.5f * size.Height), text);
        }
      }
    }

    private sealed class TumblingSphereIcon : AbstractIcon {
      /// <summary>
      /// Random phase offsets fixed per instance and added to the three sweep angles, so separate
      /// instances start at different orientations.
      /// </summary>
      private readonly double _addX;
      private readonly double _addY;
      private readonly double _addZ;
      public TumblingSphereIcon(Kel colour) : base(IconType.Code) {
        Colour = colour ?? Kel.Make(SpecialColour.Foreground);
        _addX = _random.Next() * 2;
        _addY = _random.Next() * 2;
        _addZ = _random.Next() * 2;
      }

      private Kel Colour { get; }

      protected override void DrawInternal(IconContext context) {
        var frame = context.Frame.ToInnerSquare();

        // get our part of a minute for the animation
        var now = DateTime.UtcNow;
        // The fraction of the current minute, from 0 to 1, drives the animation, so the tumble
        // repeats every minute.
        var startOfMinute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
        var passed = now - startOfMinute;
        double per = passed.TotalMinutes;
        per = per.Clip(0, 1);

        // Over one minute, the sphere turns once about X, three times about Y and five times about
        // Z.
        double sweepX = Maths.Tau * per + _addX;
        double sweepY = 3 * Maths.Tau * per + _addY;
        double sweepZ = 5 * Maths.Tau * per + _addZ;

        // our unit-sphere
        var rawPoints = new Point3d[] {
          new Point3d(+00.740, +00.670, -00.064),
          new Point3d(-00.606, -00.772, -00.190),
          new Point3d(-00.445, +00.283, +00.850),
          new Point3d(-00.510, +00.514, -00.690),
          new Point3d(+00.553, -00.437, -00.709),
          new Point3d(+00.712, -00.226, +00.665),
          new Point3d(-00.049, -00.774, +00.632),
          new Point3d(-00.910, +00.209, +00.359),
          new Point3d(-00.263, +00.929, -00.260),
          new Point3d(+00.521, +00.618, +00.589),
          new Point3d(-00.666, -00.346, +00.661),
          new Point3d(+00.239, +00.250, -00.938),
          new Point3d(+00.119, -00.853, -00.507),
          new Point3d(+00.890, -00.423, -00.172),
          new Point3d(-00.883, -00.349, -00.315),
          new Point3d(+00.557, -00.830, -00.021),
          new Point3d(-00.155, -00.249, -00.956),
          new Point3d(+00.077, -00.391, +00.917),
          new Point3d(-00.633, +00.718, +00.290),
          new Point3d(+00.321, +00.207, +00.924),
          new Point3d(+00.748, +00.332, -00.575),
          new Point3d(+00.366, +00.928, -00.068),
          new Point3d(-00.548, -00.751, +00.367),
          new Point3d(-00.834, +00.441, -00.333),
          new Point3d(+00.259, +00.707, -00.658),
          new Point3d(+00.913, +00.220, +00.343),
          new Point3d(-00.147, +00.736, +00.660),
          new Point3d(-00.442, -00.598, -00.668),
          new Point3d(-00.668, -00.118, -00.735),
          new Point3d(+00.528, -00.659, +00.535)
        };

        // tumble the sphere around all three axes
        var tx = Transform.Rotation(sweepX, Vector3d.XAxis, Point3d.Origin);
        var ty = Transform.Rotation(sweepY, Vector3d.YAxis, Point3d.Origin);
        var tz = Transform.Rotation(sweepZ, Vector3d.ZAxis, Point3d.Origin);
        // The unit sphere is scaled to 40 % of the frame on each screen axis. Z is halved and then
        // shifted by 0.5, so depth ends up in the range 0–1.
        var ts = Transform.Scale(Plane.WorldXY, 0.4 * frame.Width, 0.4 * frame.Height, 0.5);
        var tt = Transform.Translation(frame.Center.X, frame.Center.Y, 0.5);
        // The rightmost transform is applied first: X, Y and Z rotations, then scale, then
        // translation.
        var tm = tt * ts * tz * ty * tx;

        var points = new PointF[rawPoints.Length];
        var zValues = new float[rawPoints.Length];
        for (int i = 0; i < rawPoints.Length; i++) {
          // Transform mutates the array element in place. The point array is rebuilt on every
          // draw, so the rotations never compound from one frame to the next.
          rawPoints[i].Transform(tm);
          points[i] = rawPoints[i].ToPointF();
          zValues[i] = (float)rawPoints[i].Z;
        }

        // sort them nicely
        var colour = Colour.Resolve(context);
        // Sorting the points by z means smaller-z dots are painted first and larger-z dots over
        // them.
        Array.Sort(zValues, points);

        // and draw...
        var globularity = frame.Width / 20;
        for (int i = 0; i < points.Length; i++) {
          // Dots grow from one to two times globularity, and opacity rises from 0.5 to 1, as z
          // goes from 0 to 1.
          float size = globularity + (globularity * zValues[i]);
          var rectangle = RectangleF.FromCenter(points[i], new SizeF(size, size));
          context.Context.Graphics.FillEllipse(new Color(colour, 0.5f + 0.5f * zValues[i]), rectangle);
        }

        // Requesting a redraw after every draw keeps the animation running.
        context.Context.Invalidate();
      }

      private static readonly Random _random = new Random();
    }

    private sealed class TumblingSquareIcon : AbstractIcon {
      /// <summary>
      /// One of eight motions, chosen again whenever the wall-clock second changes.
      /// </summary>
      private int _symmetry;
      private readonly Random _random;
      public TumblingSquareIcon(Kel face = null, Kel axis = null) : base(IconType.Code) {
        Face = face ?? Kel.Make(SpecialColour.Foreground);
        Axis = axis ?? Kel.Make(SpecialColour.ForegroundFirm);
        _random = new Random();
      }

      private Kel Face { get; }
      private Kel Axis { get; }

      /// <summary>
      /// -1 never equals a real second, so the first draw always picks a motion.
      /// </summary>
      private int _second = -1;

      protected override void DrawInternal(IconContext context) {
        // get our part of a second for the animation
        var now = DateTime.UtcNow;
        if (_second != now.Second) {
          _second = now.Second;
          _symmetry = _random.Next(8);
        }

        var axis = Vector3d.ZAxis;
        // The fraction of the current second is eased by SmoothestStep before it is scaled into an
        // angle.
        double angle = Maths.SmoothestStep(0.001 * now.Millisecond);
        // Cases 0–3 flip the square by half a turn about Y, X or one of the two diagonals. Cases
        // 4–7 spin it about Z by -90°, -180°, +90° or +180°.
        switch (_symmetry) {
          case 0:
            axis = Vector3d.YAxis;
            angle *= Math.PI;
            break;
          case 1:
            axis = Vector3d.XAxis;
            angle *= Math.PI;
            break;
          case 2:
            axis = Vector3d.XAxis + Vector3d.YAxis;
            angle *= Math.PI;
            break;
          case 3:
            axis = Vector3d.XAxis - Vector3d.YAxis;
            angle *= Math.PI;
            break;
          case 4:
            angle *= -0.5 * Math.PI;
            break;
          case 5:
            angle *= -Math.PI;
            break;
          case 6:
            angle *= 0.5 * Math.PI;
            break;
          case 7:
            angle *= Math.PI;
            break;
          default:
            angle = 0;
            break;
        }

        // During even seconds the angle is forced to 0, so the square moves only in odd seconds.
        if (_second % 2 == 0) { angle = 0; }

        var r = Transform.Rotation(angle, axis, Point3d.Origin);
        var p = Transform.Identity;
        // Setting the bottom-row z entry makes each corner's homogeneous weight depend on its z
        // once the rotation has tilted it.
        p.M32 = 0.2;
        var m = p * r;

        var points = new Point3d[] {
          m * new Point3d(0.6, 0.6, 0),
          m * new Point3d(-0.6, 0.6, 0),
          m * new Point3d(-0.6, -0.6, 0),
          m * new Point3d(0.6, -0.6, 0)
        };

        var rect = context.Frame.ToInnerSquare();
        var ptsF = new PointF[points.Length];
        for (int i = 0; i < points.Length; i++) {
          // Coordinates from -1 to 1 are mapped onto 0–1 of the inner square. A corner at 0.6
          // lands at 0.8 of the width and height.
          double right = 0.5 + 0.5 * points[i].X;
          double up = 0.5 + 0.5 * points[i].Y;
          ptsF[i] = rect.PointAt((float)right, (float)up);
        }

        context.Context.Graphics.FillPolygon(Face.Resolve(context), ptsF);
        using (var pen = new Pen(Axis.Resolve(context), 2.0f)) {
          pen.LineJoin = PenLineJoin.Round;
          context.Context.Graphics.DrawPolygon(pen, ptsF);
        }

        context.Context.Invalidate();
      }
    }

    private sealed class MessageIcon : AbstractIcon {
      private readonly Color _colour;
      public MessageIcon(Color colour) : base(IconType.Code) {
        _colour = colour;
      }

      protected override void DrawInternal(IconContext context) {
        var frame = context.Frame.ToInnerSquare();
        // unit is 1/24 of the frame. The triangle is anchored 4 units above the bottom middle and
        // built with the values 20, 2 and 2 in those units.
        float unit = frame.Width / 24.0f;
        var bottom = frame.MiddleBottom.Move(0, -4 * unit);
        var triangle = new TriangleF(bottom, 20 * unit, 2 * unit, 2 * unit);
        context.Context.Graphics.DrawShape(triangle, _colour);
      }
    }

    private sealed class IconWithPadding : AbstractIcon {
      /// <summary>
      /// A null icon throws here when its Type is read, so the ?. in DrawInternal is never reached
      /// with null through this constructor.
      /// </summary>
      public IconWithPadding(IIcon icon, int padding) : base(icon.Type) {
        Icon = icon;
        // A negative padding is treated as 0.
        Padding = Math.Max(padding, 0);
      }

      public IIcon Icon { get; }
      public int Padding { get; }

      protected override void DrawInternal(IconContext context) {
        // The frame is shrunk by Padding on every side before the inner icon draws. A padding of 4
        // on a 32-unit frame leaves 24 units.
        context = context.Modify(context.Frame.AdjustSides(-Padding));
        Icon?.Draw(context);
      }
    }
    #endregion
  }
}

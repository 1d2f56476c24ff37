using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using DocumentationPlatform;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Skinning;
using GrasshopperIO;
using Rhino.Runtime;
using Point3d = Rhino.Geometry.Point3d;
using Vector3d = Rhino.Geometry.Vector3d;
using Transform = Rhino.Geometry.Transform;
using Plane = Rhino.Geometry.Plane;

namespace Grasshopper.UI.Icon
{
  /// <summary>
  /// Helper class that contains static icons used throughout the program.
  /// </summary>
  public static class StandardIcons
  {
    /// <summary>
    /// Compass direction of an arrow.
    /// </summary>
    public enum ArrowDirection
    {
      /// <summary>
      /// North, or top.
      /// </summary>
      N,
      /// <summary>
      /// South, or bottom.
      /// </summary>
      S,
      /// <summary>
      /// East, or right.
      /// </summary>
      E,
      /// <summary>
      /// West, or left.
      /// </summary>
      W,
      /// <summary>
      /// North eastwards, or up and to the right.
      /// </summary>
      NE,
      /// <summary>
      /// South eastwards, or down and to the right.
      /// </summary>
      SE,
      /// <summary>
      /// South westwards, or down and to the left.
      /// </summary>
      SW,
      /// <summary>
      /// North westwards, or up and to the left.
      /// </summary>
      NW
    }

    #region tablets

    /// <summary>
    /// Create a colour tablet icon. A colour tablet looks like a raised square
    /// surface with a liturally floating icon in its centre- it's basically a variation
    /// of a label icon, except it has a gradient background colour.
    /// </summary>
    /// <param name="top">Colour at top of tablet.</param>
    /// <param name="bottom">Colour at bottom of tablet.</param>
    /// <param name="content">Vector icon to place in the centre.</param>
    public static IIcon CreateSpecialIcon(Kel top, Kel bottom, IIcon content)
    {
      if (content is null)
        throw new ArgumentNullException(nameof(content));

      // When no top colour is given, the tablet uses the bottom colour, or deep pink if both are
      // null. The bottom colour may stay null, in which case the tablet is filled with the top
      // colour only.
      if (top is null)
        top = bottom ?? (Kel)Colors.DeepPink;

      return new TabletIcon(top, bottom, content);
    }

    /// <summary>
    /// Icon of a radio-active dial that ticks down to zero.
    /// </summary>
    /// <param name="colour">Icon colour.</param>
    /// <param name="duration">Total animation time.</param>
    /// <param name="start">Animation start time (UTC).</param>
    /// <param name="format">Optional numerical string format, must contain one placeholder for the remaining number of seconds.</param>
    public static IIcon AnimatedCountDown(Kel colour, TimeSpan duration, DateTime start = default, string format = "{0:0.0}")
    {
      // A default start means the countdown starts now, at the time of this call.
      if (start == default)
        start = DateTime.UtcNow;

      // A null format becomes empty, so the countdown draws no number.
      if (format == null)
        format = string.Empty;

      return new CountDownIcon(colour, duration, start, format);
    }

    /// <summary>
    /// Creates a sphere model of particles that rotates itself to time.
    /// </summary>
    /// <param name="colour">Colour of dots.</param>
    public static IIcon AnimatedSphere(Kel colour = null)
    {
      return new TumblingSphereIcon(colour);
    }

    /// <summary>
    /// Creates a square face that rotates itself to time and changes symmetry every second.
    /// </summary>
    /// <param name="face">Colour of face.</param>
    /// <param name="axis">Colour of edges.</param>
    public static IIcon AnimatedSquare(Kel face = null, Kel axis = null)
    {
      return new TumblingSquareIcon(face, axis);
    }

    #endregion

    #region symbols

    /// <summary>
    /// Creates an icon of a green Plus sign, representing the 'Add' operator.
    /// </summary>
    /// <param name="colour">Optional colour. If no colour is provided, a default green will be used.</param>
    public static IIcon Add(Kel colour = null)
    {
      var icon = new Builder(48);
      
      // The plus sign is defined centred on the origin, so it can be shifted or rotated about its
      // own centre before offsetting.
      var path = new PointF[]
      {
        new PointF(-4.0f, -12.0f),
        new PointF(+4.0f, -12.0f),
        new PointF(+4.0f, -4.0f),
        new PointF(+12.0f, -4.0f),
        new PointF(+12.0f, +4.0f),
        new PointF(+4.0f, +4.0f),
        new PointF(+4.0f, +12.0f),
        new PointF(-4.0f, +12.0f),
        new PointF(-4.0f, +4.0f),
        new PointF(-12.0f, +4.0f),
        new PointF(-12.0f, -4.0f),
        new PointF(-4.0f, -4.0f),
        new PointF(-4.0f, -12.0f),
      };

      // Align and Offset
      for (int i = 0; i < path.Length; i++)
      {
        var point = path[i];
        point.Offset(24.0f, 24.0f);
        path[i] = point;
      }

      // Draw shape as one polyline.
      using (icon.WithFill(colour ?? SpecialColour.ForegroundFirm))
        icon.Polyline(path);

      return new VectorIcon(icon);
    }

    /// <summary>
    /// Creates an icon of a red diagonal Plus sign, representing the 'Delete' operator.
    /// </summary>
    /// <param name="colour">Optional colour. If no colour is provided, a default red will be used.</param>
    public static IIcon Delete(Kel colour = null)
    {
      // Add rotated around
      var path = new PointF[]
      {
        new PointF(-4.0f, -12.0f),
        new PointF(+4.0f, -12.0f),
        new PointF(+4.0f, -4.0f),
        new PointF(+12.0f, -4.0f),
        new PointF(+12.0f, +4.0f),
        new PointF(+4.0f, +4.0f),
        new PointF(+4.0f, +12.0f),
        new PointF(-4.0f, +12.0f),
        new PointF(-4.0f, +4.0f),
        new PointF(-12.0f, +4.0f),
        new PointF(-12.0f, -4.0f),
        new PointF(-4.0f, -4.0f),
        new PointF(-4.0f, -12.0f),
      };

      // Align and Offset

      for (int i = 0; i < path.Length; i++)
      {
        var point = path[i];
        // Each point is rotated about the origin before the offset, which turns the plus into a
        // centred cross. Offsetting first would rotate it about the icon corner instead.
        point.Rotate(45.0f);
        point.Offset(24.0f, 24.0f);
        path[i] = point;
      }

      // Draw shape as one polyline.
      var icon = new Builder(48);
      using (icon.WithFill(colour ?? SpecialColour.ForegroundFirm))
        icon.Polyline(path);

      return new VectorIcon(icon);
    }

    /// <summary>
    /// Creates an icon of a blue magnifier.
    /// </summary>
    /// <param name="edges">Line colour of the figure. If this colour is not provided, a default blue hue will be used.</param>
    /// <param name="fill">Fill colour of the figure. If this colour is not provided, a default scaling blue hue will be used.</param>
    public static IIcon Magnifier(Kel edges = null, Kel fill = null)
    {
      var icon = new Builder(48);

      PointF centre = new PointF(17.0f, 17.0f);

      PointF from = new PointF(25.5f, 25.5f);
      PointF to = new PointF(29.5f, 29.5f);
      PointF far = new PointF(39.5f, 39.5f);

      // The lens is filled before its edge is stroked so the outline stays on top.
      using (icon.WithFill(fill ?? SpecialColour.Background))
      {
        icon.Circle(new CircleF(centre, 11.0f));
      }

      using (icon.WithEdge(edges ?? SpecialColour.ForegroundFirm, 2))
      {
        icon.Circle(new CircleF(centre, 11.0f));
        icon.Arc(new ArcF(centre, 7.0f, 220.0f, 70.0f));
        icon.Line(from, to);
        // The handle half-width of 4.25 makes it 8.5 units thick, heavier than the 2-unit rim.
        icon.Element(Run.ThickLine(to, far, 8.5f / 2.0f));
      }

      return new VectorIcon(icon);
    }

    /// <summary>
    /// Creates an icon of a magnet.
    /// </summary>
    /// <param name="edge">The edge colour that surrounds the entire widget.</param>
    /// <param name="poles">Fill colour of the poles.</param>
    public static IIcon Magnet(Kel edge = null, Color poles = default)
    {
      var icon = new Builder(48);
      icon.State(new IconState(string.Empty, 0.0, 1.0, 0.0));

      PointF centre = new PointF(30.0f, 30.0f);

      PointF a = new PointF(centre.X - 15.0f, centre.Y - 7.0f);
      PointF b = new PointF(centre.X - 11.0f, centre.Y - 3.0f);
      PointF c = new PointF(centre.X - 4.0f, centre.Y + 4.0f);
      PointF d = new PointF(centre.X + 4.0f, centre.Y - 4.0f);
      PointF e = new PointF(centre.X - 3.0f, centre.Y - 11.0f);
      PointF f = new PointF(centre.X - 7.0f, centre.Y - 15.0f);
      PointF g = new PointF(centre.X - 3.0f, centre.Y - 19.0f);
      PointF h = new PointF(centre.X + 1.0f, centre.Y - 15.0f);
      PointF i = new PointF(centre.X + 8.0f, centre.Y -  8.0f);
      PointF j = new PointF(centre.X -  8.0f, centre.Y + 8.0f);
      PointF k = new PointF(centre.X - 15.0f, centre.Y + 1.0f);
      PointF l = new PointF(centre.X - 19.0f, centre.Y - 3.0f);
      
      Vector.Lin   s1 = (Vector.Lin)new LineF(j, k);
      Vector.Lin   s2 = (Vector.Lin)new LineF(k, b);
      Vector.Lin   s3 = (Vector.Lin)new LineF(a, c);
      // The radii 5.657 and 11.314 are 4√2 and 8√2, the distances from the centre to c/d and to
      // i/j, so the arcs join the straight segments.
      Vector.Arc   s4 = (Vector.Arc)new ArcF(centre, 5.657f, 145.0f, -180.0f);
      
      Vector.Lin   s5 = (Vector.Lin)new LineF(d, e);
      Vector.Lin   s6 = (Vector.Lin)new LineF(e, h);
      Vector.Lin   s7 = (Vector.Lin)new LineF(g, i);
      Vector.Arc   s8 = (Vector.Arc)new ArcF(centre, 11.314f, -45.0f, +180.0f);

      Vector.Que   sL = new Vector.Que(s1, s2, s3, s4, s5, s6, s7, s8);
      
      using (icon.WithEdge(edge, 2))
      {
        // A default (all-zero) Color is treated as unset and replaced with the standard red.
        if (poles.Equals(default(Color)))
          poles = StandardColours.SpanishRed;

        var fill = Fill.Make(Kel.Make(string.Empty, poles));
        using (icon.WithFill(fill))
          icon.Element(sL);

        icon.Polyline(new[] { k, l, a, b });
        icon.Polyline(new[] { e, f, g, h });
      }

      using (icon.WithEdge(edge, 1.5f))
      {
        var o = new CircleF(new PointF(centre.X - 15.0f, centre.Y - 3.0f), 7.0f);
        var inner = new CircleF(o.Centre, 10.0f);

        // Short radial dashes between radii 7 and 10 mark each pole; the angle lists put them on
        // the outward side.
        foreach (int angle in new int[] { 150, 180, 210, 240, 270 })
          icon.Line(o.PointAt(angle), inner.PointAt(angle), string.Empty);

        o = new CircleF(new PointF(centre.X - 3.0f, centre.Y - 15.0f), 7.0f);
        inner = new CircleF(o.Centre, 10.0f);

        foreach (int angle in new int[] { 180, 210, 240, 270, 300 })
          icon.Line(o.PointAt(angle), inner.PointAt(angle), string.Empty);
      }

      return new VectorIcon(icon);
    }

    /// <summary>
    /// Creates an icon of a field of particles arranged in a grid.
    /// </summary>
    /// <param name="edge">The edge colour of the particles.</param>
    public static IIcon GridSnap(Kel edge = null)
    {
      var icon = new Builder(24);
      {
        icon.State(new IconState(string.Empty, 0.0, 1.0, 0.0));

        using (icon.WithEdge(edge ?? SpecialColour.ForegroundFirm, 1))
        {
          // The grid runs 3 × 3 at 6, 12 and 18 units, because the loops stop before 24.
          for (int x = 6; x < 24; x += 6)
          {
            for (int y = 6; y < 24; y += 6)
            {
              // Each end point animates with the icon state from the centre outward, so the
              // crosses grow from dots to full plus signs.
              var V = Vector.Dot.Make(x, Nem.Make(string.Empty, 0f, 1f, y - 0.5f, y - 3));
              var W = Vector.Dot.Make(x, Nem.Make(string.Empty, 0f, 1f, y + 0.5f, y + 3));

              var E = Vector.Dot.Make(Nem.Make(string.Empty, 0f, 1f, x - 0.5f, x - 3), y);
              var D = Vector.Dot.Make(Nem.Make(string.Empty, 0f, 1f, x + 0.5f, x + 3), y);

              icon.Line(Vector.Lin.Make(V, W));
              icon.Line(Vector.Lin.Make(E, D));
            }
          }
        }
      }

      return new VectorIcon(icon);
    }
    
    /// <summary>
    /// Creates an icon of a lightbulb.
    /// </summary>
    /// <param name="edges">Edge colour of the bulb.</param>
    /// <param name="fill">Fill colour of the bulb.</param>
    public static IIcon LightBulb(Kel edges = null, Color fill = default)
    {
      var icon = new Builder(48);
      icon.State(new IconState(string.Empty, 0.0, 1.0, 0.0));

      var o1 = new PointF(20, 37);
      var o2 = new PointF(20, 32);
      var o3 = new PointF(17.6f, 24.8f);
      var o4 = new PointF(24, 12);
      var o5 = new PointF(30.4f, 24.8f);
      var o6 = new PointF(28, 32);
      var o7 = new PointF(28, 37);
      var o8 = new PointF(26, 37);
      var o9 = new PointF(22, 37);
      var o10 = new PointF(26, 39);
      var o11 = new PointF(22, 39);
      var o12 = new PointF(24, 40);

      var a1 = ArcF.CreateTangent(o2, o3, new SizeF(0, -1));
      var a2 = ArcF.CreateThreePoint(o3, o4, o5);
      var a3 = ArcF.CreateTangent(o6, o5, new SizeF(0, -1)).Reverse();

      var body = new Que(Arc.Make(a1), Arc.Make(a2), Arc.Make(a3), Lin.Make((Dot)o6, (Dot)o2));
      var bulb = new Que(Lin.Make((Dot)o6, (Dot)o7), Arc.Make(new ArcF(o8, 2, 0, 90)), Lin.Make((Dot)o10, (Dot)o11), Arc.Make(new ArcF(o9, 2, 90, 90)), Lin.Make((Dot)o1, (Dot)o2));

      // A default Color means no fill was given, so gold is used.
      if (fill.Equals(default(Color)))
        fill = StandardColours.Gold;

      using (icon.WithFill(Fill.Make(Kel.Make(string.Empty, fill))))
        icon.Element(body);

      using (icon.WithEdge(edges ?? SpecialColour.Foreground, 2))
      {
        icon.Element(body);
        icon.Element(bulb);
        icon.Arc(new ArcF(24, 20, 5, 220, 70));
        icon.Arc(ArcF.CreateThreePoint(o11, o12, o10));

        var a = new CircleF(24, 20, 12);
        var b = new CircleF(24, 20, 16);

        // Rays are drawn from 135° through 405° in steps of 45°, seven rays in total, leaving the
        // bottom of the bulb clear.
        for (int i = 0 + 90 + 45; i <= 360 + 45; i += 45)
          icon.Line(a.PointAt(i), b.PointAt(i), string.Empty);
      }

      using (icon.WithEdge(edges, 1))
      {
        // Two thin lines across the neck suggest the screw threads.
        icon.Line(o6.X, o6.Y + 2, o2.X, o2.Y + 3);
        icon.Line(o6.X, o6.Y + 4, o2.X, o2.Y + 5);
      }

      return new VectorIcon(icon);
    }

    #endregion

    #region arrows and symbols

    /// <summary>
    /// Creates a new arrow icon.
    /// </summary>
    public static IIcon Arrow(Kel colour = null, ArrowDirection direction = ArrowDirection.E)
    {
      colour = colour ?? SpecialColour.ForegroundFirm;

      var arrow = new ArrowIcon(direction, colour);

      return arrow;
    }

    #endregion

    #region capsule constructors

    /// <summary>
    /// Create a container icon
    /// </summary>
    /// <param name="colour">Colour of container.</param>
    /// <param name="content">Icon to draw inside container.</param>
    /// <param name="sizeHint">Width to height ratio. Valid range between 1.0 (square) to 2.0 (very thin).</param>
    public static IIcon Capsule(Kel colour, IIcon content, float sizeHint)
    {
      return new CapsuleIcon(content, colour, sizeHint);
    }

    #endregion

    #region messages

    /// <summary>
    /// Message icon, depending on message level.
    /// </summary>
    /// <param name="level">Required message level.</param>
    /// <param name="skin">Skin to use for colours.</param>
    public static IIcon Message(MessageLevel level, MessagingSkin skin)
    {
      var col = skin.Info;
      if (level == MessageLevel.Warning)
        col = skin.Warning;
      else if (level == MessageLevel.Error)
        col = skin.Error;

      return Message(col);
    }

    /// <summary>
    /// Message icon
    /// </summary>
    /// <param name="colour">Colour for info message.</param>
    public static IIcon Message(Color colour)
    {
      return new MessageIcon(colour);
    }

    #endregion

    #region colour preview

    /// <summary>
    /// Creates an icon that renders a colour grid.
    /// </summary>
    /// <param name="function">Colour generator.</param>
    public static IIcon ColourGrid(Func<double, Color> function)
    {
      return new ColourGridIcon(function);
    }

    /// <summary>
    /// Create a colour swatch icon, which is just a fancy round-cornered square
    /// </summary>
    /// <param name="colour">Colour to draw.</param>
    public static IIcon ColourSwatch(Color colour)
    {
      return new ColourSwatchIcon(colour);
    }

    /// <summary>
    /// Creates an icon of colours being splattered on a canvas.
    /// </summary>
    /// <param name="colour">Edge colour.</param>
    public static VectorIcon ColourSplatter(Kel colour = null)
    {
      var icon = new Builder(48);

      using (icon.WithFill(colour ?? SpecialColour.ForegroundFirm))
      {
        icon.Circle(10.0f, 10.0f, 5.0f);
        icon.Circle(20.0f, 8.0f, 2.0f);
        icon.Circle(37.0f, 10.0f, 4.0f);
        icon.Circle(40.0f, 18.0f, 2.0f);
        icon.Circle(40.0f, 30.0f, 5.0f);
        icon.Circle(25.0f, 20.0f, 10.0f);
        icon.Circle(13.0f, 25.0f, 7.0f);
        icon.Circle(20.0f, 30.0f, 3.0f);
        icon.Circle(4.0f, 31.0f, 2.0f);
        icon.Circle(14.0f, 39.0f, 3.0f);
      }

      var state = new IconState(string.Empty, 0.0, 1.0, 0.0);
      icon.State(state);

      using (icon.WithEdge(Edge.Make(colour ?? SpecialColour.ForegroundFirm, 2)))
      {
        icon.Line(9.0, 30.0, 9.0, 36.0, state.Name);
        icon.Line(25.0, 28.0, 25.0, 41.0, state.Name);
        icon.Line(28.0, 29.0, 28.0, 32.0, state.Name);
        icon.Line(31.0, 27.0, 31.0, 36.0, state.Name);
        icon.Line(40.0, 32.0, 40.0, 42.0, state.Name);
      }

      return new VectorIcon(icon);
    }

    /// <summary>
    /// Creates an icon that shows six hexagonal colour tablets.
    /// </summary>
    /// <param name="edge">Color of the background edge.</param>
    /// <param name="enabledColours">Array of six colours, moving counter-clockwise from the 6 position.</param>
    /// <param name="disabledColours">Optional array of six colours that correlate to the enabledColours array.</param>
    public static VectorIcon ColourCrystal(Kel edge, Color[] enabledColours, Color[] disabledColours = null)
    {
      // Exactly six colours are required, one per wedge, and a null array throws
      // NullReferenceException here. Disabled colours default to the grayscale luminance of each
      // enabled colour.
      if (enabledColours.Length != 6)
        throw new ArgumentException("enabledColours array must contain six colours.");

      // Generate blocked colours from enabled colours.
      if (ArrayEx.IsNullOrEmpty(disabledColours))
      {
        disabledColours = new Color[enabledColours.Length];
        for (int i = 0; i < enabledColours.Length; i++)
          disabledColours[i] = Color.FromGrayscale(enabledColours[i].GetLuminance(LuminanceMetric.YCbCrGammaAdjusted), 1f);
      }

      // Make sure there are as many blocked colours as there are enabled.
      else if (disabledColours.Length != enabledColours.Length)
        throw new ArgumentException("disabledColours array must contain the same amount of colours as the enabledColours array.");

      var icon = new Builder(48);
      icon.State(new IconState(string.Empty, 0.0, 1.0, 0.0));

      var centre = new PointF(24.0f, 24.0f);
      var octagon = new PointF[7];
      var periphery = new CircleF(centre, 17.0f);

      // Seven points are made for six wedges, with the seventh repeating the first at +360°, so
      // wedge i can always use points i and i+1.
      for (int i = 0; i < 7; i++)
        octagon[i] = periphery.PointAt(-70 + i * 60);

      for (int i = 0; i < 6; i++)
      {
        var c1 = enabledColours[i];
        var c0 = disabledColours[i];

        // Each wedge fill holds both colours so the icon state can blend from disabled to enabled.
        using (icon.WithFill(Fill.Make(Kel.Make(string.Empty, c0, c1))))
          icon.Polyline(new[] { centre, octagon[i], octagon[i + 1], centre });
      }

      using (icon.WithEdge(edge, 2))
        icon.Polyline(octagon);

      return new VectorIcon(icon);
    }

    /// <summary>
    /// Creates an icon that contains a palette.
    /// </summary>
    public static VectorIcon ColourPalette(Kel colour = null)
    {
      var icon = new Builder(48);

      var a1 = new PointF(6.0f, 6.0f);
      var a2 = new PointF(42.0f, 6.0f);
      var a3 = new PointF(42.0f, 42.0f);
      var a4 = new PointF(6.0f, 42.0f);

      // Each corner is cut back by 3 units so the tangent arcs round it. The 12-unit points divide
      // each side into thirds for the grid lines.
      var uA = a1 + new SizeF(3.0f, 0.0f);
      var u1 = a1 + new SizeF(12.0f, 0.0f);
      var u2 = a2 - new SizeF(12.0f, 0.0f);
      var uB = a2 - new SizeF(3.0f, 0.0f);
      var vB = a2 + new SizeF(0.0f, 3.0f);
      var v1 = a2 + new SizeF(0.0f, 12.0f);
      var v2 = a3 - new SizeF(0.0f, 12.0f);
      var vA = a3 - new SizeF(0.0f, 3.0f);
      var wA = a3 - new SizeF(3.0f, 0.0f);
      var w1 = a3 - new SizeF(12.0f, 0.0f);
      var w2 = a4 + new SizeF(12.0f, 0.0f);
      var wB = a4 + new SizeF(3.0f, 0.0f);
      var xB = a4 - new SizeF(0.0f, 3.0f);
      var x1 = a4 - new SizeF(0.0f, 12.0f);
      var x2 = a1 + new SizeF(0.0f, 12.0f);
      var xA = a1 + new SizeF(0.0f, 3.0f);

      var s1 = (Lin)new LineF(uA, uB);
      var s2 = (Lin)new LineF(vB, vA);
      var s3 = (Lin)new LineF(wA, wB);
      var s4 = (Lin)new LineF(xB, xA);
      // Each arc is tangent to the two sides that meet at its corner; it runs from the end of one
      // side to the start of the next.
      var s5 = (Arc)ArcF.CreateTangent(uB, vB, a2);
      var s6 = (Arc)ArcF.CreateTangent(vA, wA, a3);
      var s7 = (Arc)ArcF.CreateTangent(wB, xB, a4);
      var s8 = (Arc)ArcF.CreateTangent(xA, uA, a1);
      
      using (icon.WithEdge(colour ?? SpecialColour.ForegroundFirm, 2))
      {
        icon.Element(new Que(s1, s5, s2, s6, s3, s7, s4, s8));
        icon.Line(u1, w2);
        icon.Line(u2, w1);
        icon.Line(v1, x2);
        icon.Line(v2, x1);
      }

      return new VectorIcon(icon);
    }

    public static VectorIcon ColourPipette(Kel colour = null)
    {
      var icon = new Builder(48);

      using (icon.WithFill(colour ?? SpecialColour.ForegroundFirm))
      {
        icon.Element(new Que
        (
          new ArcF(new Point(7, 40), 2.83f, 225, -90),
          new LineF(new Point(5, 42), new Point(6, 43)),
          new ArcF(new Point(8, 41), 2.83f, 135, -90),

          new[]
          {
            new PointF(10, 43),
            new PointF(19, 34),
            new PointF(09, 34),
            new PointF(05, 38)
          }
        ));

        icon.Element(new Que
        (
          new LineF(new Point(23, 19), new Point(29, 25)),
          new ArcF(new Point(30, 24), 2.00f, 135, - 135),
          new ArcF(new Point(36, 24), 4.00f, 180, +  90),
          new ArcF(new Point(36, 12), 8.00f,  90, - 270),
          new ArcF(new Point(24, 12), 4.00f,   0, +  90),
          new ArcF(new Point(24, 18), 2.00f, 270, - 135)
        ));
      }

      using (icon.WithEdge(colour ?? SpecialColour.ForegroundFirm, 2.00f))
      {
        icon.Element(new Que
        (
          new LineF(new Point(23, 20), new Point(5, 38)),
          new ArcF(new Point(7, 40), 2.83f, 225, -90),
          new LineF(new Point(5, 42), new Point(6, 43)),
          new ArcF(new Point(8, 41), 2.83f, 135, -90),
          new LineF(new Point(10, 43), new Point(28, 25))
        ));
      }

      return new VectorIcon(icon);
    }

    #endregion

    #region colour models

    /// <summary>
    /// Returns the toggle icon for the RGB colour model.
    /// </summary>
    public static IIcon ColourModelRgb()
    {
      return AbstractIcon.FromName("RgbColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the linear RGB colour model.
    /// </summary>
    public static IIcon ColourModelRgbLinear()
    {
      return AbstractIcon.FromName("RgbLinearColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the HSV colour model.
    /// </summary>
    public static IIcon ColourModelHsv()
    {
      return AbstractIcon.FromName("HsvColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the HSL colour model.
    /// </summary>
    public static IIcon ColourModelHsl()
    {
      return AbstractIcon.FromName("HslColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the Lab colour model.
    /// </summary>
    public static IIcon ColourModelLab()
    {
      return AbstractIcon.FromName("LabColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the CMY colour model.
    /// </summary>
    public static IIcon ColourModelCmy()
    {
      return AbstractIcon.FromName("CmyColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the HSP colour model.
    /// </summary>
    public static IIcon ColourModelHsp()
    {
      return AbstractIcon.FromName("HspColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the XYZ colour model.
    /// </summary>
    public static IIcon ColourModelXyz()
    {
      return AbstractIcon.FromName("XyzColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the Yxy colour model.
    /// </summary>
    public static IIcon ColourModelYxy()
    {
      return AbstractIcon.FromName("YxyColourModel");
    }

    /// <summary>
    /// Returns the toggle icon for the Icon colour model.
    /// </summary>
    public static IIcon ColourModelIcon()
    {
      return AbstractIcon.FromName("IconColourModel");
    }

    #endregion

    #region sun and moon

    /// <summary>
    /// Icon composite of a disc half showing the sun, and the other half showing the moon.
    /// </summary>
    /// <param name="sun">Colour of the sun half.</param>
    /// <param name="moon">Colour of the moon half.</param>
    public static IIcon SunMoon(Kel sun = null, Kel moon = null)
    {
      var a = new SunMoonIcon(sun, moon);

      return a;
    }

    #endregion

    #region letter discs

    /// <summary>
    /// Creates an icon with a disc and letters on it, representing the first two letters of the provided name.
    /// </summary>
    /// <param name="name">The name, of which the first two characters will be picked.</param>
    public static IIcon LetterDisc(string name)
    {
      var icon = new Builder(24);

      using (icon.WithFill(SpecialColour.ForegroundFirm))
      {
        icon.Element(new Que
        (
          Bow.Make((Dot)new PointF(3, 3), (Dot)new PointF(5.5f, 0.5f), (Dot)new PointF(18.5f, 0.5f), (Dot)new PointF(21, 3)),
          Bow.Make((Dot)new PointF(21, 3), (Dot)new PointF(23.5f, 5.5f), (Dot)new PointF(23.5f, 18.5f), (Dot)new PointF(21f, 21)),
          Bow.Make((Dot)new PointF(21, 21), (Dot)new PointF(18.5f, 23.5f), (Dot)new PointF(5.5f, 23.5f), (Dot)new PointF(3, 21)),
          Bow.Make((Dot)new PointF(3, 21), (Dot)new PointF(0.5f, 18.5f), (Dot)new PointF(0.5f, 5.5f), (Dot)new PointF(3, 3))
        ));
      }

      // Multiple words take the first letter of each of the first two words. A single word takes
      // its first two characters, padded with "??" if it is short. An empty or blank name leaves
      // no parts, and indexing parts[1] then throws.
      var parts = name.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      string letters;
      if (parts.Length == 1)
      {
        // Padding before cutting guarantees two characters, even for a one-letter word.
        letters = (parts[0] + "??").Substring(0, 2);
      }
      else
      {
        letters = string.Format("{0}{1}", parts[0][0], parts[1][0]);
      }
      letters = Prose.ToWordCase(letters);

      using (icon.WithFill(SpecialColour.Background))
        icon.TextBold(letters, 12, 12, 0.75);

      return new VectorIcon(icon);
    }

    #endregion

    #region documentation icons

    /// <summary>
    /// The documentation icons are created lazily and shared across callers. Lazy defaults to
    /// thread-safe initialisation.
    /// </summary>
    private static readonly Lazy<IIcon> _docsCreate = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryCreate"));
    private static readonly Lazy<IIcon> _docsWrite = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryWrite"));
    private static readonly Lazy<IIcon> _docsProof = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryProof"));
    private static readonly Lazy<IIcon> _docsReview = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryReview"));
    private static readonly Lazy<IIcon> _docsFinished = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryFinished"));
    private static readonly Lazy<IIcon> _docsRewrite = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryRewrite"));
    private static readonly Lazy<IIcon> _docsPostpone = new Lazy<IIcon>(() => AbstractIcon.FromName("CategoryPostpone"));

    /// <summary>
    /// Returns an icon that describes the documentation state for this object.
    /// There are currently seven states and seven icons.
    /// </summary>
    public static IIcon DocumentationState(ProcessState state)
    {
      switch (state)
      {
        case ProcessState.Create: return _docsCreate.Value;
        case ProcessState.Write: return _docsWrite.Value;
        case ProcessState.Proof: return _docsProof.Value;
        case ProcessState.Review: return _docsReview.Value;
        case ProcessState.Finished: return _docsFinished.Value;
        case ProcessState.Rewrite: return _docsRewrite.Value;
        case ProcessState.Postpone: return _docsPostpone.Value;
      };

      // Values outside the seven listed states throw rather than falling back to a default icon.
      throw new ArgumentException("Unknown documentation state: " + state);
    }
    #endregion

    #region label icons

    /// <summary>
    /// Create a text label icon.
    /// </summary>
    /// <param name="text">Text for label.</param>
    /// <param name="colour">Colour to use.</param>
    /// <param name="scale">Desired scale. This value may be reduced if the provided text exceeds its frame boundary.</param>
    public static IIcon Text(string text, Kel colour, float scale)
    {
      return Text(text, colour, scale, true, false);
    }

    public static IIcon Text(string text, Kel colour, float scale, bool bold, bool italic)
    {
      return new TextIcon(text, colour, bold, italic, scale);
    }

    #endregion

    #region keyboard keys

    /// <summary>
    /// Returns a keyboard icon for the specified <paramref name="key"/>.
    /// </summary>
    /// <param name="key">Character to look for.</param>
    public static VectorIcon Key(Keys key)
    {
      if (key >= Keys.A && key <= Keys.Z)
        return AbstractIcon.FromName("Key" + key.ToString()) as VectorIcon;

      // Digit keys map to the same "KeyN" names as letters by shifting the enum value down by a
      // fixed offset. The offset depends on the numeric layout of the Keys enum, so the result is
      // right only if D0 through D9 are contiguous in that enum.
      if (key >= Keys.D0 && key <= Keys.D9)
        return AbstractIcon.FromName("Key" + ((int) key - 39).ToString()) as VectorIcon;

      // Keypad digits reuse the same "KeyN" names with a different offset into the Keys enum. Like
      // the D0..D9 branch, it relies on Keypad0 through Keypad9 being contiguous.
      if (key >= Keys.Keypad0 && key <= Keys.Keypad9)
        return AbstractIcon.FromName("Key" + ((int) key - 112).ToString()) as VectorIcon;

      switch (key)
      {
        case Keys.LeftShift:
        case Keys.RightShift:
        case Keys.Shift:
          return AbstractIcon.FromName("KeyShift") as VectorIcon;

        case Keys.LeftControl:
        case Keys.RightControl:
        case Keys.Control:
          return AbstractIcon.FromName("KeyControl") as VectorIcon;

        case Keys.LeftAlt:
        case Keys.RightAlt:
        case Keys.Alt:
          return HostUtils.RunningOnOSX ? AbstractIcon.FromName("KeyOption") as VectorIcon : AbstractIcon.FromName("KeyAlt") as VectorIcon;

        case Keys.LeftApplication:
        case Keys.RightApplication:
        case Keys.Application:
          return AbstractIcon.FromName("KeyCommand") as VectorIcon;

        case Keys.Space:
          return AbstractIcon.FromName("KeySpace") as VectorIcon;

        case Keys.Insert:
          return AbstractIcon.FromName("KeyInsert") as VectorIcon;

        case Keys.Delete:
          return AbstractIcon.FromName("KeyDelete") as VectorIcon;
        
        case Keys.Escape:
          return AbstractIcon.FromName("KeyEscape") as VectorIcon;
      }

      // Any key not matched above yields null rather than throwing, so callers must handle a
      // missing icon.
      return null;
    }

    /// <summary>
    /// Returns a keyboard icon for the specified <paramref name="key"/>.
    /// </summary>
    /// <param name="key">Character to look for.</param>
    public static VectorIcon Key(char key)
    {
      // Lower-case letters are upper-cased invariantly so both cases share one named icon.
      if (key >= 'a' && key <= 'z')
        return AbstractIcon.FromName("Key" + char.ToUpperInvariant(key)) as VectorIcon;

      if (key >= 'A' && key <= 'Z')
        return AbstractIcon.FromName("Key" + key) as VectorIcon;

      if (key == '?')
        return AbstractIcon.FromName("KeyQuestion") as VectorIcon;

      if (key == '#')
        return AbstractIcon.FromName("KeyHash") as VectorIcon;

      if (key == ' ')
        return AbstractIcon.FromName("KeySpace") as VectorIcon;

      // Characters outside the handled set yield null; digits are not mapped in this overload.
      return null;
    }

    #endregion

    #region tablet

    sealed class TabletIcon : AbstractIcon
    {
      public TabletIcon(Kel fill, IIcon content) : this(fill, fill, content) { }
      public TabletIcon(Kel top, Kel bottom, IIcon content) : base(IconType.Code)
      {
        Top = top;
        Bottom = bottom;
        Content = content;
      }

      public Kel Top { get; }
      public Kel Bottom { get; }
      public IIcon Content { get; }

      protected override void DrawInternal(IconContext context)
      {
        var frame = context.Frame.ToInnerSquare();
        var drawPath = frame.ToRoundedRectangle(2);
        var cutPath = frame.AdjustSides(-1).ToRoundedRectangle(1);

        var one = Top.Resolve(context);
        var two = one;

        if (Bottom != null)
          two = Bottom.Resolve(context);

        // A gradient brush is only created when the two colours differ. Equal colours take a plain
        // fill.
        if (one.Equals(two))
          context.Context.Graphics.FillPath(one, drawPath);
        else
        {
          using var brush = new LinearGradientBrush(one, two, frame.TopLeft, frame.BottomLeft);
          context.Context.Graphics.FillPath(brush, drawPath);
        }

        // The content is drawn over the mid colour of the gradient, so colour resolution inside
        // the tablet adapts to that background.
        var inner = context.Modify(frame, one.MoveTo(two, 0.5f, true));
        Content.Draw(inner);

        // The inner bevel pen fades from light at the top to dark at the bottom, giving the raised
        // look.
        using (var light = new LinearGradientBrush(new Color(1f, 1f, 1f, 0.8f), new Color(0f, 0f, 0f, 0.3f), frame.TopLeft, frame.BottomLeft))
        using (var pen = new Pen(light, 1f))
          context.Context.Graphics.DrawPath(pen, cutPath);

        var dark = one.Darken(0.5f);
        context.Context.Graphics.DrawPath(dark, drawPath);

        // The paths are disposed manually at the end of the method; an exception earlier in the
        // method would skip this.
        drawPath.Dispose();
        cutPath.Dispose();
      }
    }

    #endregion

    #region count down

    sealed class CountDownIcon : AbstractIcon
    {
      public CountDownIcon(Kel colour, TimeSpan duration, DateTime start, string format) : base(IconType.Code)
      {
        Duration = duration;
        Start = start;
        End = start + Duration;
        Format = format;

        Colour = colour ?? throw new ArgumentNullException(nameof(colour));
      }

      TimeSpan Duration { get; }
      DateTime Start { get; }
      DateTime End { get; }
      string Format { get; }
      Kel Colour { get; }

      protected override void DrawInternal(IconContext context)
      {
        var frame = context.Frame.ToInnerSquare();

        var now = DateTime.UtcNow;
        var done = (now - Start).TotalSeconds;

        float angle;
        // The angle is clamped at both ends so a start in the future draws nothing and an expired
        // countdown draws a full ring. The angle grows linearly in between; for example, 3 s into
        // 10 s gives 108°.
        if (now >= End)
          angle = 360;
        else if (now <= Start)
          angle = 0;
        else
          angle = 360 * (float)(done / Duration.TotalSeconds);

        var col = Colour.Resolve(context);

        if (angle > 0)
        {
          var pen = new Pen(col, frame.Width / 12)
          {
            LineCap = PenLineCap.Round
          };

          // The ring is inset by one and a half pen widths so the round caps stay inside the
          // frame.
          var frm = frame.AdjustSides(-1.5f * pen.Thickness);

          if (angle >= 360)
            context.Context.Graphics.DrawEllipse(pen, frm);
          else
            context.Context.Graphics.DrawArc(pen, frm, 270, angle);
        }

        if (!string.IsNullOrEmpty(Format))
        {
          // The remaining seconds never go below zero, so an expired countdown shows 0 in the
          // chosen format. An empty format string draws no text.
          var txt = string.Format(Format, Math.Max(0, Duration.TotalSeconds - done));

          var fnt = SystemFonts.TitleBar(10);
          var siz = context.Context.Graphics.MeasureString(fnt, txt);

          // The text is scaled so its measured width fills 45% of the frame, whatever its length.
          // For example, text measuring 30 px in a 60 px frame gives a scale of 0.9.
          var scl = 0.45f * frame.Width / siz.Width;
          siz *= scl;

          var pot = frame.Center;
          fnt = SystemFonts.TitleBar(10 * scl);
          context.Context.Graphics.DrawText(fnt, col, pot.X - 0.5f * siz.Width, pot.Y - 0.5f * siz.Height, txt);
        }
      }
    }

    #endregion

    #region tumbling sphere

    sealed class TumblingSphereIcon : AbstractIcon
    {
      private static readonly Random _random = new Random();

      readonly double _addX;
      readonly double _addY;
      readonly double _addZ;

      public TumblingSphereIcon(Kel colour) : base(IconType.Code)
      {
        Colour = colour ?? Kel.Make(SpecialColour.Foreground);

        // Random.Next() can return up to int.MaxValue, so doubling it is done in int arithmetic.
        // The result is then used only as an angle offset in radians.
        _addX = _random.Next() * 2;
        _addY = _random.Next() * 2;
        _addZ = _random.Next() * 2;
      }

      Kel Colour { get; }

      protected override void DrawInternal(IconContext context)
      {
        var frame = context.Frame.ToInnerSquare();

        var now = DateTime.UtcNow;
        // Truncating to the start of the current minute makes pct the fraction of the minute
        // elapsed. For example, 30 seconds in gives 0.5, so the full tumble repeats once per
        // minute.
        var sec = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
        var dif = now - sec;

        var pct = dif.TotalMinutes;
        pct = pct.Clip(0.0, 1.0);

        // The X, Y and Z axes turn 1, 3 and 5 half-turns-times-two per minute. The random offsets
        // make separate instances start out of phase.
        var angleA = 2.0 * Math.PI * pct + _addX;
        var angleB = 6.0 * Math.PI * pct + _addY;
        var angleC = 10.0 * Math.PI * pct + _addZ;

        // The point set is rebuilt on every draw because Point3d.Transform mutates the points in
        // place; reusing a shared array would compound rotations.
        var pts = new[]
        {
          new Point3d(+0.740, +0.670,  -0.064),
          new Point3d(-0.606, -0.772,  -0.190),
          new Point3d(-0.445, +0.283,  +0.850),
          new Point3d(-0.510, +0.514,  -0.690),
          new Point3d(+0.553, -0.437,  -0.709),
          new Point3d(+0.712, -0.226,  +0.665),
          new Point3d(-0.049, -0.774,  +0.632),
          new Point3d(-0.910, +0.209,  +0.359),
          new Point3d(-0.263, +0.929,  -0.260),
          new Point3d(+0.521, +0.618,  +0.589),
          new Point3d(-0.666, -0.346,  +0.661),
          new Point3d(+0.239, +0.250,  -0.938),
          new Point3d(+0.119, -0.853,  -0.507),
          new Point3d(+0.890, -0.423,  -0.172),
          new Point3d(-0.883, -0.349,  -0.315),
          new Point3d(+0.557, -0.830,  -0.021),
          new Point3d(-0.155, -0.249,  -0.956),
          new Point3d(+0.077, -0.391,  +0.917),
          new Point3d(-0.633, +0.718,  +0.290),
          new Point3d(+0.321, +0.207,  +0.924),
          new Point3d(+0.748, +0.332,  -0.575),
          new Point3d(+0.366, +0.928,  -0.068),
          new Point3d(-0.548, -0.751,  +0.367),
          new Point3d(-0.834, +0.441,  -0.333),
          new Point3d(+0.259, +0.707,  -0.658),
          new Point3d(+0.913, +0.220,  +0.343),
          new Point3d(-0.147, +0.736,  +0.660),
          new Point3d(-0.442, -0.598,  -0.668),
          new Point3d(-0.668, -0.118,  -0.735),
          new Point3d(+0.528, -0.659,  +0.535),
        };

        var a1 = Transform.Rotation(angleA, Vector3d.XAxis, Point3d.Origin);
        var a2 = Transform.Rotation(angleB, Vector3d.YAxis, Point3d.Origin);
        var a3 = Transform.Rotation(angleC, Vector3d.ZAxis, Point3d.Origin);

        // The z-scale of 0.5 together with the 0.5 z-translation maps unit-sphere depth from -1..1
        // into 0..1.
        var box = Transform.Scale(Plane.WorldXY, 0.4 * frame.Width, 0.4 * frame.Height, 0.5);
        // Transforms apply right to left: rotate about X, then Y, then Z, then scale into the
        // frame, then move to the frame centre. Reordering them changes the motion.
        var client = Transform.Translation(frame.Center.X, frame.Center.Y, 0.5) * box * a3 * a2 * a1;

        var pp = new PointF[pts.Length];
        var zz = new float[pts.Length];

        for (int i = 0; i < pts.Length; i++)
        {
          pts[i].Transform(client);
          pp[i] = pts[i].ToPointF();
          zz[i] = (float)pts[i].Z;
        }

        var col = Colour.Resolve(context);

        // Sorting depth keys alongside the projected points makes far dots draw first and near
        // dots last, so nearer dots paint over farther ones.
        Array.Sort(zz, pp);

        var rad = (float)frame.Width / 20.0f;
        for (int i = 0; i < pp.Length; i++)
        {
          // Depth after the 0.5 z-scale and translation lies roughly in 0..1, so dot size ranges
          // from about rad to 2*rad. Alpha ranges the same way from 0.5 to 1.
          var sca = rad + rad * zz[i];
          var rec = RectangleF.FromCenter(pp[i], new SizeF(sca, sca));

          context.Context.Graphics.FillEllipse(new Color(col, 0.5f + 0.5f * zz[i]), rec);
        }

        // Invalidating at the end of every draw keeps the animation running; without it the sphere
        // would freeze after one frame.
        context.Context.Invalidate();
      }
    }

    #endregion

    #region tumbling cube

    sealed class TumblingSquareIcon : AbstractIcon
    {
      private int _symmetry;
      private readonly Random _random;

      public TumblingSquareIcon(Kel face = null, Kel axis = null) : base(IconType.Code)
      {
        Face = face ?? Kel.Make(SpecialColour.Foreground);
        Axis = axis ?? Kel.Make(SpecialColour.ForegroundFirm);

        _random = new Random();
      }

      Kel Face { get; }
      Kel Axis { get; }

      int _second = -1;

      protected override void DrawInternal(IconContext context)
      {
        var now = DateTime.UtcNow;
        // A new symmetry is picked only when the wall-clock second changes, so the motion stays
        // consistent within each second.
        if (_second != now.Second)
        {
          _second = now.Second;
          _symmetry = _random.Next(8);
        }

        var axis_rotation = Vector3d.ZAxis;
        // The millisecond fraction 0..0.999 is eased so each spin starts and ends smoothly. It is
        // then scaled to a quarter or half turn depending on the chosen case.
        var spin = Maths.SmoothestStep(0.001 * now.Millisecond);
        switch (_symmetry)
        {
          // Cases 0 to 3 flip about an in-plane axis. Cases 4 to 7 keep the Z axis and rotate by a
          // quarter or half turn in either direction.
          case 0: axis_rotation = Vector3d.YAxis; spin *= 1.0 * Math.PI; break;
          case 1: axis_rotation = Vector3d.XAxis; spin *= 1.0 * Math.PI; break;
          case 2: axis_rotation = Vector3d.XAxis + Vector3d.YAxis; spin *= 1.0 * Math.PI; break;
          case 3: axis_rotation = Vector3d.XAxis - Vector3d.YAxis; spin *= 1.0 * Math.PI; break;
          case 4: spin *= 0.5 * -Math.PI; break;
          case 5: spin *= 1.0 * -Math.PI; break;
          case 6: spin *= 0.5 * +Math.PI; break;
          case 7: spin *= 1.0 * +Math.PI; break;
          default:
            spin = 0.0;
            break;
        }

        // On even seconds the square holds still, so it alternates between resting and spinning
        // one second at a time.
        if (_second % 2 == 0)
          spin = 0.0;

        var alpha = Transform.Rotation(spin, axis_rotation, Point3d.Origin);
        var phi = Transform.Identity;
        // Setting M32 couples Y into the W row of the matrix, giving a slight perspective effect
        // as the square tilts.
        phi.M32 = 0.2;
        var psi = phi * alpha;

        var pts = new[]
        {
          psi * new Point3d(+0.6, +0.6, 0.0),
          psi * new Point3d(-0.6, +0.6, 0.0),
          psi * new Point3d(-0.6, -0.6, 0.0),
          psi * new Point3d(+0.6, -0.6, 0.0)
        };

        var frame = context.Frame.ToInnerSquare();
        var pp = new PointF[pts.Length];
        for (int i = 0; i < pts.Length; i++)
        {
          // Unit-square coordinates of ±0.6 are mapped into 0..1 frame parameters. For example, x
          // = 0.6 gives u = 0.8.
          var u = 0.5f + 0.5f * pts[i].X;
          var v = 0.5f + 0.5f * pts[i].Y;

          pp[i] = frame.PointAt((float)u, (float)v);
        }

        context.Context.Graphics.FillPolygon(Face.Resolve(context), pp);

        using (var pen = new Pen(Axis.Resolve(context), 2))
        {
          pen.LineJoin = PenLineJoin.Round;
          context.Context.Graphics.DrawPolygon(pen, pp);
        }

        // The redraw request keeps the animation advancing every frame.
        context.Context.Invalidate();
      }
    }

    #endregion

    #region icon classes

    #region message

    /// <summary>
    /// Provides an information message icon.
    /// </summary>
    sealed class MessageIcon : AbstractIcon
    {
      public MessageIcon(Color colour) : base(IconType.Code)
      {
        _colour = colour;
      }

      readonly Color _colour;

      protected override void DrawInternal(IconContext context)
      {
        var frame = context.Frame.ToInnerSquare();
        var s = frame.Width / 24;

        var a = frame.MiddleBottom.Move(0, -4 * s);

        var tri = new TriangleF(a, 20 * s, 2 * s, 2 * s);
        context.Context.Graphics.DrawShape(tri, _colour);
      }
    }

    /// <summary>
    /// Wraps an icon, adding some padding around it.
    /// </summary>
    /// <param name="icon">Icon to wrap.</param>
    /// <param name="padding">Padding around icon.</param>
    public static IIcon PaddedIcon(IIcon icon, int padding)
    {
      return new IconWithPadding(icon, padding);
    }

    /// <summary>
    /// An icon which wraps another icon, adding some padding.
    /// </summary>
    sealed class IconWithPadding : AbstractIcon
    {
      /// <summary>
      /// icon.Type is read before the null check in drawing, so a null icon throws here.
      /// </summary>
      public IconWithPadding(IIcon icon, int padding) : base(icon.Type)
      {
        Icon = icon;
        // Negative padding is clamped to zero so the icon is never enlarged beyond its frame.
        Padding = Math.Max(padding, 0);
      }

      /// <summary>
      /// Instance of icon that will be rendered.
      /// </summary>
      public IIcon Icon { get; }

      /// <summary>
      /// Padding around icon.
      /// </summary>
      public int Padding { get; }

      protected override void DrawInternal(IconContext context)
      {
        context = context.Modify(context.Frame.AdjustSides(-Padding), null);

        Icon?.Draw(context);
      }
    }

    #endregion

    #region parameter templates

    public static class Parameters
    {
      #region vector icons

      public static VectorIcon ParameterTemplate(params IShape[] shapes)
      {
        var icon = new Builder(24);

        using (var fill = icon.WithFill(new HexagonBackground()))
          icon.Element(ParameterHexagonShape());

        using (var fill = icon.WithFill(SpecialColour.Background))
        {
          foreach (var shape in shapes)
            icon.Element(shape);
        }

        return new VectorIcon(icon);
      }

      public static VectorIcon ParameterTemplate(float thickness, params IShape[] shapes)
      {
        var icon = new Builder(24);

        using (var fill = icon.WithFill(new HexagonBackground()))
          icon.Element(ParameterHexagonShape());

        using (var fill = icon.WithEdge(SpecialColour.Background, thickness))
        {
          foreach (var shape in shapes)
            icon.Element(shape);
        }

        return new VectorIcon(icon);
      }

      static IShape ParameterHexagonShape()
      {
        return new RunConstant(HexagonCorners());
      }

      static PointF[] HexagonCorners()
      {
        return new[]
        {
          new PointF(0.0f, 12.0f),
          new PointF(6.0f, 1.6f),
          new PointF(18.0f, 1.6f),
          new PointF(24.0f, 12.0f),
          new PointF(18.0f, 22.4f),
          new PointF(6.0f, 22.4f)
        };
      }

      /// <summary>
      /// This identifier ties serialised data to this type, so it must stay unchanged.
      /// </summary>
      [IoId("00000000-57d0-4220-8f15-a956e53001fa")]
      internal sealed class HexagonBackground : Kel
      {
        public HexagonBackground() : base(Colors.Black) { }
        
        public HexagonBackground(IReader reader) : base(reader) { }

        /// <summary>
        /// The constructor string lets the colour be recreated as code. It must name this nested
        /// type's full path.
        /// </summary>
        public override string Constructor => "new Grasshopper.UI.Icon.StandardIcons.Parameters.HexagonBackground()";

        public override Color Resolve(IconContext context)
        {
          // On dark backgrounds the hexagon is light, and on light backgrounds it is dark, so it
          // keeps contrast. The colour given to the base constructor is not used by Resolve.
          if (context.Background.GetLuminance(LuminanceMetric.YCbCrPhotometric) < 0.3)
            return new Color(0.90f, 0.90f, 0.90f, 1.0f);
          else
            return new Color(0.15f, 0.15f, 0.15f, 1.0f);
        }

        public override void Update(string name, double value) { }
      }

      #endregion

      #region standard icon

      /// <summary>
      /// Select an appropriate generic icon.
      /// </summary>
      public static IIcon Generic()
      {
        return AbstractIcon.FromName("ParameterGeneric");
      }

      /// <summary>
      /// Returns the vector icon for a Boolean parameter.
      /// </summary>
      public static IIcon Boolean()
      {
        return AbstractIcon.FromName("ParameterBoolean");
      }

      /// <summary>
      /// Returns the vector icon for an Integer parameter.
      /// </summary>
      public static IIcon Integer()
      {
        return AbstractIcon.FromName("ParameterInteger");
      }

      /// <summary>
      /// Returns the vector icon for an Number parameter.
      /// </summary>
      public static IIcon Number()
      {
        return AbstractIcon.FromName("ParameterNumber");
      }

      /// <summary>
      /// Returns the vector icon for an Numeric parameter.
      /// </summary>
      public static IIcon Numeric()
      {
        return AbstractIcon.FromName("ParameterNumeric");
      }

      /// <summary>
      /// Returns the vector icon for an Complex parameter.
      /// </summary>
      public static IIcon Complex()
      {
        return AbstractIcon.FromName("ParameterComplex");
      }

      /// <summary>
      /// Returns the vector icon for an Angle parameter.
      /// </summary>
      public static IIcon Angle()
      {
        return AbstractIcon.FromName("ParameterAngle");
      }

      /// <summary>
      /// Returns the vector icon for an Interval parameter.
      /// </summary>
      public static IIcon Interval()
      {
        return AbstractIcon.FromName("ParameterInterval");
      }

      /// <summary>
      /// Returns the vector icon for a Function parameter.
      /// </summary>
      public static IIcon Function()
      {
        return AbstractIcon.FromName("ParameterFunction");
      }

      /// <summary>
      /// Returns the vector icon for a Colour parameter.
      /// </summary>
      public static IIcon Colour()
      {
        return AbstractIcon.FromName("ParameterColour");
      }

      /// <summary>
      /// Returns the vector icon for a Gradient parameter.
      /// </summary>
      public static IIcon Gradient()
      {
        return AbstractIcon.FromName("ParameterGradient");
      }

      /// <summary>
      /// Returns the vector icon for a Lambda parameter.
      /// </summary>
      public static IIcon Lambda()
      {
        return AbstractIcon.FromName("ParameterLambda");
      }

      /// <summary>
      /// Returns the vector icon for a Random parameter.
      /// </summary>
      public static IIcon Random()
      {
        return AbstractIcon.FromName("ParameterRandom");
      }

      /// <summary>
      /// Returns the vector icon for a Continuous Distribution parameter.
      /// </summary>
      public static IIcon CDistribution()
      {
        return AbstractIcon.FromName("ParameterCDistribution");
      }

      /// <summary>
      /// Returns the vector icon for a Discrete Distribution parameter.
      /// </summary>
      public static IIcon DDistribution()
      {
        return AbstractIcon.FromName("ParameterDDistribution");
      }

      /// <summary>
      /// Returns the vector icon for a Point parameter.
      /// </summary>
      public static IIcon Point()
      {
        return AbstractIcon.FromName("ParameterPoint");
      }

      /// <summary>
      /// Returns the vector icon for a Point parameter.
      /// </summary>
      public static IIcon Point2()
      {
        return AbstractIcon.FromName("ParameterPoint2");
      }

      /// <summary>
      /// Returns the vector icon for an Nth Point parameter.
      /// </summary>
      public static IIcon NPoint()
      {
        return AbstractIcon.FromName("ParameternPoint");
      }

      /// <summary>
      /// Returns the vector icon for a Vector parameter.
      /// </summary>
      public static IIcon Vector()
      {
        return AbstractIcon.FromName("ParameterVector");
      }

      /// <summary>
      /// Returns the vector icon for a Plane parameter.
      /// </summary>
      public static IIcon Plane()
      {
        return AbstractIcon.FromName("ParameterPlane");
      }

      /// <summary>
      /// Returns the vector icon for a Field parameter.
      /// </summary>
      public static IIcon Field()
      {
        return AbstractIcon.FromName("ParameterField");
      }

      /// <summary>
      /// Returns the vector icon for a Text Dot parameter.
      /// </summary>
      public static IIcon TextDot()
      {
        return AbstractIcon.FromName("ParameterTextDot");
      }

      /// <summary>
      /// Returns the vector icon for a Line parameter.
      /// </summary>
      public static IIcon Line()
      {
        return AbstractIcon.FromName("ParameterLine");
      }

      /// <summary>
      /// Returns the vector icon for a Polyline parameter.
      /// </summary>
      public static IIcon Polyline()
      {
        return AbstractIcon.FromName("ParameterPolyline");
      }

      /// <summary>
      /// Returns the vector icon for a Triangle parameter.
      /// </summary>
      public static IIcon Triangle()
      {
        return AbstractIcon.FromName("ParameterTriangle");
      }

      /// <summary>
      /// Returns the vector icon for a Circle parameter.
      /// </summary>
      public static IIcon Circle()
      {
        return AbstractIcon.FromName("ParameterCircle");
      }

      /// <summary>
      /// Returns the vector icon for an Arc parameter.
      /// </summary>
      public static IIcon Arc()
      {
        return AbstractIcon.FromName("ParameterArc");
      }

      /// <summary>
      /// Returns the vector icon for a Rectangle parameter.
      /// </summary>
      public static IIcon Rectangle()
      {
        return AbstractIcon.FromName("ParameterRectangle");
      }

      /// <summary>
      /// Returns the vector icon for a Curve parameter.
      /// </summary>
      public static IIcon Curve()
      {
        return AbstractIcon.FromName("ParameterCurve");
      }

      /// <summary>
      /// Returns the vector icon for a CurveLocus parameter.
      /// </summary>
      public static IIcon CurveLocus()
      {
        return AbstractIcon.FromName("ParameterCurveLocus");
      }

      /// <summary>
      /// Returns the vector icon for a Region parameter.
      /// </summary>
      public static IIcon Region()
      {
        return AbstractIcon.FromName("ParameterRegion");
      }

      /// <summary>
      /// Returns the vector icon for a Box parameter.
      /// </summary>
      public static IIcon Box()
      {
        return AbstractIcon.FromName("ParameterBox");
      }

      /// <summary>
      /// Returns the vector icon for a Sphere parameter.
      /// </summary>
      public static IIcon Sphere()
      {
        return AbstractIcon.FromName("ParameterSphere");
      }

      /// <summary>
      /// Returns the vector icon for a Tube parameter.
      /// </summary>
      public static IIcon Tube()
      {
        return AbstractIcon.FromName("ParameterTube");
      }

      /// <summary>
      /// Returns the vector icon for a Surface parameter.
      /// </summary>
      public static IIcon Surface()
      {
        return AbstractIcon.FromName("ParameterSurface");
      }

      /// <summary>
      /// Returns the vector icon for a SurfaceLocus parameter.
      /// </summary>
      public static IIcon SurfaceLocus()
      {
        return AbstractIcon.FromName("ParameterSurfaceLocus");
      }

      /// <summary>
      /// Returns the vector icon for a Mesh parameter.
      /// </summary>
      public static IIcon Mesh()
      {
        return AbstractIcon.FromName("ParameterMesh");
      }

      /// <summary>
      /// Returns the vector icon for a MeshFacet parameter.
      /// </summary>
      public static IIcon MeshFacet()
      {
        return AbstractIcon.FromName("ParameterMeshFace");
      }

      /// <summary>
      /// Returns the vector icon for a Graph parameter.
      /// </summary>
      public static IIcon Graph()
      {
        return AbstractIcon.FromName("ParameterGraph");
      }

      /// <summary>
      /// Returns the vector icon for a Transform parameter.
      /// </summary>
      public static IIcon Transform()
      {
        return AbstractIcon.FromName("ParameterTransform");
      }

      /// <summary>
      /// Returns the vector icon for a Deform parameter.
      /// </summary>
      public static IIcon Deform()
      {
        return AbstractIcon.FromName("ParameterDeform");
      }

      /// <summary>
      /// Returns the vector icon for a Text parameter.
      /// </summary>
      public static IIcon Text()
      {
        return AbstractIcon.FromName("ParameterText");
      }

      /// <summary>
      /// Returns the vector icon for a Languge parameter.
      /// </summary>
      public static IIcon Language()
      {
        return AbstractIcon.FromName("ParameterCulture");
      }

      /// <summary>
      /// Returns the vector icon for a MetaData parameter.
      /// </summary>
      public static IIcon MetaData()
      {
        return AbstractIcon.FromName("ParameterMetaData");
      }

      /// <summary>
      /// Returns the vector icon for a MetaName parameter.
      /// </summary>
      public static IIcon MetaName()
      {
        return AbstractIcon.FromName("ParameterMetaName");
      }

      /// <summary>
      /// Returns the vector icon for a Tuple parameter.
      /// </summary>
      public static IIcon Tuple()
      {
        return AbstractIcon.FromName("ParameterCapsule");
      }

      /// <summary>
      /// Returns the vector icon for a Date parameter.
      /// </summary>
      public static IIcon Date()
      {
        return AbstractIcon.FromName("ParameterDate");
      }

      /// <summary>
      /// Returns the vector icon for a Time parameter.
      /// </summary>
      public static IIcon Time()
      {
        return AbstractIcon.FromName("ParameterTime");
      }

      /// <summary>
      /// Returns the vector icon for a GUID parameter.
      /// </summary>
      public static IIcon Guid()
      {
        return AbstractIcon.FromName("ParameterGuid");
      }

      /// <summary>
      /// Returns the vector icon for a Site parameter.
      /// </summary>
      public static IIcon Site()
      {
        return AbstractIcon.FromName("ParameterSite");
      }

      /// <summary>
      /// Returns the vector icon for a Path parameter.
      /// </summary>
      public static IIcon Path()
      {
        return AbstractIcon.FromName("ParameterPath");
      }

      /// <summary>
      /// Returns the vector icon for a Connection parameter.
      /// </summary>
      public static IIcon Connection()
      {
        return AbstractIcon.FromName("ParameterConnection");
      }

      #endregion
    }

    #endregion

    #region progress icon

    /// <summary>
    /// Creates a percentage progress donut icon.
    /// </summary>
    public sealed class Progress : AbstractIcon
    {
      /// <param name="colour">Color of the donut.</param>
      /// <param name="maxStep">Total amount of steps the percentage can change with.</param>
      public Progress(Kel colour, int maxStep) : this(colour, maxStep, "{0:0}%") { }

      /// <param name="colour">Color of the donut.</param>
      /// <param name="maxStep">Total amount of steps the percentage can change with.</param>
      /// <param name="format">Percentage formatter.</param>
      public Progress(Kel colour, int maxStep, string format) : base(IconType.Code)
      {
        // A blank format suppresses the label entirely.
        if (string.IsNullOrWhiteSpace(format))
          format = null;

        // MaximumStep is stored unchecked. When it is zero or negative, any positive CurrentStep
        // takes the 100% branch, so the division is never reached.
        MaximumStep = maxStep;
        CurrentStep = 0;
        Format = format;

        Colour = colour ?? throw new ArgumentNullException(nameof(colour));
      }

      /// <summary>
      /// Total amount of steps required to reach the maximum percentage.
      /// </summary>
      public int MaximumStep { get; }

      /// <summary>
      /// Current amount of steps that have been reached.
      /// </summary>
      public int CurrentStep { get; set; }

      /// <summary>
      /// Percentage formatter.
      /// </summary>
      public string Format { get; }

      /// <summary>
      /// Colour of the donut.
      /// </summary>
      public Kel Colour { get; set; }

      protected override void DrawInternal(IconContext context)
      {
        var frame = context.Frame.ToInnerSquare();

        double pct;
        // The step count is clamped so out-of-range values still draw. The percentage is
        // CurrentStep/MaximumStep; for example, 3 of 8 gives 37.5%, which is 135° of arc.
        if (CurrentStep <= 0)
          pct = 0;
        else if (CurrentStep >= MaximumStep)
          pct = 100;
        else
          pct = 100.0 * CurrentStep / MaximumStep;

        var angle = (float)pct * 3.6f;

        var col = Colour.Resolve(context);

        if (angle > 0)
        {
          var pen = new Pen(col, frame.Width / 12)
          {
            LineCap = PenLineCap.Round
          };

          var rec = frame.AdjustSides(-1.5f * pen.Thickness);

          if (angle >= 360)
            context.Context.Graphics.DrawEllipse(pen, rec);
          else
            context.Context.Graphics.DrawArc(pen, rec, 270, angle);
        }

        if (Format != null)
        {
          var txt = string.Format(Format, pct);

          var fnt = SystemFonts.TitleBar(10);
          var siz = context.Context.Graphics.MeasureString(fnt, txt);

          // As in the countdown, the label width is scaled to 45% of the frame width.
          var scl = 0.45f * frame.Width / siz.Width;
          siz *= scl;

          var pot = frame.Center;
          fnt = SystemFonts.TitleBar(10 * scl);
          context.Context.Graphics.DrawText(fnt, col, pot.X - 0.5f * siz.Width, pot.Y - 0.5f * siz.Height, txt);
        }
      }
    }

    #endregion

    #region undo redo

    public sealed class UndoRedoIcon : AbstractIcon
    {
      public UndoRedoIcon(bool undo = true, Kel colour = null) : base(IconType.Code)
      {
        ShowUndo = undo;
        ArrowColour = colour ?? Kel.Make(SpecialColour.ForegroundFirm);
      }

      public bool ShowUndo { get; set; }
      public Kel ArrowColour { get; set; }

      protected override void DrawInternal(IconContext context)
      {
        var Av = ArrowColour;
        if (Av is null)
          return;

        var A = Av.Resolve(context);

        var frame = context.Frame.ToInnerSquare();

        // Side flips the x offsets, so redo is the mirror image of undo.
        var side = ShowUndo ? +1 : -1;
        var mx = frame.MiddleX;
        var my = frame.MiddleY;
        var sc = frame.Width / 48.0f;
        var gx = context.Context.Graphics;

        // Stroke width and all coordinates are scaled from a 48-unit design grid to the actual
        // frame.
        using var p = new Pen(A, 6.0f * sc) { LineCap = PenLineCap.Round };

        var v = new PointF[]
        {
          new PointF(mx -  5.0f * sc * side, my - 17.0f * sc),
          new PointF(mx - 13.0f * sc * side, my -  9.0f * sc),
          new PointF(mx -  5.0f * sc * side, my -  1.0f * sc),
        };
        gx.DrawLines(p, v);

        var w = new PointF[]
        {
          new PointF(mx -  9.0f * sc * side, my -  9.0f * sc),
          new PointF(mx +  2.0f * sc * side, my -  9.0f * sc),
          new PointF(mx + 13.0f * sc * side, my +  2.0f * sc),
          new PointF(mx +  2.0f * sc * side, my + 13.0f * sc),
          new PointF(mx -  3.0f * sc * side, my + 13.0f * sc),
        };

        using (var arc = new GraphicsPath())
        {
          arc.AddLine(w[0], w[1]);
          arc.AddArc(ArcF.CreateThreePoint(w[1], w[2], w[3]));
          arc.AddLine(w[3], w[4]);

          gx.DrawPath(p, arc);
        }
      }
    }

    #endregion

    #region text icon

    private sealed class TextIcon : AbstractIcon
    {
      public TextIcon(string text, Kel colour, bool bold, bool italic, float scale) : base(IconType.Code)
      {
        // Whitespace-only text is stored as empty and draws nothing.
        Text = string.IsNullOrWhiteSpace(text) ? string.Empty : text;

        Colour = colour ?? throw new ArgumentNullException(nameof(colour));

        var s = FontStyle.None;
        if (bold)
          s |= FontStyle.Bold;
        if (italic)
          s |= FontStyle.Italic;

        Style = s;
        // Scale is clipped to 0.01..1, so text never exceeds the frame.
        Scale = scale.Clip(0.01f, 1.0f);
      }

      private Kel Colour { get; }
      private string Text { get; }
      private FontStyle Style { get; }
      private float Scale { get; }

      protected override void DrawInternal(IconContext context)
      {
        if (Text.Length == 0)
          return;

        if (context.FrameVisualSize < 1.0f)
          return;

        var Fn = StandardFonts.Sans(FontSize.Normal, Style);
        var Mr = context.Context.Graphics.MeasureString(Fn, Text);

        // The font is fitted by the tighter of the width and height ratios. For example, a 40 × 20
        // frame with 80 × 10 text gives min(0.5, 2) = 0.5, which is then multiplied by Scale.
        var s1 = context.Frame.Width / Mr.Width;
        var s2 = context.Frame.Height / Mr.Height;

        var sc = Scale * Math.Min(s1, s2);

        Mr *= sc;
        Fn = Fn.Resize(Fn.Size * sc);

        // The text is placed at 0.45 of its height rather than 0.5, shifting it slightly down from
        // true centre.
        var Pt = new PointF(context.Frame.MiddleX - 0.5f * Mr.Width, context.Frame.MiddleY - 0.45f * Mr.Height);

        var Cl = Colour.Resolve(context);

        context.Context.Graphics.DrawText(Fn, Cl, Pt, Text);
      }
    }

    #endregion

    #endregion

    #region activity

    /// <summary>
    /// Creates an activity icon.
    /// </summary>
    public static IIcon ActivityIcon()
    {
      var icon = new Builder(24);
      // The state value of 1.0 sets the inner disc radius from 5 down to 0 through the Nem range,
      // so the icon can animate from ring to solid dot.
      icon.State(new IconState(string.Empty, 0.0, 1.0, 1.0));
      using (var fill = icon.WithFill(SpecialColour.ForegroundFirm))
        icon.Circle(12, 12, 8);

      using (var fill = icon.WithFill(SpecialColour.Background))
        icon.Element(Cir.Make((Dot)new PointF(12, 12), Nem.Make(string.Empty, 0.0f, 1.0f, 5, 0)));

      return new VectorIcon(icon);
    }

    #endregion

    #region preview

    public static IIcon PreviewIcon()
    {
      var icon = new Builder(48);
      icon.State(new IconState(string.Empty, 0.0, 1.0, 1.0));

      var arc = Arc.Make3Pt(Dot.Make(4, 24), Dot.Make(24, 12), Dot.Make(44, 24));
      var lin = Arc.Make3Pt(Dot.Make(44, 24), Dot.Make(24, 32), Dot.Make(4, 24));

      using (var fill = icon.WithFill(SpecialColour.ForegroundFirm))
        icon.Circle(8, 24, 4);

      using (var edge = icon.WithEdge(SpecialColour.ForegroundFirm, 5))
        icon.Element(new Que(arc, lin));

      // The eye's pupil points move with the icon state between the two given positions.
      var a = Dot.Make(string.Empty, new PointF(15, 13), new PointF(21, 14));
      var b = Dot.Make(string.Empty, new PointF(25, 14), new PointF(25, 31));
      var c = Dot.Make(string.Empty, new PointF(35, 13), new PointF(29, 14));
      var ao = Arc.Make3Pt(a, b, c);
      var li = Lin.Make(c, a);

      using (var fill = icon.WithFill(SpecialColour.ForegroundFirm))
        icon.Element(new Que(ao, li));

      return new VectorIcon(icon);
    }

    #endregion

    #region pencaps

    public static IIcon PenCapIcon(PenLineCap cap)
    {
      switch (cap)
      {
        case PenLineCap.Butt: return AbstractIcon.FromName("FlatPenCap");
        case PenLineCap.Round: return AbstractIcon.FromName("RoundPenCap");
        case PenLineCap.Square: return AbstractIcon.FromName("SquarePenCap");
        // Unknown cap styles fall back to the flat cap icon.
        default: return AbstractIcon.FromName("FlatPenCap");
      }
    }

    #endregion

    #region gh2

    /// <summary>
    /// Returns the application icon as a GDI icon.
    /// </summary>
    public static System.Drawing.Icon Grasshopper2GdiIcon
    {
      get
      {
        var assembly = typeof(Folders).Assembly;
        var key = Folders.TryFindResourceUri(assembly, "GrasshopperTwo.ico");
        var ico = Folders.GetResourceAsBytes(assembly, key);

        // A missing resource yields null rather than an exception.
        if (ico is null)
          return null;

        using var stream = new System.IO.MemoryStream(ico);
        return new System.Drawing.Icon(stream);
      }
    }

    public static System.Drawing.Icon Grasshopper2IconModel
    {
      get
      {
        var assembly = typeof(Folders).Assembly;
        var key = Folders.TryFindResourceUri(assembly, "IconColourModel.ico");
        var ico = Folders.GetResourceAsBytes(assembly, key);

        if (ico is null)
          return null;

        using var stream = new System.IO.MemoryStream(ico);
        return new System.Drawing.Icon(stream);
      }
    }

    private static Eto.Drawing.Icon _gh2;

    /// <summary>
    /// Gets the application icon drawn at 64 pixels.
    /// This icon is cached locally.
    /// </summary>
    public static Eto.Drawing.Icon Grasshopper2Icon
    {
      get
      {
        // A disposed cached icon is dropped and rebuilt, so callers that dispose it do not break
        // later calls. The cache is not guarded against concurrent access.
        if (_gh2 != null && _gh2.IsDisposed)
          _gh2 = null;
        if (_gh2 != null)
          return _gh2;

        var vico = AbstractIcon.FromResource("GrasshopperLibrary", typeof(Folders));
        if (vico is null)
          return null;

        var sizes = new int[] { 64 };
        var frames = new IconFrame[sizes.Length];
        for (int i = 0; i < sizes.Length; i++)
        {
          // The icon is rendered at 64 px only; more sizes can be added to the array to give more
          // frames.
          var b = vico.DrawToBitmap(new Size(sizes[i], sizes[i]), 0, Colors.White);
          frames[i] = new IconFrame(1.0f, b);
        }

        _gh2 = new Eto.Drawing.Icon(frames);
        return _gh2;
      }
    }

    #endregion

    #region parameterprefabs

    /// <summary>
    /// Each modifier icon is loaded once and cached in its field. Concurrent first calls may load
    /// it more than once, and the last value written is kept.
    /// </summary>
    public static IIcon ModifierFlatten() { return _flatten ?? (_flatten = AbstractIcon.FromName("ModifierFlatten")); }
    public static IIcon ModifierGraft() { return _graft ?? (_graft = AbstractIcon.FromName("ModifierGraft")); }
    public static IIcon ModifierExpression() { return _expression ?? (_expression = AbstractIcon.FromName("ModifierExpression")); }
    public static IIcon ModifierRandomise() { return _randomise ?? (_randomise = AbstractIcon.FromName("ModifierRandomise")); }
    public static IIcon ModifierReverse() { return _reverse ?? (_reverse = AbstractIcon.FromName("ModifierReverse")); }
    public static IIcon ModifierSort() { return _sort ?? (_sort = AbstractIcon.FromName("ModifierSort")); }
    public static IIcon ModifierAssignMetas() { return _assignMetas ?? (_assignMetas = AbstractIcon.FromName("ModifierAssignMetas")); }
    public static IIcon ModifierRenumber() { return _renumber ?? (_renumber = AbstractIcon.FromName("ModifierRenumber")); }
    public static IIcon ModifierIncrement() { return _increment ?? (_increment = AbstractIcon.FromName("ModifierIncrement")); }
    public static IIcon ModifierSimplify() { return _simplify ?? (_simplify = AbstractIcon.FromName("ModifierSimplify")); }
    public static IIcon ModifierTrim() { return _trim ?? (_trim = AbstractIcon.FromName("ModifierTrim")); }
    public static IIcon ModifierRemoveNulls() { return _removeNulls ?? (_removeNulls = AbstractIcon.FromName("ModifierRemoveNulls")); }
    public static IIcon ModifierRemoveInvalid() { return _removeInvalid ?? (_removeInvalid = AbstractIcon.FromName("ModifierRemoveInvalid")); }
    public static IIcon ModifierRemoveEmpty() { return _removeEmpty ?? (_removeEmpty = AbstractIcon.FromName("ModifierRemoveEmpty")); }
    public static IIcon ModifierRemoveMetas() { return _removeMetas ?? (_removeMetas = AbstractIcon.FromName("ModifierRemoveMetas")); }
    public static IIcon ModifierUppercase() { return _uppercase ?? (_uppercase = AbstractIcon.FromName("ModifierUppercase")); }
    public static IIcon ModifierLowercase() { return _lowercase ?? (_lowercase = AbstractIcon.FromName("ModifierLowercase")); }
    public static IIcon ModifierNormalise() { return _normalise ?? (_normalise = AbstractIcon.FromName("ModifierNormalise")); }
    public static IIcon ModifierNegate() { return _negate ?? (_negate = AbstractIcon.FromName("ModifierNegate")); }
    public static IIcon ModifierNullToFalse() { return _nullToFalse ?? (_nullToFalse = AbstractIcon.FromName("ModifierNullToFalse")); }
    public static IIcon ModifierNullToTrue() { return _nullToTrue ?? (_nullToTrue = AbstractIcon.FromName("ModifierNullToTrue")); }
    public static IIcon ModifierUnitise() { return _unitise ?? (_unitise = AbstractIcon.FromName("ModifierUnitise")); }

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
    private static IIcon _normalise;
    private static IIcon _negate;
    private static IIcon _nullToFalse;
    private static IIcon _nullToTrue;
    private static IIcon _unitise;

    #endregion

    #region access

    static VectorIcon AccessTemplate(params IShape[] shapes)
    {
      var icon = new Builder(14);

      using (icon.WithFill(SpecialColour.Foreground))
      {
        foreach (var shape in shapes)
          icon.Element(shape);
      }

      return new VectorIcon(icon);
    }

    /// <summary>
    /// AccessTemplate2 strokes its shapes with a 2-unit edge, while AccessTemplate fills them. Both
    /// use a 14-unit grid.
    /// </summary>
    static VectorIcon AccessTemplate2(params IShape[] shapes)
    {
      var icon = new Builder(14);

      using (icon.WithEdge(SpecialColour.Foreground, 2))
      {
        foreach (var shape in shapes)
          icon.Element(shape);
      }

      return new VectorIcon(icon);
    }

    public static IIcon AccessItem()
    {
      var p0 = new CirSpan(new CircleF(7, 7, 3));
      return AccessTemplate(p0);
    }

    public static IIcon AccessTwig()
    {
      var p0 = new CirSpan(new CircleF(5, 9, 3));
      var p1 = new CirSpan(new CircleF(9.5f, 4.5f, 2.5f));
      return AccessTemplate(p0, p1);
    }

    public static IIcon AccessTree()
    {
      var p0 = new CirSpan(new CircleF(4, 10, 3));
      var p1 = new CirSpan(new CircleF(10.5f, 7.5f, 2.5f));
      var p2 = new CirSpan(new CircleF(5.5f, 3.5f, 2.5f));
      return AccessTemplate(p0, p1, p2);
    }

    #endregion
  }
}

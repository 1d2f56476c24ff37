/*
 * Draws the parts of an interactive function graph onto an Eto drawing context. Frame maps world
 * coordinates to pixels inside Frame.Boundary. It draws grips and their guide flourishes for
 * vector arguments, the speech-balloon capsule holding scalar sliders, asymptotes, graph polylines
 * and filled areas, and referent wires. Thickness, GripSize and ObscureDashPattern are shared size
 * settings that MakeCompact and MakeSpacious switch between. Capsule measurements are cached per
 * FunctionArguments for the lifetime of this object. UIs is enumerated by LocateAnchor and
 * ReferentFamily, so it has to be assigned before scalars whose anchor or referent must be
 * resolved are drawn.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper2.UI.Graphing
{
  public class FunctionGraphics
  {
    /// <summary>
    /// Shade indexes passed to OpenColor.Create with a referent's Tint family, for the background,
    /// the name and the prefix label.
    /// </summary>
    private const int ReferentBackShade = 2;
    private const int ReferentNameShade = 9;
    private const int ReferentLabelShade = 6;
    public int Thickness = 3;
    public int GripSize = 4;
    public float[] ObscureDashPattern = new float[] { 2.0f, 1 };
    /// <summary>
    /// Filled lazily by MeasureCapsule and never cleared here, so the first measurement of each
    /// FunctionArguments is reused on every later draw.
    /// </summary>
    private readonly Dictionary<FunctionArguments, ScalarLayout.CapsuleMetrics> _capsuleMetrics = new Dictionary<FunctionArguments, ScalarLayout.CapsuleMetrics>();
    internal FunctionGraphics(Eto.Drawing.Context context, Eto.Forms.FrameF frame)
    {
      // A null context throws at once; Frame is stored as given.
      Context = context ?? throw new ArgumentNullException(nameof(context));
      Frame = frame;
      // A back colour that is fully transparent (alpha 0) falls back to white.
      Background = Context.BackColour.A > 0 ? Context.BackColour : global::Eto.Drawing.Colors.White;
    }
    internal IEnumerable<FunctionUi> UIs
    {
      get;
      set;
    }
    public Eto.Forms.FrameF Frame { get; }
    public global::Eto.Drawing.Color Background { get; set; }
    public double UnitsPerPixel
    {
      // Averages both axis scales, e.g. X at 0.02 and Y at 0.04 units per pixel gives 0.03.
      get => 0.5 * Frame.X.UnitsPerPixel + 0.5 * Frame.Y.UnitsPerPixel;
    }
    /// <summary>
    /// Converts a world direction to an angle in pixel space by scaling each component by its own
    /// axis. The Y component is negated, so with equal scales the world direction (1, 1) gives
    /// atan2(-1, 1) = -45°, up and to the right on screen.
    /// </summary>
    private double PixelAngle(Vector2d direction)
    {
      var x = direction.X / Frame.X.UnitsPerPixel;
      return Math.Atan2(-direction.Y / Frame.Y.UnitsPerPixel, x);
    }
    public Eto.Drawing.Context Context { get; }
    public static global::Eto.Drawing.Font ScalarFont => Eto.Drawing.StandardFonts.Sans(Eto.Drawing.FontSize.Normal);

    public void MakeCompact()
    {
      Thickness = 2;
      GripSize = 3;
      ObscureDashPattern = new float[] { 1.5f, 0.5f };
    }
    public void MakeSpacious()
    {
      Thickness = 3;
      GripSize = 4;
      ObscureDashPattern = new float[] { 3, 1 };
    }
    /// <summary>
    /// Draws one vector grip in the chosen shape, dark orange when selected. It also resets
    /// vector.Bounds to a fixed 12 x 12 pixel box centred on the grip, independent of GripSize.
    /// </summary>
    public void DrawGrip(VectorArgument vector, FunctionArguments args, global::Eto.Drawing.Color colour)
    {
      var edge = (vector.Selected ? global::Eto.Drawing.Colors.DarkOrange : colour);
      var gap = (vector.Selected ? global::Eto.Drawing.Colors.Gold : global::Eto.Drawing.Colors.White);

      vector.Bounds = global::Eto.Drawing.RectangleF.FromCenter(Frame.ToBoundary(vector.Location), new global::Eto.Drawing.SizeF(12, 12));

      switch (vector.Shape)
      {
        case GripShape.Cross:
          DrawCross(GripSize, vector.Location, edge);
          break;
        case GripShape.SolidDisc:
          DrawSolidDisc(GripSize, vector.Location, edge);
          break;
        case GripShape.OpenDisc:
          DrawOpenDisc(GripSize + 1, vector.Location, gap, edge);
          break;
        case GripShape.SolidDiamond:
          DrawSolidDiamond(GripSize + 1, vector.Location, edge);
          break;
        case GripShape.OpenDiamond:
          DrawOpenDiamond(GripSize + 2, vector.Location, gap, edge);
          break;
        case GripShape.SolidArrow:
          {
            // Arrow grips need the parent vector to get a direction. The arrow points away from
            // the parent, along Location - parent.Location, and falls back to a diamond when
            // FindVector finds no parent.
            var parent = args.FindVector(vector.Parent);

            if (parent == null)
            {
              DrawSolidDiamond(GripSize + 1, vector.Location, edge);
            }
            else
            {
              DrawSolidArrow(GripSize + 4, vector.Location, vector.Location - parent.Location, edge);
            }
          }
          break;
        case GripShape.OpenArrow:
          {
            var parent = args.FindVector(vector.Parent);

            if (parent == null)
            {
              DrawOpenDiamond(GripSize + 5, vector.Location, gap, edge);
            }
            else
            {
              DrawOpenArrow(GripSize + 5, vector.Location, vector.Location - parent.Location, gap, edge);
            }
          }
          break;
      }
    }
    /// <summary>
    /// Draws every guide flourish whose flag is set on the vector, in the order of the GripFlourish
    /// values. Flourishes based on the parent are skipped when FindVector returns null.
    /// </summary>
    public void DrawFlourish(VectorArgument vector, FunctionArguments args, global::Eto.Drawing.Color colour)
    {
      if (vector.Selected)
        colour = global::Eto.Drawing.Colors.DarkOrange;

      var parent = args.FindVector(vector.Parent);

      foreach (GripFlourish flourish in Enum.GetValues(typeof(GripFlourish)))
      {
        if (vector.Flourish.HasFlag(flourish))
        {
          switch (flourish)
          {
            case GripFlourish.HorizontalAxis:
              DrawHorizontalAxis(vector.Location, colour);
              break;
            case GripFlourish.VerticalAxis:
              DrawVerticalAxis(vector.Location, colour);
              break;
            case GripFlourish.LineFromParent:
              if (parent != null)
                DrawLine(vector.Location, parent.Location, colour);
              break;
            // The circle has the segment from vector to parent as its diameter.
            case GripFlourish.CircleFromParent:
              if (parent != null)
                DrawCircle(vector.Location, parent.Location, colour);
              break;
            // The circle is centred on the parent, and its radius is the distance from the parent
            // to the vector.
            case GripFlourish.CircleAroundParent:
              if (parent != null)
                DrawCircle(parent.Location, vector.Location.DistanceTo(parent.Location), colour);
              break;
            case GripFlourish.BoxFromParent:
              if (parent != null)
                DrawBox(parent.Location, vector.Location, colour);
              break;
            // The box is centred on the parent, with the offset as half-extent. A parent at (0,0)
            // and a vector at (2,1) give a box from (-2,-1) to (2,1).
            case GripFlourish.BoxAroundParent:
              if (parent != null)
                DrawBox(parent.Location, vector.Location - parent.Location, colour);
              break;
          }
        }
      }
    }

    public void DrawScalars(FunctionArguments args, global::Eto.Drawing.Color colour)
    {
      // Layout must run first, because ScalarCapsule unions the Layout.Bounds that it assigns.
      // When there are no scalars, nothing is painted.
      LayoutScalars(args);

      if (!ScalarCapsule(args, out var balloon))
      {
        return;
      }

      // Painting order sets the layering. Referent tints lie under the shadow, sliders and link
      // grips lie above it, and the outline goes on top of everything.
      DrawScalarCapsuleBackground(args, balloon);
      DrawScalarReferents(args);
      DrawScalarCapsuleShadow(balloon);
      DrawScalarSliders(args, colour);
      DrawScalarLinkGrips(args);
      DrawScalarCapsuleForeground(balloon);
    }

    private ScalarLayout.CapsuleMetrics MeasureCapsule(FunctionArguments args)
    {
      if (_capsuleMetrics.TryGetValue(args, out var cached))
        return cached;

      var measured = ScalarLayout.Measure(args, ScalarFont);
      _capsuleMetrics[args] = measured;
      return measured;
    }

    /// <summary>
    /// Stacks the scalars top to bottom at one shared capsule width. The first scalar's parent
    /// gives the anchor, and each later scalar starts at the previous one's bottom edge.
    /// </summary>
    private void LayoutScalars(FunctionArguments args)
    {
      var capsule = MeasureCapsule(args);
      var width = capsule.Width;
      var anchor = global::Eto.Drawing.Point.Empty;
      var seededAnchor = false;
      var extremeTop = int.MaxValue;
      var extremeBottom = int.MinValue;

      foreach (var scalar in args.AllScalars)
      {
        if (!seededAnchor)
        {
          anchor = LocateAnchor(scalar.Parent, args);
          seededAnchor = true;
        }

        scalar.Layout.Arrange(anchor, width);

        var bounds = scalar.Layout.Bounds;
        scalar.Bounds = bounds;

        if (bounds.Top < extremeTop) extremeTop = bounds.Top;
        if (bounds.Bottom > extremeBottom) extremeBottom = bounds.Bottom;

        anchor.Y = bounds.Bottom;
      }

      // Clip-shift: if any scalar would extend past the Frame boundary,
      // shift them all together so the extreme fits.
      var frameRect = Frame.Boundary.ToRectangle();
      var shift = 0;

      if (extremeTop < frameRect.Top)
      {
        shift = frameRect.Top - extremeTop;
      }
      else if (extremeBottom > frameRect.Bottom)
      {
        shift = frameRect.Bottom - extremeBottom;
      }

      // Every scalar is re-arranged from its Layout.Pivot moved by shift, even when shift is 0,
      // and Bounds is copied again afterwards.
      foreach (var scalar in args.AllScalars)
      {
        scalar.Layout.Arrange(scalar.Layout.Pivot.Move(0, shift), width);
        scalar.Bounds = scalar.Layout.Bounds;
      }
    }
    /// <summary>
    /// Returns the pixel point under which the capsule hangs: below a parent vector's grip with a 5
    /// pixel gap, or directly below a parent scalar.
    /// </summary>
    private global::Eto.Drawing.Point LocateAnchor(int index, FunctionArguments args)
    {
      var argument = args[index];

      // No argument at index: the capsule is placed under the function curve itself. UIs are
      // walked in order, and each earlier UI with grips on and at least one scalar pushes the
      // offset right by its capsule width plus 10. Widths 120 and 80 give offset 210, so x is 215.
      if (argument == null)
      {
        var offset = 0;

        foreach (var ui in UIs)
        {
          if (ReferenceEquals(ui.Arguments, args))
          {
            var x = offset + 5;

            var capsule = MeasureCapsule(args);
            // The capsule's horizontal centre in pixels is turned into a parameter, and the
            // function is evaluated there to find the curve height.
            var linkX = x + capsule.Width / 2;
            var domain = Frame.X;
            var parameter = domain.ParameterAt(linkX);
            var y = ui.Function.Y(parameter);

            // A NaN or infinite y becomes 0, and the value is then clamped so that the pixel
            // conversion by ToPoint gets a bounded number.
            if (double.IsNaN(y) || double.IsInfinity(y))
            {
              y = 0;
            }

            y = y.Clip(-1073741824, 1073741823);
            var point = Frame.ToBoundary(new Point2d(parameter, y)).Move(0, 5).ToPoint();
            // The X of the converted point is replaced by linkX, so the anchor sits exactly at the
            // capsule's centre column.
            point.X = linkX;
            return point;
          }

          if (ui.GripsOn && (ui.Arguments.ScalarCount > 0))
          {
            var u = offset;
            offset = u + (MeasureCapsule(ui.Arguments).Width + 10);
          }
        }

        // Frame centre is the fallback when args belongs to none of the UIs.
        return Frame.Boundary.Center.ToPoint();
      }

      if (argument.IsVector)
      {
        return argument.Bounds.MiddleBottom.Move(0, 5).ToPoint();
      }

      return argument.Bounds.MiddleBottom.ToPoint();
    }
    // Computes the overall capsule rectangle by unioning every scalar's
    // Layout.Bounds. Returns false when the FunctionArguments has no scalars.
    private static bool ScalarCapsule(FunctionArguments args, out global::Eto.Drawing.Rectangle capsule)
    {
      capsule = global::Eto.Drawing.Rectangle.Empty;
      var first = true;

      foreach (var scalar in args.AllScalars)
      {
        if (first)
        {
          capsule = scalar.Layout.Bounds;
          first = false;
        }
        else
        {
          capsule.Union(scalar.Layout.Bounds);
        }
      }

      return !first;
    }

    // Paints the speech balloon shape, its content band and tip, and dashed
    // separators between the scalars.
    private void DrawScalarCapsuleBackground(FunctionArguments args, global::Eto.Drawing.Rectangle balloon)
    {
      var rect = ScalarLayout.Balloon(balloon);
      var content = ScalarLayout.Content(balloon);
      var shade = new Grasshopper2.UI.Skinning.Shade(global::Eto.Drawing.Colors.White);

      Context.Graphics.DrawShape(rect, shade.WithEdge(global::Eto.Drawing.Colors.Transparent));
      Context.Graphics.FillRectangle(shade.Apex.Darken(0.1f), content.Bounds);
      Context.Graphics.FillPolygon(shade.Apex.Darken(0.1f), ScalarLayout.BalloonTip(rect));

      using (var dash = new global::Eto.Drawing.Pen(shade.Edge, 1))
      {
        dash.SetDash(2, 2);

        foreach (var scalar in args.AllScalars)
        {
          var y = (float) scalar.Layout.Bounds.Bottom;

          // A scalar whose bottom lies on or outside the balloon's top or bottom gets no
          // separator. This includes the last scalar in the stack, whose bottom is the balloon's
          // bottom.
          if (y <= balloon.Top || y >= balloon.Bottom)
            continue;

          Context.Graphics.DrawLine(dash, content.Bounds.Left, y, content.Bounds.Right, y);
        }
      }
    }
    // Maps a referent scalar's ReferentId back to that UI's Tint family.
    // Falls back to Gray when the referent cannot be resolved.
    private Grasshopper2.Eto.Drawing.OpenColor.Family ReferentFamily(ScalarArgument scalar)
    {
      if (scalar.ReferentId != Guid.Empty)
      {
        // Linear search by Id; the first UI that matches supplies the family.
        foreach (var ui in UIs)
        {
          if (ui.Id == scalar.ReferentId)
            return ui.Tint;
        }
      }

      return Grasshopper2.Eto.Drawing.OpenColor.Family.Gray;
    }

    // Paints each referent scalar's bounds with the referent function's Tint
    // family. Drawn under the capsule shadow.
    private void DrawScalarReferents(FunctionArguments args)
    {
      var capsule = MeasureCapsule(args);

      foreach (var scalar in args.AllScalars)
      {
        // Only referenced scalars are tinted; DrawScalarSliders skips these same scalars, so the
        // tint and the name show in the slider's place.
        if (!scalar.IsReferenced)
          continue;

        var family = ReferentFamily(scalar);
        var bounds = scalar.Layout.SliderBounds;
        Context.Graphics.FillRectangle(Grasshopper2.Eto.Drawing.OpenColor.Create(family, ReferentBackShade), bounds);

        // The text starts 6 pixels in from the slider's left. The prefix ends right-aligned at
        // PrefixColumn, and the referent name starts left-aligned 4 pixels past that column.
        global::Eto.Drawing.PointF nameAnchor = bounds.MiddleLeft.Move(6, 0);
        Context.Graphics.DrawAnchoredText(ScalarFont, Grasshopper2.Eto.Drawing.OpenColor.Create(family, ReferentLabelShade), ScalarLayout.ReferentPrefix(scalar), Grasshopper2.Extensions.TextAnchor.CentreRight, nameAnchor.Move(capsule.PrefixColumn, 0));
        Context.Graphics.DrawAnchoredText(ScalarFont, Grasshopper2.Eto.Drawing.OpenColor.Create(family, ReferentNameShade), scalar.ReferentName, Grasshopper2.Extensions.TextAnchor.CentreLeft, nameAnchor.Move(capsule.PrefixColumn + 4, 0));
      }
    }

    // Paints the inside left and inside right shadow across the
    // Content rectangle, the content inside the Speech Balloon.
    private void DrawScalarCapsuleShadow(global::Eto.Drawing.Rectangle balloon)
    {
      // Inner shadow along the Content's left and right edges.
      var content = ScalarLayout.Content(balloon);
      Context.Graphics.DrawInsideShadow(content.Bounds, Grasshopper2.Extensions.ShadowEdge.Right | Grasshopper2.Extensions.ShadowEdge.Left, Grasshopper2.Extensions.ShadowSize.Medium);
    }

    // Delegates Sliders drawing to each Argument.Slider set by ScalarLayout.Arrange.
    // Referenced scalars are skipped and the rails are hidden.
    private void DrawScalarSliders(FunctionArguments args, global::Eto.Drawing.Color colour)
    {
      foreach (var scalar in args.AllScalars)
      {
        if (scalar.IsReferenced)
          continue;

        // The font is assigned only when it is a different instance from the one ScalarFont
        // returns.
        if (!ReferenceEquals(scalar.Layout.Slider.Font, ScalarFont))
        {
          scalar.Layout.Slider.Font = ScalarFont;
        }

        // Grips take the caller's colour, so sliders match the function being drawn.
        scalar.Layout.Slider.GripColour = colour;
        scalar.Layout.Slider.RailDisplay = Grasshopper2.UI.Slider.SliderRailDisplay.None;
        scalar.Layout.Slider.Draw(Context);
      }
    }

    // Draws the Link semi-circle grip for each scalar whose CanBeReferenced is
    // true, centred on its Link bounds: a black right semicircle with a
    // smaller white one on top. Scalars that cannot be referenced get no grip.
    private void DrawScalarLinkGrips(FunctionArguments args)
    {
      foreach (var scalar in args.AllScalars)
      {
        if (!scalar.CanBeReferenced)
          continue;

        var center = scalar.Layout.LinkBounds.Center;

        // Radii 4 and 3 leave a 1 pixel black rim around the white centre.
        var outer = new Grasshopper2.Eto.Drawing.CircleF(center, 4);
        var inner = new Grasshopper2.Eto.Drawing.CircleF(center, 3);

        Context.Graphics.FillRightSemiCircle(global::Eto.Drawing.Colors.Black, outer);
        Context.Graphics.FillRightSemiCircle(global::Eto.Drawing.Colors.White, inner);
      }
    }

    // Outlines the speech balloon and draws the left and right edges of the
    // content rectangle. Base colour is white.
    private void DrawScalarCapsuleForeground(global::Eto.Drawing.Rectangle balloon)
    {
      var rect = ScalarLayout.Balloon(balloon);
      var content = ScalarLayout.Content(balloon);
      var shade = new Grasshopper2.UI.Skinning.Shade(global::Eto.Drawing.Colors.White);

      using (var outline = ScalarLayout.BalloonOutline(rect))
      {
        Context.Graphics.DrawPath(shade.Edge, outline);
      }

      Context.Graphics.DrawLine(shade.Edge, content.Bounds.TopLeft, content.Bounds.BottomLeft);
      Context.Graphics.DrawLine(shade.Edge, content.Bounds.TopRight, content.Bounds.BottomRight);
    }

    public void DrawAsymptote(global::Eto.Drawing.Color colour, double x)
    {
      // The two points at world x, with y of -10 and 10, define a vertical line, and
      // DrawLineThroughBox receives it together with Frame.Boundary.
      var a = new Point2d(x, -10);
      var b = new Point2d(x, 10);

      DrawAsymptote(colour, a, b);
    }
    public void DrawAsymptote(global::Eto.Drawing.Color colour, Line line)
    {
      // Z is dropped; only the XY projection of the line is used.
      DrawAsymptote(colour, line.From.To2d(), line.To.To2d());
    }
    public void DrawAsymptote(global::Eto.Drawing.Color colour, Point2d point0, Point2d point1)
    {
      var p0 = Frame.ToBoundary(point0);
      var p1 = Frame.ToBoundary(point1);
      
      using (var pen = new global::Eto.Drawing.Pen(colour))
      {
        pen.DashStyle = new global::Eto.Drawing.DashStyle(0, new float[] { 4.0f, 4.0f });

        Context.Graphics.DrawLineThroughBox(Frame.Boundary, pen, p0, p1);
      }
    }

    /// <summary>
    /// Returns a new pen that the caller owns and must dispose; every caller in this class does so
    /// with using.
    /// </summary>
    public global::Eto.Drawing.Pen FlourishPen(global::Eto.Drawing.Color colour)
    {
      var pen = new global::Eto.Drawing.Pen(colour, 2.0f);
      pen.DashStyle = new global::Eto.Drawing.DashStyle(0, new float[] { 2.0f, 2.0f });
      pen.LineCap = global::Eto.Drawing.PenLineCap.Round;
      pen.LineJoin = global::Eto.Drawing.PenLineJoin.Round;

      return pen;
    }
    /// <summary>
    /// Draws two diagonals whose half-length is size pixels, with a pen half as wide. Size 4 gives
    /// 8 x 8 pixel strokes that are 2 pixels thick.
    /// </summary>
    public void DrawCross(float size, Point2d point, global::Eto.Drawing.Color fill)
    {
      var p = Frame.ToBoundary(point);
      var r = size;

      using (var pen = new global::Eto.Drawing.Pen(fill, 0.5f * size))
      {
        Context.Graphics.DrawLine(pen, p.X - r, p.Y - r, p.X + r, p.Y + r);
        Context.Graphics.DrawLine(pen, p.X - r, p.Y + r, p.X + r, p.Y - r);
      }
    }
    /// <summary>
    /// Draws a ring 2 pixels wide: an edge disc of radius size with a fill disc of radius size - 2
    /// on top. The open disc grip at GripSize 4 has radii 5 and 3.
    /// </summary>
    public void DrawOpenDisc(float size, Point2d point, global::Eto.Drawing.Color fill, global::Eto.Drawing.Color edge)
    {
      var p = Frame.ToBoundary(point);
      Context.Graphics.FillCircle(edge, new Grasshopper2.Eto.Drawing.CircleF(p, size));
      Context.Graphics.FillCircle(fill, new Grasshopper2.Eto.Drawing.CircleF(p, size - 2));
    }
    public void DrawSolidDisc(float size, Point2d point, global::Eto.Drawing.Color fill)
    {
      var p = Frame.ToBoundary(point);
      Context.Graphics.FillCircle(fill, new Grasshopper2.Eto.Drawing.CircleF(p, size));
    }
    /// <summary>
    /// The same 2 pixel ring construction as DrawOpenDisc, but with diamonds.
    /// </summary>
    public void DrawOpenDiamond(float size, Point2d point, global::Eto.Drawing.Color fill, global::Eto.Drawing.Color edge)
    {
      var p = Frame.ToBoundary(point);
      Context.Graphics.FillDiamond(edge, p, (size));
      Context.Graphics.FillDiamond(fill, p, (size - 2));
    }
    public void DrawSolidDiamond(float size, Point2d point, global::Eto.Drawing.Color fill)
    {
      var p = Frame.ToBoundary(point);
      Context.Graphics.FillDiamond(fill, p, (size));
    }
    /// <summary>
    /// Draws a triangle whose tip lies size pixels along the pixel angle and whose two back corners
    /// lie size/2 pixels away at ±120° from that angle. At size 9 the tip is 9 pixels ahead, the
    /// back corners are 4.5 pixels back, and the outline pen is 1.8 pixels wide with mitred
    /// corners.
    /// </summary>
    public void DrawOpenArrow(float size, Point2d point, Vector2d direction, global::Eto.Drawing.Color fill, global::Eto.Drawing.Color edge)
    {
      var angle = PixelAngle(direction);
      var cut = RhinoMath.ToRadians(120);

      var p = Frame.ToBoundary(point);
      var r = (size);
      var r2 = (size / 2);

      var p0 = p + new global::Eto.Drawing.SizeF(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
      var p1 = p + new global::Eto.Drawing.SizeF(r2 * (float)Math.Cos(angle + cut), r2 * (float)Math.Sin(angle + cut));
      var p2 = p + new global::Eto.Drawing.SizeF(r2 * (float)Math.Cos(angle - cut), r2 * (float)Math.Sin(angle - cut));

      Context.Graphics.FillPolygon(fill, new[] { p0, p1, p2 });

      using (var pen = new global::Eto.Drawing.Pen(edge, size / 5))
      {
        pen.LineJoin = global::Eto.Drawing.PenLineJoin.Miter;
        Context.Graphics.DrawPolygon(pen, new[] { p0, p1, p2 });
      }
    }
    public void DrawSolidArrow(float size, Point2d point, Vector2d direction, global::Eto.Drawing.Color fill)
    {
      var angle = PixelAngle(direction);
      var cut = RhinoMath.ToRadians(120);

      var p = Frame.ToBoundary(point);
      var r = (size);
      var r2 = (size / 2);

      var p0 = p + new global::Eto.Drawing.SizeF(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
      var p1 = p + new global::Eto.Drawing.SizeF(r2 * (float)Math.Cos(angle + cut), r2 * (float)Math.Sin(angle + cut));
      var p2 = p + new global::Eto.Drawing.SizeF(r2 * (float)Math.Cos(angle - cut), r2 * (float)Math.Sin(angle - cut));

      Context.Graphics.FillPolygon(fill, new[] { p0, p1, p2 });
    }
    /// <summary>
    /// Draws at the point's pixel Y, with the ends placed 10 pixels beyond the left and right sides
    /// of the boundary.
    /// </summary>
    public void DrawHorizontalAxis(Point2d point, global::Eto.Drawing.Color edge)
    {
      var p = Frame.ToBoundary(point);
      var p0 = p;
      var p1 = p;

      p0.X = Frame.Boundary.Left - 10;
      p1.X = Frame.Boundary.Right + 10;

      using (var pen = FlourishPen(edge))
      {
        Context.Graphics.DrawLine(pen, p0, p1);
      }
    }
    /// <summary>
    /// Draws at the point's pixel X, with the ends taken from the boundary's Bottom and Top offset
    /// by 10 pixels.
    /// </summary>
    public void DrawVerticalAxis(Point2d point, global::Eto.Drawing.Color edge)
    {
      var p = Frame.ToBoundary(point);
      var p0 = p;
      var p1 = p;

      p0.Y = Frame.Boundary.Bottom - 10;
      p1.Y = Frame.Boundary.Top + 10;

      using (var pen = FlourishPen(edge))
      {
        Context.Graphics.DrawLine(pen, p0, p1);
      }
    }
    public void DrawLine(Point2d point0, Point2d point1, global::Eto.Drawing.Color edge)
    {
      using (var pen = FlourishPen(edge))
      {
        DrawLine(point0, point1, pen);
      }
    }
    /// <summary>
    /// The caller keeps ownership of the pen; it is not disposed here.
    /// </summary>
    public void DrawLine(Point2d point0, Point2d point1, global::Eto.Drawing.Pen edge)
    {
      var p0 = Frame.ToBoundary(point0);
      var p1 = Frame.ToBoundary(point1);

      Context.Graphics.DrawLine(edge, p0, p1);
    }
    public void DrawInfiniteLine(Point2d point0, Point2d point1, global::Eto.Drawing.Color edge)
    {
      var p0 = Frame.ToBoundary(point0);
      var p1 = Frame.ToBoundary(point1);

      using (var pen = FlourishPen(edge))
      {
        Context.Graphics.DrawLineThroughBox(Frame.Boundary, pen, p0, p1);
      }
    }
    /// <summary>
    /// Treats the two points as opposite ends of a diameter: (0,0) and (4,0) give centre (2,0) and
    /// radius 2.
    /// </summary>
    public void DrawCircle(Point2d point0, Point2d point1, global::Eto.Drawing.Color edge)
    {
      var centre = 0.5 * (point0 + point1);
      var radius = 0.5 * point0.DistanceTo(point1);

      DrawCircle(centre, radius, edge);
    }
    public void DrawCircle(Point2d centre, double radius, global::Eto.Drawing.Color edge)
    {
      var p = Frame.ToBoundary(centre);
      // The world radius is scaled by the X axis alone, so the result is a round pixel circle even
      // when the two axis scales differ.
      radius /= Frame.X.UnitsPerPixel;

      using (var pen = FlourishPen(edge))
      {
        Context.Graphics.DrawCircle(pen, new Grasshopper2.Eto.Drawing.CircleF(p, (float)radius));
      }
    }
    /// <summary>
    /// Corners are normalised with min and max, so any pair of opposite corners, in any order,
    /// gives the same rectangle.
    /// </summary>
    public void DrawBox(Point2d point0, Point2d point1, global::Eto.Drawing.Color edge)
    {
      var p0 = Frame.ToBoundary(point0);
      var p1 = Frame.ToBoundary(point1);
      var x0 = Math.Min(p0.X, p1.X);
      var x1 = Math.Max(p0.X, p1.X);
      var y0 = Math.Min(p0.Y, p1.Y);
      var y1 = Math.Max(p0.Y, p1.Y);

      var r = new global::Eto.Drawing.RectangleF(x0, y0, x1 - x0, y1 - y0);

      using (var pen = FlourishPen(edge))
      {
        Context.Graphics.DrawRectangle(pen, r);
      }
    }
    /// <summary>
    /// Here span is a half-extent, so the box is twice span wide and tall around centre.
    /// </summary>
    public void DrawBox(Point2d centre, Vector2d span, global::Eto.Drawing.Color edge)
    {
      var p0 = centre - span;
      var p1 = centre + span;

      DrawBox(p0, p1, edge);
    }

    /// <summary>
    /// Uses the current Thickness as the pen width; the pen is disposed after drawing.
    /// </summary>
    public void DrawGraph(Point2d[] points, global::Eto.Drawing.Color edge)
    {
      using (var pen = new global::Eto.Drawing.Pen(edge, Thickness))
      {
        DrawGraph(points, pen);
      }
    }
    public void DrawGraph(Point2d[] points, global::Eto.Drawing.Pen edge)
    {
      var p = points.Convert(a => Frame.ToBoundary(a));

      // Only Y is clamped, to 10000 pixels beyond the frame, so very large function values stay
      // bounded in pixel space while the line still leaves the view.
      var t = Frame.Boundary.Top - 10000;
      var b = Frame.Boundary.Bottom + 10000;

      for (var i = 0; i < p.Length; i++)
      {
        if (p[i].Y < t)
        {
          p[i].Y = t;
        }
        else if (p[i].Y > b)
        {
          p[i].Y = b;
        }
      }

      Context.Graphics.DrawLines(edge, p);
    }
    /// <summary>
    /// Builds one closed polygon: lower from first to last, then upper in reverse. Lower [a,b,c]
    /// and upper [d,e,f] give a,b,c,f,e,d. The two arrays may differ in length.
    /// </summary>
    public void DrawGraphArea(Point2d[] lower, Point2d[] upper, global::Eto.Drawing.Color fill)
    {
      var p0 = lower.Convert(a => Frame.ToBoundary(a));
      var p1 = upper.Convert(a => Frame.ToBoundary(a));

      var count = p0.Length;
      Array.Resize(ref p0, p0.Length + p1.Length);
      Array.Reverse(p1);
      Array.Copy(p1, 0, p0, count, p1.Length);

      Context.Graphics.FillPolygon(fill, p0);
    }

    // Geometry for the referent-to-scalar wire: a cubic Bezier whose inner
    // control points stay level with the source, so the wire leaves the
    // source horizontally before bending towards the target.
    internal static Grasshopper2.Eto.Drawing.BezierF ReferentWireShape(global::Eto.Drawing.PointF source, global::Eto.Drawing.PointF target)
    {
      // The wire starts 2 pixels right of the source. The inner control points sit at 30% and 70%
      // of the horizontal span, all at the source's Y. Source (100,50) and target (200,80) give
      // controls (131.4,50) and (170.6,50), ending at (200,80).
      var c0 = source.X + 2;
      var c1 = source.Y;
      var c2 = target.Y;
      var c3 = target.X;

      var k0 = 0.7f * c0 + (0.3f) * c3;
      var k3 = 0.3f * c0 + (0.7f) * c3;

      return new Grasshopper2.Eto.Drawing.BezierF(c0, c1, k0, c1, k3, c1, c3, c2);
    }

    internal void DrawReferentWire(global::Eto.Drawing.PointF source, global::Eto.Drawing.PointF target, global::Eto.Drawing.Color colour, bool dashed)
    {
      // A fully transparent colour draws nothing and skips building the curve.
      if (colour.A.Equals(0.0f))
        return;

      var bezier = ReferentWireShape(source, target);

      using (var pen = new global::Eto.Drawing.Pen(colour, 3))
      {
        if (dashed)
          pen.SetDash(2, 2);

        Context.Graphics.DrawBezier(pen, bezier.Reverse());
        // A filled dot of radius 4 marks the curve's end point P3, which is the target.
        Context.Graphics.FillCircle(colour, new Grasshopper2.Eto.Drawing.CircleF(bezier.P3, 4));
      }
    }
  }
}

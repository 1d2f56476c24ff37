/*
 * Computes the screen geometry of an xy chromaticity diagram inside a square frame and draws its
 * layers with an Eto-based drawing context. The constructor maps the spectral locus, the Planckian
 * locus, their labelled marks and the three gamut corners once into a unit rectangle derived from
 * the frame. The Draw methods only read these arrays, so they can be called in any order. The two
 * static methods work in chromaticity units rather than drawing units, and clamp a picked x,y
 * either to the spectral outline or to the plotted grid.
 */
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Rhino.Geometry;
using System;
using System.Linq;
using Spatial = Grasshopper2.Geometry.SpatialTree;

namespace Grasshopper2.UI.ColourPicker.Models
{
  using Eto = global::Eto;

  /// <summary>
  /// Holds drawing-space points computed for a single frame; nothing changes after construction, so
  /// a different frame needs a new instance.
  /// </summary>
  public sealed class YxyDiagramGeometry
  {
    #region Constants
    /// <summary>
    /// The grid starts this far from the frame's left edge, and each 0.1 of chromaticity spans this
    /// fraction of the grid height.
    /// </summary>
    private const float OneNinth = 1.0f / 9.0f;

    /// <summary>
    /// Cached motif for DrawGamutExcession when strength is left at 0.1; its alpha equals that
    /// default.
    /// </summary>
    private static readonly Motif _hatchGamut = new Motif(MotifFlavour.Lines, MotifStrength.Medium, new Eto.Drawing.Color(0.0f, 0.0f, 0.0f, 0.1f));
    /// <summary>
    /// Darker hatch for the grid corner beyond x + y = 1.1.
    /// </summary>
    private static readonly Motif _hatchTriangle = new Motif(MotifFlavour.Lines, MotifStrength.Medium, new Eto.Drawing.Color(0.0f, 0.0f, 0.0f, 0.2f));
    #endregion

    #region Fields
    /// <summary>
    /// Red, green and blue corners, in that order, as read by the Gamut properties and
    /// DrawGamutBoundary.
    /// </summary>
    private readonly Eto.Drawing.PointF[] _gamut;
    private readonly Eto.Drawing.PointF[] _spectralLocus;
    private readonly Eto.Drawing.PointF[] _planckianLocus;
    private readonly ColourConversions.SpectralLocus[] _spectralLoci;
    private readonly ColourConversions.PlanckianLocus[] _planckianLoci;
    #endregion

    #region Static API
    /// <summary>
    /// Built on the first call and then shared by every caller; it is in chromaticity units, not
    /// drawing units.
    /// </summary>
    private static Curve _spectrumBoundary;
    public static bool LimitChromaticityToSpectrum(float x, float y, out float xm, out float ym)
    {
      if (_spectrumBoundary is null)
      {
        // The locus is mapped into a unit rectangle whose y runs downward, so 1 - Y flips it back
        // to chromaticity y; the first point is appended again to close the outline.
        Eto.Drawing.PointF[] loci = ColourConversions.MapYxySpectralLocus(new Eto.Drawing.RectangleF(0.0f, 0.0f, 1.0f, 1.0f));
        Polyline borderPolyline = new Polyline();
        foreach (Eto.Drawing.PointF locus in loci)
          borderPolyline.Add(locus.X, 1.0f - locus.Y, 0.0f);
        borderPolyline.Add(borderPolyline[0]);
        _spectrumBoundary = new PolylineCurve(borderPolyline);
      }
      xm = x;
      ym = y;
      Point3d pt = new Point3d(x, y, 0.0f);
      // Only points classed as outside are moved, and boundary points within 0.0001 are kept; an
      // outside point goes to the nearest point on the outline, closing edge included.
      if (_spectrumBoundary.Contains(pt, Plane.WorldXY, 0.0001) == PointContainment.Outside)
      {
        _spectrumBoundary.ClosestPoint(pt, out double t);
        pt = _spectrumBoundary.PointAt(t);
        xm = (float)pt.X;
        ym = (float)pt.Y;
      }
      // True when the point had to be moved.
      return !(x.Equals(xm) && y.Equals(ym));
    }
    public static bool LimitChromaticityToGrid(float x, float y, out float xm, out float ym)
    {
      // The line x + y = 1.1 cuts off the top-right grid corner that DrawGrid hatches; a point
      // past it is projected onto it, e.g. (0.9, 0.5) has sum 1.4 and lands on (0.75, 0.35).
      if (x + y > 1.1f)
      {
        Spatial.LinearSegment segment = new Spatial.LinearSegment(0.0, 1.1, 1.1, 0.0);
        Spatial.Locus pt = new Spatial.Locus(x, y, 0.0);
        pt = segment.ClosestPoint(pt);
        x = (float)pt.X;
        y = (float)pt.Y;
      }
      // The grid spans 0 to 0.8 in x and 0 to 0.9 in y. Since x and y were overwritten by the
      // projection, the result only tells whether this clip moved the point; (0.9, 0.1) clips to
      // (0.8, 0.1) and returns true.
      xm = x.Clip(0.0f, 0.8f);
      ym = y.Clip(0.0f, 0.9f);
      return !(x.Equals(xm) && y.Equals(ym));
    }
    #endregion

    #region API: Lifecycle
    /// <summary>
    /// Initialize a new diagram geometry that will fit inside the given frame.
    /// </summary>
    public YxyDiagramGeometry(Eto.Drawing.RectangleF frame)
    {
      if (frame.Width <= 0.0f || frame.Height <= 0.0f)
        throw new ArgumentException("Frame must have positive width and height.");
      // A non-square frame is reduced to a square so x and y share one scale.
      if (!frame.Height.Equals(frame.Width))
        frame = frame.ToInnerSquare();
      // The grid is the right 8/9 of the square at full height, covering x 0 to 0.8 and y 0 to
      // 0.9. The unit rectangle starts at the grid's left edge, 1/9 above its top, and is 10/9
      // wide, so it spans chromaticity 0 to 1 on both axes with y increasing upward.
      this.Frame = frame;
      /* Grid */
      this.Grid = new Eto.Drawing.RectangleF(frame.PointAt(YxyDiagramGeometry.OneNinth, 0.0f), new Eto.Drawing.SizeF(8.0f / 9.0f, 1.0f) * frame.Size);
      /* Unit */
      this.YxyUnit = new Eto.Drawing.RectangleF(this.Grid.PointAt(0.0f, -YxyDiagramGeometry.OneNinth), new Eto.Drawing.SizeF(10.0f / 9.0f, 10.0f / 9.0f) * frame.Size);
      /* Loci */
      this._spectralLoci = ColourConversions.MapYxySpectralLoci(this.YxyUnit);
      this._spectralLocus = ColourConversions.MapYxySpectralLocus(this.YxyUnit);
      this._planckianLoci = ColourConversions.MapYxyPlanckianLoci(this.YxyUnit);
      this._planckianLocus = ColourConversions.MapYxyPlanckianLocus(this.YxyUnit);
      ColourConversions.MapYxyRgbGamut(this.YxyUnit, out Eto.Drawing.PointF gamutRed, out Eto.Drawing.PointF gamutGreen, out Eto.Drawing.PointF gamutBlue);
      this._gamut = new Eto.Drawing.PointF[] { gamutRed, gamutGreen, gamutBlue };
    }
    #endregion

    #region API: Properties
    public Eto.Drawing.RectangleF Frame { get; }
    public Eto.Drawing.RectangleF Grid { get; }
    public Eto.Drawing.RectangleF YxyUnit { get; }
    public Eto.Drawing.PointF GamutRed => this._gamut[0];
    public Eto.Drawing.PointF GamutGreen => this._gamut[1];
    public Eto.Drawing.PointF GamutBlue => this._gamut[2];
    /// <summary>
    /// Ends of the Planckian polyline; DrawPlanckianLocus runs its gradient between the same two
    /// points.
    /// </summary>
    public Eto.Drawing.PointF PlanckThousand => this._planckianLocus[0];
    public Eto.Drawing.PointF PlanckInfinity => this._planckianLocus.Last();
    #endregion

    #region API
    public void DrawGrid(Context context, Eto.Drawing.Pen border, Eto.Drawing.Pen line)
    {
      // One pen serves for both major and minor lines.
      this.DrawGrid(context, border, line, line);
    }
    public void DrawGrid(Context context, Eto.Drawing.Pen border, Eto.Drawing.Pen majorLine, Eto.Drawing.Pen minorLine)
    {
      // A null minor pen becomes transparent, so only the major lines show.
      if (minorLine is null)
        minorLine = Eto.Drawing.Pens.Transparent;
      /* Triangle Texture */
      Eto.Drawing.GraphicsPath triangle = new Eto.Drawing.GraphicsPath();
      // Triangle with corners (0.8, 0.9), (0.8, 0.3) and (0.2, 0.9) in chromaticity units, the
      // region LimitChromaticityToGrid excludes; it is hatched first so the lines draw over it.
      triangle.AddLines(new Eto.Drawing.PointF[] { this.Grid.PointAt(1.0f, 0.0f), this.Grid.PointAt(1.0f, 2.0f / 3.0f), this.Grid.PointAt(0.25f, 0.0f), this.Grid.PointAt(1.0f, 0.0f) });
      context.Graphics.FillMotif(triangle, YxyDiagramGeometry._hatchTriangle);
      triangle.Dispose();
      /* Vertical Lines */
      for (int k = 1; k < 16; k++)
      {
        Eto.Drawing.PointF startBase = this.Grid.PointAt(k / 16.0f, 1.0f);
        Eto.Drawing.PointF startIso = this.Grid.PointAt(k / 16.0f, 0.0f);
        if ((k % 2).Equals(0))
          context.Graphics.DrawLine(majorLine, startBase, startIso);
        else
          context.Graphics.DrawLine(minorLine, startBase, startIso);
      }
      /* Horizontal Lines */
      for (int k = 1; k < 18; k++)
      {
        Eto.Drawing.PointF startLeft = this.Grid.PointAt(0.0f, k / 18.0f);
        Eto.Drawing.PointF startRight = this.Grid.PointAt(1.0f, k / 18.0f);
        // Eighteen steps over 0.9 give the same 0.05 spacing.
        if ((k % 2).Equals(0))
          context.Graphics.DrawLine(majorLine, startLeft, startRight);
        else
          context.Graphics.DrawLine(minorLine, startLeft, startRight);
      }
      /* Border */
      Eto.Drawing.PointF[] corners = new Eto.Drawing.PointF[]
      {
        this.Grid.PointAt(0.25f, 0.0f),
        this.Grid.PointAt(1.0f, 2.0f / 3.0f),
        this.Grid.PointAt(1.0f, 1.0f),
        this.Grid.PointAt(0.0f, 1.0f),
        this.Grid.PointAt(0.0f, 0.0f),
        this.Grid.PointAt(1.0f, 0.0f),
        this.Grid.PointAt(1.0f, 2.0f / 3.0f)
      };
      // One open polyline strokes the diagonal, then the right side down, the bottom, the left
      // side up, the top and the right side back to the diagonal's lower end.
      context.Graphics.DrawLines(border, corners);
    }
    public void DrawGridLabels(Context context, Eto.Drawing.Font font, Eto.Drawing.Color colour)
    {
      if (font is null)
        return;
      // Nothing is drawn without a font or with an almost transparent colour.
      if (colour.A < 0.01f)
        return;
      Eto.Drawing.SizeF shift = new Eto.Drawing.SizeF(font.Size * 0.25f, 0.0f);
      for (int k = 0; k <= 9; k++)
      {
        string text = string.Format("{0:0.0}", (9.0d - k) / 10.0d);
        // Row k sits k ninths down the grid, so k = 0 labels the top as 0.9 and k = 9 the bottom
        // as 0.0; the quarter-size shift keeps the right-anchored text off the grid edge.
        Eto.Drawing.PointF location = this.Grid.PointAt(0.0f, k * YxyDiagramGeometry.OneNinth) - shift;
        context.Graphics.DrawAnchoredText(font, colour, text, TextAnchor.CentreRight, location);
      }
    }
    public void DrawDiagramFill(Context context, Eto.Drawing.Bitmap texture)
    {
      if (texture is null)
        return;
      Eto.Drawing.GraphicsPath path = new Eto.Drawing.GraphicsPath();
      // The closed spectral outline limits the texture to the area inside the locus, with YxyUnit
      // passed as the brush bounds.
      path.AddLines(this._spectralLocus);
      path.CloseFigure();

      Eto.Drawing.RectangleF bounds = this.YxyUnit;
      Eto.Drawing.Brush brush = GraphicsExtensionMethods.PaddedTextureBrush(texture, 1.0f, bounds, 0);
      context.Graphics.FillPath(brush, path);
      brush.Dispose();

      path.Dispose();
    }
    public void DrawSpectralLocus(Context context, float width, Eto.Drawing.Color colour)
    {
      if (width <= 0.0f)
        return;
      // Skipped for a non-positive width or a nearly transparent colour.
      if (colour.A < 0.01f)
        return;
      Eto.Drawing.Pen pen = new Eto.Drawing.Pen(colour, width);
      Eto.Drawing.Pen dash = new Eto.Drawing.Pen(colour, width);
      dash.SetDash(new float[] { 1.0f, 1.0f });
      dash.LineCap = Eto.Drawing.PenLineCap.Round;

      context.Graphics.DrawLines(pen, this._spectralLocus);
      // The curved locus is solid; a dotted straight line joins its two ends to close the shape.
      context.Graphics.DrawLine(dash, this._spectralLocus[0], this._spectralLocus.Last());

      pen.Dispose();
      dash.Dispose();
    }
    public void DrawSpectralLoci(Context context, Eto.Drawing.Font font, Eto.Drawing.Color colour)
    {
      if (font is null)
        return;
      if (colour.A < 0.01f)
        return;

      // Each tick is three quarters of the font size long.
      float width = 0.75f * font.Size;

      foreach (ColourConversions.SpectralLocus value in this._spectralLoci)
      {
        Eto.Drawing.PointF centre = value.Location;
        // value.Angle is in degrees. The tick is centred on the locus point along that direction,
        // and the label sits one full tick length from the centre, half a tick past the tick's
        // end, turned to match.
        Eto.Drawing.SizeF size = new Eto.Drawing.SizeF(width * (float)Math.Cos(Math.PI / 180.0 * value.Angle), width * (float)Math.Sin(Math.PI / 180.0 * value.Angle));
        Eto.Drawing.PointF start = centre - 0.5f * size;
        Eto.Drawing.PointF end = centre + 0.5f * size;

        context.Graphics.DrawLine(colour, start, end);
        context.Graphics.DrawAngledText(font, colour, value.Value.ToString(), centre + size, size);
      }
    }
    public void DrawPurpleShadow(Context context, float darkness = 0.08f)
    {
      // The shadow's length is the distance between the two ends of the spectral locus.
      float radius = this._spectralLocus[0].Distance(this._spectralLocus.Last());
      Eto.Drawing.RectangleF bounds = new Eto.Drawing.RectangleF(0.0f, -0.06f * radius, radius, 0.12f * radius);
      Eto.Drawing.GraphicsPath path = new Eto.Drawing.GraphicsPath();
      // An ellipse that is radius wide and 0.12 radius tall, centred on y = 0; the 0 to 180 degree
      // arc plus CloseFigure gives a half ellipse whose flat edge lies on the x axis.
      path.AddArc(bounds.X, bounds.Y, bounds.Width, bounds.Height, 0.0f, 180.0f);
      path.CloseFigure();

      // Alpha fades from darkness at y = 0 to zero at y = 0.06 radius, and Pad holds the end
      // colours outside that range.
      Eto.Drawing.LinearGradientBrush gradient = new Eto.Drawing.LinearGradientBrush(new Eto.Drawing.Color(0.0f, 0.0f, 0.0f, darkness), new Eto.Drawing.Color(0.0f, 0.0f, 0.0f, 0.0f), bounds.MiddleLeft, bounds.BottomLeft);
      gradient.Wrap = Eto.Drawing.GradientWrapMode.Pad;

      // The path is built at the origin, moved to the first locus point and turned a fixed -25
      // degrees; the saved state restores the transform afterwards.
      using (context.Graphics.SaveTransformState())
      {
        context.Graphics.TranslateTransform(this._spectralLocus[0]);
        context.Graphics.RotateTransform(-25.0f);
        context.Graphics.FillPath(gradient, path);
      }
      path.Dispose();
      gradient.Dispose();
    }
    public void DrawPlanckianLocus(Context context, Eto.Drawing.Font font, float width, Eto.Drawing.Color colour1000, Eto.Drawing.Color colourInfinite)
    {
      Eto.Drawing.PointF start = this._planckianLocus[0];
      Eto.Drawing.PointF end = this._planckianLocus.Last();
      // The gradient follows the straight chord from the first to the last locus point, not the
      // curve.
      Eto.Drawing.LinearGradientBrush gradient = new Eto.Drawing.LinearGradientBrush(colour1000, colourInfinite, start, end);
      Eto.Drawing.Pen pen = new Eto.Drawing.Pen(gradient, width);
      pen.SetDash(new float[] { 2.0f, 2.0f });

      context.Graphics.DrawLines(pen, this._planckianLocus);

      pen.Dispose();
      gradient.Dispose();

      Spatial.LinearSegment segment = new Spatial.LinearSegment(start.X, start.Y, end.X, end.Y);

      foreach (ColourConversions.PlanckianLocus value in this._planckianLoci)
      {
        // Each tick is coloured by the parameter of its point projected onto that chord, as a
        // linear gradient also changes only along its start-to-end direction.
        float t = (float)segment.ClosestParameter(new Spatial.Locus(value.Location.X, value.Location.Y, 0.0));
        using (Eto.Drawing.Pen tickPen = new Eto.Drawing.Pen(colour1000.MoveTo(colourInfinite, t, true), width))
          context.Graphics.DrawLine(tickPen, value.Iso0, value.Iso1);
      }
      // Without a font the ticks are still drawn, but not the labels.
      if (font is not null)
      {
        foreach (ColourConversions.PlanckianLocus value in this._planckianLoci)
        {
          string text = $"{value.Value} K";
          // int.MaxValue marks the infinite-temperature entry.
          if (value.Value == int.MaxValue)
            text = "∞";
          Eto.Drawing.PointF location = value.Iso0;
          Eto.Drawing.SizeF shift = -value.Iso0.SizeTo(value.Iso1);
          // Labels sit past Iso0, pointing away from Iso1; at 3000 K and below, and for infinity,
          // they move past Iso1 instead. The text is pushed out a tenth of the tick length and
          // turned along it.
          if (value.Value <= 3000 || value.Value == int.MaxValue)
          {
            location = value.Iso1;
            shift *= -1.0f;
          }
          float t = (float)segment.ClosestParameter(new Spatial.Locus(value.Location.X, value.Location.Y, 0.0));
          Eto.Drawing.Color colour = colour1000.MoveTo(colourInfinite, t, true);
          context.Graphics.DrawAngledText(font, colour, text, location + 0.1f * shift, shift);
        }
      }
    }
    public void DrawGamutBoundary(Context context, Eto.Drawing.Pen edge, Eto.Drawing.Color labelColour, Eto.Drawing.Font font)
    {
      Eto.Drawing.PointF r = this._gamut[0];
      Eto.Drawing.PointF g = this._gamut[1];
      Eto.Drawing.PointF b = this._gamut[2];
      // With an exactly zero label alpha or no font, the triangle is simply closed.
      if (labelColour.A.Equals(0.0f) || font is null)
      {
        context.Graphics.DrawLines(edge, new Eto.Drawing.PointF[] { r, g, b, r });
        return;
      }

      // Angle and centre of the label come from the red–blue edge, measured from blue toward red.
      float angle = (float)(180.0 / Math.PI * Math.Atan2(r.Y - b.Y, r.X - b.X));
      Eto.Drawing.PointF centre = 0.5f * this._gamut[0] + 0.5f * this._gamut[2];

      context.Graphics.DrawAngledText(font, labelColour, "sRGB Gamut", TextAnchor.CentreMiddle, centre, angle);
      Eto.Drawing.SizeF size = context.Graphics.MeasureString(font, "sRGB Gamut");
      Eto.Drawing.SizeF step = new Eto.Drawing.SizeF(r.X - b.X, r.Y - b.Y);
      // Half the gap is 0.55 of the text width, leaving a gap 1.1 text widths long; the polyline
      // runs from the gap's blue side through blue, green and red to its red side.
      step = size.Width * 0.55f * step.Unitize();
      Eto.Drawing.PointF start = centre - step;
      Eto.Drawing.PointF end = centre + step;
      context.Graphics.DrawLines(edge, new Eto.Drawing.PointF[] { start, b, g, r, end });
    }
    public void DrawGamutExcession(Context context, float strength = 0.1f)
    {
      Eto.Drawing.GraphicsPath path = new Eto.Drawing.GraphicsPath();
      path.AddLines(this._spectralLocus);
      path.CloseFigure();
      // One path holds two closed figures: the spectral locus outline and the gamut triangle.
      path.AddLines(this._gamut);
      path.CloseFigure();
      // Exactly 0.1 reuses the cached medium motif; any other value builds a weak motif with that
      // alpha on each call.
      if (strength.Equals(0.1f))
        context.Graphics.FillMotif(path, YxyDiagramGeometry._hatchGamut);
      else
        context.Graphics.FillMotif(path, MotifFlavour.Lines, MotifStrength.Weak, new Eto.Drawing.Color(0.0f, 0.0f, 0.0f, strength));
      path.Dispose();
    }
    #endregion
  }
}

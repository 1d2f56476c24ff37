/*
 * A pannable, zoomable control plots a list of named colours in two projections: on an axonometric
 * cylinder built from a sinusoidal RGB decomposition, and on a disc by hue angle and luminance
 * radius. Below them, two panels list palette colours similar to, and identical with, the selected
 * colour. Each draw first clears the dot hit-test list, then DrawColorDot refills it while
 * painting. A primary click picks a dot from that list, or starts rotating the cylinder when it
 * lands inside the cylinder panel. Setting SelectedColour repaints and adds sparkles at the
 * colour's positions in both projections.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Collections;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Grid;
using Grasshopper.UI.Sparkles;
using Eto.Drawing;
using Eto.Forms;

namespace Grasshopper.Testing
{
  internal sealed class LinguisticDictionaryProjection : FlexControl
  {
    #region [Properties]

    /// <summary>
    /// Rebuilt on every draw, with 20-unit spacing scaled by the current zoom.
    /// </summary>
    private readonly OrthoGrid _grid = new OrthoGrid(AxisStyle.DefaultX, AxisStyle.DefaultY, LineStyle.Default, LineStyle.Default, MarkStyle.Default);
    /// <summary>
    /// Content-space point where a cylinder drag began; it is only read while _sinusAngle0 is not
    /// NaN.
    /// </summary>
    private PointF _mouseDown;
    private NamedPalette _palette;
    private NamedColour _selected;
    /// <summary>
    /// Dot positions paired with their colours, in paint order. OnDraw clears this list and
    /// DrawColorDot refills it, so hit tests match the last painted frame.
    /// </summary>
    private readonly DualArray<PointF, NamedColour> _dots = new DualArray<PointF, NamedColour>();
    /// <summary>
    /// The projection is placed on the first draw only, at InnerBounds.PointAt(0.5, 0.8); later
    /// pans and zooms are kept.
    /// </summary>
    private bool _firstTime = true;

    /// <summary>
    /// Cylinder rotation at the start of a drag; NaN means no drag is in progress, and OnMouseUp
    /// restores it.
    /// </summary>
    private double _sinusAngle0 = double.NaN;
    /// <summary>
    /// Current cylinder rotation in radians, starting at a quarter pi.
    /// </summary>
    private double _sinusAngle1 = 0.7853981633974483;
    #endregion

    #region [Constructor & Methods]

    /// <summary>
    /// Colours keeps the caller's list by reference, so items added to it later appear on the next
    /// draw.
    /// </summary>
    public LinguisticDictionaryProjection(IList<NamedColour> colours)
    {
      Colours = colours ?? throw new ArgumentNullException(nameof(colours));

      AllowPan = true;
      AllowZoom = true;
      MinimumZoom = 1.0f;
      MaximumZoom = 5.0f;

      // Spans -500..500 on both axes, which encloses all four panel rectangles (x from -280 to
      // 320, y from -320 to 340).
      ContentBounds = new RectangleF(-500, -500, 1000, 1000);
      Border = new ControlBorder(1, SystemColors.ControlText);

      Draw += OnDraw;
      MouseDown += OnMouseDown;
      MouseMove += OnMouseMove;
      MouseUp += OnMouseUp;
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      // Dots and panel rectangles are stored in content space, so the click is mapped there before
      // testing.
      PointF c = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      if (e.Buttons == MouseButtons.Primary)
      {
        // Scans backwards so that, where dots overlap, the one painted last (on top) wins; the hit
        // radius is 5 content units.
        for (int i = _dots.Count - 1; i >= 0; i--)
        {
          if (c.Distance(_dots.A[i]) < 5.0f)
          {
            // A click on the dot that is already selected returns here without raising
            // SelectionChanged.
            if (!ReferenceEquals(SelectedColour, _dots.B[i]))
            {
              SelectedColour = _dots.B[i];

              SelectionChanged?.Invoke();
              Invalidate();
            }
            return;
          }
        }

        // A drag starts only when no dot was hit; it snapshots the current angle so the drag is
        // relative to it.
        if (_sinusBounds.Contains(c, 0.0f))
        {
          _mouseDown = c;
          _sinusAngle0 = _sinusAngle1;
        }
      }
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        if (!double.IsNaN(_sinusAngle0))
        {
          PointF c = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);
          // The offset is a fraction of the panel width, so dragging the full 260 units turns one
          // revolution. For example, 65 units right gives dx 0.25 and adds pi/2.
          float dx = (c.X - _mouseDown.X) / _sinusBounds.Width;

          _sinusAngle1 = _sinusAngle0 + (Math.PI * 2.0) * dx;
          Invalidate();
        }
      }
    }

    private void OnMouseUp(object sender, MouseEventArgs e)
    {
      // Releasing any button ends the drag.
      _sinusAngle0 = double.NaN;
    }

    /// <summary>
    /// Assigning a palette does not repaint; it takes effect on the next draw.
    /// </summary>
    public NamedPalette Palette
    {
      get { return _palette; }
      set
      {
        if (ReferenceEquals(value, _palette))
          return;

        _palette = value;
      }
    }

    public IList<NamedColour> Colours { get; }
    /// <summary>
    /// The setter repaints but never raises SelectionChanged; only a click on a dot does that.
    /// </summary>
    public NamedColour SelectedColour
    {
      get { return _selected; }
      set
      {
        if (ReferenceEquals(_selected, value))
          return;

        _selected = value;
        Invalidate();

        if (_selected == null)
          return;

        PointF p0 = PointOnCylinder(_selected.Colour);
        PointF p1 = PointOnDiscus(_selected.Colour);

        Color c0 = _selected.Colour.Lighten(0.4f);
        AddSparkle(new BlastSparkle(BlastRadius.Small, p0, c0, true));
        AddSparkle(new BlastSparkle(BlastRadius.Small, p1, c0, true));
      }
    }
    public Action SelectionChanged { get; set; }
    #endregion

    #region [Layout]

    /// <summary>
    /// The top row holds the cylinder and disc, ending at y = -20; the bottom row holds the two
    /// list panels, starting at y = 40.
    /// </summary>
    private static readonly RectangleF _sinusBounds = new RectangleF(-280, -320, 260, 300);
    private static readonly RectangleF _discBounds = new RectangleF(20, -320, 300, 300);

    private static readonly RectangleF _similarityBounds = new RectangleF(-280, 40, 260, 300);
    private static readonly RectangleF _identityBounds = new RectangleF(20, 40, 260, 300);
    #endregion

    private void OnDraw(object sender, ControlDrawEventArgs e)
    {
      // Cleared before painting so only dots drawn in this pass are clickable.
      _dots.Clear();
      if (_firstTime)
      {
        Projection = new Projection(InnerBounds.PointAt(0.5f, 0.8f), 1.0f);
        _firstTime = false;
      }

      e.Graphics.Control.Clear(Colors.LightGrey);

      // Grid spacing is 20 units times zoom; at zoom 2 the lines are 40 units apart.
      double ds = 20.0f * e.Control.Projection.Zoom;
      _grid.Setup(e.Control.InnerBounds, e.Control.Projection.Origin, new SizeF((float)ds, (float)ds));
      _grid.Draw(e.Graphics.ControlContext, GridElements.Axes | GridElements.Lines);

      DrawSinusoidal(e.Graphics.ContentContext);
      DrawDiscus(e.Graphics.ContentContext);
      DrawSimilarity(e.Graphics.ContentContext);
      DrawIdentities(e.Graphics.ContentContext);
    }

    private void DrawSinusoidal(Context context)
    {
      var cylinder = new CylinderFAxo(_sinusBounds, 0.25f);

      using (var p0 = new Pen(Colors.Black, 2.0f))
      using (var p1 = new Pen(new Color(0.0f, 0.0f, 0.0f, 0.5f), 1))
      using (var p2 = new Pen(new Color(0.0f, 0.0f, 0.0f, 0.3f), 1))
      {
        p2.SetDash(2.0f, 2.0f);
        context.Graphics.FillCylinder(cylinder, new Color(0.96f, 0.96f, 0.97f, 1.0f), true);
        context.Graphics.DrawCylinder(cylinder, p0, p1, p2, true);
      }

      // Four hue markers a quarter turn apart on the rim (radius 1) follow the current rotation;
      // their labels sit just outside, at 1.1.
      var red = cylinder.PointAt((float)(_sinusAngle1 + 0.0 * Math.PI), 1.0f, 0.0f);
      var green = cylinder.PointAt((float)(_sinusAngle1 + 0.5 * Math.PI), 1.0f, 0.0f);
      var blue = cylinder.PointAt((float)(_sinusAngle1 + 1.0 * Math.PI), 1.0f, 0.0f);
      var violet = cylinder.PointAt((float)(_sinusAngle1 + 1.5 * Math.PI), 1.0f, 0.0f);

      var onRed = cylinder.PointAt((float)(_sinusAngle1 + 0.0 * Math.PI), 1.1f, 0.0f);
      var onGreen = cylinder.PointAt((float)(_sinusAngle1 + 0.5 * Math.PI), 1.1f, 0.0f);
      var onBlue = cylinder.PointAt((float)(_sinusAngle1 + 1.0 * Math.PI), 1.1f, 0.0f);
      var onViolet = cylinder.PointAt((float)(_sinusAngle1 + 1.5 * Math.PI), 1.1f, 0.0f);

      using (var pen = new Pen(new Color(0.0f, 0.0f, 0.0f, 0.3f), 1))
      {
        pen.SetDash(2.0f, 2.0f);
        context.Graphics.DrawLine(pen, cylinder.AxisLower, red);
        context.Graphics.DrawLine(pen, cylinder.AxisLower, blue);
        context.Graphics.DrawLine(pen, cylinder.AxisLower, green);
        context.Graphics.DrawLine(pen, cylinder.AxisLower, violet);
      }

      // Each label's direction is the vector from the opposite marker, so the text runs outward
      // along its diameter.
      context.Graphics.DrawAngledText(Fonts.Sans(8.0f), Colors.Black, "Red", onRed, new SizeF(red.X - blue.X, red.Y - blue.Y));
      context.Graphics.DrawAngledText(Fonts.Sans(8.0f), Colors.Black, "Cyan", onBlue, new SizeF(blue.X - red.X, blue.Y - red.Y));
      context.Graphics.DrawAngledText(Fonts.Sans(8.0f), Colors.Black, "Green", onGreen, new SizeF(green.X - violet.X, green.Y - violet.Y));
      context.Graphics.DrawAngledText(Fonts.Sans(8.0f), Colors.Black, "Violet", onViolet, new SizeF(violet.X - green.X, violet.Y - green.Y));

      var count = Colours.Count;
      if (count == 0) return;

      var points = new PointF[count];
      var colours = new NamedColour[count];
      var depths = new double[count];

      var index = 0;
      foreach (NamedColour colour in Colours)
      {
        // The angle in the xy-plane gets the rotation added, the radius is scaled by 1.5, and z is
        // remapped so -1 becomes 0 and 1 becomes 1.
        ColourExtensionMethods.Rgb_Sinusoidal(colour.Colour, out double x, out double y, out double z);

        double phi = Math.Atan2(y, x) + _sinusAngle1;
        double r = 1.5 * Math.Sqrt(x * x + y * y);
        z = 0.5 * (z + 1.0);

        // This point is only used for depth. Depth is -Y, so after the ascending sort points with
        // larger Y are drawn first and smaller Y last, on top.
        var ip = new Rhino.Geometry.Point3d(r * Math.Cos(phi), r * Math.Sin(phi), 0.0);
        depths[index] = -ip.Y;
        points[index] = cylinder.PointAt((float)phi, (float)r, (float)z);
        colours[index] = colour;
        index++;
      }

      // Array.Sort reorders its key array too, so each sort gets its own copy of depths. Otherwise
      // the second sort would receive keys already sorted and no longer aligned with colours.
      Array.Sort(depths.Duplicate(), points);
      Array.Sort(depths.Duplicate(), colours);

      for (index = 0; index < points.Length; index++)
        DrawColorDot(context.Graphics, points[index], colours[index]);
    }

    private void DrawDiscus(Context context)
    {
      // The disc background is drawn even when there are no colours.
      context.Graphics.FillEllipse(new Color(0.96f, 0.96f, 0.97f, 1.0f), _discBounds);
      context.Graphics.DrawEllipse(Colors.Black, _discBounds);
      if (Colours.Count == 0) return;

      foreach (NamedColour colour in Colours)
      {
        // Unlike the cylinder, disc dots are painted in list order without depth sorting.
        var loc = PointOnDiscus(colour.Colour);
        DrawColorDot(context.Graphics, loc, colour);
      }
    }

    private void DrawSimilarity(Context context)
    {
      context.Graphics.DrawCenteredText(_similarityBounds.MiddleTop + new SizeF(0.0f, -10.0f), Fonts.Sans(10.0f), Colors.Black, "Similar colours");
      context.Graphics.FillMotif(_similarityBounds, MotifFlavour.Lines, MotifStrength.Medium, Colors.Gray);

      var palette = Palette;
      if ((palette != null) && (SelectedColour != null))
      {
        // Each iteration takes the current cell's outline and then advances it with outline++.
        var outline = RowColumn.ColumnFill(12, 1);
        var similar = palette.FindSimilar(SelectedColour.Colour, 0.2, 12);

        for (int i = 0; i < similar.Length; i++)
        {
          var cell = outline.CellOutline(_similarityBounds);
          context.Graphics.FillRectangle(similar[i].Colour, cell);
          context.Graphics.DrawRectangle(Colors.Black, cell);
          context.Graphics.DrawAnchoredText(Fonts.Sans(10.0f), similar[i].Colour.Contrast(0.8f), $" {i}. {similar[i].Name}", TextAnchor.CentreLeft, cell.MiddleLeft);

          outline++;
        }
      }

      context.Graphics.DrawRectangle(Colors.Black, _similarityBounds);
    }

    private void DrawIdentities(Context context)
    {
      context.Graphics.DrawCenteredText(_identityBounds.MiddleTop + new SizeF(0.0f, -10.0f), Fonts.Sans(10.0f), Colors.Black, "Identical colours");
      context.Graphics.FillMotif(_identityBounds, MotifFlavour.Lines, MotifStrength.Medium, Colors.Gray);

      var palette = Palette;
      if ((palette != null) && (SelectedColour != null))
      {
        var outline = RowColumn.RowFill(12, 1);
        var identical = palette.FindIdentical(SelectedColour.Colour);
        // The list is ordered by ordinal name. The selected colour's own entry is skipped by name
        // without advancing the cell, so no gap is left.
        Array.Sort(identical, (a, b) => string.Compare(a.Name, b.Name, StringComparison.Ordinal));

        for (int i = 0; i < identical.Length; i++)
        {
          if (string.Equals(SelectedColour.Name, identical[i].Name, StringComparison.Ordinal))
            continue;

          var cell = outline.CellOutline(_identityBounds);
          context.Graphics.FillRectangle(identical[i].Colour, cell);
          context.Graphics.DrawRectangle(Colors.Black, cell);
          context.Graphics.DrawAnchoredText(Fonts.Sans(10.0f), identical[i].Colour.Contrast(0.8f), $" {identical[i].Name}", TextAnchor.CentreLeft, cell.MiddleLeft);
          outline++;
        }
      }

      context.Graphics.DrawRectangle(Colors.Black, _identityBounds);
    }

    /// <summary>
    /// Hue degrees become radians, and the radius is luminance times half the disc width. For
    /// example, hue 90 with luminance 0.5 gives (170, -170 - 75) = (170, -245).
    /// </summary>
    private PointF PointOnDiscus(Color colour)
    {
      var hls = new ColorHSL(colour);

      double phi = Math.PI * (hls.H / 180.0);
      double rad = colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);
      var crl = _discBounds;
      double cx = crl.MiddleX;
      double cy = crl.MiddleY;
      double cr = 0.5 * crl.Width;
      return new PointF((float)(cx + rad * cr * Math.Cos(phi)), (float)(cy - rad * cr * Math.Sin(phi)));
    }

    private PointF PointOnCylinder(Color colour)
    {
      // This repeats the mapping in DrawSinusoidal's loop so sparkles land exactly on the drawn
      // dots; both must change together.
      colour.Rgb_Sinusoidal(out double x, out double y, out double z);

      double phi = Math.Atan2(y, x) + _sinusAngle1;
      double r = 1.5 * Math.Sqrt(x * x + y * y);
      z = 0.5 * (z + 1.0);

      var cylinder = new CylinderFAxo(_sinusBounds, 0.25f);
      return cylinder.PointAt((float)phi, (float)r, (float)z);
    }

    private void DrawColorDot(Graphics graphics, PointF location, NamedColour colour)
    {
      // The dot is recorded before painting. The selected colour is compared by reference and
      // drawn larger (radius 6 and 4) with a fully darkened ring; other dots use radius 3.5 and 3.
      _dots.Add(location, colour);

      var c = colour.Colour;
      if (ReferenceEquals(colour, SelectedColour))
      {
        graphics.FillCircle(c.Darken(1.0f), new CircleF(location, 6.0f));
        graphics.FillCircle(c, new CircleF(location, 4.0f));
      }
      else
      {
        graphics.FillCircle(c.Darken(0.4f), new CircleF(location, 3.5f));
        graphics.FillCircle(c, new CircleF(location, 3.0f));
      }
    }
  }
}

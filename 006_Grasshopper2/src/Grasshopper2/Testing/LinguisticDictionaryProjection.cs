/*
 * A pannable, zoomable control plots a list of named colours in two views and, for a selected
 * colour, two lists drawn from a palette. One view is a rotatable axonometric cylinder built from
 * each colour's sinusoidal RGB coordinates; the other is a disc with hue as angle and luminance as
 * radius. Every paint clears and refills a list of dot positions, and mouse presses hit-test
 * against that list, so only dots drawn in the last paint can be selected. A horizontal drag
 * inside the cylinder area rotates it; the drag's start angle is kept in a field that is NaN while
 * no drag is active.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Grid;
using Grasshopper2.UI.Sparkles;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace Grasshopper2.Testing
{
  sealed class LinguisticDictionaryProjection : FlexControl
  {
    /// <summary>
    /// Fixed panel rectangles in content coordinates: the two views sit at negative Y, above the
    /// origin, and the two lists sit below it.
    /// </summary>
    static readonly RectangleF _sinusBounds = new RectangleF(-280, -320, 260, 300);
    static readonly RectangleF _discBounds = new RectangleF(20, -320, 300, 300);

    static readonly RectangleF _similarityBounds = new RectangleF(-280, 40, 260, 300);
    static readonly RectangleF _identityBounds = new RectangleF(20, 40, 260, 300);

    /// <summary>
    /// Content point where the current cylinder drag began.
    /// </summary>
    PointF _mouseDown;
    NamedPalette? _palette;
    NamedColour? _selected;

    readonly OrthoGrid _grid = new OrthoGrid(
      AxisStyle.DefaultX, AxisStyle.DefaultY,
      LineStyle.Default, LineStyle.Default,
      MarkStyle.Default);

    /// <summary>
    /// Lets the first paint place the projection origin once, when the control's inner bounds are
    /// known.
    /// </summary>
    bool _firstTime = true;
    /// <summary>
    /// NaN means no drag is in progress, which OnMouseMove checks; _sinusAngle1 is the current
    /// rotation and starts at a quarter turn.
    /// </summary>
    double _sinusAngle0 = double.NaN;
    double _sinusAngle1 = Math.PI * 0.25;
    /// <summary>
    /// Content-space dot positions paired with their colours, rebuilt on every paint and used for
    /// hit testing.
    /// </summary>
    readonly Collections.DualArray<PointF, NamedColour> _dots = new Collections.DualArray<PointF, NamedColour>();

    public LinguisticDictionaryProjection(IList<NamedColour> colours)
    {
      Colours = colours ?? throw new ArgumentNullException(nameof(colours));

      AllowPan = true;
      AllowZoom = true;
      MinimumZoom = 1.0f;
      MaximumZoom = 5.0f;

      // Spans -500 to 500 on both axes, enclosing all four panel rectangles.
      ContentBounds = new RectangleF(-500, -500, 1000, 1000);

      Border = new ControlBorder(1, SystemColors.ControlText);

      Draw += OnDraw;
      MouseDown += OnMouseDown;
      MouseMove += OnMouseMove;
      MouseUp += OnMouseUp;
    }

    void OnMouseDown(object sender, MouseEventArgs e)
    {
      var contentPt = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

      if (e.Buttons == MouseButtons.Primary)
      {
        // Walks backwards so that, where dots overlap, the one drawn last (on top) is hit first;
        // the hit radius is 5 content units.
        for (int i = _dots.Count - 1; i >= 0; i--)
        {
          if (contentPt.Distance(_dots.A[i]) < 5)
          {
            // Clicking the already selected dot changes nothing, but it still returns, so no drag
            // starts.
            if (!ReferenceEquals(SelectedColour, _dots.B[i]))
            {
              SelectedColour = _dots.B[i];
              SelectionChanged?.Invoke();
              Invalidate();
            }
            return;
          }
        }

        // Only a press that misses every dot and lands inside the cylinder rectangle starts a
        // rotation.
        if (_sinusBounds.Contains(contentPt, 0f))
        {
          _mouseDown = contentPt;
          _sinusAngle0 = _sinusAngle1;
        }
      }
    }

    void OnMouseMove(object? sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary && !double.IsNaN(_sinusAngle0))
      {
        var contentPt = Map(e.Location, CoordinateSystem.Control, CoordinateSystem.Content);

        // Drag distance as a fraction of the 260-unit cylinder width; a full width is one
        // revolution, so 65 units to the right gives f = 0.25 and adds π/2 to the start angle.
        var f = (contentPt.X - _mouseDown.X) / _sinusBounds.Width;
        _sinusAngle1 = _sinusAngle0 + 2.0 * Math.PI * f;

        Invalidate();
      }
    }

    void OnMouseUp(object? sender, MouseEventArgs e)
    {
      // Any button release ends the drag.
      _sinusAngle0 = double.NaN;
    }

    public NamedPalette? Palette
    {
      get { return _palette; }
      set
      {
        // Changing the palette does not invalidate, so the lists show the new palette only on the
        // next paint.
        if (ReferenceEquals(value, _palette))
          return;
        _palette = value;
      }
    }

    public IList<NamedColour> Colours { get; }

    public NamedColour? SelectedColour
    {
      get { return _selected; }
      set
      {
        if (ReferenceEquals(_selected, value))
          return;

        _selected = value;

        // Invalidates before the null check so that clearing the selection still repaints.
        Invalidate();

        if (_selected is null)
          return;

        // Sparkles are placed at the selected colour's spots in both views, using the current
        // rotation.
        var sinusPt = PointOnCylinder(_selected.Colour);
        var discPt = PointOnDiscus(_selected.Colour);

        var lighter = _selected.Colour.Lighten(0.4f);
        AddSparkle(new BlastSparkle(BlastRadius.Small, sinusPt, lighter, true));
        AddSparkle(new BlastSparkle(BlastRadius.Small, discPt, lighter, true));
      }
    }

    public Action? SelectionChanged { get;set; }

    void OnDraw(object sender, ControlDrawEventArgs e)
    {
      _dots.Clear();

      if (_firstTime)
      {
        // Puts the origin halfway across and 80% down the inner bounds at zoom 1.
        Projection = new Projection(InnerBounds.PointAt(0.5f, 0.8f), 1f);
        _firstTime = false;
      }

      e.Graphics.Control.Clear(Colors.LightGrey);

      // A 20-unit content grid spacing, scaled by zoom into control pixels, so the grid follows
      // the content.
      var gs = 20 * e.Control.Projection.Zoom;

      _grid.Setup(e.Control.InnerBounds, e.Control.Projection.Origin, new SizeF((float)gs, (float)gs));
      _grid.Draw(e.Graphics.ControlContext, GridElements.Axes | GridElements.Lines);

      // The two views add to _dots while drawing, so both are clickable; the list panels add
      // nothing.
      DrawSinusoidal(e.Graphics.ContentContext);
      DrawDiscus(e.Graphics.ContentContext);

      DrawSimilarity(e.Graphics.ContentContext);
      DrawIdentities(e.Graphics.ContentContext);
    }

    void DrawSinusoidal(Context context)
    {
      // Built with the same arguments as in PointOnCylinder, so sparkles land on the dots.
      var cylinder = new CylinderFAxo(_sinusBounds, 0.25f);

      using (var pen = new Pen(Colors.Black, 2.0f))
      using (var wireframePen1 = new Pen(new Color(0, 0, 0, 0.5f), 1.0f))
      using (var wireframePen2 = new Pen(new Color(0, 0, 0, 0.3f), 1.0f))
      {
        wireframePen2.SetDash(new float[] { 2, 2 });
        context.Graphics.FillCylinder(cylinder, new Color(0.96f, 0.96f, 0.97f, 1.0f), true);
        context.Graphics.DrawCylinder(cylinder, pen, wireframePen1, wireframePen2, fromAbove: true);
      }

      // Four rim points at radius 1.0 and height 0, a quarter turn apart from the current
      // rotation; the label anchors below sit just outside, at radius 1.1.
      var redPt = cylinder.PointAt((float)(_sinusAngle1 + 0.0 / 4.0 * 2 * Math.PI), 1.0f, 0.0f);
      var greenPt = cylinder.PointAt((float)(_sinusAngle1 + 1.0 / 4.0 * 2 * Math.PI), 1.0f, 0.0f);
      var cyanPt = cylinder.PointAt((float)(_sinusAngle1 + 2.0 / 4.0 * 2 * Math.PI), 1.0f, 0.0f);
      var violetPt = cylinder.PointAt((float)(_sinusAngle1 + 3.0 / 4.0 * 2 * Math.PI), 1.0f, 0.0f);

      var redTextPt = cylinder.PointAt((float)(_sinusAngle1 + 0.0 / 4.0 * 2 * Math.PI), 1.1f, 0.0f);
      var greenTextPt = cylinder.PointAt((float)(_sinusAngle1 + 1.0 / 4.0 * 2 * Math.PI), 1.1f, 0.0f);
      var cyanTextPt = cylinder.PointAt((float)(_sinusAngle1 + 2.0 / 4.0 * 2 * Math.PI), 1.1f, 0.0f);
      var violetTextPt = cylinder.PointAt((float)(_sinusAngle1 + 3.0 / 4.0 * 2 * Math.PI), 1.1f, 0.0f);

      using (var wireframePen = new Pen(new Color(0, 0, 0, 0.3f), 1.0f))
      {
        wireframePen.SetDash(new float[] { 2, 2 });
        context.Graphics.DrawLine(wireframePen, cylinder.AxisLower, redPt);
        context.Graphics.DrawLine(wireframePen, cylinder.AxisLower, cyanPt);
        context.Graphics.DrawLine(wireframePen, cylinder.AxisLower, greenPt);
        context.Graphics.DrawLine(wireframePen, cylinder.AxisLower, violetPt);
      }

      // Each label's direction is the vector from its opposite rim point, so the text runs outward
      // along that diameter.
      context.Graphics.DrawAngledText(StandardFonts.Sans(FontSize.Small), Colors.Black, "Red", redTextPt, new SizeF(redPt.X - cyanPt.X, redPt.Y - cyanPt.Y));
      context.Graphics.DrawAngledText(StandardFonts.Sans(FontSize.Small), Colors.Black, "Cyan", cyanTextPt, new SizeF(cyanPt.X - redPt.X, cyanPt.Y - redPt.Y));
      context.Graphics.DrawAngledText(StandardFonts.Sans(FontSize.Small), Colors.Black, "Green", greenTextPt, new SizeF(greenPt.X - violetPt.X, greenPt.Y - violetPt.Y));
      context.Graphics.DrawAngledText(StandardFonts.Sans(FontSize.Small), Colors.Black, "Violet", violetTextPt, new SizeF(violetPt.X - greenPt.X, violetPt.Y - greenPt.Y));

      int N = Colours.Count;
      if (N == 0)
        return;

      var sincolours = new PointF[N];
      var colours = new NamedColour[N];
      var cs = new double[N];

      int index = 0;
      foreach (var colour in Colours)
      {
        // Same mapping as PointOnCylinder: the angle comes from x and y plus the rotation, the
        // radius is 1.5 times their length, and z goes from -1..1 to 0..1 (for example, -1 becomes
        // 0).
        colour.Colour.Rgb_Sinusoidal(out double x, out double y, out double z);

        var a = Math.Atan2(y, x) + _sinusAngle1;
        var m = 1.5 * Math.Sqrt(x * x + y * y);
        z = 0.5 * (z + 1.0);

        var pt = new Point3d(m * Math.Cos(a), m * Math.Sin(a), 0.0);

        // Depth key: sorting ascending on -Y draws points with larger planar Y first, so points
        // with smaller Y end up on top.
        cs[index] = -pt.Y;
        sincolours[index] = cylinder.PointAt((float)a, (float)m, (float)z);
        colours[index] = colour;

        index++;
      }

      // Array.Sort also reorders its key array, so each call gets a fresh copy of the original
      // keys, keeping points and colours paired.
      Array.Sort(cs.Duplicate(), sincolours);
      Array.Sort(cs.Duplicate(), colours);

      for (index = 0; index < sincolours.Length; index++)
      {
        DrawColorDot(context.Graphics, sincolours[index], colours[index]);
      }
    }

    void DrawDiscus(Context context)
    {
      var ellipsePen = Colors.Black;
      var ellipseBrush = new Color(0.96f, 0.96f, 0.97f, 1.0f);

      context.Graphics.FillEllipse(ellipseBrush, _discBounds);
      context.Graphics.DrawEllipse(ellipsePen, _discBounds);

      if (Colours.Count == 0)
        return;

      foreach (var colour in Colours)
      {
        var pt = PointOnDiscus(colour.Colour);

        DrawColorDot(context.Graphics, pt, colour);
      }
    }

    void DrawSimilarity(Context context)
    {
      context.Graphics.DrawCenteredText(_similarityBounds.MiddleTop + new SizeF(0, -10.0f), StandardFonts.Sans(FontSize.Normal), Colors.Black, "Similar colours");
      context.Graphics.FillMotif(_similarityBounds, MotifFlavour.Lines, MotifStrength.Medium, Colors.Gray);

      var palette = Palette;
      if (!(palette is null))
      {
        if (!(SelectedColour is null))
        {
          var rc = RowColumn.ColumnFill(12, 1);
          // At most 12 palette colours within tolerance 0.2, one per cell of a single 12-cell
          // column; rc++ moves to the next cell.
          var ncs = palette.FindSimilar(SelectedColour.Colour, 0.2, 12);
          for (int i = 0; i < ncs.Length; i++)
          {
            var outline = rc.CellOutline(_similarityBounds);
            context.Graphics.FillRectangle(ncs[i].Colour, outline);
            context.Graphics.DrawRectangle(Colors.Black, outline);

            context.Graphics.DrawAnchoredText(StandardFonts.Sans(Eto.Drawing.FontSize.Normal), ncs[i].Colour.Contrast(0.8f), $" {i}. {ncs[i].Name}", TextAnchor.CentreLeft, outline.MiddleLeft);

            rc++;
          }
        }
      }

      context.Graphics.DrawRectangle(Colors.Black, _similarityBounds);
    }

    void DrawIdentities(Context context)
    {
      context.Graphics.DrawCenteredText(_identityBounds.MiddleTop + new SizeF(0, -10.0f), StandardFonts.Sans(FontSize.Normal), Colors.Black, "Identical colours");
      context.Graphics.FillMotif(_identityBounds, MotifFlavour.Lines, MotifStrength.Medium, Colors.Gray);

      var palette = Palette;
      if (!(palette is null))
      {
        if (!(SelectedColour is null))
        {
          var rc = RowColumn.RowFill(12, 1);
          var ncs = palette.FindIdentical(SelectedColour.Colour);
          // Ordinal name order keeps the list stable between paints; the selected colour itself is
          // skipped by name, so it takes no row.
          Array.Sort(ncs, (a,b)=> String.Compare(a.Name, b.Name, StringComparison.Ordinal));
          for (int i = 0; i < ncs.Length; i++)
          {
            if (!String.Equals(SelectedColour.Name, ncs[i].Name, StringComparison.Ordinal))
            {
              var outline = rc.CellOutline(_identityBounds);
              context.Graphics.FillRectangle(ncs[i].Colour, outline);
              context.Graphics.DrawRectangle(Colors.Black, outline);

              context.Graphics.DrawAnchoredText(StandardFonts.Sans(Eto.Drawing.FontSize.Normal), ncs[i].Colour.Contrast(0.8f), $" {ncs[i].Name}", TextAnchor.CentreLeft, outline.MiddleLeft);

              rc++;
            }
          }
        }
      }

      context.Graphics.DrawRectangle(Colors.Black, _identityBounds);
    }

    PointF PointOnDiscus(Color colour)
    {
      var hsl = new ColorHSL(colour);

      // Hue in degrees becomes radians, and luminance is the fraction of the disc radius; Y is
      // subtracted, so hue turns counter-clockwise on screen.
      var a = Math.PI * (hsl.H / 180.0);
      var m = colour.GetLuminance(LuminanceMetric.YCbCrGammaAdjusted);

      var bbox = _discBounds;
      var cx = bbox.MiddleX;
      var cy = bbox.MiddleY;
      var r = 0.5 * bbox.Width;

      // Example: hue 90 with luminance 0.5 and r = 150 gives a point 75 units straight above the
      // disc centre (170, -170), that is (170, -245).
      return new PointF((float)(cx + m * r * Math.Cos(a)), (float)(cy - m * r * Math.Sin(a)));
    }

    PointF PointOnCylinder(Color colour)
    {
      colour.Rgb_Sinusoidal(out double x, out double y, out double z);

      var a = Math.Atan2(y, x) + _sinusAngle1;
      var m = 1.5 * Math.Sqrt(x * x + y * y);
      z = 0.5 * (z + 1.0);

      var cyl = new CylinderFAxo(_sinusBounds, 0.25f);
      return cyl.PointAt((float)a, (float)m, (float)z);
    }

    void DrawColorDot(Graphics graphics, PointF location, NamedColour colour)
    {
      // Recording the dot here is what makes it clickable in OnMouseDown.
      _dots.Add(location, colour);

      var ptColour = colour.Colour;

      // The selected dot gets a larger radius of 6 with a fully darkened ring; other dots have
      // radius 3.5 with a lighter ring.
      if (ReferenceEquals(colour, SelectedColour))
      {
        graphics.FillCircle(ptColour.Darken(1.0f), new CircleF(location, 6.0f));
        graphics.FillCircle(ptColour, new CircleF(location, 4.0f));
      }
      else
      {
        graphics.FillCircle(ptColour.Darken(0.4f), new CircleF(location, 3.5f));
        graphics.FillCircle(ptColour, new CircleF(location, 3.0f));
      }
    }
  }
}

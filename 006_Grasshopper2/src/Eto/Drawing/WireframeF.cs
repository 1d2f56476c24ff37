/*
 * Collects 2D lines in three groups: hidden, visible and contour. It draws them scaled from their
 * own bounding box into a target rectangle. AddLine sorts each projected edge into a group by the
 * Z signs of its two normals, and every add clears the cached bounds. DrawIntoFrame maps each
 * endpoint from those bounds to the adjusted frame and draws the groups in a fixed order, each
 * with its own pen.
 */
using Grasshopper2;
using Grasshopper2.Extensions;

namespace Eto.Drawing;

public sealed class WireframeF
{
  /// <summary>
  /// Lines whose two normals both have negative Z; they are drawn first, beneath the other groups.
  /// </summary>
  private readonly List<LineF> _hidden = new();

  private readonly List<LineF> _visible = new();

  private readonly List<LineF> _contour = new();

    private IEnumerable<LineF> Lines
    {
      get
      {
        for (var i = 0; i < _hidden.Count; i++)
        {
          yield return _hidden[i];
        }

        for (var i = 0; i < _visible.Count; i++)
       {
         yield return _visible[i];
       }

       for (var i = 0; i < _contour.Count; i++)
       {
         yield return _contour[i];
       }
    }
  }

  /// <summary>
  /// Normals with Z of 0.2 and -0.5 differ in sign and give a contour line. A Z of exactly zero
  /// counts as non-negative, so 0 and 0.3 give a visible line.
  /// </summary>
  public void AddLine(Rhino.Geometry.Line line, Rhino.Geometry.Vector3d normalA, Rhino.Geometry.Vector3d normalB)
  {
    var curve = new LineF(line.From.ToPointF(), line.To.ToPointF());

    var topA = normalA.Z >= 0;
    var topB = normalB.Z >= 0;
    if (topA != topB)
    {
      AddContourLine(curve);
      return;
    }

    if (topA)
    {
      AddVisibleLine(curve);
      return;
    }

    AddHiddenLine(curve);
  }

  public void AddHiddenLine(LineF line)
  {
    _hidden.Add(line);
    // Every add clears the cached bounds, so that SourceFrame recomputes them over all three
    // lists.
    _frame = RectangleF.Empty;
  }

  public void AddVisibleLine(LineF line)
  {
    _visible.Add(line);
    _frame = RectangleF.Empty;
  }

  public void AddContourLine(LineF line)
  {
    _contour.Add(line);
    _frame = RectangleF.Empty;
  }

  private RectangleF _frame = RectangleF.Empty;

  /// <summary>
  /// Bounding box of all lines in their own coordinates, cached in _frame; an empty _frame marks
  /// the cache as stale.
  /// </summary>
  private RectangleF SourceFrame
  {
    get
    {
      var frame = _frame;
      if (frame.IsEmpty)
      {
        var xmin = float.MaxValue;
        var xmax = float.MinValue;
        var ymin = float.MaxValue;
        var ymax = float.MinValue;
        foreach (var l in Lines)
        {
          xmin = Maths.Min(xmin, l.X0, l.X1);
          xmax = Maths.Max(xmax, l.X0, l.X1);

          ymin = Maths.Min(ymin, l.Y0, l.Y1);
          ymax = Maths.Max(ymax, l.Y0, l.Y1);
        }

        frame = RectangleF.FromSides(xmin, ymin, xmax, ymax);
        _frame = frame;
      }

      return frame;
    }
  }

  public void DrawIntoFrame(Graphics graphics, RectangleF frame, Pen contourPen, Pen visiblePen, Pen hiddenPen)
  {
    var source = SourceFrame;

    // Maps a point linearly by its relative position in source to the same relative position in
    // frame. Because it captures frame, it uses the value reassigned below.
    PointF Map(PointF p)
    {
      var x = (p.X - source.Left) / source.Width;
      var y = (p.Y - source.Top) / source.Height;

      x = frame.Left + (x * frame.Width);
      y = frame.Top + (y * frame.Height);
      return new PointF(x, y);
    }

    frame = frame.ToInnerRectangle(source.Size);
    if (hiddenPen is not null)
    {
      foreach (var e in _hidden)
      {
        var a = Map(e.Start);
        var b = Map(e.End);
        graphics.DrawLine(hiddenPen, a, b);
      }
    }

    if (visiblePen is not null)
    {
      foreach (var e in _visible)
      {
        var a = Map(e.Start);
        var b = Map(e.End);
        graphics.DrawLine(visiblePen, a, b);
      }
    }

    // A null pen skips its group. Contour lines are drawn last, so they lie over the hidden and
    // visible lines.
    if (contourPen is null) { return; }

    foreach (var e in _contour)
    {
      var a = Map(e.Start);
      var b = Map(e.End);
      graphics.DrawLine(contourPen, a, b);
    }
  }
}

#if APP

using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto;
using GrasshopperIO;

using Grasshopper2.UI.Typography;
using Grasshopper2.Extensions;
using System.Threading;
using Grasshopper2.UI;
using Grasshopper2.Eto.Drawing;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>A TeX typeset of some Scribble text.</summary>
  sealed class ScribbleTypeset
  {
    private const double UnwrappedLineWidth = 100_000;

    public ScribbleTypeset(string text, TeXFonts fonts, float wrapWidth, ScribbleAlignment alignment)
    {
      Wrapped = wrapWidth > 0;
      var body = new TeXBody();
      var ss = TeXSpacing.CreateFromFont(fonts.BodyFont).WithLeadingBox(new TeXBox(0, fonts.BodyFont.LineHeight, null));
      foreach (var line in (text ?? string.Empty).SplitLines())
        body.AddTeXContent(TeXMarkup.ExpandInlineMarkup(line.TrimEnd()) + "\n", fonts, ss);
      var layout = TeXLayout.Create(Wrapped ? wrapWidth : UnwrappedLineWidth, 0, 0);
      var cache = new TeXCache(body.BestBreak(layout, TeXDemerits.Default, CancellationToken.None), PointF.Empty, layout, ToAlignment(alignment));
      var lines = cache.Lines;
      if (lines.Length == 0)
      {
        Cache = cache;
        Frame = RectangleF.Empty;
        NaturalWidth = 0;
        return;
      }

      // Measure the natural bounds of the rendered text, using the extremes of the non-empty lines.
      var top = lines[0].Top;
      var bottom = lines[lines.Length - 1].Bottom;
      var left = float.MaxValue;
      var right = float.MinValue;
      foreach (var line in lines)
      {
        if (line.Width <= 0)
          continue;
        left = Math.Min(left, line.Left);
        right = Math.Max(right, line.Right);
      }
      if (left > right)
      {
        left = right = lines[0].Left;
      }
      // NaturalWidth is the actual extent of the text, rather than
      // the TeX layout width we pass to the renderer.
      NaturalWidth = right - left;
      // For horizontally wrapped text the frame follows the text's actual vertical extent but
      // keeps the full wrapping width - the text is left (or centred) within the wrap.
      if (Wrapped)
      {
        left = 0; right = wrapWidth;
      }
      var frame = RectangleF.FromSides(left, top, right, bottom);
      // Anchor the pivot at the centre of the frame so that text rotates about a sensible point.
      var centre = frame.Center;
      // Shift the cache by the same amount as the bounds.
      Cache = cache.Move(-centre.X, -centre.Y);
      Frame = frame.Move(-centre.X, -centre.Y);
    }

    /// <summary>Converts a <see cref="ScribbleAlignment"/> into a <see cref="TeXAlignment"/>.</summary>
    private static TeXAlignment ToAlignment(ScribbleAlignment alignment)
    {
      switch (alignment)
      {
        case ScribbleAlignment.Centre: return TeXAlignment.Centre;
        case ScribbleAlignment.Right: return TeXAlignment.Right;
        case ScribbleAlignment.Justify: return TeXAlignment.Justify;
        default: return TeXAlignment.Left;
      }
    }

    /// <summary>Gets the typeset, laid out relative to the origin of the Scribble object.</summary>
    public TeXCache Cache { get; }
    /// <summary>Gets the bounds of the typeset: the full wrapping width for horizontally wrapped
    /// text, or the tight bounds of the actual glyphs for unwrapped text.</summary>
    public RectangleF Frame { get; }
    /// <summary>Gets the lines of the typeset.</summary>
    public RectangleF[] Lines => Cache.Lines;
    /// <summary>Gets a value indicating whether the text is horizontally wrapped.</summary>
    public bool Wrapped { get; }

    /// <summary>Gets the natural width of the typeset text, in document units. It describes
    /// the actual extent of the text rather than the TeX layout width.</summary>
    public float NaturalWidth { get; }
  }

  /// <summary>The result of laying out a Scribble object's text, together with the transform applied.</summary>
  internal sealed class ScribbleText
  {
    /// <summary>Current inverse of the transformation applied to the text.</summary>
    private readonly IMatrix _inverse;

    /// <summary>Initializes the text box.</summary>
    public ScribbleText(ScribbleTypeset typeset, PointF pivot, int angle)
    {
      Typeset = typeset ?? throw new ArgumentNullException(nameof(typeset));
      Pivot = pivot;
      Angle = angle;

      // Create the transformation matrix.
      var translate = Matrix.FromTranslation(pivot);
      var rotate = Matrix.FromRotation(angle);
      Transform = Matrix.Multiply(rotate, translate);
      _inverse = Matrix.Inverse(Transform);

      // Create searchables for individual horizontal lines.
      var lines = typeset.Lines;
      LineBoxes = new TiltBox[lines.Length];
      for (int i = 0; i < lines.Length; i++)
        LineBoxes[i] = new TiltBox(lines[i].Location, lines[i].Size, Transform);

      // Nominal bbox of the text. For horizontally wrapped text this is derived from the frame,
      // so that the object keeps its full wrapping width.
      var frame = typeset.Frame;
      FrameCorners = new[] { ToWorld(frame.TopLeft), ToWorld(frame.TopRight), ToWorld(frame.BottomRight), ToWorld(frame.BottomLeft) };
      Bounds = ComputeBounds();
    }

      RectangleF ComputeBounds()
    {
      var x0 = float.MaxValue;
      var x1 = float.MinValue;
      var y0 = float.MaxValue;
      var y1 = float.MinValue;
      void Include(
      PointF i)
      {
        x0 = Math.Min(x0, i.X);
        x1 = Math.Max(x1, i.X);
        y0 = Math.Min(y0, i.Y);
        y1 = Math.Max(y1, i.Y);
      }

      foreach (var corner in FrameCorners)
        Include(corner);

      foreach (var line in LineBoxes)
      {
        foreach (var corner in line.Corners)
          Include(corner);
      }
      
      if (x0 > x1)
        return new RectangleF(Pivot, SizeF.Empty);
      
      return RectangleF.FromSides(x0, y0, x1, y1);
    }

    /// <summary>Gets the transformed typeset.</summary>
    public ScribbleTypeset Typeset { get; }
    /// <summary>Gets the location of the pivot. This is the point about which the text is rotated.</summary>
    public PointF Pivot { get; }
    /// <summary>Gets the angle of rotation, in degrees, about the pivot.</summary>
    public int Angle { get; }
    /// <summary>Gets the bounding box of the text. This is approximate for rotated text and larger
    /// than the true, rotated bounds, which are given by <see cref="Contains(PointF)"/> and
    /// <see cref="Intersects(RectangleF)"/>.</summary>
    public RectangleF Bounds { get; }
    /// <summary>Gets a matrix that locates text lines correctly.</summary>
    public IMatrix Transform { get; }
    /// <summary>Gets a tiltable box for each line of the text.</summary>
    public TiltBox[] LineBoxes { get; }
    /// <summary>Gets the rotated corners of the frame.</summary>
    public PointF[] FrameCorners { get; }

    /// <summary>
    /// Gets the local coordinates of a point. This point can then be compared with <see cref="ScribbleTypeset.Lines"/>.
    /// </summary>
    public PointF ToLocal(PointF point) => _inverse.TransformPoint(point);
    public PointF ToWorld(PointF point) => Transform.TransformPoint(point);

    /// <summary>Gets a value indicating whether a point is within the area of the text.</summary>
    public bool Contains(PointF point)
    {
      var x = Bounds;
      if (!x.Contains(point))
        return false;

      var lines = Typeset.Lines;
      for (int i = 0; i < LineBoxes.Length; i++)
        if (lines[i].Width > 0 && LineBoxes[i].Contains(point))
          return true;
      return false;
    }

    /// <summary>Gets a value indicating whether a rectangle intersects the area of the text.</summary>
    public bool Intersects(RectangleF box)
    {
      if (!Bounds.Intersects(box))
        return false;

      var lines = Typeset.Lines;
      for (int i = 0; i < LineBoxes.Length; i++)
        if (lines[i].Width > 0 && LineBoxes[i].Intersects(box))
          return true;
      return false;
    }

    /// <summary>Draws the text.</summary>
    /// <param name="graphics">A graphics interface.</param>
    /// <param name="colour">Delegate that determines the colour of each glyph.</param>
    public void Draw(global::Eto.Drawing.Graphics graphics, Func<TeXBox, Color> colour)
    {
      var glyphs = Typeset.Cache;
      using (graphics.SaveTransformState())
      {
        graphics.MultiplyTransform(Transform);

        for (int i = 0; i < glyphs.Count; ++i)
        {
          var (glyph, location) = glyphs[i];
          if (glyph.Font != null && !string.IsNullOrWhiteSpace(glyph.Text))
            graphics.DrawText(glyph.Font, colour(glyph), location, glyph.Text);
        }
      }
    }

    private GraphicsPath _outline;

    /// <summary>
    /// Gets a graphics path that closely matches the outline of the text lines.
    /// The path is created on first use and cached.
    /// </summary>
    public GraphicsPath Outline
    {
      get
      {
        var temp = _outline;
        if (temp is null)
        {
          temp = CreateOutline();
          _outline = temp;
        }
        return temp;
      }
    }

    private GraphicsPath CreateOutline()
    {
      var boxes = PaddedBoxes();
      var path = new GraphicsPath();
      var visited = new bool[boxes.Length];
      visited.SetAll(false);
      for (int b0 = 0; b0 < boxes.Length; ++b0)
      {
        if (visited[b0])
          continue;

        var b1 = boxes[b0];
        var prev = b1;

        PolygonF pp = new PolygonF();
        pp.Add(b1.TopLeft);
        pp.Add(b1.TopRight);

        int b2;
        for (b2 = b0 + 1; b2 < boxes.Length; ++b2)
        {
          var box = boxes[b2];
          if (box.Top > prev.Bottom)
            break;
          visited[b2] = true;

          var y = prev.Right >= box.Right ? prev.Bottom : box.Top;
          pp.Add(new PointF(prev.Right, y));
          pp.Add(new PointF(box.Right, y));
          prev = box;
        }
        --b2;

        pp.Add(prev.BottomRight);
        pp.Add(prev.BottomLeft);

        --b2;
        for (; b2 >= b0; --b2)
        {
          var box = boxes[b2];
          var y = prev.Left <= box.Left ? prev.Top : box.Bottom;
          pp.Add(new PointF(prev.Left, y));
          pp.Add(new PointF(box.Left, y));
          prev = box;
        }

        pp.AppendToPath(path, 2f);

        path.CloseFigure();
      }

      path.Transform(Transform);
      return path;
    }

    private RectangleF[] PaddedBoxes()
    {
      var lines = Typeset.Lines;
      var list = new List<RectangleF>(lines.Length);
      foreach (var line in lines)
      {
        if (line.Width > 0 && line.Height > 0)
          list.Add(line.AdjustSides(2f, 1f));
      }

      var removeEmpty = true;
      for (int k = 0; removeEmpty && k < 100; ++k) // k is just there to cancel potential infinite loops
      {
        removeEmpty = false;
        for (int i = 0; i < list.Count - 1; ++i)
        {
          var j = i + 1;
          var upper = list[i];
          var lower = list[j];
          if (upper.Bottom < lower.Top)
            continue;
          var x0 = Math.Abs(upper.Left - lower.Left);
          if (x0 > 0.001f && x0 < 3)
          {
            removeEmpty = true;
            var x = Math.Min(upper.Left, lower.Left);
            upper = RectangleF.FromSides(x, upper.Top, upper.Right, upper.Bottom);
            lower = RectangleF.FromSides(x, lower.Top, lower.Right, lower.Bottom);
          }
          var x1 = Math.Abs(upper.Right - lower.Right);
          if (x1 > 0.001f && x1 < 3)
          {
            removeEmpty = true;
            var x = Math.Max(upper.Right, lower.Right);
            upper = RectangleF.FromSides(upper.Left, upper.Top, x, upper.Bottom);
            lower = RectangleF.FromSides(lower.Left, lower.Top, x, lower.Bottom);
          }
          list[i] = upper;
          list[j] = lower;
        }
      }

      return list.ToArray();
    }
  }

  /// <summary>Represents a tilted parallelogram.</summary>
  class TiltBox
  {
    /// <summary>Mutually perpendicular lines that define the parallelogram.</summary>
    public readonly LineF
      X,
      Y;

    public TiltBox(PointF location, SizeF size, IMatrix transform)
    {
      // Take the top-left corner and the corners at the ends of the width and the height.
      var first = transform.TransformPoint(location);
      var width = transform.TransformPoint(location.Move(size.Width, 0));
      var height = transform.TransformPoint(location.Move(0, size.Height));

      X = new LineF(first, width);
      Y = new LineF(first, height);
    }

    /// <summary>Gets a value indicating whether a point is within this tilted box.</summary>
    public bool Contains(PointF point)
    {
      var t = X.ClosestParameter(point, false);
      if (t < 0 || t > 1)
        return false;
      t = Y.ClosestParameter(point, false);
      return t >= 0 && t <= 1;
    }

    /// <summary>Gets a value indicating whether a rectangle intersects this box.</summary>
    public bool Intersects(RectangleF box)
    {
      if (Contains(box.TopLeft) || Contains(box.TopRight) || Contains(box.BottomLeft) || Contains(box.BottomRight))
        return true;

      if (LLX(box.Edge(RectangleEdge.Top, true)))
        return true;
      if (LLX(box.Edge(RectangleEdge.Left, true)))
        return true;
      if (LLX(box.Edge(RectangleEdge.Right, true)))
        return true;
      if (LLX(box.Edge(RectangleEdge.Bottom, true)))
        return true;

      return false;
    }

    private bool LLX(LineF line)
    {
      if (X.Intersect(line, out var a, out var b) && a >= 0 && a <= 1 && b >= 0 && b <= 1)
        return true;
      if (Y.Intersect(line, out a, out b) && a >= 0 && a <= 1 && b >= 0 && b <= 1)
        return true;

      var x = X.Move(Y.End.X - Y.Start.X, Y.End.Y - Y.Start.Y);
      if (x.Intersect(line, out a, out b) && a >= 0 && a <= 1 && b >= 0 && b <= 1)
        return true;
      var y = Y.Move(X.End.X - X.Start.X, X.End.Y - X.Start.Y);
      if (y.Intersect(line, out a, out b) && a >= 0 && a <= 1 && b >= 0 && b <= 1)
        return true;
      return false;
    }

    public PointF UpperLeft => X.Start;
    public PointF UpperRight => X.End;
    public PointF LowerLeft => Y.End;
    public PointF LowerRight => X.End.Move(Y.End.X - Y.Start.X, Y.End.Y - Y.Start.Y);
    public IEnumerable<PointF> Corners
    {
      get
      {
        yield return UpperLeft;
        yield return UpperRight;
        yield return LowerRight;
        yield return LowerLeft;
      }
    }
  }

  /// <summary>Represents a closed polygon which can be appended to a graphics path with rounded corners.</summary>
  class PolygonF
  {
    readonly List<PointF> _points = new();
    public void Add(PointF point)
    {
      if (_points.Count == 0)
      {
        _points.Add(point);
        return;
      }

      if (_points.Last().Distance(point) < 0.001)
        return;
      if (_points[0].Distance(point) < 0.001)
        return;
      _points.Add(point);
    }

    public int Count => _points.Count;

    public LineF Segment(int index)
    {
      if (Count is 0 or 1)
        throw new IndexOutOfRangeException();
      if (Count == 2)
        return index % 2 == 0 ? new LineF(_points[0], _points[1]) : new LineF(_points[1], _points[0]);

      var index0 = Maths.Wrap(index, 0, Count);
      var index1 = Maths.Wrap(index0 + 1, 0, Count);
      return new LineF(_points[index0], _points[index1]);
    }

    public void AppendToPath(GraphicsPath path, float radius)
    {
      if (radius <= 0)
      {
        path.AddLines(_points);
        path.CloseFigure();
        return;
      }

      var segments = new LineF[_points.Count];
      for (int i = 0; i < segments.Length; ++i)
        segments[i] = Segment(i);

      for (int i = 0; i < segments.Length; i++)
      {
        var im1 = Maths.Wrap(i - 1, 0, Count);
        var ip1 = Maths.Wrap(i + 1, 0, Count);

        var lenM1 = segments[im1].Length;
        var len0 = segments[i].Length;
        var lenP1 = segments[ip1].Length;

        var r1 = Maths.Min(radius, lenM1 / 2, len0 / 2);
        var r2 = Maths.Min(radius, len0 / 2, lenP1 / 2);

        if (len0 >= r1 + r2 + 1e-3)
        {
          var seg = segments[i].Extend(-r1, -r2);
          path.AddLine(seg);
        }
        if (r2 > 0.1)
        {
          var start = path.CurrentPoint;
          var end = segments[ip1].Extend(-r2, 0f).Start;
          path.AddArc(ArcF.CreateTangent(start, end, new SizeF(segments[i].TangentX, segments[i].TangentY)));
        }
      }
      path.CloseFigure();
    }
  }
}

#endif

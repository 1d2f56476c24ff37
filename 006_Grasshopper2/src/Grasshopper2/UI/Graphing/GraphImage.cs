/*
 * Renders a graph into an offscreen 32-bit RGBA bitmap. The constructors turn pixel size, unit
 * size and origin into a FrameF that maps graph coordinates to pixels, and create a Graphics on
 * the bitmap. They also set up the OrthoGrid from where graph points (0,0) and (1,1) land.
 * DrawGrid and DrawGraph then paint into the bitmap. Dispose releases both objects and sets them
 * to null, after which Save does nothing.
 */
using System;
using System.Collections.Generic;

using Eto.Drawing;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;
using Grasshopper2.UI.Grid;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.Graphing;

/// <summary>
/// A snapshot of a graph.
/// </summary>
public sealed class GraphImage : IDisposable
{
  /// <summary>
  /// The default origin is the pixel centre, found by integer division.
  /// </summary>
  public GraphImage(int width, int height, int unitSize)
    : this(width, height, unitSize, origin: new Point(width / 2, height / 2)) { }

  public GraphImage(int width, int height, int unitSize, Point origin)
    : this(width, height, unitSize, origin, OrthoGrid.Default) { }

  public GraphImage(int width, int height, int unitSize, Point origin, OrthoGrid grid)
    : this(ArgumentsToFrame(width, height, unitSize, origin), grid) { }

  /// <summary>
  /// Example: width 200, height 100, unit 50 and origin (100,50) give left -2, right 2, bottom -1
  /// and top 1.
  /// </summary>
  private static FrameF ArgumentsToFrame(int width, int height, int unitSize, Point origin)
  {
    double left = -(double)origin.X / unitSize;
    double right = ((double)width - origin.X) / unitSize;

    double bottom = -(double)origin.Y / unitSize;
    double top = ((double)height - origin.Y) / unitSize;

    return new FrameF(new RectangleF(0.0f, 0.0f, width, height), left, right, bottom, top);
  }

  public GraphImage(FrameF frame, OrthoGrid grid)
  {
    Image = new Bitmap((int)frame.Boundary.Width, (int)frame.Boundary.Height, PixelFormat.Format32bppRgba);
    Graphics = new Graphics(Image);
    // A null brush clears the bitmap to transparent.
    Graphics.Clear(null);

    Frame = frame;
    Grid = grid;

    // The grid gets the pixel position of the graph origin and the pixel size of one unit on each
    // axis.
    PointF protoOrigin = frame.ToBoundary(new Rhino.Geometry.Point2d(0.0, 0.0));
    PointF protoHundredFoot = frame.ToBoundary(new Rhino.Geometry.Point2d(1.0, 1.0));
    Grid.Setup(Frame.Boundary, protoOrigin, protoOrigin.SizeTo(protoHundredFoot));
  }

  public void Dispose()
  {
    // The properties are read into locals and set to null first, so a second Dispose finds nulls
    // and does nothing. The Graphics is released before the bitmap it draws on.
    Bitmap? image = Image;
    Graphics? graphics = Graphics;
    Image = null;
    Graphics = null;

    if (graphics is not null && !graphics.IsDisposed)
      graphics.Dispose();

    if (image is not null && !image.IsDisposed)
      image.Dispose();
  }

  /// <summary>
  /// The two dimensional window over which to view the graph.
  /// </summary>
  public FrameF Frame { get; }

  /// <summary>
  /// The coordinate system of the visible graph.
  /// </summary>
  public OrthoGrid Grid { get; }

  public Bitmap? Image { get; private set; }

  public Graphics? Graphics { get; private set; }

  public void Save(string file)
  {
    if (Image is null)
      return;

    Image.Save(file);
  }

  public PointF Project(double x, double y)
  {
    return Project(new Rhino.Geometry.Point2d(x, y));
  }

  public PointF Project(Rhino.Geometry.Point2d point)
  {
    return Frame.ToBoundary(point);
  }

  public void DrawGrid(GridElements elements = GridElements.All)
  {
    var context = Context.CreateFromGraphics(Graphics!, OsColours.WindowBackground);
    Grid.Draw(context, elements);
  }

  public void DrawGraph(Function function, Pen edge)
  {
    // Samples x at twice the pixel width. A NaN ends the current polyline only when it holds more
    // than two points, and the final run is drawn under the same condition.
    double[] xs = Frame.X.Min.ArrayTo(Frame.X.Max, 2*(int)Frame.Boundary.Width);
    double[] ys = function.YYYY(xs);

    var points = new List<PointF>(xs.Length);
    for (int i = 0; i < xs.Length; i++)
    {
      if(double.IsNaN(ys[i]))
      {
        if (points.Count > 2)
        {
          Graphics!.DrawLines(edge, points);
          points.Clear();
        }
      }
      else
      {
        var point = Project(xs[i], ys[i]);
        // Y is clipped to 50 pixels beyond the top and bottom edges, so very large values stay
        // drawable.
        point.Y = point.Y.Clip(-50.0f, Frame.Boundary.Height + 50.0f);
        points.Add(point);
      }
    }
    if (points.Count > 2)
    {
      Graphics!.DrawLines(edge, points);
    }
  }
}

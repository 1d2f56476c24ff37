using Rhino.Geometry;

using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shapes;

/// <summary>
/// Triangle given by three corners in any winding order; the bounds and hit tests only use the X
/// and Y coordinates.
/// </summary>
public sealed class TriShape : Shape
{
   private readonly double _ax;
   private readonly double _ay;
   private readonly double _bx;
   private readonly double _by;
   private readonly double _cx;
   private readonly double _cy;

   public TriShape(PointF a, PointF b, PointF c)
      : this(a.X, a.Y, b.X, b.Y, c.X, c.Y)
   {
   }

   public TriShape(Point2d a, Point2d b, Point2d c)
      : this(a.X, a.Y, b.X, b.Y, c.X, c.Y)
   {
   }

   public TriShape(Point3d a, Point3d b, Point3d c)
      : this(a.X, a.Y, b.X, b.Y, c.X, c.Y)
   {
   }

   public TriShape(double ax, double ay, double bx, double by, double cx, double cy)
   {
      _ax = ax;
      _ay = ay;
      _bx = bx;
      _by = by;
      _cx = cx;
      _cy = cy;
   }

   public Point2d A => new Point2d(_ax, _ay);
   public Point2d B => new Point2d(_bx, _by);
   public Point2d C => new Point2d(_cx, _cy);

   /// <summary>
   /// A point is inside when the cross product signs against all three edges agree. A zero sign
   /// means the point lies on that edge's line, and it is counted as inside.
   /// </summary>
   public override bool IsCoincident(double x, double y)
   {
      int d0 = Transform2D.CrossSign(x - _ax, y - _ay, _bx - _ax, _by - _ay);
      int d1 = Transform2D.CrossSign(x - _bx, y - _by, _cx - _bx, _cy - _by);

      // When the point is on the first edge's line, the second edge's sign becomes the reference
      // for the third edge.
      if (d0 == 0)
      {
         if (d1 == 0)
            return true;

         d0 = d1;
      }
      else
      {
         // Two non-zero signs that differ put the point outside, so the third edge is not tested.
         if (d1 != 0 && d0 != d1)
            return false;
      }

      int d2 = Transform2D.CrossSign(x - _cx, y - _cy, _ax - _cx, _ay - _cy);

      if (d2 == 0)
         return true;

      return d2 == d0;
   }

   /// <summary>
   /// Returns Partial as soon as two box corners disagree about being inside. If all four corners
   /// are inside, the result is Total; if all are outside, None only when a triangle edge
   /// separates the box.
   /// </summary>
   public override Overlap Overlap(Box box)
   {
      // Bounding boxes are generally an order of magnitude faster, so
      // we will first do a quick check on them before doing the more
      // complex checks.

      if (box.X1 < Maths.Min(_ax, _bx, _cx)) return Raycasting.Overlap.None;
      if (box.X0 > Maths.Max(_ax, _bx, _cx)) return Raycasting.Overlap.None;
      if (box.Y1 < Maths.Min(_ay, _by, _cy)) return Raycasting.Overlap.None;
      if (box.Y0 > Maths.Max(_ay, _by, _cy)) return Raycasting.Overlap.None;

      bool coincide0 = IsCoincident(box.X0, box.Y0);
      bool coincide1 = IsCoincident(box.X1, box.Y0);

      if (coincide0 != coincide1)
         return Raycasting.Overlap.Partial;

      bool coincide2 = IsCoincident(box.X1, box.Y1);
      if (coincide0 != coincide2)
         return Raycasting.Overlap.Partial;

      bool coincide3 = IsCoincident(box.X0, box.Y1);
      if (coincide0 != coincide3)
         return Raycasting.Overlap.Partial;

      // Box is either completely covered, or all its corners are outside.

      if (coincide0)
         return Raycasting.Overlap.Total;

      if (IsSeparated(box, _ax, _ay, _bx, _by, _cx, _cy) ||
          IsSeparated(box, _bx, _by, _cx, _cy, _ax, _ay) ||
          IsSeparated(box, _cx, _cy, _ax, _ay, _bx, _by))
         return Raycasting.Overlap.None;

      return Raycasting.Overlap.Partial;
   }

   private static bool IsSeparated(Box box, double px, double py, double qx, double qy, double rx, double ry)
   {
      double ex = qx - px;
      double ey = qy - py;
      int side = Transform2D.CrossSign(box.X0 - px, box.Y0 - py, ex, ey);
      if (side == 0 || side == Transform2D.CrossSign(rx - px, ry - py, ex, ey))
         return false;

      return Transform2D.CrossSign(box.X1 - px, box.Y0 - py, ex, ey) == side
         && Transform2D.CrossSign(box.X1 - px, box.Y1 - py, ex, ey) == side
         && Transform2D.CrossSign(box.X0 - px, box.Y1 - py, ex, ey) == side;
   }

   public override Box Bounds => new Box
   (
      Maths.Min(_ax, _bx, _cx),
      Maths.Max(_ax, _bx, _cx),
      Maths.Min(_ay, _by, _cy),
      Maths.Max(_ay, _by, _cy)
   );
}

/*
 * Models one stair step as left and right 2D outlines, cleaned on construction, and lifts them to
 * (Index + 1) * rise for whatever rise the caller passes, so vertices, edges, tread outline and
 * risers all derive from the same side end points.
 */
using System;
using Rhino.Geometry;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Shapes
{
  public sealed class StairStep
  {
    public StairStep(int index, Point2d[] rightSide, Point2d[] leftSide)
    {
      Index = index;
      SideL = Process(leftSide);
      SideR = Process(rightSide);

      if (leftSide.Length < 2)
      {
        throw new ArgumentException("Left side must contain at least two points.");
      }

      if (rightSide.Length < 2)
      {
        throw new ArgumentException("Right side must contain at least two points.");
      }
    }

    /// <summary>
    /// Rounds coordinates to 8 decimals, then, for more than two points, drops each point within
    /// 1E-6 of its predecessor, scanning backward so removals don't shift unvisited indices. A side
    /// whose points all coincide can shrink to one point.
    /// </summary>
    static Point2d[] Process(Point2d[] array)
    {
      if (array.Length < 2)
      {
        throw new ArgumentException("Step side must contain at least two points.");
      }

      var output = new Point2d[array.Length];
      for (int i = 0; i < array.Length; i++)
      {
        var pt = array[i];
        output[i] = new Point2d(Math.Round(pt.X, 8), Math.Round(pt.Y, 8));
      }

      if (output.Length > 2)
      {
        for (int i = output.Length - 1; i > 0; i--)
        {
          if (output[i].DistanceTo(output[i - 1]) < 1E-6)
          {
            output = output.RemoveAt(i);
          }
        }
      }

      return output;
    }

    public int Index { get; }


    public Point2d[] SideL { get; }
    public Point2d[] SideR { get; }

    /// <summary>
    /// Index 0 with rise 0.18 gives 0.18, the top of its own riser.
    /// </summary>
    public double Z(double rise) => (Index + 1) * rise;

    public Point3d Vertex0(double rise) => new Point3d(SideL[0].X, SideL[0].Y, Z(rise));

    public Point3d Vertex1(double rise) => new Point3d(SideR[0].X, SideR[0].Y, Z(rise));

    public Point3d Vertex2(double rise) => new Point3d(SideR[SideR.Length - 1].X, SideR[SideR.Length - 1].Y, Z(rise));

    public Point3d Vertex3(double rise) => new Point3d(SideL[SideL.Length - 1].X, SideL[SideL.Length - 1].Y, Z(rise));

    public Line Edge0(double rise) => new Line(Vertex0(rise), Vertex1(rise));

    public Line Edge1(double rise) => new Line(Vertex3(rise), Vertex2(rise));

    /// <summary>
    /// Right side forward, then left side reversed, forms a loop; a two-point side whose points
    /// coincide collapses to one so no zero-length segment appears, and the first point is repeated
    /// to close it.
    /// </summary>
    public Polyline Face(double rise)
    {
      var pointsA = SideRight3D(rise);
      var pointsB = SideLeft3D(rise);
      Array.Reverse(pointsB);

      if (pointsA.Length == 2 && pointsA[0].DistanceTo(pointsA[1]) < 1E-6)
      {
        pointsA = new[] { pointsA[0] };
      }

      if (pointsB.Length == 2 && pointsB[0].DistanceTo(pointsB[1]) < 1E-6)
      {
        pointsB = new[] { pointsB[0] };
      }

      Polyline temp = new Polyline();
      temp.AddRange(pointsA);
      temp.AddRange(pointsB);
      temp.Add(temp[0]);
      return temp;
    }

    /// <summary>
    /// Origin drops one rise below Edge0, so the vertical rectangle spans from the step below up to
    /// this tread; Rise1 instead rises one rise above Edge1.
    /// </summary>
    public Rectangle3d Rise0(double rise)
    {
      var edge = Edge0(rise);
      var origin = edge.From;
      origin.Z -= rise;

      return new Rectangle3d(new Plane(origin, edge.Direction, Vector3d.ZAxis), edge.Length, rise);
    }

    public Rectangle3d Rise1(double rise)
    {
      var edge = Edge1(rise);
      var origin = edge.From;

      return new Rectangle3d(new Plane(origin, edge.Direction, Vector3d.ZAxis), edge.Length, rise);
    }

    public Point3d[] SideLeft3D(double rise)
    {
      double z = Z(rise);

      return SideL.Convert(p => new Point3d(p.X, p.Y, z));
    }

    public Point3d[] SideRight3D(double rise)
    {
      double z = Z(rise);

      return SideR.Convert(p => new Point3d(p.X, p.Y, z));
    }
  }
}

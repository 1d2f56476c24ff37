/*
 * Holds one shapefile vertex as an immutable pair of a Rhino Point3d and an optional measurement,
 * where NaN means no measurement. Constructors that take no measurement store NaN, and the members
 * that change the point or the measurement return a new value instead of altering this one.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.ESRI
{
  public struct ESRI_Point
  {
    readonly double _measurement;

    public ESRI_Point(double x, double y)
    {
      _measurement = double.NaN;
      Point = new Point3d(x, y, 0);
    }

    public ESRI_Point(double x, double y, double z)
    {
      _measurement = double.NaN;
      Point = new Point3d(x, y, z);
    }

    public ESRI_Point(double x, double y, double z, double measurement)
    {
      _measurement = measurement;
      Point = new Point3d(x, y, z);
    }

    public ESRI_Point(Point3d point)
    {
      Point = point;
      _measurement = double.NaN;
    }

    public ESRI_Point(Point3d point, double measurement)
    {
      Point = point;
      _measurement = measurement;
    }

    public Point3d Point { get; }

    public double Measurement
    {
      get { return (_measurement); }
    }

    public bool HasMeasurement
    {
      get { return (!double.IsNaN(_measurement)); }
    }

    public bool HasPoint
    {
      get { return (Point.IsValid); }
    }

    /// <summary>
    /// Elevation is judged only by Z being non-zero, so a point that really lies at Z = 0 reports
    /// no elevation.
    /// </summary>
    public bool HasElevation
    {
      get { return (Point.Z != 0); }
    }

    public double Distance(ESRI_Point other)
    {
      return (Point.DistanceTo(other.Point));
    }

    public double Distance(Point3d other)
    {
      return (other.DistanceTo(Point));
    }

    public ESRI_Point AssignMeasurement(double measurement)
    {
      return (new ESRI_Point(Point, measurement));
    }

    public ESRI_Point Transform(Transform transform)
    {
      // Point3d is a struct, so transforming this local copy leaves Point untouched; the
      // measurement is carried over unchanged.
      Point3d pt = Point;
      pt.Transform(transform);
      return new ESRI_Point(pt, _measurement);
    }
  }
}

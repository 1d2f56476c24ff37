using System;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper2.FileTypes.OpenStreetMap
{
  /// <summary>
  /// Determines how geographical coordinates are mapped to world coordinates.
  /// </summary>
  public abstract class OsmMapping
  {
    /// <summary>
    /// Maps a coordinate specified in degrees to a world point.
    /// </summary>
    /// <param name="longitude">Longitude in degrees.</param>
    /// <param name="latitude">Latitude in degrees.</param>
    /// <param name="elevation">Elevation in meters</param>
    /// <returns>World coordinates.</returns>
    public abstract Point3d Map(double longitude, double latitude, double elevation);

    /// <summary>
    /// Creates a null mapping, which maps 1:1 with the cartesian longitude and latitude and elevation.
    /// </summary>
    /// <param name="elevationFactor">Factor to multiply elevation value by.</param>
    /// <returns></returns>
    public static OsmMapping CreateNullMapping(double elevationFactor)
    {
      Interval longitude = new Interval(-180, 180);
      Interval latitude = new Interval(-90, 90);

      // The rectangle spans the same -180..180 and -90..90 intervals, so longitude 10 maps to X =
      // 10 and latitude 45 maps to Y = 45.
      return new RectangleOsmMapping(new Rectangle3d(Plane.WorldXY, longitude, latitude), longitude, latitude, elevationFactor);
    }

    /// <summary>
    /// Creates a spherical mapping.
    /// </summary>
    /// <param name="sphere">Sphere to map the coordinate to.</param>
    /// <param name="elevationFactor">Factor to use when multiplying
    /// elevation values. For example, a value of 10.0 means for each
    /// meter of elevation, we will move 10 units along the surface 
    /// normal of the sphere.</param>
    /// <returns>A spherical mapping to use for <see cref="OsmFile.AddToRhinoDocument"/></returns>
    public static OsmMapping CreateSphericalMapping(Sphere sphere, double elevationFactor)
    {
      return new SphericalOsmMapping(sphere, elevationFactor);
    }

    /// <summary>
    /// Creates a planar mapping.
    /// </summary>
    /// <param name="longitude">Central longitude around which to 
    /// plane the geocoordinates. 0 means no transformation will
    /// occur.</param>
    /// <param name="latitude">Central latitude around which to 
    /// plane the geocoordinates. 0 means no transformation will
    /// occur.</param>
    /// <param name="elevationFactor">Factor to use when multiplying
    /// elevation values. For example, a value of 10.0 means for each
    /// meter of elevation, we will move 10 units along the z axis of 
    /// world coordinates.</param>
    /// <returns>A planar mapping to use for <see cref="OsmFile.AddToRhinoDocument"/></returns>
    public static OsmMapping CreatePlanarMapping(double longitude, double latitude, double elevationFactor)
    {
      return new PlanarOsmMapping(longitude, latitude, elevationFactor);
    }

    /// <summary>
    /// Creates a rectangle mapping.
    /// </summary>
    /// <param name="longitudeDegrees">Range of longitude map to.</param>
    /// <param name="latitudeDegrees">Range of latitude values map to.</param>
    /// <param name="targetBox">Target box to map to.</param>
    /// <param name="elevationFactor">Factor to use when multiplying
    /// elevation values. For example, a value of 10.0 means for each
    /// meter of elevation, we will move 10 units along the z axis of 
    /// world coordinates.</param>
    /// <returns>An OSM mapping (planar mapping),
    /// to use for <see cref="OsmFile.AddToRhinoDocument"/></returns>
    public static OsmMapping CreateRectangleMapping(Interval longitudeDegrees, Interval latitudeDegrees, Rectangle3d targetBox, double elevationFactor)
    {
      return new RectangleOsmMapping(targetBox, longitudeDegrees, latitudeDegrees, elevationFactor);
    }

    /// <summary>
    /// Creates a surface mapping.
    /// </summary>
    /// <param name="longitudeDegrees">Range of longitude values in degrees, to map to
    /// the specified target surface.</param>
    /// <param name="latitudeDegrees">Range of latitude values in degrees, to map to
    /// the specified target surface.</param>
    /// <param name="targetSurface">Target surface to map to.</param>
    /// <param name="elevationFactor">Factor to use when multiplying elevation values. 
    /// For example, a value of 10.0 means for each meter of elevation in the OSM file,
    /// we will move 10 units along the surface normal.</param>
    /// <returns>An OSM mapping, to use for <see cref="OsmFile.AddToRhinoDocument"/></returns>
    public static OsmMapping CreateSurfaceMapping(Interval longitudeDegrees, Interval latitudeDegrees, Surface targetSurface, double elevationFactor)
    {
      return new SurfaceOsmMapping(targetSurface, longitudeDegrees, latitudeDegrees, elevationFactor);
    }

    private class SphericalOsmMapping : OsmMapping
    {
      private const double DegToRad = Math.PI / 180.0;

      public SphericalOsmMapping(Sphere sphere, double elevationFactor)
      {
        _sphere = sphere;
        _factor = elevationFactor;
      }

      public override Point3d Map(double longitude, double latitude, double elevation)
      {
        // The sphere's u parameter takes longitude and v takes latitude, both in radians.
        // Longitude 180 gives u = pi.
        double u = longitude * DegToRad;
        double v = latitude * DegToRad;

        Point3d point = _sphere.PointAt(u, v);
        elevation *= _factor;
        // The normal is only evaluated when there is an offset. A zero elevation or zero factor
        // leaves the point on the sphere.
        if (elevation != 0)
        {
          Vector3d normal = _sphere.NormalAt(u, v);
          point += normal * elevation;
        }

        return point;
      }

      private readonly Sphere _sphere;
      private readonly double _factor;
    }

    private class PlanarOsmMapping : OsmMapping
    {
      private const double DegToRad = Math.PI / 180.0;

      public PlanarOsmMapping(double longitude, double latitude, double elevationFactor)
      {
        longitude *= DegToRad;
        latitude *= DegToRad;

        // Start from a plane tangent to the sphere at the X axis,
        // then rotate it around the y axis by latitude degrees,
        // then around the z axis by longitude degrees
        Plane rectangle = new Plane(new Point3d(100, 0, 0), Vector3d.YAxis, Vector3d.ZAxis);
        // Latitude is rotated before longitude. Swapping the order would tilt the plane about a
        // different axis.
        rectangle.Rotate(-latitude, Vector3d.YAxis, Point3d.Origin);
        rectangle.Rotate(longitude, Vector3d.ZAxis, Point3d.Origin);

        // Radius 100 matches the distance of the plane origin at (100,0,0), so the plane touches
        // the sphere.
        _sphere = new Sphere(Plane.WorldXY, 100);
        _plane = rectangle;
        _factor = elevationFactor;
      }

      public override Point3d Map(double longitude, double latitude, double elevation)
      {
        double u = longitude * DegToRad;
        double v = latitude * DegToRad;

        Point3d origin = _sphere.PointAt(u, v);

        // Output X and Y are plane parameters, not geographic values. Near the centre, 1 degree is
        // about 100 * pi / 180, or roughly 1.745 units.
        _plane.ClosestParameter(origin, out u, out v);

        elevation *= _factor;

        // Elevation goes straight to Z and does not follow the plane's normal.
        return new Point3d(u, v, elevation);
      }

      private readonly Sphere _sphere;
      private readonly Plane _plane;
      private readonly double _factor;
    }

    private class SurfaceOsmMapping : OsmMapping
    {
      public SurfaceOsmMapping(Surface surface, Interval longitude, Interval latitude, double elevationFactor)
      {
        // Input validation
        if (surface == null) throw new ArgumentNullException(nameof(surface));

        // The surface is duplicated so later edits to the caller's surface do not change this
        // mapping.
        _surface = (Surface)surface.Duplicate();
        _lonDomain0 = longitude;
        _lonDomain1 = _surface.Domain(0);
        _latDomain0 = latitude;
        _latDomain1 = _surface.Domain(1);
        _factor = elevationFactor;
      }

      public override Point3d Map(double longitude, double latitude, double elevation)
      {
        // Linear remap from degrees to the surface domain. With a longitude range of [4,5] and a
        // domain of [0,10], 4.25 becomes 0.25 and then 2.5.
        longitude = _lonDomain0.NormalizedParameterAt(longitude);
        longitude = _lonDomain1.ParameterAt(longitude);
        latitude = _latDomain0.NormalizedParameterAt(latitude);
        latitude = _latDomain1.ParameterAt(latitude);

        Point3d point = _surface.PointAt(longitude, latitude);
        elevation *= _factor;
        // A zero offset skips the normal evaluation entirely.
        if (elevation != 0)
        {
          Vector3d normal = _surface.NormalAt(longitude, latitude);
          point += normal * elevation;
        }

        return point;
      }

      private readonly Surface _surface;
      private readonly Interval _lonDomain0;
      private readonly Interval _lonDomain1;
      private readonly Interval _latDomain0;
      private readonly Interval _latDomain1;
      private readonly double _factor;
    }

    private class RectangleOsmMapping : OsmMapping
    {
      public RectangleOsmMapping(Rectangle3d frame, Interval longitude, Interval latitude, double elevationFactor)
      {
        _plane = frame.Plane;
        _lonDomain0 = longitude;
        // frame.X and frame.Y are the rectangle's extents in plane coordinates, so the degree
        // ranges are stretched linearly onto them.
        _lonDomain1 = frame.X;
        _latDomain0 = latitude;
        _latDomain1 = frame.Y;
        _factor = elevationFactor;
      }

      public override Point3d Map(double longitude, double latitude, double elevation)
      {
        // With a longitude range of [0,10] and frame.X = [0,50], longitude 2 becomes 0.2 and then
        // 10. Values outside the range extrapolate linearly.
        longitude = _lonDomain0.NormalizedParameterAt(longitude);
        longitude = _lonDomain1.ParameterAt(longitude);
        latitude = _latDomain0.NormalizedParameterAt(latitude);
        latitude = _latDomain1.ParameterAt(latitude);

        Point3d point = _plane.PointAt(longitude, latitude);
        elevation *= _factor;
        // Elevation is offset along the frame plane's Z axis, not along world Z.
        if (elevation != 0)
          point += _plane.ZAxis * elevation;

        return point;
      }

      private readonly Plane _plane;
      private readonly Interval _lonDomain0;
      private readonly Interval _lonDomain1;
      private readonly Interval _latDomain0;
      private readonly Interval _latDomain1;
      private readonly double _factor;
    }
  }
}

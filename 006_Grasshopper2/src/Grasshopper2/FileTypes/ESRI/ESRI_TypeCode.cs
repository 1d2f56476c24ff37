namespace Grasshopper2.FileTypes.ESRI
{
  /// <summary>
  /// Numbers are the shape type codes of the shapefile format, so they must not be renumbered. Z
  /// variants are the base code plus 10 and M variants the base code plus 20. Example: Polyline 3,
  /// PolylineZ 13, PolylineM 23.
  /// </summary>
  public enum ESRI_TypeCode
  {
    /// <summary>
    /// File has no description (null) or geometry.
    /// </summary>
    NullShape = 0,

    /// <summary>
    /// Files represents a sequence of <see cref="Rhino.Geometry.Point3d"/>.
    /// </summary>
    Point = 1,

    /// <summary>
    /// Files represents a sequence of <see cref="Rhino.Geometry.Polyline"/> (lines).
    /// </summary>
    Polyline = 3,

    /// <summary>
    /// File represents a sequence of <see cref="Rhino.Geometry.Mesh"/> (planar meshes).
    /// </summary>
    Polygon = 5,

    /// <summary>
    /// File represents a single <see cref="Rhino.Geometry.Point"/> cluster.
    /// </summary>
    MultiPoint = 8,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Point"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    PointZ = 11,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polyline"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    PolylineZ = 13,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polygon"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    PolygonZ = 15,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.MultiPoint"/> with additional <see cref="ESRI_PointOrder.XYZ"/> values.
    /// </summary>
    MultiPointZ = 18,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Point"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    PointM = 21,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polyline"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    PolylineM = 23,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.Polygon"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    PolygonM = 25,

    /// <summary>
    /// Combines <see cref="ESRI_TypeCode.MultiPoint"/> with additional <see cref="ESRI_PointOrder.XYM"/> values.
    /// </summary>
    MultiPointM = 28,

    /// <summary>
    /// File represents a collection of <see cref="Rhino.Geometry.Brep"/>.
    /// </summary>
    MultiPatch = 31,
  }
}

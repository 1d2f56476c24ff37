using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Types.ConversionMethods {

  /// <summary>
  /// Conversions into Box. Most overloads take a world-axis bounding box; a Brep is accepted only
  /// if it is already box-shaped.
  /// </summary>
  public class BoxConversions
  : ConversionRepository {

    /// <summary>
    /// Absolute tolerance shared by the box shape tests.
    /// </summary>
    internal const double ShapeTolerance = 1e-6;


    // From geometry...

    /// <summary>Creates the axis-aligned bounding box of the surface.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates the axis-aligned bounding box of the surface.")]
    public static void Convert(Rhino.Geometry.Surface from, out Rhino.Geometry.Box to)
      => to = new Rhino.Geometry.Box(from.GetBoundingBox(true));

    /// <summary>Creates the axis-aligned bounding box of the SubD.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates the axis-aligned bounding box of the SubD.")]
    public static void Convert(Rhino.Geometry.SubD from, out Rhino.Geometry.Box to)
      => to = new Rhino.Geometry.Box(from.GetBoundingBox(true));

    /// <summary>Creates the axis-aligned bounding box of the mesh.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates the axis-aligned bounding box of the mesh.")]
    public static void Convert(Rhino.Geometry.Mesh from, out Rhino.Geometry.Box to)
      => to = new Rhino.Geometry.Box(from.GetBoundingBox(true));

    /// <summary>Creates the axis-aligned bounding box of the sphere.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates the axis-aligned bounding box of the sphere.")]
    public static void Convert(Rhino.Geometry.Sphere from, out Rhino.Geometry.Box to)
      => to = new Rhino.Geometry.Box(from.BoundingBox);

    /// <summary>Creates the axis-aligned bounding box of the tube.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates the axis-aligned bounding box of the tube.")]
    public static void Convert(Shapes.Tube from, out Rhino.Geometry.Box to)
      => to = new Rhino.Geometry.Box(from.BoundingBox);


    /// <summary>Converts box-shaped polysurfaces into boxes.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Converts box-shaped polysurfaces into boxes.")]
    public static void Convert(Rhino.Geometry.Brep from, out Rhino.Geometry.Box to) {
      const double tolerance = ShapeTolerance;

      // The count check runs before IsBox. The plane of face 0 sets the box orientation, so the
      // result follows the Brep instead of the world axes.
      if (from.Faces.Count != 6 || !from.IsSolid
      || !from.IsBox(tolerance)
      || !from.Faces[0].TryGetPlane(out var plane, tolerance))
        throw CustomError(typeof(Rhino.Geometry.Brep), typeof(Rhino.Geometry.Box),
                          $"Only closed polysurfaces with six flat, " +
                          $"rectangular faces can be converted into boxes.");

      // A bounding box taken in the plane of one face fits a true box exactly.
      from.GetBoundingBox(plane, out to);
    }
  }
}

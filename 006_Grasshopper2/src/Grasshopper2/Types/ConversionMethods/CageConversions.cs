using Grasshopper2.Types.Conversion;

namespace Grasshopper2.Types.ConversionMethods {

  /// <summary>
  /// Conversions between boxes, cages and their mesh or polysurface forms.
  /// </summary>
  public class CageConversions
  : ConversionRepository {

    /// <summary>Creates a linear cage from the box structure.</summary>
    [Merit(Merit.Direct)]
    [Explanation("Creates a linear cage from the box structure.")]
    public static void Convert(Rhino.Geometry.Box from, out Shapes.Cage to) {
      // A 2x2x2 cage from the eight box corners. Each inner array varies the last parameter, from
      // 0 to 1; the outer order varies the second parameter, then the first.
      to = new Shapes.Cage(2, 2, 2,
                           new Rhino.Geometry.Point3d[][] {
                             [from.PointAt(0, 0, 0), from.PointAt(0, 0, 1)],
                             [from.PointAt(0, 1, 0), from.PointAt(0, 1, 1)],
                             [from.PointAt(1, 0, 0), from.PointAt(1, 0, 1)],
                             [from.PointAt(1, 1, 0), from.PointAt(1, 1, 1)]});
    }

    /// <summary>A mesh whose vertices lie on the naked points of the cage is created.</summary>
    [Merit(Merit.Fair)]
    [Explanation("A mesh whose vertices lie on the naked points of the cage is created.")]
    public static void Convert(Shapes.Cage from, out Rhino.Geometry.Mesh to)
      => to = from.ToMesh();

    /// <summary>Creates a polysurface from the cage volume boundary.</summary>
    [Merit(Merit.Fair)]
    [Explanation("Creates a polysurface from the cage volume boundary.")]
    public static void Convert(Shapes.Cage from, out Rhino.Geometry.Brep to)
      => to = from.ToBrep();
  }
}

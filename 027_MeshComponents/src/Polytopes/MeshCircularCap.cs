/*
 * Builds flat, quad-only meshes that fill a circle, using one of ten hard-coded layouts chosen by
 * the CapTopology input. Each layout starts from evenly spaced rim vertices made by Initial, adds
 * interior vertices placed by CP as blends between rim points and the centre, then lists its quads
 * by vertex index. CreateCap dispatches through CreateCapInternal and then gives every vertex the
 * circle's normal.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace MeshComponents.Polytopes
{
  /// <summary>
  /// Each name gives the rim polygon and the number of quads produced; for example, Octagon6 is
  /// eight rim vertices covered by six quads. Values start at 1, so 0 or any unlisted value reaches
  /// the default case in CreateCapInternal and throws.
  /// </summary>
  public enum CapTopology
  {
    Hexagon2 = 1,
    Hexagon3,
    Hexagon4,
    Octagon3,
    Octagon4,
    Octagon6,
    Decagon4,
    Decagon5,
    Decagon6,
    Dodecagon9
  }

  [IoId("00000000-e5c0-48e5-bb9c-30cde549d425")]
  [Author("LeeT")]
  public sealed class MeshCircularCap : Component
  {
    public MeshCircularCap()
      : base(new Nomen("Circular Cap", "Create a quad-only circular cap based on a specific topological schema.",
          "Mesh",
          "Polytope",
          2, Rank.Normal))
    {
    }

    public MeshCircularCap(IReader reader)
      : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddCircle("Circle", "Ci", "Boundary of cap.", Access.Item).Set(new Circle(Plane.WorldXY, 1));

      inputs.AddEnum("Topology", "Tp", "Topological schema.", CapTopology.Hexagon2);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddMesh("Mesh", "Ms", "Capping mesh.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Circle circle);
      access.GetItem(1, out CapTopology schema);

      access.SetItem(0, CreateCap(circle, schema));
    }

    /// <summary>
    /// around is a fraction of a full turn from the circle's start point, and radial blends toward
    /// the centre: 0 keeps the rim point and 1 gives the centre. For example, CP(circle, 0.5,
    /// 2.0/3) lands a third of the way from the centre to the rim point half a turn round.
    /// </summary>
    private static Point3d CP(Circle circle, double around, double radial)
    {
      var pt = circle.PointAt(Math.PI * 2 * around);
      if (radial != 0) pt = radial * circle.Center + (1 - radial) * pt;
      return pt;
    }

    /// <summary>
    /// Rim vertex i sits at turn fraction i/count, so with count 6 the vertices are 60 degrees
    /// apart and vertex 0 is the circle's start point. Every layout's face indices 0 to count-1
    /// rely on this order.
    /// </summary>
    private static Mesh Initial(Circle circle, int count)
    {
      Mesh result = new Mesh();
      for (int i = 0; i < count; i++) result.Vertices.Add(CP(circle, (double)i / count, 0));
      return result;
    }

    public static Mesh CreateCap(Circle circle, CapTopology schema)
    {
      Mesh result = CreateCapInternal(circle, schema);
      // Any existing normals are discarded and replaced with one per vertex, so the normal count
      // matches the vertex count.
      result.Normals.Clear();
      for (int i = 0; i < result.Vertices.Count; i++) result.Normals.Add(circle.Normal);
      return result;
    }

    private static Mesh CreateCapInternal(Circle circle, CapTopology schema)
    {
      switch (schema)
      {
        case CapTopology.Hexagon2:
          return CreateCapHex2(circle);

        case CapTopology.Hexagon3:
          return CreateCapHex3(circle);

        case CapTopology.Hexagon4:
          return CreateCapHex4(circle);

        case CapTopology.Octagon3:
          return CreateCapOct3(circle);

        case CapTopology.Octagon4:
          return CreateCapOct4(circle);

        case CapTopology.Octagon6:
          return CreateCapOct6(circle);

        case CapTopology.Decagon4:
          return CreateCapDec4(circle);

        case CapTopology.Decagon5:
          return CreateCapDec5(circle);

        case CapTopology.Decagon6:
          return CreateCapDec6(circle);

        case CapTopology.Dodecagon9:
          return CreateCapDod9(circle);

        default:
          throw new ArgumentException($"Unknown schema: {schema}");
      }
    }

    private static Mesh CreateCapHex2(Circle circle)
    {
      var result = Initial(circle, 6);
      // The diagonal from vertex 0 to vertex 3 splits the hexagon into two quads.
      result.Faces.AddFace(0, 1, 2, 3);
      result.Faces.AddFace(0, 3, 4, 5);
      return result;
    }

    private static Mesh CreateCapHex3(Circle circle)
    {
      var result = Initial(circle, 6);
      // Index 6 is the centre; each quad spans two rim edges and meets the others there.
      result.Vertices.Add(circle.Center);
      result.Faces.AddFace(0, 1, 2, 6);
      result.Faces.AddFace(2, 3, 4, 6);
      result.Faces.AddFace(4, 5, 0, 6);
      return result;
    }

    private static Mesh CreateCapHex4(Circle circle)
    {
      var result = Initial(circle, 6);
      // Vertices 6 and 7 lie two thirds of the way from the rim toward the centre, in the
      // directions of rim vertices 0 and 3. The four quads use them as an inner pair.
      result.Vertices.Add(CP(circle, 0, 2.0 / 3));
      result.Vertices.Add(CP(circle, 0.5, 2.0 / 3));
      result.Faces.AddFace(0, 1, 6, 5);
      result.Faces.AddFace(1, 2, 7, 6);
      result.Faces.AddFace(2, 3, 4, 7);
      result.Faces.AddFace(4, 5, 6, 7);
      return result;
    }

    private static Mesh CreateCapOct3(Circle circle)
    {
      var result = Initial(circle, 8);
      // Chords 0-3 and 4-7 cut the octagon into two end quads and a middle quad.
      result.Faces.AddFace(0, 1, 2, 3);
      result.Faces.AddFace(0, 3, 4, 7);
      result.Faces.AddFace(7, 4, 5, 6);
      return result;
    }

    private static Mesh CreateCapOct4(Circle circle)
    {
      var result = Initial(circle, 8);
      result.Vertices.Add(circle.Center);
      result.Faces.AddFace(0, 1, 2, 8);
      result.Faces.AddFace(2, 3, 4, 8);
      result.Faces.AddFace(4, 5, 6, 8);
      result.Faces.AddFace(6, 7, 0, 8);
      return result;
    }

    private static Mesh CreateCapOct6(Circle circle)
    {
      var result = Initial(circle, 8);
      // Vertices 8, 9 and 10 run across the disc from halfway toward rim vertex 0, through the
      // centre, to halfway toward rim vertex 4. The six quads fan around this spine.
      result.Vertices.Add(CP(circle, 0, 0.5));
      result.Vertices.Add(circle.Center);
      result.Vertices.Add(CP(circle, 0.5, 0.5));
      result.Faces.AddFace(0, 1, 8, 7);
      result.Faces.AddFace(1, 2, 9, 8);
      result.Faces.AddFace(2, 3, 10, 9);
      result.Faces.AddFace(3, 4, 5, 10);
      result.Faces.AddFace(5, 6, 9, 10);
      result.Faces.AddFace(6, 7, 8, 9);
      return result;
    }

    private static Mesh CreateCapDec4(Circle circle)
    {
      var result = Initial(circle, 10);
      // Chords 1-4, 0-5 and 6-9 stack four quads across the decagon with no interior vertex.
      result.Faces.AddFace(1, 2, 3, 4);
      result.Faces.AddFace(0, 1, 4, 5);
      result.Faces.AddFace(0, 5, 6, 9);
      result.Faces.AddFace(9, 6, 7, 8);
      return result;
    }

    private static Mesh CreateCapDec5(Circle circle)
    {
      var result = Initial(circle, 10);
      // Index 10 is the centre; five quads each cover two rim edges around it.
      result.Vertices.Add(circle.Center);
      result.Faces.AddFace(0, 1, 2, 10);
      result.Faces.AddFace(2, 3, 4, 10);
      result.Faces.AddFace(4, 5, 6, 10);
      result.Faces.AddFace(6, 7, 8, 10);
      result.Faces.AddFace(8, 9, 0, 10);
      return result;
    }

    private static Mesh CreateCapDec6(Circle circle)
    {
      var result = Initial(circle, 10);
      // Vertex 10 is the midpoint of rim vertices 2 and 8 (turn fractions 0.2 and 0.8), and vertex
      // 11 is the midpoint of rim vertices 3 and 7.
      result.Vertices.Add(0.5 * CP(circle, 0.2, 0) + 0.5 * CP(circle, 0.8, 0));
      result.Vertices.Add(0.5 * CP(circle, 0.3, 0) + 0.5 * CP(circle, 0.7, 0));
      result.Faces.AddFace(0, 1, 2, 10);
      result.Faces.AddFace(2, 3, 11, 10);
      result.Faces.AddFace(3, 4, 5, 11);
      result.Faces.AddFace(5, 6, 7, 11);
      result.Faces.AddFace(7, 8, 10, 11);
      result.Faces.AddFace(8, 9, 0, 10);
      return result;
    }

    private static Mesh CreateCapDod9(Circle circle)
    {
      var result = Initial(circle, 12);
      // Vertices 12 to 15 share one radial blend at quarter turns, in the directions of rim
      // vertices 0, 3, 6 and 9. Eight quads ring them, and the last quad joins all four.
      result.Vertices.Add(CP(circle, 0d, 0.6339745999999999));
      result.Vertices.Add(CP(circle, 0d + 1.0 / 4.0, 0.6339745999999999));
      result.Vertices.Add(CP(circle, 0d + 2.0 / 4.0, 0.6339745999999999));
      result.Vertices.Add(CP(circle, 0d + 3.0 / 4.0, 0.6339745999999999));
      result.Faces.AddFace(0, 1, 12, 11);
      result.Faces.AddFace(1, 2, 13, 12);
      result.Faces.AddFace(2, 3, 4, 13);
      result.Faces.AddFace(4, 5, 14, 13);
      result.Faces.AddFace(5, 6, 7, 14);
      result.Faces.AddFace(7, 8, 15, 14);
      result.Faces.AddFace(8, 9, 10, 15);
      result.Faces.AddFace(10, 11, 12, 15);
      result.Faces.AddFace(12, 13, 14, 15);
      return result;
    }
  }
}

/*
 * Supplies one conversion from a Rhino Mesh to a Graph and leaves all the work to
 * Graph.CreateFromMesh.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Graphs;
using Rhino.Geometry;

// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable ArrangeAccessorOwnerBody

namespace Grasshopper2.Types.ConversionMethods {
  public class GraphConversions : ConversionRepository {
    [Merit(Merit.Plausible)]
    [Explanation("Creates a graph from the vertices and edges of the mesh.")]
    public static void Convert(Mesh from, out Graph to)=> to = Graph.CreateFromMesh(from);
  }
}

/*
 * Turns a mesh into a node-edge graph through Graph.CreateFromMesh, passing three optional
 * metadata items meant for naked, unwelded and interior smooth edges.
 */
using Rhino.Geometry;

using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;

namespace VectorComponents.Graphs
{
  /// <summary>
  /// Grasshopper component that converts a Rhino mesh into a node-edge graph.
  /// </summary>
  [GrasshopperIO.IoId("00000000-f97b-4133-9dcb-73f0366a1eb8")]
  [Grasshopper2.Author("AlexS")]
  public sealed class GraphFromMesh : Grasshopper2.Components.Component
  {
    public GraphFromMesh() : base(new Nomen("Graph From Mesh", 
      "Create a node-edge graph from a mesh.", "Mesh", "Graph", 1, (Rank)10)) { }

    public GraphFromMesh(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a cube spanning -2 to 2 on each axis, built with 2 divisions in each
      // direction.
      var mesh1 = Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(-2.0, 2.0), new Interval(-2.0, 2.0), new Interval(-2.0, 2.0)), 2, 2, 2);

      var i1 = inputs.AddMesh("Mesh", "Ms", "Mesh to convert into a graph.", Access.Item);
      i1.Set(new Mesh[] { mesh1 });

      inputs.AddMetaData("Naked Edges", "En", "Optional meta data to assign to naked edges.", Access.Item, Requirement.MayBeMissing);
      inputs.AddMetaData("Creased Edges", "Ec", "Optional meta data to assign to unwelded edges.", Access.Item, Requirement.MayBeMissing);
      inputs.AddMetaData("Interior Edges", "Ei", "Optional meta data to assign to interior smooth edges.", Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddGraph("Graph", "Gf", "Node-edge graph from mesh polytope.");
    }

    protected override void Process(IDataAccess access)
    {
      // Inputs are read by position: 1 is naked, 2 creased and 3 interior edge metadata.
      access.GetItem(0, out Mesh mesh);
      access.GetItem(1, out MetaData nContainer);
      access.GetItem(2, out MetaData eContainer);
      access.GetItem(3, out MetaData sContainer);

      // The metadata is passed in reverse input order: interior, then creased, then naked.
      access.SetItem(0, Graph.CreateFromMesh(mesh, sContainer, eContainer, nContainer));
    }
  }
}

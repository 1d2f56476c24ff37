/*
 * Lists every mesh topology edge as a line, along with whether it is welded and how many facets
 * meet at it. Edges that lie inside an n-gon are skipped. The three output lists are filled in the
 * same loop, so item k of each list describes the same edge.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
	[IoId("00000000-35b9-49ad-8341-d3e11535f6a0")]
	[Author("ObleDor")]
	public sealed class MeshEdges : Component
	{
		public MeshEdges()
			: base(new Nomen("Mesh Edge Lines", "Extract the line shapes and given details of all the edges in a mesh.", "Mesh", "Analysis", 20, Rank.Important))
		{ }

		public MeshEdges(IReader reader)
			: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddMesh("Mesh", "Ms", "Mesh whose edges to extract.");
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddLine("Edge Lines", "El", "Mesh edge lines.", Access.Twig);
			outputs.AddBoolean("Welded State", "Ws", "True if this edge is welded.", Access.Twig);
			outputs.AddInteger("Facet Valence", "Fv", "Number of facets adjacent to this edge.", Access.Twig);
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);

			int edgeCount = mesh.TopologyEdges.Count;

            var lines = new List<Line>(edgeCount);
            var valences = new List<int>(edgeCount);
            var welded = new List<bool>(edgeCount);

            // This check is done once, so meshes without n-gons skip the per-edge interior test.
            bool hasNgons = mesh.Ngons.Count > 0;

			// Edge count is only an upper bound on the list sizes, because n-gon interior edges
			// are skipped.
			for (int i = 0; i < edgeCount; i++)
            {
                // Internal (triangulation) edges are part of an n-gon.
                if (hasNgons && mesh.TopologyEdges.IsNgonInterior(i))
                    continue;

                lines.Add(mesh.TopologyEdges.EdgeLine(i));
                // A valence of 1 marks a naked edge, 2 an ordinary interior edge, and more than 2
                // a non-manifold edge.
                valences.Add(mesh.TopologyEdges.GetConnectedFaces(i).Length);
                // The output inverts IsEdgeUnwelded so that true means welded.
                welded.Add(!mesh.TopologyEdges.IsEdgeUnwelded(i));
            }

			access.SetTwig(0, lines.ToArray());
			access.SetTwig(1, welded.ToArray());
			access.SetTwig(2, valences.ToArray());
		}
	}
}

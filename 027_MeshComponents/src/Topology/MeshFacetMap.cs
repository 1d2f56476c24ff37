/*
 * Builds, for every face of a mesh, the list of its vertex indices and the list of its topology
 * edge indices. Each face becomes one branch in each of two output trees, in face order, so branch
 * i describes face i in both.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
	[IoId("00000000-0940-439f-9be2-cf6d7560d4ec"), Author("ObleDor")]
	public sealed class MeshFacetMap : Component
	{
		public MeshFacetMap() : base(new Nomen("Mesh Facet Map", "Create a map from all mesh facets to all vertex and edge indices.", "Mesh", "Topology", 30, Rank.Vital)) { }
		public MeshFacetMap(GrasshopperIO.IReader reader) : base(reader) { }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddMesh("Mesh", "Ms", "Mesh for facet map extraction.");
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddInteger("Vertices", "Vs", "For each facet, the list of all its vertex indices.", Access.Tree);
			outputs.AddInteger("Edges", "Es", "For each facet, the list of all its edge indices.", Access.Tree);
		}

		protected override void Process(IDataAccess access)
		{
			Mesh mesh;
			access.GetItem(0, out mesh);

			var vertexMap = new Twig<int>[mesh.Faces.Count];
			var edgeMap = new Twig<int>[mesh.Faces.Count];

			for (int i = 0; i < mesh.Faces.Count; i++)
			{
				int[] indices;
				var face = mesh.Faces[i];

				// Triangles give three vertex indices, A to C; quads also include D. These index
				// the mesh's vertex list, not its topology vertices.
				if (face.IsTriangle)
					indices = new int[] { face.A, face.B, face.C };
				else
					indices = new int[] { face.A, face.B, face.C, face.D };

				vertexMap[i] = Garden.TwigFromList(indices);
				// Edge indices refer to the mesh's topology edges, not to its vertex list.
				edgeMap[i] = Garden.TwigFromList(mesh.TopologyEdges.GetEdgesForFace(i));
			}

			// Twigs are joined in face order, so a branch's position in the tree is the face
			// index.
			access.SetTree(0, Garden.TreeFromTwigs(vertexMap));
			access.SetTree(1, Garden.TreeFromTwigs(edgeMap));
		}
	}
}

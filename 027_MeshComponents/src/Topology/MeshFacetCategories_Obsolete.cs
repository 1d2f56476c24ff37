/*
 * Sorts every face of the input mesh into one of four categories (welded, unwelded, naked or
 * non-manifold) using the same edge ranking as MeshFacetCategories: each topology edge raises a
 * per-face rank, and each face keeps its highest rank. Instead of separate index outputs, each
 * face carries its own index as metadata. Four facet outputs receive one twig per category.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
	[IoId("00000000-cf49-444d-a614-cd87126d82ed"), Author("ObleDor")]
	[Obsolete]
	public sealed class MeshFacetCategories_Obsolete : Component
	{
		public MeshFacetCategories_Obsolete() : base(new Nomen("Facet Categories", "Group the facets of a mesh into into various mutually exclusive categories.", "Mesh", "Topology", 20, Rank.Vital)) { }
		public MeshFacetCategories_Obsolete(GrasshopperIO.IReader reader) : base(reader) { }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddMesh("Mesh", "Ms", "Mesh whose facets to categorise.");
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			// Only facet outputs are declared; face indices travel as metadata attached to each
			// facet rather than as outputs of their own.
			outputs.AddMeshFacet("Welded Facets", "Wf", "Facets with no naked, unwelded or non-manifold edges.", Access.Twig);
			outputs.AddMeshFacet("Unwelded Facets", "Uf", "Facets with at least one unwelded edge, but no naked or non-manifold edges.", Access.Twig);
			outputs.AddMeshFacet("Naked Facets", "Nf", "Facets with at least one naked edge and no non-manifold edges.", Access.Twig);
			outputs.AddMeshFacet("Non-manifold Facets", "Xf", "Facets with at least one non-manifold edge.", Access.Twig);
		}

		protected override void Process(IDataAccess access)
		{
			Mesh mesh;
			access.GetItem(0, out mesh);

			// Rank 0 (welded) is the default for every face.
			var categories = new int[mesh.Faces.Count];

			// Keeps the larger rank so the worst edge decides the face's category, whatever the
			// edge order.
			void Mark(int[] faces, int category)
			{
				foreach (var face in faces)
					categories[face] = Math.Max(categories[face], category);
			}

			for (int i = 0; i < mesh.TopologyEdges.Count; i++)
			{
				var faces = mesh.TopologyEdges.GetConnectedFaces(i);

				// Ranks: 3 for an edge on more than two faces, 2 for an edge on one face, 1 for an
				// unwelded edge; an edge with no faces marks nothing.
				if (faces.Length > 2)
					Mark(faces, 3);
				else if (faces.Length == 1)
					Mark(faces, 2);
				else if (mesh.TopologyEdges.IsEdgeUnwelded(i))
					Mark(faces, 1);
			}

			var welded = new List<MeshFace>(mesh.Faces.Count);
			var unwelded = new List<MeshFace>(mesh.Faces.Count);
			var naked = new List<MeshFace>(mesh.Faces.Count);
			var nonmani = new List<MeshFace>(mesh.Faces.Count);
			var weldedIndices = new List<MetaData>(mesh.Faces.Count);
			var unweldedIndices = new List<MetaData>(mesh.Faces.Count);
			var nakedIndices = new List<MetaData>(mesh.Faces.Count);
			var nonmaniIndices = new List<MetaData>(mesh.Faces.Count);

			for (int i = 0; i < categories.Length; i++)
			{
				var face = mesh.Faces[i];
				// A fresh metadata record holding the face's index under the standard index name,
				// built for every face before its category is known.
				var indexMeta = MetaData.Empty.Add(StandardNames.Data.Index, i);

				switch (categories[i])
				{
					case 0:
						welded.Add(face);
						weldedIndices.Add(indexMeta);
						break;
					case 1:
						unwelded.Add(face);
						unweldedIndices.Add(indexMeta);
						break;
					case 2:
						naked.Add(face);
						nakedIndices.Add(indexMeta);
						break;
					case 3:
						nonmani.Add(face);
						nonmaniIndices.Add(indexMeta);
						break;
				}
			}

			// Each twig pairs the faces with their metadata item by item; both lists grow together
			// in the switch above, so their counts always match.
			access.SetTwig(0, Garden.TwigFromList(welded, weldedIndices));
			access.SetTwig(1, Garden.TwigFromList(unwelded, unweldedIndices));
			access.SetTwig(2, Garden.TwigFromList(naked, nakedIndices));
			access.SetTwig(3, Garden.TwigFromList(nonmani, nonmaniIndices));
		}
	}
}

/*
 * Sorts every face of the input mesh into exactly one of four categories (welded, unwelded, naked
 * or non-manifold) by looking at the topology edges around it. Process first walks all topology
 * edges and raises a per-face rank whenever an edge is non-manifold, naked or unwelded, so each
 * face ends up with the worst rank among its edges. It then walks the faces once, filing each face
 * and its index into the lists for its rank. The results go to eight outputs, paired as facets and
 * indices per category.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
	[IoId("00000000-543d-40ea-9275-908a90d9e22a"), Author("ObleDor")]
	public sealed class MeshFacetCategories : ModularComponent
	{
		public MeshFacetCategories() : base(new Nomen("Facet Categories", "Group the facets of a mesh into various mutually exclusive categories.", "Mesh", "Topology", 20, Rank.Vital)) { }
		public MeshFacetCategories(GrasshopperIO.IReader reader) : base(reader) { }

		protected override void AddInputs(ModularInputAdder inputs)
		{
			// A flat disc of radius 5 on the world XY plane, meshed with the default analysis
			// settings, becomes the input's initial value.
			var ball = Mesh.CreateFromPlanarBoundary(new ArcCurve(new Circle(Plane.WorldXY, 5)), MeshingParameters.DefaultAnalysisMesh, 0.1);
			var meshParam = inputs.RegularAdder.AddMesh("Mesh", "Ms", "Mesh whose facets to categorise.");

			meshParam.Set(new[] { ball });
		}

		protected override void AddOutputs(ModularOutputAdder outputs)
		{
			// Outputs are declared as facet/index pairs in rank order (welded, unwelded, naked,
			// non-manifold), so facet outputs sit at even slots 0, 2, 4, 6 and index outputs at
			// odd slots 1, 3, 5, 7; Process writes to these same slots.
			outputs.AddMeshFacet("Welded Facets", "Wf", "Facets with no naked, unwelded or non-manifold edges.", "Welded", OpenColor.Lime4, Access.Twig);
			outputs.AddHiddenInteger("Welded Indices", "Wi", "Indices of facets with no naked, unwelded or non-manifold edges.", "Welded", OpenColor.Lime3, Access.Twig);

			outputs.AddMeshFacet("Unwelded Facets", "Uf", "Facets with at least one unwelded edge, but no naked or non-manifold edges.", "Unwelded", OpenColor.Yellow5, Access.Twig);
			outputs.AddHiddenInteger("Unwelded Indices", "Ui", "Indices of facets with at least one unwelded edge, but no naked or non-manifold edges.", "Unwelded", OpenColor.Yellow4, Access.Twig);

			outputs.AddMeshFacet("Naked Facets", "Nf", "Facets with at least one naked edge and no non-manifold edges.", "Naked", OpenColor.Orange4, Access.Twig);
			outputs.AddHiddenInteger("Naked Indices", "Ni", "Indices of facets with at least one naked edge and no non-manifold edges.", "Naked", OpenColor.Orange3, Access.Twig);

			outputs.AddMeshFacet("Non-manifold Facets", "Xf", "Facets with at least one non-manifold edge.", "Non-manifold", OpenColor.Red9, Access.Twig);
			outputs.AddHiddenInteger("Non-manifold Indices", "Xi", "Indices of facets with at least one non-manifold edge.", "Non-manifold", OpenColor.Red3, Access.Twig);

			// Steps through the four pairs, giving the even-slot facet outputs one icon and the
			// following odd-slot index outputs another.
			for (int i = 0; i <= 6; i += 2)
			{
				outputs[i].CustomValues.Set("__icon", "FacetIcon");
				outputs[i + 1].CustomValues.Set("__icon", "IndexIcon");
			}
		}

		protected override void Process(IDataAccess access)
		{
			Mesh mesh;
			access.GetItem(0, out mesh);

			// One rank per face, starting at 0, so a face that no edge touches stays welded.
			var categories = new int[mesh.Faces.Count];

			// Math.Max keeps only the highest rank, so the order in which edges are visited does
			// not matter; a face with one unwelded edge (1) and one naked edge (2) ends as naked.
			void Mark(int[] faces, int category)
			{
				foreach (var face in faces)
					categories[face] = Math.Max(categories[face], category);
			}

			for (int i = 0; i < mesh.TopologyEdges.Count; i++)
			{
				var faces = mesh.TopologyEdges.GetConnectedFaces(i);

				// More than two faces on an edge ranks them 3, exactly one ranks it 2, otherwise
				// the edge is tested for being unwelded and ranked 1; an edge with no faces marks
				// nothing.
				if (faces.Length > 2)
					Mark(faces, 3);
				else if (faces.Length == 1)
					Mark(faces, 2);
				else if (mesh.TopologyEdges.IsEdgeUnwelded(i))
					Mark(faces, 1);
			}

			// Each list is sized for the whole face count, since any single category may hold
			// every face.
			var welded = new List<MeshFace>(mesh.Faces.Count);
			var unwelded = new List<MeshFace>(mesh.Faces.Count);
			var naked = new List<MeshFace>(mesh.Faces.Count);
			var nonmani = new List<MeshFace>(mesh.Faces.Count);
			var weldedIndices = new List<int>(mesh.Faces.Count);
			var unweldedIndices = new List<int>(mesh.Faces.Count);
			var nakedIndices = new List<int>(mesh.Faces.Count);
			var nonmaniIndices = new List<int>(mesh.Faces.Count);

			for (int i = 0; i < categories.Length; i++)
			{
				var face = mesh.Faces[i];

				// Ranks are only ever 0 to 3, so each face lands in exactly one case.
				switch (categories[i])
				{
					case 0:
						welded.Add(face);
						weldedIndices.Add(i);
						break;
					case 1:
						unwelded.Add(face);
						unweldedIndices.Add(i);
						break;
					case 2:
						naked.Add(face);
						nakedIndices.Add(i);
						break;
					case 3:
						nonmani.Add(face);
						nonmaniIndices.Add(i);
						break;
				}
			}

			// Slots match the order the outputs were declared in.
			access.SetTwig(0, Garden.TwigFromList(welded));
			access.SetTwig(1, Garden.TwigFromList(weldedIndices));
			access.SetTwig(2, Garden.TwigFromList(unwelded));
			access.SetTwig(3, Garden.TwigFromList(unweldedIndices));
			access.SetTwig(4, Garden.TwigFromList(naked));
			access.SetTwig(5, Garden.TwigFromList(nakedIndices));
			access.SetTwig(6, Garden.TwigFromList(nonmani));
			access.SetTwig(7, Garden.TwigFromList(nonmaniIndices));
		}
	}
}

using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
	[IoId("00000000-5706-4d87-980a-a8746d26ebc1")]
	[Author("ObleDor")]
	public sealed class MeshFacets : Component
	{
		public MeshFacets()
			: base(new Nomen("Mesh Facets", "Extract the corner indices, normals and descriptions of all mesh facets.", "Mesh", "Analysis", 20, Rank.Normal))
		{ }

		public MeshFacets(IReader reader)
			: base(reader)
		{ }

		/// <summary>
		/// Default input: a subdivided box with four faces deleted and the face list compacted, so
		/// the default mesh is open and some facets get the naked tag.
		/// </summary>
		protected override void AddInputs(InputAdder inputs)
		{
			Mesh box_without_quads = Mesh.CreateFromBox(new BoundingBox(-1, -1, -1, 1, 1, 1), 2, 2, 2);
			box_without_quads.Faces.DeleteFaces(new[] { 0, 2, 6, 9 }, true);
            ((Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to extract elements from.")).Set(box_without_quads);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddMeshFacet("Facets", "Fc", "Mesh facets.", Access.Twig);
			outputs.AddVector("Normals", "Nr", "Facet normals.", Access.Twig);
			outputs.AddText("Descriptions", "Ds", "Facet description, with various properties shown as text tags separated by commas.", Access.Twig);
		}

		/// <summary>
		/// Outputs each face with its normal and a comma-separated text description. Face normals
		/// are computed on a duplicate when they are missing, so the input mesh is never modified.
		/// A face-to-n-gon lookup is built once and passed into DescribeFacet for every face. All
		/// three output arrays are indexed by face index.
		/// </summary>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);

			// Normals are recomputed when their count does not match the face count, since the
			// loop below reads one normal per face.
			if (mesh.FaceNormals.Count != mesh.Faces.Count)
            {
                mesh = mesh.DuplicateMesh();
				mesh.FaceNormals.ComputeFaceNormals();
			}

			var normals = new Vector3d[mesh.FaceNormals.Count];

			for (int i = 0; i < mesh.Faces.Count; i++)
			{
				normals[i] = mesh.FaceNormals[i].To3d();
			}

			// The value -1 marks faces that belong to no n-gon. If a face appears in several
			// n-gons, the last one written wins.
			int[] ngons = new int[mesh.Faces.Count];
			ngons.SetAll(-1);

			for (int n = 0; n < mesh.Ngons.Count; n++)
			{
				foreach (uint index in mesh.Ngons[n].FaceIndexList())
				{
					ngons[index] = n;
				}
			}

			var descriptions = new string[mesh.Faces.Count];

			for (int i = 0; i < normals.Length; i++)
			{
				descriptions[i] = DescribeFacet(mesh, i, ngons);
			}

			access.SetTwig(0, mesh.Faces.ToArray());
			access.SetTwig(1, normals);
			access.SetTwig(2, descriptions);
		}

		/// <summary>
		/// Builds tags in a fixed order: naked or interior, unwelded or welded, the facet kind,
		/// then the n-gon index when one exists. Checking stops at the first unwelded edge, since
		/// one is enough to set the tag.
		/// </summary>
		private static string DescribeFacet(Mesh mesh, int fi, int[] ngons)
		{
			var str = new Sentence(", ");
			bool hasNakedEdges = mesh.Faces.HasNakedEdges(fi);
			bool hasUnweldedEdges = false;

			foreach (int ei in mesh.TopologyEdges.GetEdgesForFace(fi))
			{
				if (mesh.TopologyEdges.IsEdgeUnwelded(ei))
				{
					hasUnweldedEdges = true;
					break;
				}
			}

			if (hasNakedEdges)
				str.Adjective("naked");
			else
				str.Adjective("interior");

			if (hasUnweldedEdges)
				str.Adjective("unwelded");
			else
				str.Adjective("welded");

			MeshFace face = mesh.Faces[fi];
			if (face.IsTriangle)
				str.Clause("tri facet");
			else if (face.IsQuad)
				str.Clause("quad facet");
			else
				str.Clause("invalid facet");

			if (ngons[fi] >= 0)
				str.Clause($"part of n-gon {ngons[fi]}");

			return str;
		}
	}
}

/*
 * For every face of the mesh, outputs the boundary polyline, the area and the aspect ratio. All
 * three arrays are indexed by face index, so entry i of each describes face i. An empty mesh
 * yields three empty twigs.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
	[IoId("00000000-b47c-403d-9a74-4f636db207f4")]
	[Author("ObleDor")]
	public sealed class MeshFacetBoundaries : Component
	{
		public MeshFacetBoundaries()
			: base(new Nomen("Mesh Facet Boundaries", "Extract the facet boundaries, areas and aspect ratios of a mesh.", "Mesh", "Analysis", 20, Rank.Obscure))
		{ }

		public MeshFacetBoundaries(IReader reader)
			: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			// Default input: a small icosphere, so the outputs are populated from the start.
			Mesh ico = Mesh.CreateIcoSphere(new(Point3d.Origin, 2), 1);
            ((Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to extract elements from.")).Set(ico);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPolyline("Boundaries", "Bs", "Facet boundary curves.", Access.Twig);
			outputs.AddNumber("Areas", "Ar", "Facet areas.", Access.Twig);
			outputs.AddNumber("Aspects", "As", "Facet aspects.", Access.Twig);
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);

			var boundaries = new Polyline[mesh.Faces.Count];
			var areas = new double[mesh.Faces.Count];
			var aspects = new double[mesh.Faces.Count];

			for (int i = 0; i < mesh.Faces.Count; i++)
			{
				// Area returns the face area and, through the out parameter, its boundary
				// polyline, so one call fills two outputs.
				areas[i] = mesh.Faces[i].Area(mesh, out Polyline c);
				// The aspect ratio is read per face index from the face list.
				aspects[i] = mesh.Faces.GetFaceAspectRatio(i);
				boundaries[i] = c;
			}

			access.SetTwig(0, boundaries);
			access.SetTwig(1, areas);
			access.SetTwig(2, aspects);
		}
	}
}

/*
 * Casts a mesh's shadow onto a plane along a light direction. The mesh outline is taken as seen
 * along the light, then each outline polyline is projected along the same direction onto the
 * target plane. An error is reported when no outline is found.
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
	[IoId("00000000-c5ec-44cd-9f8b-f4c871613104")]
	[Author("ObleDor")]
	public sealed class MeshShadows : Component
	{
		public MeshShadows()
			: base(new Nomen("Mesh Shadows", "Find the shadow outlines of a mesh as cast onto a plane.", "Mesh", "Analysis", 40, Rank.Obscure))
		{ }

		public MeshShadows(IReader reader)
			: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
            ((Parameter<Mesh>)inputs.AddMesh("Mesh", "Ms", "Mesh to shade.")).Set(Mesh.CreateFromBox(new BoundingBox(-1, -1, 0, 1, 1, 4), 1, 1, 1));
			((Parameter<Plane>)inputs.AddPlane("Plane", "Pl", "Plane to cast onto.")).Set(Plane.WorldXY);
			((Parameter<Vector3d>)inputs.AddVector("Light", "Li", "Direction of light.")).Set(new Vector3d(-1, -1, -1));
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPolyline("Shadows", "Sh", "Shadow outlines on plane.", Access.Twig);
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);
			access.GetItem(1, out Plane plane);
			access.GetItem(2, out Vector3d light);

			// This plane is perpendicular to the light, so the outlines are the mesh silhouette as
			// seen from the light.
			var normal = new Plane(plane.Origin, light);

			var silhouette = mesh.GetOutlines(normal);
			if (silhouette.IsNullOrEmpty())
			{
				access.AddError("No Mesh Silhouettes", "The mesh did not yield any silhouettes for the given light direction.");
				return;
			}

			// Projecting along the light, rather than straight down the target plane's normal,
			// makes the outlines land where the shadow falls.
			var xform = Transform.ProjectAlong(plane, light);
			for (int i = 0; i < silhouette.Length; i++)
			{
				// Each polyline is transformed in place before the array is output.
				silhouette[i].Transform(xform);
			}

			access.SetTwig(0, silhouette);
		}
	}
}

/*
 * Reports whether a mesh is closed and, if so, whether it faces outward. Both outputs come from
 * the single sign returned by SolidOrientation: zero means open or undetermined, negative means
 * closed but inward, and positive means closed and outward.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
	[IoId("00000000-735f-4cf9-89ca-d21ffc80f3a0")]
	[Author("ObleDor")]
	public sealed class MeshClosedness : Component
	{
		public MeshClosedness()
			: base(new Nomen("Mesh Closedness", "Determine whether a mesh is closed and what its orientation is.", "Mesh", "Analysis", 40, Rank.Obscure))
		{ }

		public MeshClosedness(IReader reader)
			: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddMesh("Mesh", "Ms", "Mesh to evaluate.");
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddBoolean("Closed", "Cl", "True if the mesh is closed. All edges in a closed mesh have exactly two facets on each side. ");
			outputs.AddBoolean("Outward Orientation", "Or", "True if the mesh is oriented outwards.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Mesh mesh);

			// Only the sign of this value is read; each branch below sets the outputs for one
			// sign.
			int orientation = mesh.SolidOrientation();

			if (orientation == 0)
			{
				// From docs:
				// 0 if the mesh is not a closed mesh or the orientation cannot be determined
				access.SetItem(0, false);
				// Only the Closed output is written on this path, so Outward Orientation receives
				// no item for open meshes.
				return;
			}

			if (orientation < 0)
			{
				access.SetItem(0, true);
				access.SetItem(1, false);
				return;
			}

			// Any positive orientation reaches this point and counts as closed and outward.
			access.SetItem(0, true);
			access.SetItem(1, true);
		}
	}
}

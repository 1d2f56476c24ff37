/*
 * Makes a point directly from x, y and z in world space, each input read as one number per call.
 * Unlike the plane-based Cartesian Point component, no coordinate space is applied, so (1,2,3) is
 * exactly the world point (1,2,3).
 */
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Points
{
	[IoId("00000000-b15a-45b0-bcc2-10631a570cc6")]
	[Author("SampleAuthor")]
	public sealed class PointFromXyz : Component
	{
		public PointFromXyz()
		: base(new Nomen("Point XYZ", "Create a point in world XYZ space.", "Vector", "Point", 0, rank: Rank.Normal))
		{ }
		public PointFromXyz(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddNumber("X Coordinate", "x", "X coordinate for the point in world space.").Set(new double[] { 0 });
			inputs.AddNumber("Y Coordinate", "y", "Y coordinate for the point in world space.").Set(new double[] { 0 });
			inputs.AddNumber("Z Coordinate", "z", "Z coordinate for the point in world space.").Set(new double[] { 0 });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "Pt", "Point with coordinates $(x,y,z)$ in world space.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out double x);
			access.GetItem(1, out double y);
			access.GetItem(2, out double z);

			access.SetItem(0, new Point3d(x, y, z));
		}
	}
}

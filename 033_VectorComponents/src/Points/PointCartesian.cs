/*
 * Places a point at x, y and z measured along the axes of a chosen plane. The plane defaults to
 * the world XY plane, so with the defaults the result matches plain world coordinates.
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
	[IoId("00000000-abeb-4f0f-adfb-d01588988845")]
	[Author("SampleAuthor")]
	public sealed class PointCartesian : Component
	{
		public PointCartesian()
		: base(new Nomen("Cartesian Point", "Create a point in a Cartesian (xyz) coordinate system.", "Vector", "Point", 0, rank: Rank.Obscure))
		{ }
		public PointCartesian(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddNumber("X Coordinate", "x", "X coordinate for the point in world space.").Set(new double[] { 0 });
			inputs.AddNumber("Y Coordinate", "y", "Y coordinate for the point in world space.").Set(new double[] { 0 });
			inputs.AddNumber("Z Coordinate", "z", "Z coordinate for the point in world space.").Set(new double[] { 0 });
			inputs.AddPlane("Coordinate Space", "C", "Plane coordinate space.").Set(new Plane[] { Plane.WorldXY });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "Pt", "Point with coordinates $(x,y,z)$ in Cartesian space.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out double x);
			access.GetItem(1, out double y);
			access.GetItem(2, out double z);
			access.GetItem(3, out Plane plane);

			// PointAt adds x times the plane's X axis, y times its Y axis and z times its Z axis
			// to the plane origin. For a plane at (10,0,0) with world-aligned axes, (1,2,3) lands
			// at (11,2,3).
			access.SetItem(0, plane.PointAt(x, y, z));
		}
	}
}

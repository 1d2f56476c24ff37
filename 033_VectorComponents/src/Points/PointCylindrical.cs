/*
 * Converts cylindrical coordinates into a point in a chosen plane. The angle and radius give a
 * position along the plane's X and Y directions, and the elevation lifts it along the plane's Z
 * axis.
 */
using System;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Points
{
	[IoId("00000000-bdeb-494d-97cf-1b6503c18908")]
	[Author("SampleAuthor")]
	public sealed class PointCylindrical : Component
	{
		public PointCylindrical()
		: base(new Nomen("Cylindrical Point", "Create a point out of cylindrical polar coordinates.", "Vector", "Point", 1, rank: Rank.Obscure))
		{ }
		public PointCylindrical(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddAngle("Angle", "φ", "Angle in coordinate system XY plane.").Set(new Angle[] { Angle.FromDegrees(45) });
			inputs.AddNumber("Radius", "Rd", "Distance from coordinate system origin.").Set(new double[] { 1 });
			inputs.AddNumber("Elevation", "El", "Elevation above coordinate system XY plane.").Set(new double[] { 0 });
			inputs.AddPlane("Coordinate Space", "C", "Plane coordinate space.").Set(new Plane[] { Plane.WorldXY });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "Pt", "Point with polar coordinates $(φ,r,e)$ in plane space.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Angle phi);
			access.GetItem(1, out double radius);
			access.GetItem(2, out double elevation);
			access.GetItem(3, out Plane plane);

			// The angle is measured from the plane's X axis toward its Y axis. The defaults φ=45°
			// and r=1 give x≈0.7071 and y≈0.7071, and a negative radius lands the point on the
			// opposite side of the origin.
			var x = radius * Math.Cos(phi.Radians);
			var y = radius * Math.Sin(phi.Radians);

			// Elevation passes straight through as the z offset along the plane's normal, so with
			// the defaults the point is (0.7071, 0.7071, 0) in world XY.
			access.SetItem(0, plane.PointAt(x, y, elevation));
		}
	}
}

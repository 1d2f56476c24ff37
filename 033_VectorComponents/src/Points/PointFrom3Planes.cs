/*
 * Intersects three planes and outputs their common point, failing with an error when no single
 * point exists. The defaults are the three world planes, which meet at the origin.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Points
{
	[IoId("00000000-bdbc-4737-a6a1-06f1520caece")]
	[Author("SampleAuthor")]
	public sealed class PointFrom3Planes : Component
	{
		public PointFrom3Planes()
		: base(new Nomen("Point 3 Planes", "Create a point out of the intersection of three planes.", "Vector", "Point"))
		{ }
		public PointFrom3Planes(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddPlane("First plane", "Pa", "First plane for the intersection.").Set(new Plane[] { Plane.WorldXY });
			inputs.AddPlane("Second plane", "Pb", "Second plane for the intersection.").Set(new Plane[] { Plane.WorldYZ });
			inputs.AddPlane("Third plane", "Pc", "Third plane for the intersection.").Set(new Plane[] { Plane.WorldZX });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "Pt", "Point at the intersection of the three planes.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Plane pl1);
			access.GetItem(1, out Plane pl2);
			access.GetItem(2, out Plane pl3);

			// There is no unique point when two of the planes are parallel or all three share a
			// line, so this fails and returns before any output is set.
			if (!Intersection.PlanePlanePlane(pl1, pl2, pl3, out var point))
			{
				access.AddError("Invalid Input", "Planes do not intersect at a single point.");
				return;
			}

			access.SetItem(0, point);
		}
	}
}

/*
 * Finds the point of closest approach between two lines, which is their crossing point when they
 * intersect, and reports how far that point lies from the lines. A toggle decides whether the
 * search uses the infinite lines or is held to the segments between their end points.
 */
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using static Grasshopper2.Extensions.FloatingPointExtensionMethods;

namespace VectorComponents.Points
{
	[IoId("00000000-342c-4570-86dd-ef14cdedaab6")]
	[Author("SampleAuthor")]
	public sealed class PointFrom2Lines : Component
	{
		public PointFrom2Lines()
		: base(new Nomen("Point 2 Lines", "Find the intersection point of two coplanar lines, or the crossing point of two skew lines.", "Vector", "Point"))
		{ }
		public PointFrom2Lines(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddLine("First Line", "La", "First intersecting or skew line.").Set(new Line[] { new Line(0, 0, 0, 2, 0, 0) });
			inputs.AddLine("Second Line", "Lb", "Second intersecting or skew line.").Set(new Line[] { new Line(1, 1, 0, 1, 2, 0) });
			inputs.AddBoolean("Limit Interior", "Li", "Limit the closest approach calculation to the finite line segments.", ("Finite", "Only consider the finite portions of the lines."), ("Infinite", "Consider the infinite extensions of the lines.")).Set(new bool[] { false });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Point", "Pt", "Point at the closest approach of the two lines.", access: Grasshopper2.Parameters.Access.Item);
			outputs.AddNumber("Distance", "Dt", "Distance from point to either line.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Line line1);
			access.GetItem(1, out Line line2);
			access.GetItem(2, out bool limit);

			// LineLine returns parameters on the infinite lines. It fails for parallel lines,
			// which have no single closest pair, and the error returns before any output is set.
			if (!Intersection.LineLine(line1, line2, out var p, out var q))
			{
				access.AddError("Invalid Input", "Lines do not approach each other.");
				return;
			}

			// Each parameter is clamped to its own segment, where 0 is the start and 1 the end.
			// With the defaults and no limit, p=0.5 and q=-1 give the point (1,0,0) at distance 0.
			// With the limit on, q moves to 0, so the two points become (1,0,0) and (1,1,0).
			if (limit)
			{
				p = p.Clip(0, 1);
				q = q.Clip(0, 1);
			}

			var point1 = line1.PointAt(p);
			var point2 = line2.PointAt(q);

			// This is the midpoint of the two closest points, so its distance to point1 equals its
			// distance to point2 and is half their gap, for example 0.5 in the limited default
			// case.
			var point = 0.5 * point1 + 0.5 * point2;
			access.SetItem(0, point);
			access.SetItem(1, point.DistanceTo(point1));
		}
	}
}

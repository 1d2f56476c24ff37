/*
 * Finds where two rays meet in a base plane, each ray given by a start point and an angle measured
 * in that plane. The start points are projected onto the plane first, then the directions are
 * built from the angles. Parallel, anti-parallel or non-meeting rays end with an error and no
 * output. The primary output appears only when the meeting point lies ahead of both starts, while
 * the alternate output gives the meeting of the full lines either way.
 */
using System;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Types.Numeric;

namespace VectorComponents.Points
{
	[IoId("00000000-436f-402a-8916-991efea2f983")]
	[Author("SampleAuthor")]
	public sealed class PointFrom2Angles : Component
	{
		public PointFrom2Angles()
		: base(new Nomen("Point 2 Angles", "Create a point out of the intersection of two angled rays.", "Vector", "Point"))
		{ }
		public PointFrom2Angles(IReader reader)
		: base(reader)
		{ }

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddPlane("Base Plane", "Pl", "Base plane for ray intersection.").Set(new Plane[] { Plane.WorldXY });
			inputs.AddPoint("First Point", "P1", "Start of first ray.").Set(new Point3d[] { Point3d.Origin });
			inputs.AddAngle("First Angle", "A1", "Angle of first ray.").Set(new Angle[] { Angle.FromDegrees(0) });
			inputs.AddPoint("Second Point", "P2", "Start of second ray.").Set(new Point3d[] { new Point3d(10.0, -10.0, 0.0) });
			inputs.AddAngle("Second Angle", "A2", "Angle of second ray.").Set(new Angle[] { Angle.FromDegrees(90) });
		}
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddPoint("Primary Point", "Pp", "Point at the intersection of the semi-finite rays.", access: Grasshopper2.Parameters.Access.Item);
			outputs.AddPoint("Alternate Point", "Pa", "Point at the intersection of the infinite lines implied by the semi-finite rays.", access: Grasshopper2.Parameters.Access.Item);
		}
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Plane plane);
			access.GetItem(1, out Point3d point1);
			access.GetItem(2, out Angle angle1);
			access.GetItem(3, out Point3d point2);
			access.GetItem(4, out Angle angle2);

			// Projecting both starts onto the plane makes the two rays coplanar, so the line-line
			// step finds a true crossing rather than a closest approach between skew lines.
			point1 = plane.ClosestPoint(point1);
			point2 = plane.ClosestPoint(point2);

			// The threshold is tiny, so only start points that are all but identical take this
			// branch; both outputs then get the shared start point.
			if (point1.DistanceTo(point2) < 1e-32)
			{
				access.AddWarning("Coincident rays.", "Rays with coincident starting points always intersect in the same location.");
				access.SetItem(0, point1);
				access.SetItem(1, point1);
				return;
			}

			// Directions are built from the angle along the plane axes, so they lie in the base
			// plane.
			var direction1 = plane.XAxis * Math.Cos(angle1.Radians) + plane.YAxis * Math.Sin(angle1.Radians);
			var direction2 = plane.XAxis * Math.Cos(angle2.Radians) + plane.YAxis * Math.Sin(angle2.Radians);

			// The tolerance is 0.01 degrees expressed in radians. IsParallelTo returns 1 or -1 for
			// the two parallel cases and 0 otherwise, which falls through to the intersection.
			switch (direction1.IsParallelTo(direction2, 1.0e-2 * Math.PI / 180))
			{
				case 1:
					access.AddError("Parallel rays.", "Parallel rays do not intersect anywhere.");
					return;
				case -1:
					access.AddError("Anti-parallel rays.", "Anti-parallel rays do not intersect anywhere.");
					return;
			}

			var ray1 = new Line(point1, direction1);
			var ray2 = new Line(point2, direction2);

			if (!Intersection.LineLine(ray1, ray2, out var u, out var v))
			{
				access.AddError("Non-intersecting rays.", "The rays as specified do not intersect anywhere.");
				return;
			}

			// Because the lines are coplanar, both points should coincide, and averaging them
			// absorbs rounding. With the defaults, ray 1 runs from the origin along X and ray 2
			// from (10,-10,0) along Y, so they meet at (10,0,0) with u = v = 10, since the
			// directions have unit length.
			var point = 0.5 * ray1.PointAt(u) + 0.5 * ray2.PointAt(v);

			// Only set primary output if parameter is in interval.
			if ((u >= 0) && (v >= 0))
				access.SetItem(0, point);

			// Always set alternate output.
			access.SetItem(1, point);
		}
	}
}

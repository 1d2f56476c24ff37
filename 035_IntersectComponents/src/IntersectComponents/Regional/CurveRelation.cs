/*
 * Classifies how two inputs relate in a plane (disjoint, one inside the other, or crossing) and
 * writes an integer code plus two booleans. At least one input must convert to a curve. If both
 * do, CommonPlane picks a shared plane for CurveCurve. Otherwise the other input is tried as a
 * point for CurvePoint, or as a mesh or surface sliced by the curve's plane into curves that are
 * each compared with CurveCurve. Per-piece results set flags that Process then ranks into a single
 * answer.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
	/// <summary>
	/// Curve Relation component determines whether two shapes are disjoint, containing each other, or crossing.
	/// </summary>
	[IoId("00000000-8750-4c72-86dc-1792acc8e2b6")]
	[Author("SamP")]
	public sealed class CurveRelation : Component, IPinCushion
	{
		/// <summary>
		/// These codes are both the values the helpers return and the integers sent to the Relation
		/// output and its presets, so changing them changes what downstream data means.
		/// </summary>
		private const int Disjoint = 0;
		private const int AInsideB = 1;
		private const int BInsideA = 2;
		private const int Crossing = 3;

		/// <summary>
		/// Initializes a new instance of this component.
		/// </summary>
		public CurveRelation()
			: base(
				new Nomen(
					name: "Curve Relation",
					info: "Test the spatial relationship between a curve and a shape, i.e. whether they are disjoint, " +
								 "contain each other, or intersect.",
					chapter: "Intersect",
					section: "Relation",
					slot: 2,
					rank: Rank.Normal))
		{
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="reader">Serialization reader.</param>
		public CurveRelation(IReader reader)
			: base(reader)
		{
		}

		/// <summary>
		/// Adds the input parameters of this component.
		/// </summary>
		/// <param name="inputs">Input adder for registering new parameters.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			GenericParameter firstParam = inputs.AddGeneric(
				name: "First Shape",
				code: "Ca",
				info: "First curve or shape for relation test.");
			// With this circle of radius 5 and the default point (1,2,0), at distance about 2.24
			// from the centre, CurvePoint returns BInsideA and the component outputs 2.
			firstParam.Set(new Circle(Plane.WorldXY, 5));

			GenericParameter secondParam = inputs.AddGeneric(
				name: "Second Shape",
				code: "Cb",
				info: "Second curve or shape for relation test.");
			secondParam.Set(new Point3d(1, 2, 0));
		}

		/// <summary>
		/// Adds the output parameters of this component.
		/// </summary>
		/// <param name="outputs">Output adder for registering new parameters.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			var typeParam = outputs.AddInteger(
				name: "Relation",
				code: "Rel",
				info: $"Containment relationship state:¶{Disjoint} = Disjoint¶" +
							 $"{AInsideB} = A inside B¶" +
							 $"{BInsideA} = B inside A¶" +
							 $"{Crossing} = Intersecting");
			typeParam.Presets.Add("Disjoint", "Shapes are fully separate.", Disjoint);
			typeParam.Presets.Add("A inside B", "The first shape is inside the second shape.", AInsideB);
			typeParam.Presets.Add("B inside A", "The second shape is inside the first shape.", BInsideA);
			typeParam.Presets.Add("Intersecting", "The shapes intersect in at least a single point.", Crossing);

			outputs.AddBoolean(
				name: "A Inside B",
				code: "BAB",
				info: "True if A is fully inside B.");

			outputs.AddBoolean(
				name: "B Inside A",
				code: "ABA",
				info: "True if B is fully inside A.");
		}

		/// <summary>
		/// Returns the supported pins.
		/// </summary>
		IEnumerable<Guid> IPinCushion.SupportedPins
		{
			get
			{
				yield return AbsoluteTolerancePin.Id;
			}
		}

		/// <summary>
		/// Main business logic of this component.
		/// </summary>
		/// <param name="access">Data access mechanism.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out object shapeA);
			access.GetItem(1, out object shapeB);
			access.GetTolerance(out double tolerance);

			// TryCurve returns false only when conversion fails or a non-planar curve cannot be
			// fitted to a plane.
			bool aIsCurve = TryCurve(shapeA, tolerance, out Curve curveA, out Plane planeA, out bool aIsLinear);
			bool bIsCurve = TryCurve(shapeB, tolerance, out Curve curveB, out Plane planeB, out bool bIsLinear);

			bool aInB = false, bInA = false, disjoint = false, crossing = false;
			// Flags are only ever set to true, so repeated calls for several slice pieces
			// accumulate.
			void Apply(int relation)
			{
				switch (relation)
				{
					case Disjoint:
						disjoint = true;
						break;
					case AInsideB:
						aInB = true;
						break;
					case BInsideA:
						bInA = true;
						break;
					case Crossing:
						crossing = true;
						break;
				}
			}
			// Same as Apply, but with AInsideB and BInsideA swapped. It is used when input B is
			// the curve, because the helpers report relative to the curve passed first.
			void Ylppa(int relation)
			{
				switch (relation)
				{
					case Disjoint:
						disjoint = true;
						break;
					case AInsideB:
						bInA = true;
						break;
					case BInsideA:
						aInB = true;
						break;
					case Crossing:
						crossing = true;
						break;
				}
			}
			if (aIsCurve && bIsCurve)
			{
				var commonPlane = CommonPlane(curveA, planeA, aIsLinear, curveB, planeB, bIsLinear);
				int relation = CurveCurve(curveA, curveB, commonPlane, tolerance);
				Apply(relation);
			}
			else if (aIsCurve)
			{
				// The point is tested in curve A's plane, which TryCurve derived.
				if (TryPoint(shapeB, out Point3d pointB))
				{
					int relation = CurvePoint(curveA, pointB, planeA, tolerance);
					Apply(relation);
				}
				else if (TrySurface(shapeB, planeA, tolerance, out Curve[] curvesB))
				{
					foreach (var curveB1 in curvesB)
					{
						int relation = CurveCurve(curveA, curveB1, planeA, tolerance);
						Apply(relation);
						// Crossing outranks every other result, so the remaining pieces cannot
						// change the outcome.
						if (crossing)
							break;
					}
				}
				else
				{
					access.AddError("Invalid Input", "The second input must be a curve, point, surface or mesh.");
					return;
				}
			}
			else if (bIsCurve)
			{
				if (TryPoint(shapeA, out Point3d pointA))
				{
					int relation = CurvePoint(curveB, pointA, planeB, tolerance);
					Ylppa(relation);
				}
				else if (TrySurface(shapeA, planeB, tolerance, out Curve[] curvesA))
				{
					foreach (var curveA1 in curvesA)
					{
						// CurveCurve treats curveB as its first curve, so its verdicts come back
						// from B's viewpoint and Ylppa flips them.
						int relation = CurveCurve(curveB, curveA1, planeB, tolerance);
						Ylppa(relation);
						if (crossing)
							break;
					}
				}
				else
				{
					access.AddError("Invalid Input", "The first input must be a curve, point, surface or mesh.");
					return;
				}
			}
			else
			{
				access.AddError("Invalid Input", "At least the first or the second input must be a type of curve.");
				return;
			}

			// If A is reported inside B and also B inside A, for example through different slice
			// curves, the result is treated as crossing. Crossing comes first, then containment,
			// so a containment reported by any piece outranks a disjoint piece.
			if (crossing || aInB && bInA)
			{
				access.SetItem(0, Crossing);
				access.SetItem(1, false);
				access.SetItem(2, false);
			}
			else if (disjoint && !aInB && !bInA)
			{
				access.SetItem(0, Disjoint);
				access.SetItem(1, false);
				access.SetItem(2, false);
			}
			else if (aInB)
			{
				access.SetItem(0, AInsideB);
				access.SetItem(1, true);
				access.SetItem(2, false);
			}
			else if (bInA)
			{
				access.SetItem(0, BInsideA);
				access.SetItem(1, false);
				access.SetItem(2, true);
			}
			else
			{
				// Reached when no flag was set, for example when a surface slice produced no
				// curves and the loop never ran.
				access.SetItem(0, Disjoint);
				access.SetItem(1, false);
				access.SetItem(2, false);
			}
		}

		/// <summary>
		/// Linear curves lie in many planes, so LinePlane picks one. Non-planar curves get a plane
		/// fitted to their NURBS control polygon.
		/// </summary>
		private static bool TryCurve(object shape, double tolerance,
									 out Curve curve, out Plane plane, out bool linear)
		{
			linear = false;
			curve = CurveBroker.ToRhinoCurve(shape);
			if (curve is null)
			{
				plane = Plane.WorldXY;
				return false;
			}

			if (curve.IsLinear(tolerance))
			{
				linear = true;
				plane = LinePlane(curve.PointAtStart, curve.PointAtEnd);
				return true;
			}
			if (curve.TryGetPlane(out plane))
				return true;
			if (Plane.FitPlaneToPoints(curve.ToNurbsCurve().Points.ControlPolygon(), out plane) is PlaneFitResult.Failure)
				return false;
			return true;
		}

		/// <summary>
		/// Builds a plane through start whose normal is perpendicular to the line, so the line lies
		/// in it. A zero-length line falls back to a world-Z normal.
		/// </summary>
		private static Plane LinePlane(Point3d start, Point3d end)
		{
			var lineDir = end - start;
			if (!lineDir.Unitize())
				return new Plane(start, Vector3d.ZAxis);
			// IsParallelTo returns 0 when the vectors are not parallel, so world Z is the
			// reference unless the line is vertical, then world X.
			Vector3d worldRef = lineDir.IsParallelTo(Vector3d.ZAxis) is 0 ? Vector3d.ZAxis : Vector3d.XAxis;
			// Removes the reference's component along the line. For direction (1,0,1)/√2 and
			// reference Z this gives (−0.5,0,0.5), which is perpendicular to the line.
			var normal = worldRef - worldRef * lineDir * lineDir;
			return new Plane(start, normal);
		}

		private static Plane CommonPlane(Curve a, Plane planeA, bool aIsLinear,
											Curve b, Plane planeB, bool bIsLinear)
		{
			// The plane made for a single line is arbitrary. So two lines get a plane fitted
			// through all four endpoints, and one line defers to the other curve's plane.
			if (aIsLinear && bIsLinear)
			{
				var allPoints = new List<Point3d>(4)
					{
						a.PointAtStart, a.PointAtEnd,
						b.PointAtStart, b.PointAtEnd
					};
				if (Plane.FitPlaneToPoints(allPoints, out Plane opt) is PlaneFitResult.Success)
					return opt;
				return planeA;
			}
			else if (aIsLinear)
			{
				return planeB;
			}
			else if (bIsLinear)
			{
				return planeA;
			}
			return planeA.Average(planeB);
		}

		/// <summary>
		/// A Point2d is lifted to 3D and a TextDot contributes its anchor point.
		/// </summary>
		private static bool TryPoint(object shape, out Point3d point)
		{
			if (shape is Point3d c)
			{
				point = c;
				return true;
			}
			else if (shape is Point2d p)
			{
				point = p.To3d();
				return true;
			}
			else if (shape is TextDot d)
			{
				point = d.Point;
				return true;
			}
			point = default;
			return false;
		}

		private static bool TrySurface(object shape, Plane plane, double tolerance, out Curve[] curves)
		{
			// A mesh is sectioned directly. A mesh that misses the plane still returns true with
			// no curves, so it counts as a recognised input.
			if (shape is Mesh mesh)
			{
				Polyline[] plines = Intersection.MeshPlane(mesh, plane);
				if (plines.IsNullOrEmpty())
					curves = Array.Empty<Curve>();
				else
					curves = plines.Convert(p => p.ToPolylineCurve());
				return true;
			}

			ISurfaceAssistant surfaceAssistant = TypeAssistantServer.FindSurfaceAssistant(shape);
			if (surfaceAssistant is null)
			{
				curves = null;
				return false;
			}

			object[] pieces = surfaceAssistant.Slice(shape, plane, tolerance);
			if (pieces.IsNullOrEmpty())
			{
				curves = Array.Empty<Curve>();
				return true;
			}
			// Slice pieces that do not convert to curves are dropped.
			curves = pieces.Convert(CurveBroker.ToRhinoCurve);
			curves = curves.RemoveAll(i => i is null);
			return true;
		}

		/// <summary>
		/// Returns a relation code from the viewpoint of a as the first shape.
		/// </summary>
		private static int CurveCurve(Curve a, Curve b, Plane plane, double tolerance)
		{
			int relation;
			if (a.IsClosed && b.IsClosed)
			{
				switch (Curve.PlanarClosedCurveRelationship(a, b, plane, tolerance))
				{
					case Rhino.Geometry.RegionContainment.MutualIntersection:
						relation = Crossing;
						break;
					case Rhino.Geometry.RegionContainment.Disjoint:
						relation = Disjoint;
						break;
					case Rhino.Geometry.RegionContainment.AInsideB:
						relation = AInsideB;
						break;
					case Rhino.Geometry.RegionContainment.BInsideA:
						relation = BInsideA;
						break;
					default:
						relation = Disjoint;
						break;
				}
			}
			else
			{
				// Transform changes a curve in place, so projecting copies keeps the callers'
				// curves unchanged.
				a = a.DuplicateCurve();
				b = b.DuplicateCurve();
				a.Transform(Transform.PlanarProjection(plane));
				b.Transform(Transform.PlanarProjection(plane));
				// Once the projections touch, the shapes count as crossing whether or not either
				// curve is closed.
				if (Intersection.CurveCurve(a, b, tolerance, tolerance).Count > 0)
					return Crossing;

				// With no intersections, one midpoint decides for the whole other curve. An open
				// curve cannot contain anything, so two open curves are disjoint.
				if (a.IsClosed)
					relation = CurvePoint(a, b.PointAtMid, plane, tolerance);
				else if (b.IsClosed)
				{
					relation = CurvePoint(b, a.PointAtMid, plane, tolerance);
					// CurvePoint calls its point B. Here the point comes from a, so its "inside"
					// means a lies inside b.
					if (relation is BInsideA)
						relation = AInsideB;
				}
				else
					relation = Disjoint;
			}

			return relation;
		}

		private static int CurvePoint(Curve curve, Point3d point, Plane plane, double tolerance)
		{
			// The point is first moved onto the plane so the containment test works in that plane.
			// A point on the curve counts as crossing, and outside or unresolved counts as
			// disjoint.
			point = plane.ClosestPoint(point);
			switch (curve.Contains(point, plane, tolerance))
			{
				case PointContainment.Inside:
					return BInsideA;
				case PointContainment.Coincident:
					return Crossing;
				default:
					return Disjoint;
			}
		}
	}
}

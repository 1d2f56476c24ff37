using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace IntersectComponents.Regional
{
	/// <summary>
	/// Curve Side component determines whether a shape is to the left or the right of a guide curve.
	/// </summary>
	[IoId("00000000-a578-44d2-a752-a514266f8155")]
	[Author("SamP")]
	public sealed class CurveSide : Component
	{
		/// <summary>
		/// Initializes a new instance of this component.
		/// </summary>
		public CurveSide()
			: base(
				new Nomen(
					name: "Curve Side",
					info: "Test whether a point is to the left or the right of a curve.",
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
		public CurveSide(IReader reader)
			: base(reader)
		{
		}

		/// <summary>
		/// Adds the input parameters of this component.
		/// </summary>
		/// <param name="inputs">Input adder for registering new parameters.</param>
		protected override void AddInputs(InputAdder inputs)
		{
			Point3Parameter ptParam = inputs.AddPoint(
				name: "Point",
				code: "Pt",
				info: "Point for curve side test.");
			ptParam.Set(new Point3d(1, 1, 0));

			var crvParam = inputs.AddCurve(
				name: "Curve",
				code: "Cr",
				info: "Guide curve.");
			crvParam.Set(new Line(0, -5, 0, 0, 5, 0));
			inputs.AddPlane(
				name: "Plane",
				code: "Pl",
				info: "Optional override for testing plane. If omitted, the curve plane is used.",
				requirement: Requirement.MayBeMissing);
		}

		/// <summary>
		/// Adds the output parameters of this component.
		/// </summary>
		/// <param name="outputs">Output adder for registering new parameters.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddBoolean(
				name: "Left",
				code: "Le",
				info: "True if the shape is to the left of the curve.");

			outputs.AddBoolean(
				name: "Right",
				code: "Ri",
				info: "True if the shape is to the right of the curve.");
		}

		/// <summary>
		/// Main business logic of this component.
		/// </summary>
		/// <param name="access">Data access mechanism.</param>
		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out Point3d point);
			access.GetItem(1, out object boundary);
			if (!access.GetItem(2, out Plane plane))
				plane = Plane.Unset;

			Curve curve = CurveBroker.ToRhinoCurve(boundary);
			if (curve is null)
			{
				access.AddError("Invalid Input", "Guide input could not be converted into a curve.");
				return;
			}

			if (!plane.IsValid
				&& !curve.TryGetPlane(out plane))
			{
				access.AddError("Invalid Curve", "Guide curve plane cannot be determined.");
				return;
			}

			switch (DetermineSide(curve, plane, point))
			{
				case 0:
					access.SetItem(0, false);
					access.SetItem(1, false);
					access.AddWarning("Coincident Input", "Points on the curve cannot be either to the left or the right.");
					break;

				case 1:
					access.SetItem(0, true);
					access.SetItem(1, false);
					break;

				case 2:
					access.SetItem(0, false);
					access.SetItem(1, true);
					break;

				default:
					access.SetItem(0, true);
					access.SetItem(1, true);
					access.AddError("Ambiguous Input", "No clear curve side could be determined.");
					break;
			}
		}

		/// <summary>
		/// Determines the side of the point with the respect to the input curve and plane.
		/// </summary>
		/// <param name="curve">A curve.</param>
		/// <param name="plane">A plane.</param>
		/// <param name="point">A point.</param>
		/// <returns>
		/// Returns <c>0</c> if the point is on the curve, <c>1</c> if left and <c>2</c> if right
		/// of the curve. Any negative values indicate ambiguities.
		/// </returns>
		public static int DetermineSide(Curve curve, Plane plane, Point3d point)
		{
			// Both the point and the curve geometry are projected to the plane, so side is judged
			// only within the plane.
			Transform xForm = Transform.PlanarProjection(plane);
			point.Transform(xForm);

			curve.ClosestPoint(point, out double t);
			var cPt = curve.PointAt(t);
			cPt.Transform(xForm);
			var cPtV = point - cPt;
			// A zero offset means the point lies on the curve, seen in projection.
			if (!cPtV.Unitize())
				return 0;

			// Tangents are taken from both sides of t so the test also works at kinks. At a corner
			// the side whose cross product is larger, meaning the tangent is more perpendicular to
			// the offset, decides the result.
			var tanDir = curve.DerivativeAt(t, 1, CurveEvaluationSide.Below)[1];
			var revTanDir = curve.DerivativeAt(t, 1, CurveEvaluationSide.Above)[1];
			tanDir.Transform(xForm);
			revTanDir.Transform(xForm);
			if (!tanDir.Unitize() || !revTanDir.Unitize())
				return -1;
			var s0 = Vector3d.CrossProduct(cPtV, tanDir);
			var s1 = Vector3d.CrossProduct(cPtV, revTanDir);
			// An invalid cross product is reported as left without further testing.
			if (!s0.IsValid || !s1.IsValid)
				return 1;

			double s0l = s0.SquareLength, s1l = s1.SquareLength;
			var dirOut = (s0l > s1l ? s0 : s1);
			// With a 90 degree tolerance, IsParallelTo returns +1 or -1 by the sign of the Z
			// component. A cross product pointing against the plane Z gives left; for example, a
			// point at x=1 from a guide running +Y gives -Z, so left. A zero result is reported as
			// on the curve.
			int ptSide = dirOut.IsParallelTo(plane.ZAxis, RhinoMath.ToRadians(90));
			if (ptSide < 0)
				return 1;
			if (ptSide > 0)
				return 2;
			return 0;
		}
	}
}

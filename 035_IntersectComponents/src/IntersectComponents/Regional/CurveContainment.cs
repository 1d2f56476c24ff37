using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace IntersectComponents.Regional
{
	/// <summary>
	/// Curve Containment component determines whether a point is inside or outside a closed curve.
	/// </summary>
	[IoId("00000000-9e19-4a6c-9ef8-e784c2de6589")]
	[Author("SamP")]
    [Obsolete]
	public sealed class CurveContainment : Component, IPinCushion
	{
		/// <summary>
		/// Initializes a new instance of this component.
		/// </summary>
		public CurveContainment()
			: base(
				new Nomen(
					name: "Curve Containment",
					info: "Test whether a point is inside or outside a closed curve.",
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
		public CurveContainment(IReader reader)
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
				info: "Point for curve containment test.");
			ptParam.Set(new Point3d(2, 2, 0));

			var crvParam = inputs.AddCurve(
				name: "Curve",
				code: "Cr",
				info: "Boundary curve. If not closed, a line segment will be inserted to close the curve.");
			crvParam.Set(new Circle(Plane.WorldXY, 2));
			inputs.AddPlane(
				name: "Plane",
				code: "Pl",
				info: "Optional override for containment testing plane. If omitted, the curve plane is used.",
				requirement: Requirement.MayBeMissing);
		}

		/// <summary>
		/// Adds the output parameters of this component.
		/// </summary>
		/// <param name="outputs">Output adder for registering new parameters.</param>
		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddBoolean(
				name: "Inside",
				code: "In",
				info: "True if the point is inside the curve.");

			outputs.AddBoolean(
				name: "Outside",
				code: "Ex",
				info: "True if the point is outside the curve.");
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
			access.GetItem(0, out Point3d point);
			access.GetItem(1, out object boundary);
			if (!access.GetItem(2, out Plane plane))
				plane = Plane.Unset;
			access.GetTolerance(out double tolerance);

			Curve curve = CurveBroker.ToRhinoCurve(boundary);
			if (curve is null)
			{
				access.AddError("Invalid Input", "Boundary input could not be converted into a curve.");
				return;
			}

			// An open curve is closed with a straight segment; null means it could not be closed.
			curve = curve.MakeClosedViaLine();
			if (curve is null)
			{
				access.AddError("Invalid Curve", "Boundary curves must be closed or closable.");
				return;
			}

			// A valid plane input takes priority; the curve's own plane is used only when no plane
			// is given, and a non-planar curve then fails here.
			if (!plane.IsValid
				&& !curve.TryGetPlane(out plane))
			{
				access.AddError("Invalid Curve", "Boundary curve plane cannot be determined.");
				return;
			}

			switch (curve.Contains(point, plane, tolerance))
			{
				case PointContainment.Inside:
					access.SetItem(0, true);
					access.SetItem(1, false);
					break;

				case PointContainment.Outside:
					access.SetItem(0, false);
					access.SetItem(1, true);
					break;

				// No outputs are set on Unset, only the error.
				case PointContainment.Unset:
					access.AddError("Failed Test", "Containment could not be resolved.");
					break;

				// A point on the curve, within tolerance, is counted as neither inside nor
				// outside, so both outputs are false.
				case PointContainment.Coincident:
					access.SetItem(0, false);
					access.SetItem(1, false);
					break;
			}
		}
	}
}

/*
 * Builds a wire-potential scalar field from charged curves by turning every curve into straight
 * segments. Line and Polyline inputs are used exactly, while other curves are converted to
 * polylines using the tolerances. Segments that are invalid or very short are dropped with a
 * warning. The remaining segments, the total charge and the decay exponent then go to
 * WirePotentialField. The component declares support for the absolute and angular tolerance pins.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;
using Grasshopper2;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;
using Rhino.Runtime;

namespace VectorComponents.Fields
{
	[IoId("00000000-46a8-516e-e374-1082f8dc1692"), Author("ZalriTix")]
	public sealed class ElectricField : Component, IPinCushion
	{
		public ElectricField() : base(new Nomen("Electric Wire Field", "Create a field representing the electric potential caused by one or more uniformly charged curves.", "Vector", "Field", 3, Rank.Normal))
		{
		}

		public ElectricField(IReader reader) : base(reader)
		{
		}

		/// <summary>
		/// These are the pin ids this component accepts.
		/// </summary>
		public IEnumerable<Guid> SupportedPins
		{
			get
			{
				yield return AbsoluteTolerancePin.Id;
				yield return AngularTolerancePin.Id;
			}
		}

		protected override void AddInputs(InputAdder inputs)
		{
			// The default input is an ellipse on world XY at the origin, converted to NURBS so it
			// can be set as a curve.
			var el = new Ellipse(Plane.WorldXY.Origin, new Point2d(1.0, 1.0).To3d(), new Point2d(1.0, 2.0).To3d());
			var nc = el.ToNurbsCurve();

			inputs.AddCurve("Curves", "Cr", "The uniformly charged curves causing the electric field.", Access.Twig).Set(nc);
			inputs.AddNumber("Charge", "Ch", "Total charge to distribute across all curves.", Access.Item).Set(1.0);
			inputs.AddInteger("Alpha", "Dc", "The decay exponent in the falloff function.", new UiInteger(1, 1, 10), Access.Item);

		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("Electric Field", "Fl", "Scalar field representing the electric potential.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetITwig(0, out var inputs);
			access.GetItem(1, out double charge);
			access.GetItem(2, out int alpha);

			// Alpha is kept within 1 to 8 under the label "decay exponent" before use.
			access.RectifyDomain(ref alpha, (1, 8), "decay exponent");

			Angle ang = default;
			// This angular tolerance becomes the angle limit in the polyline conversion below.
			access.GetTolerance(out ang);
			if (!access.GetTolerance(out double tol))
			{
				tol *= 10;
			};

			var lines = new List<Line>();
			// NonNullItems skips nulls. Lines and polylines need no approximation, so they bypass
			// the curve conversion.
			foreach (var input in inputs.NonNullItems)
			{
				switch (input)
				{
					case Line line:
						lines.Add(line);
						break;

					case Polyline polyline:
						lines.AddRange(polyline.GetSegments());
						break;

					default:
						var crv = CurveBroker.ToRhinoCurve(input);
						if (crv is null)
						{
							access.AddWarning("Invalid Curve", "An input value is not a Rhino compliant curve.");
						}
						else
						{
							// The arguments are the tolerance, the angle in radians, a minimum
							// segment length of 10 times the tolerance, and no maximum length; for
							// example, tol 0.01 gives a minimum length of 0.1.
							var polycrv = crv.ToPolyline(tol, ang.Radians, 10 * tol, double.PositiveInfinity);
							if (polycrv is null || !polycrv.IsValid)
							{
								access.AddWarning("Invalid Curve", "An input curve count not be converted into a polyline.");
							}
							else
							{
								lines.AddRange(polycrv.ToPolyline().GetSegments());
							}
						}
						break;
				}
			}
			// The loop runs backwards so RemoveAt does not shift indices still to be visited. The
			// threshold is 0.01 times the tolerance, so with tol 0.01 any segment shorter than
			// 0.0001 is removed, with one warning per removal.
			for (int i = lines.Count - 1; i >= 0; i--)
			{
				if (lines[i].IsValid && lines[i].Length >= 0.01 * tol)
				{
					continue;
				}
				
				access.AddWarning("Invalid Segment", "A polyline segment in the wire approximation was either invalid or too short. It will be omitted.");
				lines.RemoveAt(i);
			}

			// The array may be empty if every input was rejected; it is passed on as is.
			access.SetItem(0, new WirePotentialField(lines.ToArray(), charge, alpha));
		}
	}
}

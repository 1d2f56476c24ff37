/*
 * Extrudes a profile to a tip point, producing a cone- or pyramid-like shape. Curve-like input is
 * extruded directly and can be capped at its base. For a Brep input, the naked boundary edges are
 * joined into loops, each loop is extruded to the tip, and the resulting walls are joined back
 * onto the original face.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
	/// <summary>
	/// Extrude a surface or wire to a single point.
	/// </summary>
	[IoId("00000000-B660-4125-933F-48596CA862D1")]
	[Author("JaneDoe")]
	public sealed class ExtrudeToPoint : Component
	{
		public ExtrudeToPoint() : base(new Nomen("Extrude To Point", "Extrude a profile curve or single-face surface to a single point.", "Surface", "Freeform", 6, rank: Rank.Normal))
		{
		}
		public ExtrudeToPoint(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddGeneric("Profile", "Pr", "Profile curve or face surfaces.",
				Access.Item, Requirement.MustExist)
				.Set(new Triangle(new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0.5, 0.7, 0)));
			inputs.AddPoint("Point", "Pt", "Tip of extrusion.",
				Access.Item, Requirement.MustExist)
				.Set(new Point3d(0.0, 0.0, 5.0));
			inputs.AddBoolean("Cap", "Cp", "Cap extrusion base.",
				("Cap", "Close extrusion by capping the bottom."),
				("Open", "Leave extrusion open at the bottom."),
				Access.Item, Requirement.MustExist)
				.Set(true);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddSurface("Surface", "Sf", "Extrusion surface.",
				Access.Item);
		}

		protected override void Process(IDataAccess access)
		{
			access.GetItem(0, out object profile);
			access.GetItem(1, out Point3d point);
			access.GetItem(2, out bool cap);

			// Obtain curve.
			Curve curve = CurveBroker.ToRhinoCurve(profile);

			// If profile was not a curve, but might still be convertible to one.
			if (curve is null)
			{
				// This second attempt covers inputs that the broker does not resolve directly but
				// whose type assistant can still produce a Rhino curve.
				ICurveAssistant curveAssist = TypeAssistantServer.FindCurveAssistant(profile);
				curve = curveAssist?.ConvertToRhinoCurve(profile);
			}

			// If profile was a curve (or a curve-like closed wire).
			if (curve != null)
			{
				var result = Surface.CreateExtrusionToPoint(curve, point)?.ToBrep();
				if (result == null)
				{
					access.AddError("Failed Extrusion", "Curve extrusion failed for unknown reasons.");
					return;
				}
				// Splitting at kinks gives one side face per straight segment of a polyline
				// profile, for example three for the default triangle.
				result.Faces.SplitKinkyFaces();

				// Cap if possible and desired.
				if (cap && !result.IsSolid)
				{
					// Capping is skipped when the Cap input is false or the extrusion is already
					// closed; a failed cap still outputs the open extrusion, with an error.
					access.GetTolerance(out double tol);
					var temp = result.CapPlanarHoles(tol);
					result = temp ?? result;
					if (temp is null)
						access.AddError("Failed Cap", "Extrusion could not be successfully capped.");
				}

				access.SetItem(0, result);
				return;
			}

			// Try as Brep. 
			Brep b = SurfaceBroker.ToBrep(profile);
			if (b != null)
			{
				var profiles = new List<Curve>();
				foreach (var e in b.Edges)
				{
					// Edges with a single adjacent face are the naked boundary of the input, such
					// as the outer loop and any hole loops of a trimmed face; interior edges
					// shared by two faces are left out.
					if (e.AdjacentFaces().Length == 1)
						profiles.Add(e.DuplicateCurve());
				}
				access.GetTolerance(out double tol);
				// Joining rebuilds closed loops from the separate edge curves, so each loop yields
				// one extrusion instead of one per edge.
				var edges = Curve.JoinCurves(profiles, tol);

				var breps = new List<Brep>();
				foreach (var e in edges)
				{
					var extrusion = Surface.CreateExtrusionToPoint(e, point)?.ToBrep();
					if (extrusion != null)
					{
						extrusion.Faces.SplitKinkyFaces();
						breps.Add(extrusion);
					}
				}
				// The original Brep is added last so that the walls attach along its naked edges
				// and the face becomes the base of the joined shape.
				breps.Add(b);

				var joins = Brep.JoinBreps(breps, tol);
				if (joins.Length == 1)
					access.SetItem(0, joins[0]);
				else
				{
					access.AddError("Failed Extrusion", "Extrusion resulted in disjoint fragments.");
					// When the join leaves several pieces, only the first is output alongside the
					// error.
					access.SetItem(0, joins[0]);
				}
				return;
			}

			// Is neither officially supported type.
			access.AddError("Invalid Profile", "The profile input could not be resolved to either a curve or a face.");
		}
	}
}

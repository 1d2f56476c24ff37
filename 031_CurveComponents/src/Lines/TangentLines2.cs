/*
 * Builds a Grasshopper component that finds straight lines tangent to two input curves. Process
 * reads the curves, the two constraints and the tolerances, and hands them to a TangentSystem
 * whose FindAll builds each candidate through TangentLine.Create. Process then drops candidates
 * that cut a curve marked NonIntersecting and writes lines, end loci and angle errors as parallel
 * twigs. The nested TangentLine scores a line by the angle error at both ends and overrides the
 * base's coincidence test and overlap trimming.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;

namespace CurveComponents.Lines
{

/// <summary>
/// Implements IPinCushion so the component can take absolute and angular tolerance pins.
/// </summary>
[IoId("00000000-ef09-4d85-b850-d95ddad3ad5c")]
[Author("ObleDor")]
public sealed class TangentLines2 : Component,
                                    IPinCushion
{

public TangentLines2() : base(new Nomen("Tangent Lines 2",
                              "Create tangent lines between two curves.",
                              "Curve", "Line", 2, (Rank)10)) { }

public TangentLines2(GrasshopperIO.IReader reader) : base(reader) { }

/// <summary>
/// Input order fixes the indices 0 to 3 that Process reads; both constraints default to Any.
/// </summary>
protected override void AddInputs(InputAdder inputs)
{
	// Default demo curves.
	Curve ca = Curve.CreateControlPointCurve
	(
		new Point3d[]
		{
			new Point3d(-3.0, 1.0, 0.0),
			new Point3d(6.0, 1.0, 0.0),
			new Point3d(6.0, 12.0, 0.0),
			new Point3d(-5.0, 12.0, 0.0),
			new Point3d(-5.0, 4.0, 0.0),
			new Point3d(4.0, 4.0, 0.0),
			new Point3d(4.0, 8.0, 0.0),
			new Point3d(-3.0, 8.0, 0.0),
			new Point3d(-3.0, 1.0, 0.0),
		},
		3
	);
	// Demo second curve: a circle of radius 3 centred at (10, 0, 0).
	Circle cb = new Circle(new Point3d(10.0, 0.0, 0.0), 3.0);
	inputs.AddCurve("First Curve", "Ca",
					"First curve for tangent lines.",
					Access.Item).Set(ca);
	inputs.AddCurve("Second Curve", "Cb",
					"Second curve for tangent lines.",
					Access.Item).Set(cb);
	inputs.AddEnum("First Constraint", "Ma",
					"Tangency constraint along the first curve.",
					TangentConstraint.Any);
	inputs.AddEnum("Second Constraint", "Mb",
					"Tangency constraint along the second curve.",
					TangentConstraint.Any);
}

/// <summary>
/// Output order fixes the indices 0 to 3 used by SetTwig; each output is a twig with one entry per
/// kept line.
/// </summary>
protected override void AddOutputs(OutputAdder outputs)
{
    outputs.AddLine("Lines", "Ln",
					"Lines connecting the first and second curves.",
					Access.Twig);
	outputs.AddCurveLocus("First Loci", "La",
					"Loci at line start points on the first curve.",
					Access.Twig);
	outputs.AddCurveLocus("Second Loci", "Lb",
					"Loci at line end points on the second curve.",
					Access.Twig);
	outputs.AddAngle("Error", "Xd",
					"Cumulative tangent angle error, as measured between " +
					"the line and both curves at the points of coincidence.",
					Access.Twig);
}

IEnumerable<Guid> IPinCushion.SupportedPins
{
	get
	{
		yield return AbsoluteTolerancePin.Id;
		yield return AngularTolerancePin.Id;
	}
}

protected override void Process(IDataAccess access)
{
	access.GetCurve(0, out ICurve ca);
	access.GetCurve(1, out ICurve cb);
	access.GetItem(2, out TangentConstraint ma);
	access.GetItem(3, out TangentConstraint mb);
	// The angular tolerance is passed on in radians, the absolute tolerance as is.
	access.GetTolerance(out double tolerance);
	Angle atolerance = default;
	access.GetTolerance(out atolerance);
	TangentSystem system = new TangentSystem
	(
		ca, ma, cb, mb, tolerance, atolerance.Radians,
		access.Solution.Token
	);
	TangentLine[] lines = system.FindAll(TangentLine.Create);
	List<Line> lnlist = new List<Line>(lines.Length);
	List<Angle> errorlist = new List<Angle>(lines.Length);
	List<CurveLocus> allist = new List<CurveLocus>(lines.Length);
	List<CurveLocus> bllist = new List<CurveLocus>(lines.Length);
	// Runs backwards, so the outputs come out in the reverse of the order FindAll returned.
	for (int i = lines.Length - 1; 0 <= i; i--)
	{
		// A line counts as crossing when it has more than one intersection event with the curve,
		// so the touch at the tangent point alone does not reject it; the 0.001 tolerances are
		// fixed, not the input tolerance.
		if (ma == TangentConstraint.NonIntersecting)
		{
			Curve rc = ca.Assistant.ConvertToRhinoCurve(ca.Curve);
			if (rc is not null &&
				Intersection.CurveCurve(rc, new LineCurve(lines[i].Line), 0.001, 0.001).Count > 1)
			{
				continue;
			}
		}
		if (mb == TangentConstraint.NonIntersecting)
		{
			Curve rc = cb.Assistant.ConvertToRhinoCurve(cb.Curve);
			if (rc is not null &&
				Intersection.CurveCurve(rc, new LineCurve(lines[i].Line), 0.001, 0.001).Count > 1)
			{
				continue;
			}
		}
		lnlist.Add(lines[i].Line);
		allist.Add((CurveLocus)lines[i].A);
		bllist.Add((CurveLocus)lines[i].B);
		// Error is held in radians and goes through degrees to build the Angle.
		errorlist.Add(Angle.FromDegrees(RhinoMath.ToDegrees(lines[i].Error)));
	}
	// The warning does not stop the empty twigs being set below.
	if (lnlist.Count == 0)
	{
		access.AddWarning("No Tangents", "No tangent solutions within tolerance " +
						  "could be found for these inputs.");
	}
	access.SetTwig(0, Garden.TwigFromList(lnlist));
	access.SetTwig(1, Garden.TwigFromList(allist));
	access.SetTwig(2, Garden.TwigFromList(bllist));
	access.SetTwig(3, Garden.TwigFromList(errorlist));
}

// This class defines a tangent in the shape of a line.
private sealed class TangentLine : TangentCurve
{
    public readonly Line Line;

	/// <summary>
	/// Flagged valid only if the line is valid and neither parameter is NaN, since a NaN in either
	/// makes the sum NaN.
	/// </summary>
	internal TangentLine(Line line, double ta, double tb, double error)
						: base(ta, tb, error, line.Length,
								line.IsValid && !double.IsNaN(ta + tb))
	{
		Line = line;
	}

	internal static TangentLine Create(TangentSystem system, double a, double b)
	{
		Point3d pa = system.CurveA.PointAt(a);
		Point3d pb = system.CurveB.PointAt(b);
		// End points within 1e-8 give no usable direction, so the candidate gets an unset line and
		// infinite error.
		if (pa.EpsilonEquals(pb, 1e-8))
		{
			return new TangentLine(Line.Unset, a, b, double.PositiveInfinity);
		}
		Line ln = new Line(pa, pb);
		if (!ln.IsValid)
		{
			return new TangentLine(Line.Unset, a, b, double.PositiveInfinity);
		}
		Vector3d dir = ln.Direction;
		// Total error is the sum of the tangent deviations at both ends, as reported by the
		// system.
		double ea = system.ErrorAtA(a, dir);
		double eb = system.ErrorAtB(b, dir);
		return new TangentLine(ln, a, b, ea + eb);
	}

	public override TangentCoincidence IsCoincident(TangentCurve other,
													double epsilon)
	{
		if (other is TangentLine line)
		{
			if (Line.From.EpsilonEquals(line.Line.From, epsilon) &&
				Line.To.EpsilonEquals(line.Line.To, epsilon))
			{
				return TangentCoincidence.Equal;
			}
			if (Line.From.EpsilonEquals(line.Line.To, epsilon) &&
				Line.To.EpsilonEquals(line.Line.From, epsilon))
			{
				return TangentCoincidence.Equal;
			}
			// Subset tests measure to the finite segment; for example, A from (0,0,0) to (10,0,0)
			// and B from (2,0,0) to (5,0,0) give distance 0, so BSubsetOfA.
			if (Math.Max(Line.DistanceTo(line.Line.From, true),
						 Line.DistanceTo(line.Line.To, true)) <= epsilon)
			{
				return TangentCoincidence.BSubsetOfA;
			}
			if (Math.Max(line.Line.DistanceTo(Line.From, true),
						 line.Line.DistanceTo(Line.To, true)) <= epsilon)
			{
				return TangentCoincidence.ASubsetOfB;
			}
		}
		return TangentCoincidence.None;
	}

	public override TangentCurve TrimAwayOverlap(TangentSystem system)
	{
		ICurve curvea = system.CurveA;
		Interval[] spans = curvea.Spans;
		int index = spans.FindInclusion(A);
		if (index < 0)
		{
			return this;
		}
		// Step unit is 0.001 of the span length over 32; for a span of length 1 it is 3.125e-5,
		// and the first step, times iter 32, is 0.001.
		int iter = 1 << 5;
		double delta = 0.001 * spans[index].Length / iter;
		if (delta <= 0.0)
		{
			return this;
		}
		Interval domain = curvea.Domain;
		Vector3d tan = curvea.TangentAt(A);
		// Steps go forward along the curve only when its tangent at A points the same way as the
		// line, otherwise backward.
		if (!(tan.IsParallelTo(Line.UnitTangent) > 0))
		{
			delta = -delta;
		}
		double trimayt = A;
		TangentLine best = this;
		// At most 63 trials: a rejected step quarters iter, an accepted one doubles it, and the
		// search ends once iter reaches 0.
		for (int i = 1; i < 64; i++)
		{
			if (iter <= 0)
			{
				break;
			}
			double amod = trimayt + delta * iter;
			if (!domain.IncludesParameter(amod))
			{
				iter >>= 2;
				continue;
			}
			TangentLine line = Create(system, amod, B);
			// The new start must project inside the original segment, so the trim only moves the
			// start along the line's own length.
			double t = Line.ClosestParameter(line.Line.From);
			if (t < 0.0 || 1.0 < t)
			{
				iter >>= 2;
				continue;
			}
			if (line.Error > Error.Next(16))
			{
				iter >>= 2;
				continue;
			}
			iter <<= 1;
			trimayt = amod;
			// Accepted steps move the search on, but best only changes when the error is no worse
			// than the original.
			if (line.Error <= Error)
			{
				best = line;
			}
		}
		return best;
	}

}

}

}

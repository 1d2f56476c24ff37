/*
 * Adapts the RhinoCommon Line value to the type-assistant interface, so lines can be compared,
 * sorted, described, stored, parsed, measured, picked in the viewport and transformed. Several
 * measuring methods check Line.IsValid first and return a failure value (NaN, an unset box, false
 * or no geometry) for invalid lines. Format writes "x, y, z to x, y, z", and Parse splits on the
 * same " to " separator and hands each half to Point3TypeAssistant.TryParse. Write and Read keep
 * the two endpoints under keys "a" and "b" inside a nested section at the given location, so Read
 * succeeds only on data laid out that way.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Display;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Runtime;

namespace Grasshopper.Types.Assistants;

public sealed class LineTypeAssistant : TypeAssistant<Line>
{
	private const string IoPoint0Key = "a";

	private const string IoPoint1Key = "b";

	public LineTypeAssistant()
		: base("Line")
	{
	}

	public override bool Same(Line a, Line b)
	{
		return a.Equals(b);
	}

	/// <summary>
	/// Orders lines by length alone, so two different lines of equal length sort as equal.
	/// </summary>
	public override int Sort(Line a, Line b)
	{
		return a.Length.CompareTo(b.Length);
	}

	public override Text Text(Line instance)
	{
		// The text carries the length and both endpoints.
		return Prose.Text.Create(new object[6] { "curve length:", instance.Length, " start:", instance.From, " end:", instance.To });
	}

	public override Line Copy(Line instance)
	{
		return instance;
	}

	public override void Draw(Pear<Line> pear, PreviewBag bag)
	{
		bag.AddCurve(pear);
	}

	public override bool Write(IWriter writer, Name location, Line instance)
	{
		// The endpoints go into a nested writer created at the location, not into the caller's
		// writer, which is why Read must look up the same nested reader.
		writer = writer.CreateWriter(location);
		writer.Point3d("a", instance.From);
		writer.Point3d("b", instance.To);
		return true;
	}

	public override bool Read(IReader reader, Name location, out Line instance)
	{
		reader = reader.FindReader(location);
		// Fails if the nested section is absent or either endpoint key is missing, leaving the
		// default line in the out value.
		if (reader == null || !reader.HasItem("a") || !reader.HasItem("b"))
		{
			instance = default(Line);
			return false;
		}
		Point3d a = reader.Point3d("a");
		Point3d b = reader.Point3d("b");
		instance = new Line(a, b);
		return true;
	}

	/// <summary>
	/// Builds a readable reason only for invalid lines, choosing the first matching case: both
	/// NaN-like and infinite coordinates, only one kind, or else whichever endpoint reports itself
	/// invalid.
	/// </summary>
	public override bool Test(Line instance, out string? invalidReason)
	{
		if (instance.IsValid)
		{
			invalidReason = null;
			return true;
		}
		// Counts across all six coordinates of the two endpoints.
		InvalidCount(instance, out var nans, out var infs);
		if (nans > 0 && infs > 0)
		{
			// Both counts are written out as English numerals.
			string invalidCount = nans.ToEnglishNumeral(" ");
			string infiniteCount = infs.ToEnglishNumeral(" ");
			if (nans == 1 && infs == 1)
			{
				invalidReason = "Line contains " + invalidCount + " invalid and " + infiniteCount + " infinite coordinate.";
			}
			else
			{
				// When there are more invalid than infinite coordinates, the smaller infinite
				// count comes first; for example 2 invalid and 1 infinite gives the infinite count
				// first, then the invalid count.
				invalidReason = ((nans <= infs) ? ("Line contains " + invalidCount + " invalid and " + infiniteCount + " infinite coordinates.") : ("Line contains " + infiniteCount + " infinite and " + invalidCount + " invalid coordinates."));
			}
		}
		else if (nans > 0)
		{
			string noun = ((nans == 1) ? "coordinate" : "coordinates");
			invalidReason = "Line contains " + nans.ToEnglishNumeral(" ") + " invalid " + noun + ".";
		}
		else if (infs > 0)
		{
			string noun = ((infs == 1) ? "coordinate" : "coordinates");
			invalidReason = "Line contains " + infs.ToEnglishNumeral(" ") + " infinite " + noun + ".";
		}
		else if (!instance.From.IsValid)
		{
			invalidReason = "Line start point is invalid.";
		}
		else if (!instance.To.IsValid)
		{
			invalidReason = "Line end point is invalid.";
		}
		else
		{
			// Reached when the line fails IsValid but no coordinate or endpoint check explains
			// why.
			invalidReason = "Line is invalid for an unknown reason.";
		}
		return false;
	}

	/// <summary>
	/// Tallies the six coordinates into two buckets: NaN or the fixed value compared below counts
	/// as invalid, and positive or negative infinity counts as infinite.
	/// </summary>
	private static void InvalidCount(Line line, out int nans, out int infs)
	{
		double[] array = new double[6] { line.FromX, line.FromY, line.FromZ, line.ToX, line.ToY, line.ToZ };
		nans = 0;
		infs = 0;
		foreach (double num in array)
		{
			// Checked before IsInfinity, so a coordinate can never be counted in both buckets.
			if (double.IsNaN(num) || num.Equals(-1.2343210123432099E+308))
			{
				nans++;
			}
			else if (double.IsInfinity(num))
			{
				infs++;
			}
		}
	}

	public override string DescribePrimary(Pear<Line> pear)
	{
		return Format(pear.Item);
	}

	/// <summary>
	/// Checks run in priority order: a referenced line reports "referenced" even when it is
	/// invalid, and only a valid, unreferenced line gets a length label.
	/// </summary>
	public override string DescribeSecondary(Pear<Line> pear)
	{
		if (pear.Meta.HasReferenceId())
		{
			return "referenced";
		}
		if (!pear.Item.IsValid)
		{
			return "invalid";
		}
		// A valid line shorter than 1E-32 is shown as "point-like" instead of with its length.
		if (pear.Item.Length < 1E-32)
		{
			return "point-like";
		}
		double length = pear.Item.Length;
		return "l:" + _formatLow.Format(length);
	}

	/// <summary>
	/// Each coordinate is formatted with _formatLow, and the output uses the " to " separator that
	/// Parse looks for.
	/// </summary>
	public override string Format(Line instance)
	{
		string[] array = new string[6]
		{
			_formatLow.Format(instance.FromX),
			_formatLow.Format(instance.FromY),
			_formatLow.Format(instance.FromZ),
			_formatLow.Format(instance.ToX),
			_formatLow.Format(instance.ToY),
			_formatLow.Format(instance.ToZ)
		};
		return string.Format("{0}, {1}, {2} to {3}, {4}, {5}", array);
	}

	public override bool Parse(string text, out Line instance, out ParseFailure? failure)
	{
		// Only the first " to " splits the text, matched without regard to case; for "0,0,0 to
		// 1,2,3" separator is 5 and the end text starts at 9.
		int separator = text.IndexOf(" to ", StringComparison.OrdinalIgnoreCase);
		if (separator >= 0)
		{
			string fromText = text.Substring(0, separator);
			string toText = text.Substring(separator + 4);
			if (!Point3TypeAssistant.TryParse(fromText, out var point, out failure))
			{
				instance = default(Line);
				return false;
			}
			Point3d point2;
			if (!Point3TypeAssistant.TryParse(toText, out point2, out failure))
			{
				// Shifts the failure by the offset of the end text so it refers to the whole
				// input, not just the part after the separator.
				failure += separator + 4;
				instance = default(Line);
				return false;
			}
			instance = new Line(point, point2);
			return true;
		}
		instance = default(Line);
		// Text without a " to " separator can't be split into two points.
		failure = ParseFromScratchFailure;
		return false;
	}

	public override BoundingBox BoundingBox(Line instance)
	{
		if (instance.IsValid)
		{
			return new BoundingBox(instance.From, instance.To);
		}
		return Rhino.Geometry.BoundingBox.Unset;
	}

	/// <summary>
	/// Transforms a local copy of the line and boxes its result; the caller's line is left as it
	/// was.
	/// </summary>
	public override BoundingBox TransformBox(Line instance, Transform transformation)
	{
		Line line = instance;
		line.Transform(transformation);
		return line.BoundingBox;
	}

	public override bool Length(Line instance, out double length)
	{
		if (instance.IsValid)
		{
			length = instance.Length;
			return true;
		}
		length = double.NaN;
		return false;
	}

	/// <summary>
	/// Reports the squared length as the area; a line of length 3 gives 9.
	/// </summary>
	public override bool Area(Line instance, out double area)
	{
		if (instance.IsValid)
		{
			area = instance.Length * instance.Length;
			return true;
		}
		area = double.NaN;
		return false;
	}

	/// <summary>
	/// Reports the cubed length as the volume; a line of length 3 gives 27.
	/// </summary>
	public override bool Volume(Line instance, out double volume)
	{
		if (instance.IsValid)
		{
			volume = instance.Length * instance.Length * instance.Length;
			return true;
		}
		volume = double.NaN;
		return false;
	}

	public override bool ClosestPoint(Line instance, Point3d locus, out Point3d site)
	{
		// Passing true limits the result to the finite segment, so a locus beyond an end maps to
		// that endpoint.
		site = instance.ClosestPoint(locus, true);
		return site.IsValid;
	}

	/// <summary>
	/// Picks whichever endpoint is farther from the locus by squared distance; on a tie the strict
	/// comparison picks the end point To.
	/// </summary>
	public override bool FurthestPoint(Line instance, Point3d locus, out Point3d site)
	{
		if (!instance.IsValid || !locus.IsValid)
		{
			site = Point3d.Origin;
			return false;
		}
		double fromSquared = instance.From.DistanceToSquared(locus);
		double toSquared = instance.To.DistanceToSquared(locus);
		site = ((fromSquared > toSquared) ? instance.From : instance.To);
		return true;
	}

	public override ControlPoint[] ControlPointsExtract(Line instance)
	{
		return new ControlPoint[2]
		{
			new ControlPoint(instance.From),
			new ControlPoint(instance.To)
		};
	}

	/// <summary>
	/// Accepts exactly two points and builds a new line from them, the first as start; any other
	/// count returns null.
	/// </summary>
	public override object? ControlPointsAssign(Line instance, ControlPoint[] points)
	{
		if (points.IsNullOrEmpty())
		{
			return null;
		}
		if (points.Length != 2)
		{
			return null;
		}
		return new Line(points[0].Location, points[1].Location);
	}

	/// <summary>
	/// Prompts the user for a line in the Rhino viewport, refusing zero-length input; the picked
	/// line keeps the metadata of the existing pear.
	/// </summary>
	public override bool Pick(Pear<Line> existing, out Pear<Line> pear)
	{
		GetLine getLine = new GetLine
		{
			AcceptZeroLengthLine = false
		};
		getLine.EnableAllVariations(true);
		Line line;
		if (getLine.Get(out line) == Result.Success)
		{
			pear = new Pear<Line>(line, existing.Meta);
			return true;
		}
		// On cancel or failure an empty pear is returned together with false.
		pear = Garden.PearEmpty<Line>();
		return false;
	}

	public override IEnumerable<GeometryBase> ToGeometry(Pear<Line> pear)
	{
		// Invalid lines yield no geometry at all.
		if (pear.Item.IsValid)
		{
			yield return new LineCurve(pear.Item);
		}
	}

	public override object Transform(Line instance, Transform matrix)
	{
		instance.Transform(matrix);
		return instance;
	}

	/// <summary>
	/// The line is turned into a LineCurve because the morph works on geometry objects, so the
	/// result is a curve and not a Line; null means the morph failed.
	/// </summary>
	public override object? Deform(Line instance, SpaceMorph morph)
	{
		LineCurve lineCurve = new LineCurve(instance);
		if (!morph.Morph(lineCurve))
		{
			return null;
		}
		return lineCurve;
	}
}

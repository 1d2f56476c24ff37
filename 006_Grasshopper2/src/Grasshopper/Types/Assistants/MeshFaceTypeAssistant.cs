/*
 * Adapts RhinoCommon MeshFace values, the corner indices of a single mesh facet, to the
 * type-assistant interface. A triangle is stored as a facet whose third and fourth indices are
 * equal, so Format, Text and Length show or count three corners for it, and Parse builds such a
 * facet from three numbers. Write always stores four integers, while Read and Parse accept either
 * three or four. The facet is treated only as index data: it has no geometry, preview or bounding
 * box here.
 */
using System;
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
using Rhino.Geometry;
using Rhino.Runtime;

namespace Grasshopper.Types.Assistants;

public class MeshFaceTypeAssistant : TypeAssistant<MeshFace>
{
	public MeshFaceTypeAssistant()
		: base("Mesh Facet")
	{
	}

	public override bool Same(MeshFace a, MeshFace b)
	{
		return a.Equals(b);
	}

	public override int Sort(MeshFace a, MeshFace b)
	{
		return a.CompareTo(b);
	}

	public override Text Text(MeshFace instance)
	{
		// Triangles show three corner indices, quads all four.
		if (instance.IsTriangle)
		{
			return Prose.Text.Create(new object[6]
			{
				"face:",
				instance.A,
				",",
				instance.B,
				",",
				instance.C
			});
		}
		return Prose.Text.Create(new object[8]
		{
			"face:",
			instance.A,
			",",
			instance.B,
			",",
			instance.C,
			",",
			instance.D
		});
	}

	public override MeshFace Copy(MeshFace instance)
	{
		return instance;
	}

	public override bool Write(IWriter writer, Name location, MeshFace instance)
	{
		// Triangles are also written as four integers, with the last repeating the third.
		writer.Integer32Array(location, new int[4] { instance.A, instance.B, instance.C, instance.D });
		return true;
	}

	public override bool Read(IReader reader, Name location, out MeshFace instance)
	{
		if (reader.HasItem(location))
		{
			// Three-element arrays are read as triangles; any length other than three or four
			// fails.
			int[] array = reader.Integer32Array(location);
			if (array.Length == 3)
			{
				instance = new MeshFace(array[0], array[1], array[2]);
			}
			else
			{
				if (array.Length != 4)
				{
					instance = default(MeshFace);
					return false;
				}
				instance = new MeshFace(array[0], array[1], array[2], array[3]);
			}
			return true;
		}
		instance = default(MeshFace);
		return false;
	}

	public override bool Test(MeshFace instance, out string? invalidReason)
	{
		if (instance.IsValid())
		{
			invalidReason = null;
			return true;
		}
		// Tests corner pairs in a fixed order and reports the first duplicate found, then negative
		// indices; if none of these match, the reason stays empty even though the facet is
		// invalid.
		invalidReason = string.Empty;
		if (instance.B == instance.A)
		{
			invalidReason = "The first and second corner indices are identical.";
		}
		else if (instance.C == instance.A)
		{
			invalidReason = "The first and third corner indices are identical.";
		}
		else if (instance.C == instance.B)
		{
			invalidReason = "The second and third corner indices are identical.";
		}
		else if (instance.D == instance.A)
		{
			invalidReason = "The first and fourth corner indices are identical.";
		}
		else if (instance.D == instance.B)
		{
			invalidReason = "The second and fourth corner indices are identical.";
		}
		else if (instance.A < 0 || instance.B < 0 || instance.C < 0 || instance.D < 0)
		{
			invalidReason = "The facet contains negative corner indices.";
		}
		return false;
	}

	public override string? DescribePrimary(Pear<MeshFace> pear)
	{
		return Format(pear.Item);
	}

	public override string? DescribeSecondary(Pear<MeshFace> pear)
	{
		if (!pear.Item.IsValid())
		{
			return "invalid";
		}
		if (pear.Item.IsTriangle)
		{
			return "triangle";
		}
		if (pear.Item.IsQuad)
		{
			return "quad";
		}
		// A valid facet that is neither a triangle nor a quad gets no secondary description.
		return null;
	}

	public override string Format(MeshFace instance)
	{
		// Equal third and fourth indices mark a triangle, so only three numbers are written, in
		// the same notation Parse reads back.
		if (instance.C == instance.D)
		{
			return string.Format("{0}, {1}, {2}", instance.A, instance.B, instance.C);
		}
		return string.Format("{0}, {1}, {2}, {3}", instance.A, instance.B, instance.C, instance.D);
	}

	public override bool Parse(string text, out MeshFace instance, out ParseFailure? failure)
	{
		// Round, square and curly brackets around the numbers are each stripped once, so
		// "(1,2,3)", "[1,2,3]" and "{1,2,3}" all parse.
		text = text.RemoveSurroundingBraces('(', ')', " ");
		text = text.RemoveSurroundingBraces('[', ']', " ");
		text = text.RemoveSurroundingBraces('{', '}', " ");
		string[] array = text.Split(',');
		int[] array2 = new int[4];
		// Running character offset of the current entry, used to place the error range; each entry
		// adds its length plus one for the comma.
		int num = 0;
		if (array.Length == 3 || array.Length == 4)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (Maths.Parse(array[i], out var value))
				{
					array2[i] = value;
					num += array[i].Length + 1;
					continue;
				}
				// For "1, x,3" the first entry advances the offset to 2, so the error marks
				// characters 2 to 4 of the bracket-free text.
				failure = new ParseFailure("The text '" + array[i].Trim() + "' cannot be converted into an integer.", num, num + array[i].Length);
				instance = default(MeshFace);
				return false;
			}
			if (array.Length == 3)
			{
				// A triangle repeats its third index as the fourth, matching RhinoCommon's
				// triangle form.
				array2[3] = array2[2];
			}
			instance = new MeshFace(array2[0], array2[1], array2[2], array2[3]);
			failure = null;
			return true;
		}
		instance = default(MeshFace);
		// The range from 0 to int.MaxValue marks the whole text as the problem.
		failure = new ParseFailure("Mesh facet notation consists of either three or four comma separated integers.", 0, int.MaxValue);
		return false;
	}

	/// <summary>
	/// Counts distinct corners, starting at one and adding one for each later index unlike all
	/// earlier ones; (0,1,2,2) gives 3 and (0,1,2,3) gives 4.
	/// </summary>
	public override bool Length(MeshFace instance, out double length)
	{
		length = 1.0;
		if (instance.B != instance.A)
		{
			length += 1.0;
		}
		if (instance.C != instance.A && instance.C != instance.B)
		{
			length += 1.0;
		}
		if (instance.D != instance.A && instance.D != instance.B && instance.D != instance.C)
		{
			length += 1.0;
		}
		return true;
	}
}

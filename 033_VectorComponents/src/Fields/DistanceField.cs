/*
 * Builds a distance field from a twig of shapes, a falloff function and a nearest-only flag.
 * Process reads the whole twig at once, drops its null entries, and passes the remaining pears,
 * the function and the flag to the library's DistanceField. No filtering by shape type happens in
 * this method.
 */
using System.Collections.Generic;
using System.Linq;

using GrasshopperIO;
using Grasshopper2;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using Rhino.Geometry;
using Rhino.Runtime;

namespace VectorComponents.Fields
{
	[IoId("00000000-3337-4b65-95e7-160bcc80bdf8"), Author("ObleDor")]
	public sealed class DistanceField : Component
	{
		/// <summary>
		/// Rank.Important, unlike the other field components here, which use Rank.Normal.
		/// </summary>
		public DistanceField() : base(new Nomen("Distance Field", "Create a field encoding the distance from any point in space to one or more shapes.", "Vector", "Field", 1, Rank.Important))
		{
		}

		public DistanceField(IReader reader) : base(reader)
		{
		}

		protected override void AddInputs(InputAdder inputs)
		{
			// Twig access gathers every shape in a branch into one field, rather than one field
			// per shape.
			inputs.AddGeneric("Shapes", "Sh", "Collection of shapes. Allowed types are limited to points, planes, curves, and surfaces.", Access.Twig);
			// This LinearFunction is the falloff used when none is supplied.
			inputs.AddFunction("Falloff Function", "Ff", "Field magnitude as a function of distance.", Access.Item).Set(new LinearFunction(1.0, 0.0));
			inputs.AddBoolean("Limit Nearest", "Ln", "If true, the field magnitude is affected by the nearest shape only.", ("Nearest", "Consider only the nearest object."), ("All", "Consider the combined effects of all objects."), Access.Item).Set(true);
		}

		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddField("Distance Field", "Fl", "Field representing distances to shapes.");
		}

		protected override void Process(IDataAccess access)
		{
			access.GetITwig(0, out var twig);
			access.GetItem(1, out Function? function);
			access.GetItem(2, out bool nearest);

			// The full namespace avoids clashing with this class's own name. NonNullPears skips
			// nulls, so an empty or all-null twig is passed on as an empty array.
			access.SetItem(0, new Grasshopper2.Types.Fields.Standard.DistanceField(function, nearest, twig.NonNullPears.ToArray()));
		}
	}
}

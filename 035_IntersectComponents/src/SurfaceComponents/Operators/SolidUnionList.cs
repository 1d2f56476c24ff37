/*
 * Unions a list of surfaces into solids with Brep.CreateBooleanUnion at the document tolerance.
 * Each non-null item is converted to a brep and collected. An empty collection leaves the output
 * unset, and a single brep is output without running a union. An empty union result raises an
 * error and leaves the output unset.
 */
using System.Collections.Generic;

using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.UI;

using GrasshopperIO;

using Grasshopper;
using Grasshopper.CodeUI;
using Grasshopper.DirectInterface;
using Grasshopper.Exceptions;
using Grasshopper.Data;
using Grasshopper.Precision;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Extensions;
using Grasshopper.Components;
using Grasshopper.UI;


namespace SurfaceComponents.Operators
{
	[IoId("00000000-8230-48da-99e4-642c8db832b0")]
	public sealed class SolidUnionList : Component
	{
		
		
		public SolidUnionList()
			: base(new Nomen("Solid Union List", "Compute the solid union of a list of surfaces.", "Intersect", "Region", 0, Rank.Area))
		{
		}
		
		
		public SolidUnionList(IReader reader)
			: base(reader)
		{
		}


		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface(
				"Surfaces", "Sf",
				"Surfaces to union.",
				Access.List,
				Requirement.Optional
			);
		}


		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddSurface(
				"Result", "Sf",
				"Unioned surfaces.",
				Access.List
			);
		}


		protected override void Process(IDataAccess access)
		{
			access.GetITwig(0, out var boxes);
			access.GetTolerance(out var tol);

			var breps = new List<Brep>();
			foreach (var c in boxes.NonNullItems)
			{
				var box = SurfaceBroker.ToBrep(c);
				breps?.Add(box);
			}
			
			// The input is optional, so receiving nothing is not treated as an error.
			if (breps.Count == 0)
			{
				return;
			}
			
			if (breps.Count == 1)
			{
				// One brep needs no union and is output directly.
				access.SetTwig(0, Garden.TwigFromOneValue(breps[0]));
				return;
			}
			
			var uni = Brep.CreateBooleanUnion(breps, tol);
			// Covers both a null return and a zero-length array from the union.
			if (uni.IsNullOrEmpty())
			{
				access.AddError(
					"Union Failure",
					"Solid union yielded an empty result."
				);
				return;
			}
			
			access.SetTwig(0, uni);
		}
	}
}

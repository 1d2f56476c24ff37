/*
 * Unions a list of curves into regions with Curve.CreateBooleanUnion at the document tolerance.
 * Each non-null input item is converted to a curve before the union runs. An empty list gives no
 * output and no error, and a single curve is returned as it stands without a union. An empty union
 * result is the only case that raises an error.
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
	[IoId("00000000-f576-4380-8efa-1b1722aede62")]
	public sealed class RegionUnionList : Component
	{
		
		
		public RegionUnionList()
			: base(new Nomen("Region Union List", "Compute the region union of a list of planar regions.", "Intersect", "Region", 1, Rank.Area))
		{
		}
		
		
		public RegionUnionList(IReader reader)
			: base(reader)
		{
		}


		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddCurve(
				"Regions", "Rg",
				"Closed, planar regions to union.",
				Access.List,
				Requirement.Optional
			);
		}


		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddCurve(
				"Result", "Un",
				"Unioned regions.",
				Access.List
			);
		}


		protected override void Process(IDataAccess access)
		{
			access.GetITwig(0, out var ccs);
			access.GetTolerance(out var tol);

			var crvs = new List<Curve>();
			foreach (var c in ccs.NonNullItems)
			{
				var crv = CurveBroker.ToRhinoCurve(c);
				// Curves that fail to convert are skipped here and are not passed on to the
				// union.
				if (crv != null)
					crvs.Add(crv);
			}
			
			// The input is optional, so an empty list leaves the output unset without an error.
			if (crvs.Count == 0)
			{
				return;
			}
			
			if (crvs.Count == 1)
			{
				// A lone curve is output directly, without any check that it is closed.
				access.SetTwig(0, Garden.TwigFromOneValue(crvs[0]));
				return;
			}
			
			var union = Curve.CreateBooleanUnion(crvs, tol);
			// Covers both a null return and an empty array from the union.
			if (union.IsNullOrEmpty())
			{
				access.AddError(
					"Union Failure",
					"Region union yielded an empty result."
				);
				return;
			}
			
			access.SetTwig(0, union);
		}
	}
}

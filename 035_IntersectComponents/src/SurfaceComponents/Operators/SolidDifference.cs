/*
 * Subtracts a set of solids from one surface and keeps the source's metadata on every remaining
 * piece. The subtrahend input can switch between item and list access, so Process checks which one
 * is active before reading it. If no cutter converts to a brep, the source passes through
 * unchanged. When the boolean difference comes back empty, a bounding-box test decides what
 * happens: if no cutter's box touches the source's box, the source is output as it stands;
 * otherwise the output stays empty.
 */
using System.Linq;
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
using Grasshopper.Data.Meta;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Extensions;
using Grasshopper.Components;
using Grasshopper.UI;


namespace SurfaceComponents.Operators
{
	[IoId("00000000-29da-45c5-855f-259ec4fc1fac")]
	public sealed class SolidDifference : Component
	{
		
		
		public SolidDifference()
			: base(new Nomen("Solid Difference", "Compute the boolean difference between two sets of surfaces.", "Intersect", "Region", 0, Rank.Volume))
		{
		}
		
		
		public SolidDifference(IReader reader)
			: base(reader)
		{
		}


		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface(
				"Surface", "Sf", "Surface to subtract from.",
				Access.Item, Requirement.Optional
			).Set(
				new Box(Plane.WorldXY, new Interval(-4, 4), new Interval(-4, 4), new Interval(0, 0.5))
			);
			
			// The default cutter is a thin slab, 0.4 wide, rotated in plan and crossing the base
			// slab, and the variable access lets the user switch it between item and list.
			inputs.AddSurface(
				"Subtrahends", "Sb", "Set of surfaces to subtract.",
				Access.List, Requirement.Optional
			).Set(
				new Box(
					new Plane(new Point3d(1.0, 0.0, 0.0), new Vector3d(2, 1, 0), new Vector3d(-1, 2, 0)),
					new Interval(-0.2, 0.2), new Interval(-2, 6), new Interval(-1, 1)
				)
			).AccessVariability = AccessVariability.Variable;
		}


		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddSurface("Result", "Sf", "Remaining surfaces.", Access.List);
		}


		protected override void Process(IDataAccess access)
		{
			access.GetIPear(0, out var pear);

			object[] rems = null;
			// With item access the single value is wrapped in an array, so both access modes feed
			// the same conversion.
			if (access.AccessIn(1) == Access.Item)
			{
				access.GetItem<object>(1, out var rem);
				rems = new[] { rem };
			}
			else
			{
				access.GetITwig(1, out var remTwig);
				rems = remTwig.NonNullItems.ToArray();
			}
			access.GetTolerance(out double tol);
			
			var breps = SurfaceBroker.ToBreps(rems).ToArray();
			// Drops any value that failed to convert to a brep.
			breps = breps.RemoveAll(b => b == null);
			if (breps.IsNullOrEmpty())
			{
				access.SetTwig(0, Garden.ITwigFromPears(new[] { pear }));
				return;
			}
			
			// Without a source surface there is nothing to subtract from, so no output is set.
			if (pear == null)
				return;
			var brep = SurfaceBroker.ToBrep(pear.Item);
			var diff = Brep.CreateBooleanDifference(new[] { brep }, breps, tol);
			if (diff.IsNullOrEmpty())
			{
				// The bounding boxes are computed with accurate = true, and they decide how an
				// empty difference is reported.
				var bbox = brep.GetBoundingBox(true);
				bool remove = true;
				foreach (var item in breps)
				{
					var rbox = item.GetBoundingBox(true);
					// A valid intersection box means the boxes overlap. For example, a cutter far
					// from the source gives an invalid box, so the source is kept.
					if (BoundingBox.Intersection(bbox, rbox).IsValid)
					{
						remove = false;
						break;
					}
				}
				if (remove)
				{
					access.SetTwig(0,
						Garden.TwigEmpty<object>().Add(
							Garden.Pear<object>(pear.Item, pear.Meta)
						)
					);
				}
				// The boxes overlap but the difference is empty, so the output is left unset.
				return;
			}
			
			MetaData[] meta = null;
			// Metadata is only attached when it exists and is non-empty, and the same instance is
			// given to each piece.
			if (pear.Meta != null && !pear.Meta.IsEmpty)
			{
				meta = new MetaData[diff.Length];
				meta.SetAll(pear.Meta);
			}
			access.SetTwig(0, diff, meta);
		}
	}
}

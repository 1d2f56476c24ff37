/*
 * Intersects two sets of solids, A and B, and applies their combined metadata to every resulting
 * piece. Either input may switch between item and list access, so each side is read through the
 * matching branch into a pears array and a parallel brep array. If one side has no valid brep, the
 * other side's pears are passed through unchanged, and if both are empty nothing is output. The
 * metadata from both sides is merged into one value, A before B, and copied onto each piece of the
 * intersection.
 */
using System;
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
using Grasshopper.Data.Meta;
using Grasshopper.Precision;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.Extensions;
using Grasshopper.Components;
using Grasshopper.UI;


namespace SurfaceComponents.Operators
{
	[IoId("00000000-ebe9-43ca-9a01-ac1091561392")]
	public sealed class SolidIntersection : Component
	{
		
		
		public SolidIntersection()
			: base(new Nomen("Solid Intersection", "Compute the solid intersection between two surfaces.", "Intersect", "Region", 0, Rank.Volume))
		{
		}
		
		
		public SolidIntersection(IReader reader)
			: base(reader)
		{
		}


		protected override void AddInputs(InputAdder inputs)
		{
			var prm0 = inputs.AddSurface(
				"Surface A", "SA", "First surface for intersection.",
				Access.Item, Requirement.Optional
			).Set(
				new Box(Plane.WorldXY, new Interval(-5, 5), new Interval(-5, 5), new Interval(0, 0.5))
			);
			
			// The default second box is centred on the origin, with its plane normal along
			// (1,2,5), so it pierces the thin default slab at an angle.
			var prm1 = inputs.AddSurface(
				"Surface B", "Sb", "Second surface for intesection.",
				Access.Item, Requirement.Optional
			).Set(
				new Box(
					new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(1, 2, 5)),
					new Interval(-1, 1), new Interval(-1, 1), new Interval(-3, 3)
				)
			);

			// Variable access lets each input become a list, and Process handles both modes
			// through AccessIn.
			prm0.AccessVariability = AccessVariability.Variable;
			prm1.AccessVariability = AccessVariability.Variable;
		}


		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddSurface("Result", "Sf", "Remaining surfaces.", Access.List);
		}


		protected override void Process(IDataAccess access)
		{
			IPear[] pearsA = null;
			Brep[] breps1 = null;
			if (access.AccessIn(0) == Access.Item)
			{
				access.GetIPear(0, out var pearA);
				// A missing item becomes empty arrays, so the later emptiness checks treat it the
				// same as an empty list.
				pearsA = pearA == null ? new IPear[0] : new[] { pearA };
				breps1 = pearA == null ? new Brep[0] : new[] { SurfaceBroker.ToBrep(pearA.Item) };
			}
			else
			{
				access.GetITwig(0, out var twigA);
				// Null pears are skipped here, so pearsA and breps1 start with equal lengths.
				pearsA = twigA.NonNullPears.ToArray();
				breps1 = pearsA.Convert(p => SurfaceBroker.ToBrep(p.Item));
			}

			IPear[] pearsB = null;
			Brep[] breps2 = null;
			if (access.AccessIn(1) == Access.Item)
			{
				access.GetIPear(1, out var pearB);
				pearsB = pearB == null ? new IPear[0] : new[] { pearB };
				breps2 = pearB == null ? new Brep[0] : new[] { SurfaceBroker.ToBrep(pearB.Item) };
			}
			else
			{
				access.GetITwig(1, out var twigB);
				pearsB = twigB.NonNullPears.ToArray();
				breps2 = pearsB.Convert(p => SurfaceBroker.ToBrep(p.Item));
			}
			access.GetTolerance(out double tol);

			// After this step the brep arrays may be shorter than the pear arrays. The pears are
			// used only for passing through and for metadata.
			breps1 = breps1.RemoveAll(b => b == null);
			breps2 = breps2.RemoveAll(b => b == null);
			if (breps1.IsNullOrEmpty())
			{
				if (breps2.IsNullOrEmpty())
				{
					return;
				}
				else
				{
					// With A empty, B is returned unchanged instead of an empty result.
					access.SetTwig(0, Garden.ITwigFromPears(pearsB));
					return;
				}
			}
			
			if (breps2.IsNullOrEmpty())
			{
				access.SetTwig(0, Garden.ITwigFromPears(pearsA));
				return;
			}

			var inter = Brep.CreateBooleanIntersection(breps1, breps2, tol);
			if (inter.IsNullOrEmpty())
			{
				// An empty intersection leaves the output unset without an error.
				return;
			}
			
			MetaData meta = null;
			// Metadata is gathered from every pear, including those whose brep conversion failed.
			foreach (var pear in pearsA.Chain(pearsB))
			{
				if (pear.Meta != null)
				{
					if (meta == null)
					{
						meta = pear.Meta;
					}
					else
					{
						meta = MetaData.Merge(MergeBehaviour.Simple, meta, pear.Meta);
					}
				}
			}
			MetaData[] metas = null;
			if (meta != null)
			{
				metas = new MetaData[inter.Length];
				// The one merged value is shared by all pieces of the intersection.
				metas.SetAll(meta);
			}
			access.SetTwig(0, inter, metas);
		}
	}
}

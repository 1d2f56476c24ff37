/*
 * Merges a user-adjustable number of planar curve regions into planar surfaces and reports which
 * inputs fed each result. Process reads every input as a pear along with a parallel index
 * collection, converts the pears to curves and drops those it cannot use from all three arrays. It
 * then finds one plane through the remaining curves, combines the regions with
 * Curve.CreateBooleanRegions, turns each region's boundary into a planar brep, and merges the
 * contributors' metadata onto it. The create, remove and maintenance overrides let the user add or
 * remove curve inputs while keeping their names in order.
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
	[IoId("00000000-4067-4773-b7ac-349ff210fa95")]
	public sealed class RegionUnion : Component
	{
		
		
		public RegionUnion()
			: base(new Nomen("Region Union", "Compute the boolean union of planar regions.", "Intersect", "Region", 1, Rank.Area))
		{
		}
		
		
		public RegionUnion(IReader reader)
			: base(reader)
		{
		}


		protected override void AddInputs(InputAdder inputs)
		{
			// The default circle (radius 3 at the origin) and rectangle (x 1 to 5, y 1 to 2)
			// overlap, because the corner (1,1) lies about 1.41 from the origin, so the defaults
			// produce a merged region.
			inputs.AddCurve("Region 1", "R1", "First region for union.", Access.Item, Requirement.Required).Set(
				new Circle(Point3d.Origin, radius: 3.0)
			);
			
			inputs.AddCurve("Region 2", "R2", "Second region for union.", Access.Item, Requirement.Required).Set(
				new Rectangle3d(Plane.WorldXY, new Interval(1, 5), new Interval(1, 2))
			);
		}


		protected override void AddOutputs(OutputAdder outputs)
		{
			outputs.AddSurface("Result", "Rg", "Merged regions.", Access.List);
			// Holds one comma-joined string of input indices per output region, aligned with the
			// Result list.
			outputs.AddText("Indices", "Ix", "Indices of inputs per output region.", Access.List);
		}


		public override bool CanCreateParameter(Side side, int index)
		{
			// Only inputs are variable; both outputs stay fixed.
			return side == Side.Input;
		}


		public override void DoCreateParameter(Side side, int index)
		{
			this.Parameters.AddInput(
				new CurveParameter(Nomen.Empty, Access.Item), index
			);
		}


		public override bool CanRemoveParameter(Side side, int index)
		{
			// At least one input must remain, so the last curve input cannot be removed.
			return side == Side.Input && this.Parameters.InputCount > 1;
		}


		public override void VariableParameterMaintenance()
		{
			// The ind => ind + 1 mapping offsets the zero-based index by one, which matches the
			// default nicknames R1 and R2 for the first two inputs.
			this.Parameters.AutoInputMaintenance(
				"{ordinal} Region", "{ordinal} region for union.",
				"R{index}", ind => ind + 1,
				Requirement.Required
			);
		}


		protected override void Process(IDataAccess access)
		{
			// Entries in ind run parallel to pears and supply the labels written to the Indices
			// output.
			access.GetIPears(out var pears, out var ind);
			Curve[] crvs = pears.Convert(p => CurveBroker.ToRhinoCurve(p.Item));

			// The loop walks backwards, so RemoveAt never shifts an entry that has not been
			// visited yet.
			for (int i = crvs.Length - 1; i >= 0; i--)
			{
				if (crvs[i] == null)
				{
					access.AddError(
						"Invalid Region",
						"One of the input regions could not be converted to a valid curve."
					);
					
					// All three arrays lose the same slot, because the index labels and the
					// metadata lookup rely on equal positions.
					pears = pears.RemoveAt(i);
					crvs = crvs.RemoveAt(i);
					ind = ind.RemoveAt(i);
				}
				else if (!crvs[i].IsClosed)
				{
					// An open curve gets one more chance to be closed, and a null result means it
					// cannot be used.
					crvs[i] = crvs[i].MakeClosedViaLine();
					if (crvs[i] == null)
					{
						access.AddError(
							"Open Region",
							"Only closed and closable curves can be used in region unions."
						);
						
						pears = pears.RemoveAt(i);
						crvs = crvs.RemoveAt(i);
						ind = ind.RemoveAt(i);
					}
				}
			}
			
			access.GetTolerance(out double tol);

			// Every input was dropped, so both outputs are set to empty twigs.
			if (crvs.Length == 0)
			{
				access.AddError(
					"Invalid Input",
					"At least one curve is required for a union."
				);
				access.SetTwig(0, Garden.ITwigEmpty());
				access.SetTwig(1, Garden.TwigEmpty<string>());
				return;
			}
			
			// A single curve has nothing to merge with, so the original pear passes through
			// unchanged, together with its own index label.
			if (crvs.Length == 1)
			{
				access.SetTwig(0, Garden.ITwigFromPears(pears));
				access.SetTwig(1, Garden.TwigFromOneValue(ind[0].ToString()));
				return;
			}
			
			// The plane is resolved from the first curve against all curves, and if that fails the
			// valid inputs pass through unmerged.
			if (!RegionDifference.ResolvePlane(crvs[0], crvs, out Plane plane))
			{
				access.AddError(
					"Non-planar Inputs",
					"There is no unambiguous plane through all the input curves."
				);
				access.SetTwig(0, Garden.ITwigFromPears(pears));
				return;
			}
			
			// With combineRegions set to true, overlapping areas join into one region instead of
			// staying separate pieces.
			var reg = Curve.CreateBooleanRegions(crvs, plane, combineRegions: true, tolerance: tol);
			
			var breps = new Brep[reg.RegionCount];
			var meta = new MetaData[reg.RegionCount];
			var indices = new string[reg.RegionCount];
			for (int i = 0; i < reg.RegionCount; i++)
			{
				var curves = reg.RegionCurves(i);
				// Surfaces are built at a tenth of the tolerance (0.01 gives 0.001), and only the
				// first brep is kept, or null if creation fails.
				breps[i] = Brep.CreatePlanarBreps(curves, 0.1 * tol)?[0];

				MetaData combinedMeta = null;
				var inds = reg.RegionIndices(i, ind);
				indices[i] = string.Join(",", inds);
				foreach (var k in inds)
				{
					// Maps an index label back to its position in pears, so that input's metadata
					// can be read.
					var j = ind.ToList().IndexOf(k);
					// The first non-empty metadata is taken as it is, and later ones are merged
					// into it with simple merging.
					if (!pears[j].Meta.IsNullOrEmpty())
					{
						if (combinedMeta == null)
						{
							combinedMeta = pears[j].Meta;
						}
						else
						{
							combinedMeta = MetaData.Merge(
								MergeBehaviour.Simple,
								combinedMeta, pears[j].Meta
							);
						}
					}
				}
				// The entry stays null when no contributing input carried metadata.
				meta[i] = combinedMeta;
			}
			
			access.SetTwig(0, breps, meta);
			access.SetTwig(1, indices);
		}
	}
}

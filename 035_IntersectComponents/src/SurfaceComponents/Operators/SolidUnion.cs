/*
 * Unions a user-adjustable number of surface inputs into solids. Process reads one pear per input,
 * turns missing values into empty pears so each input keeps a slot, converts them to breps and
 * drops failed conversions. With no valid brep it reports an error and outputs an empty twig. With
 * one valid brep it returns the input pears unchanged, and otherwise it outputs
 * Brep.CreateBooleanUnion at the document tolerance. The create, remove and maintenance overrides
 * manage the variable inputs.
 */
using System;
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
	[IoId("00000000-068d-402b-8ca0-7d978044fafc")]
	public sealed class SolidUnion : Component
	{
		
		
		public SolidUnion()
			: base(new Nomen("Solid Union", "Compute the solid union of several surfaces.", "Intersect", "Region", 0, Rank.Volume))
		{
		}
		
		
		public SolidUnion(IReader reader)
			: base(reader)
		{
		}


		protected override void AddInputs(InputAdder inputs)
		{
			inputs.AddSurface(
				"First Surface", "S1", "First surface for union.",
				Access.Item, Requirement.Required
			).Set(
				new Box(Plane.WorldXY, new Interval(-4, 4), new Interval(-4, 4), new Interval(0, 0.5))
			);
			
			inputs.AddSurface(
				"Second Surface", "S2", "Second surface for union.",
				Access.Item, Requirement.Required
			).Set(
				new Box(
					new Plane(new Point3d(0.0, 0.0, 0.25), new Vector3d(0.5, 1, 10)),
					new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 3)
				)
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


		public override bool CanCreateParameter(Side side, int index)
		{
			return side == Side.Input;
		}


		public override bool CanRemoveParameter(Side side, int index)
		{
			// At least one surface input must remain.
			return side == Side.Input && Parameters.InputCount > 1;
		}


		public override void DoCreateParameter(Side side, int index)
		{
			if (side == Side.Input)
			{
				Parameters.AddInput(
					new SurfaceParameter(Nomen.Empty, Access.Item),
					index
				);
			}
		}


		public override void VariableParameterMaintenance()
		{
			// The ind => ind + 1 mapping makes the nicknames S1 and S2 for the first two inputs,
			// matching the defaults.
			Parameters.AutoInputMaintenance(
				"{ordinal} Surface", "{ordinal} surface for union.",
				"S{index}",
				ind => ind + 1,
				Requirement.Required
			);
		}

		
		protected override void Process(IDataAccess access)
		{
			var pears = new IPear[access.CountIn];
			for (int i = 0; i < access.CountIn; i++)
			{
				access.GetIPear(i, out var pear);
				// The empty pear stands in for a missing input, so the conversion lambda never
				// receives a null pear.
				pears[i] = pear ?? Garden.IPearEmpty();
			}
			access.GetTolerance(out double tol);
			
			var breps = pears.Convert(p => SurfaceBroker.ToBrep(p.Item));
			breps = breps.RemoveAll(c => c == null);
			if (breps.Length == 0)
			{
				access.AddError(
					"Invalid Input",
					"At least one surface is required for a union."
				);
				access.SetTwig(0, Garden.ITwigEmpty());
				return;
			}
			
			if (breps.Length == 1)
			{
				// The original pears are returned, not the converted brep, so their metadata is
				// kept.
				access.SetTwig(0, Garden.ITwigFromPears(pears));
				return;
			}

			// Input metadata is not carried onto the union result.
			var finall = Brep.CreateBooleanUnion(breps, tol);
			access.SetTwig(0, finall);
		}
	}
}

/*
 * Removes a random subset of a list, sized either by a count to remove or a count to keep, and
 * outputs the culled list together with the boolean pattern that was applied. Process builds a
 * mask whose first entries are true in the required number. It shuffles that mask by sorting it
 * against random doubles from the supplied engine, then drops every item whose mask entry is true.
 */
using System.Linq;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using GrasshopperIO;

namespace DataComponents.Filter
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-9c01-459a-a57f-ee8ab61629db")]
	public sealed class RandomReduce : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public RandomReduce() : base(new Nomen("Random Reduce", "Randomly remove a set number of elements from a list.", "Data", "Filter", 11, (Rank)10)) { }

		/// <summary>
		/// 
		/// </summary>
		public RandomReduce(IReader reader) : base(reader) { }

		#region Params
		/*****************/
		/*** Param I/O ***/
		/*****************/

		/// <summary>
		/// 
		/// </summary>
		protected override void AddInputs
		  (InputAdder inputs)
		{
			// The list default is a run of integers starting at 1, boxed to objects so the generic
			// parameter can hold them.
			inputs.AddGeneric(  "List",   "Li", "List whose items to cull.",            Access.Twig, Requirement.MustExist ).Set(1.ArrayTo(100).Convert(i => (object)i));
			inputs.AddInteger(  "Remove", "Rm", "Optional number of items to remove. If unspecified, the `Retain` input must be set.",   Access.Item, Requirement.MayBeMissing );
			inputs.AddInteger(  "Retain", "Rt", "Optional number of items to retain. If unspecified, the `Remove` input must be set.", Access.Item, Requirement.MayBeMissing );
			inputs.AddRandom("Random engine used for removal.");
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric   ( "Culled List", "Li", "List without the culled items.", Access.Twig );
			outputs.AddBoolean( "Culling Pattern",   "Cp", "The applied culling pattern.", Access.Twig );
		}
		#endregion

		#region IO
		/*************/
		/*** I / O ***/
		/*************/

		/// <summary>
		/// 
		/// </summary>
		protected override void Process
		  (IDataAccess access)
		{
			access.GetITwig(0, out var input);

			// The return values record whether each count was actually supplied, and that decides
			// which mode runs below.
			bool remove = access.GetItem<int>(1, out int removeIn);
			bool retain = access.GetItem<int>(2, out int retainIn);
			access.GetItem<RandomEngine>(3, out var engine);

			// With neither count set, the list passes through untouched and the pattern is all
			// false, so downstream still gets data of matching length.
			if(!remove && !retain)
			{
				access.AddError("Missing input.", $"Either the '{access.NameIn(1)}' or the '{access.NameIn(2)}' input must be set.");
				access.SetTwig(0, input);
				access.SetTwig(1, false.Create(input.LeafCount));
				return;
			}

			// When both counts are set, Remove wins because the remove branch is tested first.
			if(remove & retain)
				access.AddWarning("Superfluous input.", $"when the '{access.NameIn(1)}' is set, values inside '{access.NameIn(2)}' will be ignored.");

			// An empty list is passed through as-is before any mask is built.
			if(input.LeafCount == 0)
			{
				access.SetTwig(0, input);
				access.SetTwig(1, false.Create(input.LeafCount));
				return;
			}

			var mask = new bool[input.LeafCount];

			if(remove)
			{
				// The count is brought into the range 0 to the leaf count, then the first removeIn
				// mask entries are set to true.
				access.RectifyDomain(ref removeIn, (0, input.LeafCount), "remove");

				for(int i = 0; i < removeIn; i++)
					mask[i] = true;
			}
			else
			{
				// Retain is turned into a removal count: with 10 items and Retain 3, the first 7
				// entries are set to true.
				access.RectifyDomain(ref retainIn, (0, input.LeafCount), "retain");

				for(int i = 0; i < input.LeafCount - retainIn; i++)
					mask[i] = true;
			}

			// The random doubles serve as sort keys and the mask as the paired array, so true
			// entries land at random positions while their number stays the same.
			System.Array.Sort(engine.CreateInstance().CreateDoubleArray(mask.Length), mask);
			access.SetTwig(0, input.RemovePattern(mask, RemovalMethod.RemoveWhenTrue));
			access.SetTwig(1, mask);
		}
		#endregion
	}
}

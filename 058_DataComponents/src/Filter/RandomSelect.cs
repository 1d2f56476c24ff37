/*
 * Picks a requested number of items from a list at random and outputs both the items and their
 * indices. It draws in rounds, and each round is a fresh random permutation of all indices, so no
 * index repeats within a round. Process clamps the count, rejects an empty list and fills a
 * one-item list directly. Otherwise it keeps reshuffling an index array from the engine until the
 * result arrays are full.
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
	[IoId("00000000-be27-457f-8451-2e332d7f34da")]
	public sealed class RandomSelect : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public RandomSelect() : base(new Nomen("Random Select", "Randomly select a number of elements from a list.", "Data", "Filter", 11, (Rank)10)) { }

		/// <summary>
		/// 
		/// </summary>
		public RandomSelect(IReader reader) : base(reader) { }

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
			inputs.AddGeneric ( "List",  "Li", "List of items to select from.", Access.Twig, Requirement.MustExist ).Set(1.ArrayTo(6).Convert(i => (object)i));
			inputs.AddInteger ( "Count", "Cn", "Number of items to select.",    new UiInteger(10, 1, 1000), Access.Item, Requirement.MustExist );
			inputs.AddRandom("Random engine used for selection.");
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric   ( "Selected Items",   "Li", "List of randomly selected items.",    Access.Twig );
			outputs.AddInteger( "Selected Indices", "Ix", "Indices of randomly selected items.", Access.Twig );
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
			access.GetITwig(0, out var list);
			access.GetItem<int>(1, out var countIn);
			access.GetItem<RandomEngine>(2, out var engine);

			// Count is clamped to 0 through one billion before it sizes the two result arrays.
			access.RectifyDomain(ref countIn, (0, 1000000000), "Count");

			if(list.LeafCount == 0)
			{
				access.AddError("Empty List", "Items cannot be randomly selected from an empty list.");
				return;
			}

			var result = new IPear[countIn];
			var indicesOut = new int[countIn];

			// With one item there is nothing to shuffle, so every slot repeats item 0.
			if(list.LeafCount == 1)
			{
				result.SetAll(list[0]);
				indicesOut.SetAll(0);
			}
			else
			{
				var indices = ((int)0).ArrayTo(list.LeafCount);
				var rng = engine.CreateInstance();

				for(int i = 0; i < countIn; )
				{
					// The last index of the previous round is remembered so the next round cannot
					// start with it; on the first pass it is the last entry of the starting array.
					int prevIndex = indices[indices.Length-1];

					// Sorting random keys with the index array as the paired array gives a new
					// random permutation each round.
					System.Array.Sort(rng.CreateDoubleArray(indices.Length), indices);
				
					// A repeated leading index is swapped with a random later position, so the
					// same index is not picked twice in a row across a round boundary.
					if(indices[0] == prevIndex)
						indices.Swap(0, rng.Next(1, indices.Length));

					// The outer counter i advances here and not in the outer loop header, so a
					// round stops as soon as countIn items are filled.
					for(int ii = 0; ii < indices.Length && i < countIn; i++, ii++)
					{
						result[i] = list[indices[ii]];
						indicesOut[i] = indices[ii];
					}
				}
			}

			access.SetTwig(0, Garden.ITwigFromPears(result));
			access.SetTwig(1, Garden.TwigFromList(indicesOut));
		}
		#endregion
	}
}

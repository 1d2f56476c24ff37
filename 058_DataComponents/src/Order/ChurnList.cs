/*
 * Shuffles a list locally, moving each item by a random offset whose reach grows with a vigour
 * value, and outputs the reordered list and the index map it applied. Each position draws a random
 * target within span places of itself, wrapped around the list ends. Sorting those targets with an
 * identity map as the paired array yields the new order.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Grasshopper2.Types.Random;

namespace DataComponents.Order
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-fb66-4b5c-b075-464d5d44949b")]
	public sealed class ChurnList : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public ChurnList() : base(new Nomen("Churn", "Randomly and cyclically shuffle the order of items in a list.", "Data", "Order", 3, (Rank)21)) { }

		/// <summary>
		/// 
		/// </summary>
		public ChurnList(IReader reader) : base(reader) { }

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
			inputs.AddGeneric(  "List",   "Li", "List to churn.",                                    Access.Twig, Requirement.MustExist ).Set(1.ArrayTo(21).Convert(i => (object)i));
			inputs.AddNumber (  "Vigour", "Vg", "Churning vigour. Zero means no shuffling at all, one equals total randomisation.", new UiNumber(3, 1, 0, 1), Access.Item, Requirement.MustExist );
			inputs.AddRandom("Random engine to use for churning.");
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric   ( "Result",    "Li", "Churned list.",                                           Access.Twig );
			outputs.AddInteger( "Index Map", "Mp", "Index map containing the changes applied to the list.", Access.Twig );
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
			access.GetItem<double>(1, out var vigour);
			access.GetItem<RandomEngine>(2, out var engine);

			// Lists of fewer than two items, or vigour at or below zero, pass through unchanged
			// with the identity map 0, 1, 2 and so on.
			if(list.LeafCount < 2 || vigour <= 0)
			{
				access.SetTwig(0, list);
				access.SetTwig(1, ((int)0).ArrayTo(list.LeafCount));
				return;
			}

			var map = IndexMap.Identity(list.LeafCount);
			var shuffled = new int[map.Length];

			// span is the vigour fraction of the list length, rounded and clipped; 21 items at
			// vigour 0.25 give 5.25, which rounds to a span of 5.
			int span = ((int)Math.Round(list.LeafCount * vigour)).Clip(0, list.LeafCount);

			var rng = engine.CreateInstance();
			for(int i = 0; i < map.Length; i++)
			{
				int lo = i - span;
				int hi = i + span;

				// lo equals hi only when span is 0, for example 21 items at vigour 0.02, and the
				// position then keeps its own index; otherwise a drawn value is wrapped into 0 to
				// the list length, so items near one end can move to the other.
				if(lo == hi)
					shuffled[i] = lo;
				else
					shuffled[i] = Maths.Wrap(rng.Next(lo, hi), 0, map.Length);
			}

			// Array.Sort orders the random targets and carries the identity map with them, so the
			// map becomes the permutation applied to the list; equal targets have no guaranteed
			// relative order.
			System.Array.Sort(shuffled, map.Array);
			access.SetTwig(0, list.Map(map));
			access.SetTwig(1, map.Array);
		}
		#endregion
	}
}

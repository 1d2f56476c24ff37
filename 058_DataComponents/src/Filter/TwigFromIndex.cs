/*
 * Returns the list stored at a given position among a tree's paths. Process stops without output
 * for a tree with no paths and resolves the index against the path count. It sets the output only
 * when the index lies within 0 to PathCount-1, and otherwise leaves it unset without an error.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Filter
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-3554-4bdf-bf74-b64b5ec340fb")]
	public sealed class TwigFromIndex : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public TwigFromIndex() : base(new Nomen("List From Index", "Find a list, or 'twig', based on its index within a tree.", "Data", "Filter", 0, (Rank)10)) { }

		/// <summary>
		/// 
		/// </summary>
		public TwigFromIndex(IReader reader) : base(reader) { }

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
			inputs.AddGeneric( "Tree",      "Tr", "Tree of items.",                     Access.Tree, Requirement.MustExist );
			inputs.AddIndex  ( "Index", "Ix", "Index of the list to be retrieved.", Access.Item, Requirement.MustExist ).Set(0);
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric ( "List", "Li", "The list at the given index.", Access.Twig );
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
			access.GetITree(0, out var tree);

			// A tree with no paths gives nothing to index, so the solution ends with the output
			// unset.
			if(tree.PathCount == 0)
				return;

			access.GetIndex(1, tree.PathCount, out int index);
			
			// Out-of-range indices are skipped quietly; for a tree with three paths, only 0, 1 and
			// 2 produce a list.
			if(index >= 0 && index < tree.PathCount )
				access.SetTwig(0, tree.Twigs[index]);
		}
		#endregion
	}
}

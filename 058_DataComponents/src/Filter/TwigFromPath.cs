/*
 * Returns the list stored at a given path in a tree, or reports an error when the tree lacks that
 * path. The path input defaults to Path.Zero, so an unconnected path input reads the tree's zero
 * path.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace DataComponents.Filter
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-3b56-491d-8896-d1b14c67b0ae")]
	public sealed class TwigFromPath : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public TwigFromPath() : base(new Nomen("List From Path", "Find a list, or 'twig', based on its path within a tree.", "Data", "Filter", 0, (Rank)10)) { }

		/// <summary>
		/// 
		/// </summary>
		public TwigFromPath(IReader reader) : base(reader) { }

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
			inputs.AddGeneric( "Tree", "Tr", "Tree of items.",                     Access.Tree, Requirement.MustExist );
			inputs.AddPath   ( "Path", "Pt", "Path of the list to be retrieved.", Access.Item, Requirement.MustExist ).Set(Path.Zero);
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric ( "List", "Li", "The list at the given path.", Access.Twig );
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
			access.GetItem<Path>(1, out var path);

			// Existence is tested before the twigs are indexed by path, so a missing path leads to
			// the error below rather than to a lookup.
			if(tree.Paths.Exists(path))
			{
				access.SetTwig(0, tree.Twigs[path]);
				return;
			}
			
			// This is reached only when the path is absent, and the output then stays unset.
			access.AddError("Non-existent path", "The tree inside the '" + access.NameIn(0) + "' input does not contain the specified path.");
		}
		#endregion
	}
}

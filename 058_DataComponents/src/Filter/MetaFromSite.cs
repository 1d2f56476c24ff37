/*
 * Looks up one item in a tree by its site, meaning a path plus an item position, and outputs that
 * item's meta data and whether it had none. The tree input defaults to four plain strings. Process
 * checks the site against the tree before reading from it.
 */
using System.ComponentModel.DataAnnotations;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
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
	[IoId("00000000-cc65-4b96-a733-64f2298a8203")]
	public sealed class MetaFromSite : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public MetaFromSite() : base(new Nomen("Meta From Site", "Find meta data in a tree, based on its site.", "Data", "Filter", 0, (Rank)10)) { }

		/// <summary>
		/// 
		/// </summary>
		public MetaFromSite(IReader reader) : base(reader) { }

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
			inputs.AddGeneric   ( "Tree", "Tr", "Tree of value and meta pairs.",      Access.Tree, Requirement.MustExist ).Set(new object[]{ "Apricot", "Banana", "Cherry", "Dewberry" });
			inputs.AddSite      ( "Site", "Si", "Site of meta data to retrieve.", Access.Item, Requirement.MustExist );
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddMetaData    ( "Metadata", "Md", "The meta data of the item at the given site.", Access.Item );
			outputs.AddBoolean  ( "Null",     "Nl", "Null state of the meta data at the given site.",   Access.Item );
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
			access.GetItem<Site>(1, out var site);

			// The twig found at the site's path is tested for null below before anything is read
			// from it.
			var twig = tree.Twigs[site.Path];

			// A null twig, or an item position at or past the twig's leaf count, is reported as an
			// out-of-bounds site; item 4 in a four-item twig is rejected.
			if(twig is null || site.Item >= twig.LeafCount)
			{
				access.AddError("The '" + access.NameIn(1) + "' input contains an out-of-bounds site.", $"The site '{site}' does not coincide with the given tree.");
				return;
			}
			
			var item = twig[site.Item];
			// As in the index-based lookup, Null is the negation of whether the chosen item
			// carried meta data.
			access.SetItem(0, Pear.TryMeta(item));
			access.SetItem(1, !Pear.HasMeta(item));
		}
		#endregion
	}
}

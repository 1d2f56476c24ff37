/*
 * Reads one item from a list by its position and reports that item's meta data, plus a flag for
 * whether it had none. AddInputs seeds the list input with four fruit-name pairs, each carrying a
 * comment record, so the component has data before anything is wired in. Process resolves the
 * index against the list's leaf count and rejects anything outside 0 to count-1 with an error.
 * Otherwise it writes both outputs from that one item.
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
using static Grasshopper2.Maths;
using Grasshopper2.Parameters.Special;

namespace DataComponents.Filter
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-9d32-48d2-8d96-3ef5014ac844")]
	public sealed class MetaFromIndex : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public MetaFromIndex() : base(new Nomen("Meta From Index", "Find meta data in a list, based on its index.", "Data", "Filter", 0, (Rank)43)) { }

		/// <summary>
		/// 
		/// </summary>
		public MetaFromIndex(IReader reader) : base(reader) { }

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
			inputs.AddGeneric   ( "List",  "Li", "List of value and meta pairs.",     Access.Twig, Requirement.MustExist );
			inputs.AddIndex     ( "Index", "Ix", "Index of item whose meta data to retrieve.", Access.Item, Requirement.MustExist ).Set(0);

			// Each default pair gets a comment record whose text is the info of the constant
			// looked up under the same fruit name.
			var apricot = Pear<string>.Create("Apricot", MetaData.Empty.Add(StandardNames.Record.Comment, Constants.TryFind("Apricot").Nomen.Info));
			var banana = Pear<string>.Create("Banana", MetaData.Empty.Add(StandardNames.Record.Comment, Constants.TryFind("Banana").Nomen.Info));
			var kumquat = Pear<string>.Create("Kumquat", MetaData.Empty.Add(StandardNames.Record.Comment, Constants.TryFind("Kumquat").Nomen.Info));
			var lemon = Pear<string>.Create("Lemon", MetaData.Empty.Add(StandardNames.Record.Comment, Constants.TryFind("Lemon").Nomen.Info));

			// The four pairs become the list input's persistent data, which serves as the default
			// whenever the input is not connected.
			inputs[0].PersistentDataWeak = Garden.TreeFromPears(new[] { apricot, banana, kumquat, lemon });
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddMetaData    ( "Metadata", "Md", "The meta data of the item at the given index.", Access.Item );
			outputs.AddBoolean  ( "Null",     "Nl", "Null state of the meta data at the given index.",   Access.Item );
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

			var count = list.LeafCount;

			// The leaf count is passed to GetIndex, but the index it returns is still checked
			// against both ends below before it is used.
			access.GetIndex(1, count, out int index);

			// An out-of-range index ends the solution with an error and no outputs; for the four
			// default items only 0 to 3 get past both checks.
			if(index < 0)
			{
				var param = Parameters.Input(1);
				access.AddError(CommonMessages.IndexTooLowText(param), CommonMessages.IndexTooLowInfo(param), CommonMessages.IndexingActions(param));
				return;
			}
			else if(index >= count)
			{
				var param = Parameters.Input(1);
				access.AddError(CommonMessages.IndexTooHighText(param), CommonMessages.IndexTooHighInfo(param), CommonMessages.IndexingActions(param));
				return;
			}

			var item = list[index];
			// Both outputs come from the same item, so Null is exactly the negation of whether
			// that item carried meta data.
			access.SetItem(0, Pear.TryMeta(item));
			access.SetItem(1, !Pear.HasMeta(item));
		}
		#endregion
	}
}

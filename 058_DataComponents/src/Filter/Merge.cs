using Eto.Drawing;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;

namespace DataComponents.Filter
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-6887-4b93-adbe-081fb52095b4")]
	public sealed class Merge : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public Merge() : base(new Nomen("Merge", "Merge the values from several inputs into a single output.", "Data", "Filter", 1, (Rank)10)) { }

		/// <summary>
		/// 
		/// </summary>
		public Merge(GrasshopperIO.IReader reader) : base(reader) { }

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
			// Both inputs start without names; VariableParameterMaintenance later names them
			// "Input 1", "Input 2" and so on, so their order here sets the merge order.
			inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Tree, Requirement.MayBeMissing);
			inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Tree, Requirement.MayBeMissing);
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric("Merged Data", "Dt", "Combined data from all inputs.", Access.Tree);
		}
		#endregion

		#region VarParams
		/*****************/
		/*** VarParams ***/
		/*****************/

		/// <summary>
		/// Tell Grasshopper that the component is variable-input.
		/// </summary>
		public override bool CanCreateParameter(Side side, int index)
		{
			// Only inputs may be added; the single output always carries the merged tree.
			return side == Side.Input;
		}

		/// <summary>
		/// Tell Grasshopper that the component is variable-input, and it has at least one parameter.
		/// </summary>
		public override bool CanRemoveParameter(Side side, int index)
		{
			// At least one input must remain, so the last one can never be removed.
			return side == Side.Input && Parameters.InputCount > 1;
		}

		/// <summary>
		/// Create input parameter number `index`.
		/// </summary>
		public override void DoCreateParameter(Side side, int index, ActionList undo)
		{
			var input = new GenericParameter(Nomen.Empty, Access.Tree)
			  {
				Requirement = Requirement.MayBeMissing
			  };

			Parameters.AddInput(input, index, undo);
		}

		/// <summary>
		/// Update the names and fallback names of any new or existing parameters.
		/// </summary>
		public override void VariableParameterMaintenance()
		{
			for(int i = 0; i < Parameters.InputCount; i++)
			{
				var p = Parameters.Input(i);
				// Fallback names are one-based, so the first input is "1", unlike Sift's
				// zero-based outputs.
				p.FallbackName = (i+1).ToString();
				p.ModifyNameAndInfo($"Input {i+1}", $"{(i+1).ToEnglishOrdinal()} input to merge.");
			}
		}
		#endregion

		#region IO
		/*************/
		/*** I / O ***/
		/*************/

		/// <summary>
		/// The main function of your component.
		/// </summary>
		protected override void Process
		  (IDataAccess access)
		{
			var datas = new ITree[Parameters.InputCount];
			for(int i = 0; i < datas.Length; i++)
			{
				access.GetITree(i, out ITree data);
				// A missing input counts as an empty tree, so the merge still runs when some
				// inputs are unconnected.
				datas[i] = data ?? Garden.ITreeEmpty();
			}

			// Trees are passed in input order, so reordering the inputs can change the merged
			// result.
			access.SetTree(0, Garden.MergeITrees(datas));
		}
		#endregion
	}
}

/*
 * Spreads the items of a list over a variable number of outputs according to a repeating integer
 * pattern; each item goes to the output whose index the pattern gives at its position. Users can
 * add or remove outputs, but never the last one, and outputs are named by their zero-based index.
 * Process first turns the pattern into an array of checked targets, with -1 for null or
 * out-of-range entries. It then walks the list while cycling through that array, placing each
 * non-null item at the same position in its target output, so every output is as long as the list.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace DataComponents.Filter
{
	/// <summary>
	/// 
	/// </summary>
	[Author("ObleDor")]
	[IoId("00000000-4379-47e1-ba0f-7e0dcec87c40")]
	public sealed class Sift : Component
	{
		/// <summary>
		/// 
		/// </summary>
		public Sift() : base(new Nomen("Sift", "Sift a list of items using an output index pattern. This component functions as the inverse of the Combine component. The Sift and Combine components are the preferred tools for conditional logic in Grasshopper.", "Data", "Filter", 1, (Rank)43)) { }

		/// <summary>
		/// 
		/// </summary>
		public Sift(IReader reader) : base(reader) { }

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
			inputs.AddGeneric ( "List",    "Li", "List to sift.", Access.Twig, Requirement.MustExist ).Set(new object[]{ "Apricot", "Banana", "Cherry", "Dewberry", "Eggplant", "Lemon", "Lime" });
			// The default pattern 0, 0, 1, 1 repeats over the seven default items, sending
			// Apricot, Banana, Eggplant and Lemon to output 0 and the other three to output 1.
			inputs.AddInteger ( "Pattern", "Pt", "Sifting pattern to apply.", Access.Twig, Requirement.MustExist ).Set(0, 0, 1, 1);
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void AddOutputs
		  (OutputAdder outputs)
		{
			outputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig);
			outputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Twig);
		}
		#endregion

		#region VarParams
		/*****************/
		/*** VarParams ***/
		/*****************/

		/// <summary>
		/// Tell Grasshopper that the component is variable-output.
		/// </summary>
		public override bool CanCreateParameter(Side side, int index)
		{
			return side == Side.Output;
		}

		/// <summary>
		/// Tell Grasshopper that the component is variable-output, and it has at least one parameter.
		/// </summary>
		public override bool CanRemoveParameter(Side side, int index)
		{
			// Inputs are fixed, and only outputs may be removed, never the last one.
			if(side == Side.Input)
				return false;

			if(Parameters.OutputCount == 1)
				return false;

			return true;
		}

		/// <summary>
		/// Create output parameter number `index`.
		/// </summary>
		public override void DoCreateParameter(Side side, int index, ActionList undo)
		{
			// New outputs are twigs with an empty name; their names and fallback names are set in
			// VariableParameterMaintenance.
			var output = new GenericParameter(Nomen.Empty, Access.Twig);

			Parameters.AddOutput(output, index, undo);
		}

		/// <summary>
		/// Update the names and fallback names of any new or existing parameters.
		/// </summary>
		public override void VariableParameterMaintenance()
		{
			for(int i = 0; i < Parameters.OutputCount; i++)
			{
				var p = Parameters.Output(i);
				// Names are zero-based so they match the pattern values that address each output.
				p.FallbackName = i.ToString();
				p.ModifyNameAndInfo($"Output {i}", $"Output for those items with sifting pattern index {i}.");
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
			access.GetITwig(0, out var list);
			access.GetTwig(1, out Twig<int> pattern);

			var outputs = Parameters.OutputCount;
			var count = list.LeafCount;

			// An empty pattern is an error, because the cycling below divides by the pattern's
			// length.
			if(pattern.LeafCount == 0)
			{
				access.AddError("Empty sifting pattern.", "At least a single sifting pattern element is required.");
				return;
			}

			var patterni = new int[pattern.LeafCount];
			// -1 marks a pattern slot that sends its items nowhere; null slots keep it silently,
			// while out-of-range values also raise a warning.
			patterni.SetAll(-1);

			for(int i = 0; i < patterni.Length; i++)
			{
				if(pattern.NullAt(i))
					continue;

				var indexi = pattern.ItemAt(i);

				if(indexi < 0 || indexi >= outputs)
				{
					access.AddWarning("Invalid pattern element.", "The sifting pattern should only contain values that index existing outputs.");
					continue;
				}

				patterni[i] = indexi;
			}

			var results = new IPear[outputs][];
			
			// Each output starts as a null-filled array as long as the list, which keeps item
			// positions aligned across all outputs.
			for(int i = 0; i < outputs; i++)
				results[i] = ((IPear)null).Create(count);

			int pidx = -1;

			for(int i = 0; i < count; i++)
			{
				// pidx cycles through the pattern; with a two-element pattern, list positions use
				// slots 0, 1, 0, 1 and so on.
				pidx = (pidx + 1) % patterni.Length;

				// Null list items and slots holding -1 leave that position null in every output.
				if(!list.NullAt(i) && patterni[pidx] >= 0)
					results[patterni[pidx]][i] = list[i];
			}		

			for(int i = 0; i < outputs; i++)
				access.SetTwig(i, Garden.ITwigFromPears(results[i]));
		}
		#endregion
	}
}

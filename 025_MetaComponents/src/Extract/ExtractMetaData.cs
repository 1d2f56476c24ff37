/*
 * Looks up named entries in an item's meta data and outputs the data stored under each name. Input
 * 0 holds the item and every further input holds one name. Input q is paired with output q-1, and
 * the create, remove and maintenance overrides keep that pairing by adding or removing an input
 * and an output together. Process walks the outputs and reads the matching name for each one.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace MetaComponents.Extract
{
    /// <summary>
    /// Extract meta data variables.
    /// </summary>
    [IoId("00000000-ee5a-41c5-9b73-cd05fc86f7be")]
    [Author("JDoe")]
    public sealed class ExtractMetaData : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public ExtractMetaData(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public ExtractMetaData()
            : base(new Nomen("Extract Meta Data", "Extract the meta data value stored under the specified name and promote it to primary data.", "Data", "Meta", 2, Rank.Normal))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Data", "Dt", "Items with meta data to extract.");
            inputs.AddMetaName("", "", "");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("", "", "");
        }

        /// <summary>
        /// Outputs may be added at any position; inputs only after index 0, so the data input stays
        /// first.
        /// </summary>
        public override bool CanCreateParameter(Side side, int index)
        {
            if (side is Side.Output)
            {
                return true;
            }

            return index > 0;
        }

        /// <summary>
        /// The data input is never removable, and the last name/value pair is kept: inputs need
        /// more than two (data plus one name), outputs more than one.
        /// </summary>
        public override bool CanRemoveParameter(Side side, int index)
        {
            if (side is Side.Input)
            {
                if (index is 0)
                {
                    return false;
                }

                return Parameters.InputCount > 2;
            }

            return Parameters.OutputCount > 1;
        }

        /// <summary>
        /// Adds a pair at matching positions: an input at index i goes with an output at i-1, and
        /// an output at i goes with an input at i+1. Example: with inputs [Dt, N1, N2] and outputs
        /// [V1, V2], creating an input at 2 inserts a name at 2 and a value at 1, between the N1/V1
        /// and N2/V2 pairs. An input request at index 0 adds nothing.
        /// </summary>
        public override void DoCreateParameter(Side side, int index, ActionList undo)
        {
            if (side is Side.Input)
            {
                if (index > 0)
                {
                    Parameters.AddInput(
                        new MetaNameParameter(Nomen.Empty, Access.Item),
                        index, undo);
                    Parameters.AddOutput(
                        new GenericParameter(Nomen.Empty, Access.Item),
                        index - 1, undo);
                }
            }
            else
            {
                Parameters.AddInput(
                    new MetaNameParameter(Nomen.Empty, Access.Item),
                    index + 1, undo);
                Parameters.AddOutput(
                    new GenericParameter(Nomen.Empty, Access.Item),
                    index, undo);
            }
        }

        /// <summary>
        /// Removes both members of a pair using the same index mapping as DoCreateParameter, so
        /// there is always exactly one more input than outputs.
        /// </summary>
        public override void DoRemoveParameter(Side side, int index, ActionList undo)
        {
            if (side is Side.Input)
            {
                if (index > 0)
                {
                    Parameters.RemoveInput(index, undo);
                    Parameters.RemoveOutput(index - 1, undo);
                }
            }
            else
            {
                Parameters.RemoveInput(index + 1, undo);
                Parameters.RemoveOutput(index, undo);
            }
        }

        /// <summary>
        /// Relabels every pair by position after changes, e.g. the name input at index 2 becomes
        /// "Name 2"/"N2" and its output at index 1 "Value 2"/"V2". Names are made optional, so an
        /// unset name only leaves its output empty.
        /// </summary>
        public override void VariableParameterMaintenance()
        {
            for (int q = 1; q < Parameters.InputCount; q++)
            {
                var name = Parameters.Input(q);
                var val = Parameters.Output(q - 1);

                name.Requirement = Requirement.MayBeMissing;

                name.FallbackName = "N" + q;
                val.FallbackName = "V" + q;

                name.ModifyNameAndInfo("Name " + q, "Name of meta data value to extract.");
                val.ModifyNameAndInfo("Value " + q, "Meta data value with the given name promoted to primary data.");
            }
        }

        protected override void Process(IDataAccess access)
        {
            // 1. Thread meta data

            access.GetIPear(0, out var pear);
            var meta = pear?.Meta;
            // Items without meta data leave every output unset.
            if (meta.IsNullOrEmpty()) { return; }

            for (int q = 0; q < access.CountOut; q++)
            {
                // Output q reads its name from input q+1; a missing name skips that output.
                if (!access.GetItem(q + 1, out MetaName key))
                {
                    continue;
                }

                // A name absent from this item's meta data leaves its output unset rather than
                // raising an error.
                if (!meta.ContainsName(key))
                {
                    continue;
                }

                access.SetItem(q, meta[key].IntendedData);
            }
        }
    }
}

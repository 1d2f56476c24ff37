/*
 * Tests whether one item is valid and explains why not. Null items, and items whose type has no
 * assistant, are reported invalid with a fixed message. Otherwise the type assistant found for the
 * item's value decides validity and supplies the reason.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Inspect
{
    /// <summary>
    /// Inspect validity.
    /// </summary>
    [IoId("00000000-0cf9-4ce6-ae6d-218d90bbcfa1")]
    [Author("JDoe")]
    public sealed class InspectValidity : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public InspectValidity(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public InspectValidity()
            : base(new Nomen("Inspect Validity", "Inspect the validity of data.", "Data", "Metric", 1, Rank.Obscure))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Data", "Dt", "Data to inspect.", Access.Item, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Validity", "Vl", "True if a value is valid. QQ");
            outputs.AddText("Reasons", "Rn", "A description of why the value is invalid.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs

            access.GetIPear(0, out IPear pear);

            bool validity;
            string message;

            if (pear is null)
            {
                validity = false;
                message = "Value is null.";
            }
            else
            {
                // The assistant is looked up from the value itself, not from the pear's Type as
                // the other inspection components do.
                var assistant = TypeAssistantServer.FindByValue(pear.Item);
                if (assistant is null)
                {
                    validity = false;
                    // Unknown types count as invalid, so a false Validity on its own does not mean
                    // the value is faulty; the message tells the cases apart.
                    message = "Grasshopper is unaware of the '" + Naming.Format(pear.Type) + "' type and its validity can thus not be determined.";
                }
                else
                {
                    // The assistant's Test sets both outputs at once: its return value is the
                    // validity and its out parameter the reason.
                    validity = assistant.Test(pear.Item, out message);
                }
            }

            // Processing

            access.SetItem(0, validity);
            access.SetItem(1, message);
        }
    }
}

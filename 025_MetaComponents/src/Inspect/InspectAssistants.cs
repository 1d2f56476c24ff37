/*
 * Reports whether type assistants are registered for the runtime type of one input value. The type
 * is taken from the value and looked up through TypeAssistantServer, once for a basic assistant
 * and once for a curve assistant. The third output is set to false.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Inspect
{
    /// <summary>
    /// Inspect assistants.
    /// </summary>
    [IoId("00000000-34fb-4ebf-b656-baac20aaf26a")]
    [Author("JDoe")]
    public sealed class InspectAssistants : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public InspectAssistants(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public InspectAssistants()
            : base(new Nomen("Inspect Assistants", "Find all type assistants known to be associated with a value of a specific type.", "Data", "Metric", 2, Rank.Normal))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Data", "Dt", "Data to inspect.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Type Assistant", "Ta", "True if a basic type assistant is found for this value.");
            outputs.AddBoolean("Curve Assistant", "Ca", "True if a curve assistant is found for this value.");
            outputs.AddBoolean("Surface Assistant", "Sa", "True if a surface assistant is found for this value.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs

            access.GetItem(0, out object val);

            // Processing

            Type type = val.GetType();

            // Each output is true when its lookup returns an assistant and false when it returns
            // null.
            access.SetItem(0, TypeAssistantServer.FindByType(type) is not null);
            access.SetItem(1, TypeAssistantServer.FindCurveAssistantByType(type) is not null);
            access.SetItem(2, false);
        }
    }
}

/*
 * Turns one meta data item into two parallel lists: the entry names and the data held by each
 * entry, produced once per input item. When the meta data is missing or empty, the call returns
 * without setting either output.
 */
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Extract
{
    /// <summary>
    /// Extract meta data name-value pairs.
    /// </summary>
    [IoId("00000000-5106-4adf-b6d4-2ebee6942712")]
    [Author("JDoe")]
    public sealed class ExplodeMetaData : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public ExplodeMetaData(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public ExplodeMetaData()
            : base(new Nomen("Explode Meta Data", "Explode meta data into names and values.", "Data", "Meta", 0, Rank.Normal))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMetaData("Meta Data", "Md", "Meta data to explode.", Access.Item, Requirement.MayBeMissing);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMetaName("Name", "Nm", "Names of each meta data entry.", Access.Twig);
            outputs.AddGeneric("Value", "Vl", "Values of each meta data entry.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs

            access.GetItem(0, out MetaData meta);

            if (meta.IsNullOrEmpty())
            {
                return;
            }
            
            // Names and values come back as parallel arrays, so index i of Name and of Value
            // describe the same entry.
            meta.GetNamesAndValues(out MetaName[] names, out MetaValue[] values);

            access.SetTwig(0, names);
            // Each MetaValue is unwrapped to its IntendedData, so the Value output carries the
            // stored data itself rather than the wrapper.
            access.SetTwig(1, values.Select(v => v.IntendedData).ToArray());
        }
    }
}

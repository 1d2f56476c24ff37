/*
 * Sorts a list by handing the whole comparison to TypeAssistantServer.Sort. It returns the sorted
 * twig together with an index map and any warnings and errors it raised. Each message is forwarded
 * as a component message with empty detail text. The sorted list goes to the first output and the
 * map's index array to the second.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using System;

namespace DataComponents.Order
{
    [IoId("00000000-7058-4EED-BD85-F94A9F89F2C0")]
    [Author("ObleDor")]
    public sealed class Sort : Component
    {
        public Sort() 
          : base(new Nomen("Sort", "Sort the values in a list based on their intrinsic sorting order.", "Data", "Order", 1, Rank.Obscure))
        { }

        public Sort(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List to sort.", Access.Twig, Requirement.MustExist).Set("Dewberry", "Lime", "Apricot", "Lemon");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Sorted List", "Li", "Sorted list.", Access.Twig);
            outputs.AddInteger("Index Map", "Mp", "Index map containing the changes applied to the list.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITwig(0, out ITwig list);
            ITwig sorted = TypeAssistantServer.Sort(list, out IndexMap mapping, out string[] warnings, out string[] errors);

            if (!warnings.IsNullOrEmpty())
                foreach (var warning in warnings)
                    access.AddWarning(warning, string.Empty);
            
            if (!errors.IsNullOrEmpty())
                foreach (var error in errors)
                    access.AddError(error, string.Empty);
            
            // Both outputs are set even when errors were reported, so downstream components still
            // get whatever the sort produced.
            access.SetTwig(0, sorted);
            // The map's array becomes the integer output, so the same reordering can be applied to
            // other lists of equal length.
            access.SetTwig(1, Garden.TwigFromList(mapping.Array));
        }
    }
}

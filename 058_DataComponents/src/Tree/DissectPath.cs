/*
 * Splits a single tree path into its integer elements and outputs them as one list.
 */
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace DataComponents.Tree
{
    [Author("ObleDor")]
    [IoId("00000000-7DCA-4D70-96D7-436C7693B7DF")]
    public sealed class DissectPath : Component
    {
        public DissectPath() : base(new Nomen("Dissect Path", "Extract the elements of a data tree path.", "Data", "Tree", 40, Rank.Normal))
        { }
        public DissectPath(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Defaults to Path.Zero when nothing else is supplied.
            inputs.AddPath("Path", "Pa", "Original path.",
              Access.Item, Requirement.MustExist).Set(Path.Zero);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Elements", "El", "Path elements.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Path>(0, out Path path);
            // Each element of the path becomes one integer item, in path order, so a path with
            // three elements yields a twig of three integers.
            access.SetTwig(0, path.ToArray());
        }

    }
}

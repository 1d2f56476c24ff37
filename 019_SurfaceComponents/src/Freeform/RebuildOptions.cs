/*
 * Adds a rebuild span count to a tuple of surface-creation options under the key "rebuild"; the
 * class is marked obsolete. When no count is supplied, the options tuple is returned unchanged.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using System;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-bc9c-4f9a-8946-9d949830e286")]
    [Author("ObleDor")]
    [Obsolete]
    public sealed class RebuildOptions : Grasshopper2.Components.Component
    {
        #region Classes
        public RebuildOptions() : base(new Nomen(name: "Rebuild Options",
                                                 info: "Modify surface creation options to include a rebuilding post-process step. Components in the Loft and Sweep categories support rebuilding steps.",
                                                 chapter: "Surface",
                                                 section: "Modifier",
                                                 slot: 1, rank: Rank.Normal))
        { }

        public RebuildOptions(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The options default to an empty tuple, so a count alone still produces a tuple
            // holding just the rebuild entry.
            inputs.AddTuple("Options", "Op", "Surface creation options to modify.").Set(NTuple.Empty);
            inputs.AddInteger("Rebuild Count", "Rn", "Number of spans for rebuilding process.", new UiInteger(10, 1, 100));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTuple("Options", "Op", "Surface options with a modified rebuilding post-process.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out NTuple options);

            // The tuple is modified only when a count was retrieved.
            if (access.GetItem(1, out int count))
            {
                // The count is kept within 2 to 1000 before it is stored.
                access.RectifyDomain(ref count, (2, 1000), "rebuild count");
                // Pare is called on "rebuild" ignoring case before += appends the new ("rebuild",
                // count) pair.
                options.Pare("rebuild", StringComparison.OrdinalIgnoreCase);
                options += ("rebuild", count);
            }

            access.SetItem(0, options);
        }
        #endregion
    }
}

/*
 * Migrates SubD Edge Tags by moving the SubD input and the output straight across, then letting
 * the tag input decide where the ids go. An unwired tag starting with 's' sends ids to input 1,
 * one starting with 'c' sends them to input 2, and anything else throws. A wired tag goes through
 * an EdgeTagSplitMigration relay whose two outputs feed inputs 1 and 2 inside a wrapper.
 */
using System;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

using SurfaceComponents.SubDs;

using MigrationComponents.Core;

namespace SurfaceComponents.Migration
{
    /// <summary>
    /// Maps Grasshopper 1's SubD Edge Tags onto the Grasshopper 2 component.
    /// A constant smooth or crease tag moves the ids onto the matching input;
    /// a wired tag goes through a split relay feeding both inputs.
    /// </summary>
    internal sealed class Gh1SubDEdgeTagsMigrator : IMigrateComponent
    {
        public Guid Grasshopper1Id => new Guid("048b219e-284a-49f2-ae40-a60465b08447");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 3)
                throw new MigrationException("Grasshopper 1 SubD Edge Tags does not have a SubD, a tag and ids.");

            var packer = new SubDEdgeTags();

            // Done before the branch so that every return path carries the SubD wiring.
            component.TransferInputs(packer, (0, 0));
            component.TransferOutputs(packer, (0, 0));

            IGH_Param tagInput = component.Input(1);
            if (tagInput.SourceCount == 0)
            {
                char tag = SubDTagWords.FirstLetter(Gh1Persistent.Read(tagInput, string.Empty));
                if (tag == 's') { component.TransferInputs(packer, (2, 1)); return packer; }
                if (tag == 'c') { component.TransferInputs(packer, (2, 2)); return packer; }
                throw new MigrationException("Grasshopper 1 SubD Edge Tags holds a tag which is neither smooth nor crease.");
            }

            var relay = new EdgeTagSplitMigration();

            // The relay takes the Grasshopper 1 tag at its input 0 and the ids at its input 1.
            component.TransferInputs(relay, (1, 0), (2, 1));

            var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
            wrapper.Add("split", relay);
            wrapper.Add("tags", packer);
            wrapper.Connect("split[0]", "tags[1]", 0, true);
            wrapper.Connect("split[1]", "tags[2]", 0, false);
            return wrapper;
        }
    }
}

using System;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

using SurfaceComponents.SubDs;

using MigrationComponents.Core;

namespace SurfaceComponents.Migration
{
    /// <summary>
    /// Maps Grasshopper 1's SubD Vertex Tags onto the Grasshopper 2 component.
    /// A constant smooth or corner tag moves the ids onto the matching input;
    /// a constant crease or dart tag is refused, since Grasshopper 2 derives
    /// those from creased edges. A wired tag goes through a split relay.
    /// </summary>
    internal sealed class Gh1SubDVertexTagsMigrator : IMigrateComponent
    {
        public Guid Grasshopper1Id => new Guid("954a8963-bb2c-4847-9012-69ff34acddd5");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 3)
                throw new MigrationException("Grasshopper 1 SubD Vertex Tags does not have a SubD, a tag and ids.");

            var packer = new SubDVertexTags();

            component.TransferInputs(packer, (0, 0));
            component.TransferOutputs(packer, (0, 0));

            IGH_Param tagInput = component.Input(1);
            if (tagInput.SourceCount == 0)
            {
                // 's' stands for smooth and 'l' for corner; 'c' and 'd' are refused because
                // Grasshopper 2 has no input for them.
                switch (SubDTagWords.VertexKind(Gh1Persistent.Read(tagInput, string.Empty)))
                {
                    case 's':
                        component.TransferInputs(packer, (2, 1));
                        return packer;
                    case 'l':
                        component.TransferInputs(packer, (2, 2));
                        return packer;
                    case 'c':
                    case 'd':
                        throw new MigrationException("Grasshopper 1 SubD Vertex Tags creases or darts vertices, which Grasshopper 2 derives from creased edges instead; use SubD Edge Tags.");
                    default:
                        throw new MigrationException("Grasshopper 1 SubD Vertex Tags holds a tag which is neither smooth nor corner.");
                }
            }

            var relay = new VertexTagSplitMigration();

            // The tag goes to relay input 0 and the ids to relay input 1.
            component.TransferInputs(relay, (1, 0), (2, 1));

            var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
            wrapper.Add("split", relay);
            wrapper.Add("tags", packer);
            // Relay output 0 feeds the smooth input 1 and output 1 feeds the corner input 2, as in
            // the constant-tag cases.
            wrapper.Connect("split[0]", "tags[1]", 0, true);
            wrapper.Connect("split[1]", "tags[2]", 0, false);
            return wrapper;
        }
    }
}

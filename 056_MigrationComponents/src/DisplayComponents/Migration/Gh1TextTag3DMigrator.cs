/*
 * Converts a Grasshopper 1 3D text tag into a DrawText3D object, moving location, text, size and
 * colour directly. The old justification input is handled in one of two ways. An unwired
 * justification is read as a stored integer, split into horizontal and vertical alignments, and
 * stored on inputs 3 and 4. A wired one gets a splitter object whose two outputs feed those inputs
 * inside a wrapper named after the old component.
 */
using System;
using DisplayComponents.Colours;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace DisplayComponents.Migration
{
    public sealed class Gh1TextTag3DMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("5a41528b-12b9-40dc-a3f2-842034d267c4");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 5)
                throw new MigrationException("Grasshopper 1 Text Tag 3D does not have a location, text, size, colour and justification.");
            DrawText3D drawText3D = new DrawText3D();
            // Old input 3 moves to input 5, because inputs 3 and 4 receive the split alignments in
            // both branches.
            component.TransferInputs(drawText3D, ValueTuple.Create(0, 0), ValueTuple.Create(1, 1), ValueTuple.Create(2, 2), ValueTuple.Create(3, 5));
            IGH_Param input = component.Input(4);
            if (input.SourceCount == 0)
            {
                int persistent = Gh1Persistent.Read<int>(input, 7);
                JustificationSplitMigration.Split(persistent, out AlignH align, out AlignV align1);
                IGH_Param.SetPersistent(drawText3D.Parameters.Input(3), (int)align);
                IGH_Param.SetPersistent(drawText3D.Parameters.Input(4), (int)align1);
                // Both alignment inputs are shown after their values are set, and only in this
                // branch; in the wired branch they receive connections instead.
                IGH_Component.ShowModularInput(drawText3D, 3);
                IGH_Component.ShowModularInput(drawText3D, 4);
                return drawText3D;
            }
            JustificationSplitMigration justificationSplitMigration = new JustificationSplitMigration();
            component.TransferInputs(justificationSplitMigration, ValueTuple.Create(4, 0));
            Grasshopper2.Doc.Migration.MultiObjectWrapper multiObjectWrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
            multiObjectWrapper.Add("split", justificationSplitMigration);
            multiObjectWrapper.Add("text", drawText3D);
            multiObjectWrapper.Connect("split[0]", "text[3]", 0);
            multiObjectWrapper.Connect("split[1]", "text[4]", 0, false);
            return multiObjectWrapper;
        }
    }
}

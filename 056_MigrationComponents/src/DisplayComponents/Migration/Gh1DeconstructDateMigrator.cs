/*
 * Moves a Grasshopper 1 date dissection onto a date dissector for its first three outputs. A time
 * dissector is added only when any of the last three outputs has a target. In that case both
 * objects go into a wrapper under the old name, with date output 3 feeding the time dissector's
 * input.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;

namespace DisplayComponents.Migration
{
    public sealed class Gh1DeconstructDateMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("d5e28df8-495b-4892-bca8-60748743d955");

        IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
        {
            if (component.InputCount < 1 || component.OutputCount < 6)
                throw new MigrationException("Grasshopper 1 Deconstruct Date does not have a date and its six outputs.");
            Time.DissectDate dissectDate = new Time.DissectDate();
            component.TransferInputs(dissectDate, ValueTuple.Create(0, 0));
            component.TransferOutputs(dissectDate, ValueTuple.Create(0, 0), ValueTuple.Create(1, 1), ValueTuple.Create(2, 2));
            bool timeUsed = false;
            // The `|=` keeps the flag true once any of outputs 3 to 5 has at least one target.
            // With none wired, those outputs are dropped and the single dissector is returned.
            for (int index = 3; index < 6; ++index)
                timeUsed |= component.Output(index).TargetCount > 0;
            if (!timeUsed)
                return dissectDate;
            Time.DissectTime dissectTime = new Time.DissectTime();
            // Old outputs 3, 4 and 5 land on time outputs 1, 2 and 3; time output 0 receives no
            // old output.
            component.TransferOutputs(dissectTime, ValueTuple.Create(3, 1), ValueTuple.Create(4, 2), ValueTuple.Create(5, 3));
            Grasshopper2.Doc.Migration.MultiObjectWrapper multiObjectWrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
            multiObjectWrapper.Add("date", dissectDate);
            multiObjectWrapper.Add("time", dissectTime);
            multiObjectWrapper.Connect("date[3]", "time[0]", 0);
            return multiObjectWrapper;
        }
    }
}

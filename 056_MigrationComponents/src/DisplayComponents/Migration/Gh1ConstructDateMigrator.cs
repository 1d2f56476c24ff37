/*
 * Splits a Grasshopper 1 date construction with six inputs into three objects. One builds a date
 * from the first three inputs, one builds a time from the last three, and a third combines them
 * and takes over the old output. The three are packed into a wrapper under the old component's
 * name, with the date and time outputs wired into the combiner.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;

namespace DisplayComponents.Migration
{
    public sealed class Gh1ConstructDateMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("0c2f0932-5ddc-4ece-bd84-a3a059d3df7a");

        IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
        {
            if (component.InputCount < 6 || component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Construct Date does not have its six inputs and a date.");
            Time.DateFromYMD dateFromYmd = new Time.DateFromYMD();
            component.TransferInputs(dateFromYmd, ValueTuple.Create(0, 0), ValueTuple.Create(1, 1), ValueTuple.Create(2, 2));
            Time.TimeFromHMS timeFromHms = new Time.TimeFromHMS();
            // Old inputs 3, 4 and 5 land on time inputs 0, 1 and 2; for example, old input 4
            // becomes time input 1.
            component.TransferInputs(timeFromHms, ValueTuple.Create(3, 0), ValueTuple.Create(4, 1), ValueTuple.Create(5, 2));
            Time.CombineDateAndTime combineDateAndTime = new Time.CombineDateAndTime();
            component.TransferOutputs(combineDateAndTime, ValueTuple.Create(0, 0));
            Grasshopper2.Doc.Migration.MultiObjectWrapper multiObjectWrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
            multiObjectWrapper.Add("date", dateFromYmd);
            multiObjectWrapper.Add("time", timeFromHms);
            multiObjectWrapper.Add("combine", combineDateAndTime);
            multiObjectWrapper.Connect("date[0]", "combine[0]", 0);
            multiObjectWrapper.Connect("time[0]", "combine[1]", 0, false);
            return multiObjectWrapper;
        }
    }
}

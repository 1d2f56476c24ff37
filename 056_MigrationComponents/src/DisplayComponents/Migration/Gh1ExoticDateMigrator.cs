/*
 * Turns a Grasshopper 1 exotic-date component into a calendar-based date component. The year,
 * month and day inputs shift up one index, and the old component's _LocalCalendar field is stored
 * as the persistent value of the freed input 0.
 */
using System;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;

namespace DisplayComponents.Migration
{
    public sealed class Gh1ExoticDateMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("e5ff52c5-40df-4f43-ac3b-d2418d05ae32");

        IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
        {
            if (component.InputCount < 3)
                throw new MigrationException("Grasshopper 1 Construct Exotic Date does not have a year, a month and a day.");
            if (component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Construct Exotic Date does not have a date output.");
            Time.DateFromCalendar dateFromCalendar = new Time.DateFromCalendar();
            // Inputs 0, 1 and 2 go to 1, 2 and 3, leaving input 0 for the calendar value set
            // below.
            component.TransferInputs(dateFromCalendar, ValueTuple.Create(0, 1), ValueTuple.Create(1, 2), ValueTuple.Create(2, 3));
            component.TransferOutputs(dateFromCalendar, ValueTuple.Create(0, 0));
            int persistent = MigrationComponents.Core.Gh1Fields.Read<int>(component, "_LocalCalendar", 0);
            Grasshopper2.Interop.IGH_Param.SetPersistent(dateFromCalendar.Parameters.Input(0), persistent);
            return dateFromCalendar;
        }
    }
}

/*
 * Migrates Grasshopper 1 text tags to a dot made from text. A colour assignment is added in front
 * of the dot only when the old colour input has a wire or stored data. One migrator class serves
 * two old ids, and each instance keeps the Guid parsed from its string.
 */
using System;
using System.Collections.Generic;
using DisplayComponents.Colours;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MetaComponents.Modify;
using MigrationComponents.Core;

namespace DisplayComponents.Migration
{
    internal sealed class Gh1TextTagMigrator : IMigrateComponent
    {
        internal Gh1TextTagMigrator(string gh1Id) => Grasshopper1Id = new Guid(gh1Id);

        public Guid Grasshopper1Id { get; }

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 2)
                throw new MigrationException(string.Format("Grasshopper 1 component {0} does not have a location and a text.", Grasshopper1Id));
            DotFromText dotFromText = new DotFromText();
            // The text always goes to dot input 1. Dot input 0 is filled either from the old
            // location or from the colour assignment's output.
            component.TransferInputs(dotFromText, ValueTuple.Create(1, 1));
            IGH_Param colourInput = component.InputCount > 2 ? component.Input(2) : null;
            // Because && binds tighter than ||, this reads: no colour input, or a colour input
            // with neither sources nor stored data. The null test comes first, so a missing input
            // is never touched. For example, with only two old inputs colourInput is null and the
            // plain dot is returned.
            if (colourInput is null || colourInput.SourceCount == 0 && Gh1Persistent.IsEmpty(colourInput))
            {
                component.TransferInputs(dotFromText, ValueTuple.Create(0, 0));
                return dotFromText;
            }
            AssignDisplayColour assignDisplayColour = new AssignDisplayColour();
            component.TransferInputs(assignDisplayColour, ValueTuple.Create(0, 0), ValueTuple.Create(2, 1));
            Grasshopper2.Doc.Migration.MultiObjectWrapper multiObjectWrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
            multiObjectWrapper.Add("assign", assignDisplayColour);
            multiObjectWrapper.Add("dot", dotFromText);
            multiObjectWrapper.Connect("assign[0]", "dot[0]", 0);
            return multiObjectWrapper;
        }
    }

    public sealed class Gh1TextTagMigrators : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return new Gh1TextTagMigrator("3b220754-4114-4170-b6c3-b286b86ed524");
            yield return new Gh1TextTagMigrator("4b3d38d3-0620-42e5-9ae8-0d4d9ad914cd");
        }
    }
}

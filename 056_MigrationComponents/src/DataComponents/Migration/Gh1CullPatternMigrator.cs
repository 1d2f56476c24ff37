/*
 * Rebuilds a Grasshopper 1 cull-pattern component as a CullByPattern object. The list and pattern
 * inputs and the list output move across at the same indices. The negation flag on the new boolean
 * pattern input is then flipped before the object is returned.
 */
using System;
using DataComponents.Filter;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;

namespace DataComponents.Migration
{
    public sealed class Gh1CullPatternMigrator : IMigrateComponent
    {
        Guid IMigrateBase.Grasshopper1Id => new Guid("008e9a6f-478a-4813-8c8a-546273bc3a6b");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            // Both count checks run before any transfer, so the index pairs below never name a
            // missing input or output.
            if (component.InputCount < 2)
                throw new MigrationException("Grasshopper 1 Cull Pattern does not have a list and a pattern.");
            if (component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Cull Pattern does not have a list output.");
            CullByPattern cullByPattern = new CullByPattern();
            component.TransferInputs(cullByPattern, ValueTuple.Create(0, 0), ValueTuple.Create(1, 1));
            component.TransferOutputs(cullByPattern, ValueTuple.Create(0, 0));
            // The `as` cast gives null when input 1 is not a BooleanParameter, and the next check
            // turns that into a MigrationException.
            BooleanParameter booleanParameter = cullByPattern.Parameters.Input(1) as BooleanParameter;
            if (booleanParameter == null)
                throw new MigrationException("Cull By Pattern does not have a boolean pattern input.");
            booleanParameter.NegateValues = !booleanParameter.NegateValues;
            return cullByPattern;
        }
    }
}

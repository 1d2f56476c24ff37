/*
 * Replaces a Grasshopper 1 tree-exploding component with an ExplodeTree whose outputs are rebuilt
 * to match the old output count, so each old output can move to the same index. One migrator class
 * serves more than one Grasshopper 1 id. The table yields one instance per id, and each instance
 * holds its own parsed Guid.
 */
using System;
using System.Collections.Generic;
using DataComponents.Tree;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Undo;

namespace DataComponents.Migration
{
    internal sealed class Gh1ExplodeTreeMigrator : IMigrateComponent
    {
        internal Gh1ExplodeTreeMigrator(string gh1Id) => Grasshopper1Id = new Guid(gh1Id);

        public Guid Grasshopper1Id { get; }

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
        {
            if (component.InputCount < 1)
                throw new MigrationException(string.Format("Grasshopper 1 component {0} has no tree input.", Grasshopper1Id));
            int outputCount = component.OutputCount;
            ExplodeTree explodeTree = new ExplodeTree()
            {
                AutoUpdate = false
            };
            // Removing from the last index each time keeps every remaining index valid. The loop
            // stops at zero, clearing the default outputs before new ones are added.
            while (explodeTree.Parameters.OutputCount > 0)
                explodeTree.Parameters.RemoveOutput(explodeTree.Parameters.OutputCount - 1, null);
            while (explodeTree.Parameters.OutputCount < outputCount)
                explodeTree.Parameters.AddOutput(new GenericParameter(Grasshopper2.UI.Nomen.Empty, Access.Twig), null);
            // Builds an identity map: three old outputs give (0,0), (1,1), (2,2). With zero old
            // outputs the array is empty and no output is transferred.
            ValueTuple<int, int>[] outputMap = new ValueTuple<int, int>[outputCount];
            for (int index = 0; index < outputCount; ++index)
                outputMap[index] = ValueTuple.Create(index, index);
            component.TransferInputs(explodeTree, ValueTuple.Create(0, 0));
            component.TransferOutputs(explodeTree, outputMap);
            return explodeTree;
        }
    }

    public sealed class Gh1ExplodeTreeMigrators : IMigrationTable
    {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
        {
            yield return new Gh1ExplodeTreeMigrator("74cad441-2264-45fe-a57d-85034751208a");
            yield return new Gh1ExplodeTreeMigrator("8a470a35-d673-4779-a65e-ba95765e59e4");
        }
    }
}

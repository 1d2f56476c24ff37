/*
 * Migrates Grasshopper 1 Subtraction. With two operands it maps onto a single Subtraction. With
 * more, it builds a chain inside a MultiObjectWrapper. The first Subtraction takes inputs 0 and 1,
 * and each later one takes the previous result on input 0 and the next Grasshopper 1 input on
 * input 1. For example, four operands give sub0 (inputs 0, 1), sub1 (input 2) and sub2 (input 3).
 * The Grasshopper 1 output moves to sub2's result.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

using MigrationComponents.Core;
using MathsComponents.Operators;

namespace MathsComponents.Migration {
    /// <summary>Migrates Grasshopper 1 Subtraction, preserving its two operands or chaining extra inputs.</summary>
    internal sealed class Gh1VariableSubtractionMigrator : IMigrateComponent {
        Guid IMigrateBase.Grasshopper1Id => new Guid("9c007a04-d0d9-48e4-9da3-9ba142bc4d46");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
            int operandCount = component.InputCount;
            if (operandCount < 2)
                throw new MigrationException("Grasshopper 1 Subtraction has fewer than two operands.");
            if (component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Subtraction has no result.");

            Subtraction first = new Subtraction();
            component.TransferInputs(first, (0, 0), (1, 1));
            if (operandCount == 2) {
                component.TransferOutputs(first, (0, 0));
                return first;
            }

            Grasshopper2.Doc.Migration.MultiObjectWrapper wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(
                ((IGH_DocumentObject)component).Name,
                Array.Empty<IDocumentObject>());
            wrapper.Add("sub0", first);
            string currentId = "sub0";

            for (int input = 2; input < operandCount; input++) {
                Subtraction next = new Subtraction();
                component.TransferInputs(next, (input, 1));
                // The id index runs one behind the Grasshopper 1 input, so input 2 becomes sub1.
                string nextId = string.Format("sub{0}", input - 1);
                wrapper.Add(nextId, next);
                wrapper.Connect(currentId + "[0]", nextId + "[0]", 40, true);
                currentId = nextId;
            }

            // currentId now names the last link, so only the end of the chain takes over the old
            // output's connections.
            wrapper.Extract(currentId + "[0]", component.Output(0));
            return wrapper;
        }
    }
}

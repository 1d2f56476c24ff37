/*
 * Migrates Grasshopper 1 two-operand logic gates to a LogicGateComponent chosen by an operation
 * name. The table maps each Grasshopper 1 id to a name, and AND and OR are each listed under two
 * ids. Migrate needs at least two inputs and one output. Inputs past the second are dropped, but
 * only while nothing is wired into them. For example, a three-input gate with an empty third input
 * migrates, while the same gate with a wire into input 2 throws.
 */
using System;
using System.Collections.Generic;

using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace MathsComponents.Migration {
    /// <summary>Migrates a two-operand Grasshopper 1 logic gate into a Maths logic gate.</summary>
    internal sealed class Gh1LogicGateMigrator : IMigrateComponent {
        /// <summary>
        /// Operation name passed unchanged to the LogicGateComponent constructor, such as "AND" or
        /// "XNOR".
        /// </summary>
        private readonly string _operation;

        internal Gh1LogicGateMigrator(string gh1Id, string operation) {
            Grasshopper1Id = new Guid(gh1Id);
            _operation = operation;
        }

        public Guid Grasshopper1Id { get; }

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
            if (component.InputCount < 2)
                throw new MigrationException(string.Format("Grasshopper 1 gate {0} does not have two operands.", Grasshopper1Id));
            if (component.OutputCount < 1)
                throw new MigrationException(string.Format("Grasshopper 1 gate {0} does not have a result.", Grasshopper1Id));
            // Starts at index 2 because only the first two operands have a place on the new gate.
            for (int input = 2; input < component.InputCount; input++)
                if (component.Input(input).SourceCount > 0)
                    throw new MigrationException(string.Format("Input {0} of Grasshopper 1 gate {1} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.", input, Grasshopper1Id));

            LogicGateComponent component2 = new LogicGateComponent(_operation);
            // Operands keep their positions, so each input's wires and settings move to the same
            // index.
            component.TransferInputs(component2, (0, 0), (1, 1));
            component.TransferOutputs(component2, (0, 0));
            return component2;
        }
    }

    /// <summary>Two-input logic gates.</summary>
    public sealed class Gh1LogicGateMigrators : IMigrationTable {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators() {
            yield return new Gh1LogicGateMigrator("28f35e12-cd50-4bce-b036-695c2a3d04da", "AND");
            yield return new Gh1LogicGateMigrator("040f195d-0b4e-4fe0-901f-fedb2fd3db15", "AND");
            yield return new Gh1LogicGateMigrator("eb3c8610-85b9-4593-a366-52550e8305b7", "OR");
            yield return new Gh1LogicGateMigrator("5cad70f9-5a53-4c5c-a782-54a479b4abe3", "OR");
            yield return new Gh1LogicGateMigrator("de4a0d86-2709-4564-935a-88bf4d40af89", "XOR");
            yield return new Gh1LogicGateMigrator("5ca5de6b-bc71-46c4-a8f7-7f30d7040acb", "NAND");
            yield return new Gh1LogicGateMigrator("548177c2-d1db-4172-b667-bec979e2d38b", "NOR");
            yield return new Gh1LogicGateMigrator("b6aedcac-bf43-42d4-899e-d763612f834d", "XNOR");
        }
    }
}

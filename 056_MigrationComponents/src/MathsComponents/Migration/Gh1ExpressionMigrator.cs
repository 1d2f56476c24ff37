/*
 * Replaces a Grasshopper 1 Expression component with an ExpressionComponent when
 * Gh1ExpressionTranslator can translate its expression. The user names of the old inputs serve as
 * variable names for the translator and are copied onto the new inputs. If translation fails, a
 * MigrationException carries the translator's reason and the component is left to Grasshopper 1.
 * Otherwise the replacement's inputs are first resized and renamed, then its code is set. Wires
 * move only after that, so each input has a slot to land in.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;

using MathsComponents.Scripting;
using MigrationComponents.Core;

namespace MathsComponents.Migration {
    /// <summary>Migrates Grasshopper 1 Expression components whose expression can be translated.</summary>
    public sealed class Gh1ExpressionMigrator : IMigrateComponent {
        Guid IMigrateBase.Grasshopper1Id => new Guid("9df5e896-552d-4c8c-b9ca-4fc147ffa022");

        IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
            int inputCount = component.InputCount;
            if (inputCount < 1)
                throw new MigrationException("Grasshopper 1 Expression has no variables.");
            if (component.OutputCount < 1)
                throw new MigrationException("Grasshopper 1 Expression has no result.");

            string[] names = new string[inputCount];
            for (int input = 0; input < inputCount; input++)
                names[input] = ((IGH_DocumentObject)component.Input(input)).UserName;

            // Expression is read late-bound through dynamic, so an underlying object without that
            // property fails at run time instead of at compile time.
            string expression = ((dynamic)((IGH_DocumentObject)component).UnderlyingObject).Expression;
            if (!Gh1ExpressionTranslator.TryTranslate(expression, names, out string translated, out string reason))
                throw new MigrationException("Grasshopper 1 Expression '" + expression + "' is left to Grasshopper 1: " + reason);

            ExpressionComponent replacement = new ExpressionComponent();

            // Expression needs exactly the GH1 number of named operands.
            while (replacement.Parameters.InputCount < inputCount)
                replacement.DoCreateParameter(Grasshopper2.Components.Side.Input, replacement.Parameters.InputCount, null);
            // Surplus inputs are removed from the end, one at a time, until the count matches.
            while (replacement.Parameters.InputCount > inputCount)
                replacement.Parameters.RemoveInput(replacement.Parameters.InputCount - 1, null);
            ((Grasshopper2.Components.Component)replacement).VariableParameterMaintenance();
            for (int input = 0; input < inputCount; input++)
                ((IDocumentObject)replacement.Parameters.Input(input)).UserName = names[input];

            replacement.Code = translated;

            (int from, int to)[] variableMappings = new (int from, int to)[inputCount];
            for (int input = 0; input < inputCount; input++)
                variableMappings[input] = (input, input);
            component.TransferInputs(replacement, variableMappings);
            // Only the first Grasshopper 1 output is carried over.
            component.TransferOutputs(replacement, (0, 0));

            return replacement;
        }
    }
}

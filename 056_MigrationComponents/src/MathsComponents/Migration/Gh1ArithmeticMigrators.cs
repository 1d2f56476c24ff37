/*
 * Registers three Grasshopper 1 arithmetic migrators. Addition and multiplication each use
 * Gh1VariadicMigrator with a factory that builds the replacement operator, and subtraction has its
 * own migrator that can chain extra operands.
 */
using System.Collections.Generic;

using Grasshopper2.Doc.Migration;
using MathsComponents.Operators;
using MigrationComponents.Core;

namespace MathsComponents.Migration {
    /// <summary>Maths arithmetic migrators.</summary>
    public sealed class Gh1ArithmeticMigrators : IMigrationTable {
        IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators() {
            yield return new Gh1VariadicMigrator(
                "a0d62394-a118-422d-abb3-6af115c75b25",
                () => new Addition(),
                false);

            yield return new Gh1VariadicMigrator(
                "ce46b74e-00c9-43c4-805a-193b69ea4a11",
                () => new Multiplication(),
                false);

            yield return new Gh1VariableSubtractionMigrator();
        }
    }
}

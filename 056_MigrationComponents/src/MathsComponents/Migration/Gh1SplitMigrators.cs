/*
 * Builds fan-out migrators for Gh1 maths components whose several outputs become separate Gh2
 * components. Each Part pairs one Gh1 output with a factory, an input mapping and a Gh2 output,
 * plus an optional Setup applied to the new component. The one-input rounding component splits
 * into RoundDecimals, Floor and Ceiling. The two-input operator splits into Minimum and Maximum,
 * both sharing the same input mapping.
 */
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MathsComponents.Operators;
using MigrationComponents.Core;

namespace MathsComponents.Migration
{
  /// <summary>
  /// Migrators for Grasshopper 1 Maths operators that Grasshopper 2 split into
  /// one component per method.
  /// </summary>
  public sealed class Gh1SplitMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      const string roundingId = "a50c4a3b-0177-4c91-8556-db95de6c56c8";

      // RoundDecimals gets a persistent decimal count of 0, so output 0 rounds to whole numbers
      // like the other two parts.
      yield return new Gh1FanOutMigrator(roundingId, 1, () => new NumberParameter(),
        new Gh1FanOutMigrator.Part
        {
          Gh1Output = 0, Factory = () => new RoundDecimals(), Inputs = [(0, 0)], Gh2Output = 0,
          Setup = c => IGH_Param.SetPersistent(c.Parameters.Input(1), 0),
        },
        new Gh1FanOutMigrator.Part { Gh1Output = 1, Factory = () => new Floor(), Inputs = [(0, 0)], Gh2Output = 0 },
        new Gh1FanOutMigrator.Part { Gh1Output = 2, Factory = () => new Ceiling(), Inputs = [(0, 0)], Gh2Output = 0 });

      const string maximumId = "37084b3f-2b66-4f3a-9737-80d0b0b7f0cb";

      // Both parts map Gh1 inputs 0 and 1 onto the same two operand slots, and ClearOperands
      // empties those slots' persistent data.
      yield return new Gh1FanOutMigrator(maximumId, 2, () => new GenericParameter(),
        new Gh1FanOutMigrator.Part
        {
          Gh1Output = 0, Factory = () => new Minimum(), Inputs = [(0, 0), (1, 1)], Gh2Output = 0, Setup = ClearOperands,
        },
        new Gh1FanOutMigrator.Part
        {
          Gh1Output = 1, Factory = () => new Maximum(), Inputs = [(0, 0), (1, 1)], Gh2Output = 0, Setup = ClearOperands,
        });
    }

    /// <summary>
    /// Discards the persistent data of both operand inputs.
    /// </summary>
    private static void ClearOperands(Component component)
    {
      // Assigning null removes whatever persistent operand values the new component starts with.
      component.Parameters.Input(0).PersistentDataWeak = null;
      component.Parameters.Input(1).PersistentDataWeak = null;
    }
  }
}

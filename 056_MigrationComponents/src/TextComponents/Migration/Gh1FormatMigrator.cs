/*
 * Rebuilds a GH1 Format component as a FormatText with one input per GH1 input, leaving out the
 * culture pin. Migrate first rejects anything without format, culture and result pins, or whose
 * culture is not an unwired invariant value. It then resizes the new component's inputs and clears
 * the value defaults. Finally it moves wires across through an index map that skips the culture.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;
using TextComponents.Create;

namespace TextComponents.Migration
{
  /// <summary>Migrates Text.Format: only an invariant culture migrates, onto a variadic FormatText</summary>
  public sealed class Gh1FormatMigrator : IMigrateComponent
  {
    /// <summary>
    /// The GH1 component id that this migrator answers to.
    /// </summary>
    Guid IMigrateBase.Grasshopper1Id => new Guid("758d91a0-4aec-47f8-9671-16739a8a2c5d");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      var inputs = component.InputCount;
      // Two inputs is the minimum: input 0 is the format and input 1 is the culture, so any value
      // inputs start at index 2.
      if (inputs < 2 || component.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Format does not have a format, a culture and a result.");

      var culture = component.Input(1);
      // A wired culture throws even if its source would produce the invariant culture. Only an
      // unwired pin whose stored value is invariant passes.
      if (culture.SourceCount > 0 || !Gh1Persistent.IsInvariantCulture(culture))
        throw new MigrationException("Grasshopper 1 Format has a culture, which Grasshopper 2 Format takes from a pin instead.");

      var component2 = new FormatText();

      // One input per GH1 input, leaving out the culture pin, and at least one.
      while (component2.Parameters.InputCount < inputs - 1)
        component2.DoCreateParameter(Side.Input, component2.Parameters.InputCount, null);
      while (component2.Parameters.InputCount > inputs - 1 && component2.Parameters.InputCount > 1)
        component2.Parameters.RemoveInput(component2.Parameters.Input(component2.Parameters.InputCount - 1), null);

      component2.VariableParameterMaintenance();
      // The value inputs have no default, as in GH1.
      for (int i = 1; i < component2.Parameters.InputCount; i++)
        component2.Parameters.Input(i).PersistentDataWeak = null;

      // The culture index 1 gets no pair, and every later GH1 input shifts down by one. For
      // example, with four GH1 inputs the map is (0,0), (2,1), (3,2).
      var inputsMap = new List<(int Gh1Index, int Gh2Index)> { (0, 0) };
      for (int i = 2; i < inputs; i++)
        inputsMap.Add((i, i - 1));

      component.TransferInputs(component2, inputsMap.ToArray());
      // Only the first GH1 output is carried over, which is why the guard above needs just one
      // output.
      component.TransferOutputs(component2, (0, 0));
      return component2;
    }
  }
}

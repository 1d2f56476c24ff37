/*
 * Rebuilds a Grasshopper 1 Entwine as a Grasshopper 2 Entwine with one input per GH1 input. The
 * GH1 _flatten field (read with a default of true) picks Flatten or GraftLeft matching. After
 * VariableParameterMaintenance, inputs and output 0 are transferred index for index. Only when
 * flattening does each input then gain a flatten modifier.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace DataComponents.Migration
{
  /// <summary>
  /// Entwine (GH1 c9785b8e-2f30-4f90-8ee3-cca710f82402) → Entwine, with its inputs set to flatten when GH1 flattened.
  /// </summary>
  public sealed class Gh1EntwineMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("c9785b8e-2f30-4f90-8ee3-cca710f82402");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component c)
    {
      int cables = c.InputCount;
      if (cables < 1 || c.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Entwine does not have inputs and a result.");

      bool flatten = Gh1Fields.Read(c, "_flatten", true);

      var entwine = new DataComponents.Tree.Entwine();

      // Grows or shrinks the inputs to exactly one per GH1 input; e.g. 2 inputs and 3 cables
      // create one input at index 2.
      while (entwine.Parameters.InputCount < cables)
        entwine.DoCreateParameter(Side.Input, entwine.Parameters.InputCount, null);
      while (entwine.Parameters.InputCount > cables)
        entwine.Parameters.RemoveInput(entwine.Parameters.Input(entwine.Parameters.InputCount - 1));

      entwine.MatchBehaviour = flatten
        ? DataComponents.Tree.Entwine.Matching.Flatten
        : DataComponents.Tree.Entwine.Matching.GraftLeft;
      entwine.VariableParameterMaintenance();

      // Identity mapping: GH1 input i feeds GH2 input i.
      var mapping = new (int, int)[cables];
      for (int i = 0; i < cables; i++)
        mapping[i] = (i, i);

      c.TransferInputs(entwine, mapping);
      c.TransferOutputs(entwine, (0, 0));

      // Runs after the transfer, so WithFlatten extends whatever modifiers each input holds at
      // that point.
      if (flatten)
      {
        for (int i = 0; i < cables; i++)
        {
          var p = entwine.Parameters.Input(i);
          p.Modifiers = p.Modifiers.WithFlatten();
        }
      }

      return entwine;
    }
  }
}

/*
 * Migrates GH1 Weave to GH2 Weave, which has one more input. GH1 input 0 (the pattern) stays at 0,
 * GH2 input 1 receives a gap setting, and GH1 inputs from 1 up shift one place higher. The GH1
 * m_null_gaps flag, false by default, sets that extra input to 1 when true or 2 when false.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace DataComponents.Migration
{
  /// <summary>
  /// Weave (GH1 50faccbd-9c92-4175-a5fa-d65e36013db6) → Weave.
  /// </summary>
  public sealed class Gh1WeaveMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("50faccbd-9c92-4175-a5fa-d65e36013db6");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component c)
    {
      int cables = c.InputCount;
      if (cables < 2 || c.OutputCount < 1)
        throw new MigrationException("Grasshopper 1 Weave does not have a pattern, a list and a result.");

      var weave = new DataComponents.List.Weave();

      // Aims for cables + 1 inputs but never shrinks below 3; e.g. 2 GH1 cables need 3 inputs and
      // 5 cables need 6.
      while (weave.Parameters.InputCount < cables + 1)
        weave.DoCreateParameter(Side.Input, weave.Parameters.InputCount, null);
      while (weave.Parameters.InputCount > cables + 1 && weave.Parameters.InputCount > 3)
        weave.Parameters.RemoveInput(weave.Parameters.Input(weave.Parameters.InputCount - 1));
      weave.VariableParameterMaintenance();

      // Clears persistent data on every list input from index 2 onward before the transfer writes
      // the GH1 data.
      for (int i = 2; i < weave.Parameters.InputCount; i++)
        weave.Parameters.Input(i).PersistentDataWeak = null;

      // E.g. 3 cables map (0,0), (1,2), (2,3); GH2 input 1 gets no GH1 source.
      var list = new System.Collections.Generic.List<(int, int)> { (0, 0) };
      for (int i = 1; i < cables; i++)
        list.Add((i, i + 1));

      c.TransferInputs(weave, list.ToArray());
      c.TransferOutputs(weave, (0, 0));

      bool nullGaps = Gh1Fields.Read(c, "m_null_gaps", false);
      IGH_Param.SetPersistent(weave.Parameters.Input(1), nullGaps ? 1 : 2);

      return weave;
    }
  }
}

/*
 * Migrates GH1 components whose first N inputs pair with N outputs, followed by extra inputs that
 * Grasshopper 2 lacks. Migrate rejects any extra input that is wired, or that holds data the
 * optional _extra predicate does not accept as droppable. Among the paired inputs after the first,
 * it keeps those that are wired or hold data. It throws when an unused one still has a wired
 * output. The new component gets one input plus one per kept input, and a mapping packs the kept
 * indices together.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace DataComponents.Migration
{
  /// <summary>
  /// GH1 components whose first inputs pair with their outputs, possibly followed by further inputs
  /// that Grasshopper 2 lacks. The first input is always kept; the other paired inputs only when in use.
  /// </summary>
  internal sealed class Gh1SortMigrator : IMigrateComponent
  {
    private readonly Func<Component> _factory;
    /// <summary>
    /// Optional; returning true lets an extra input with persistent data be dropped. When null, any
    /// such data counts as in use.
    /// </summary>
    private readonly Func<IGH_Param, bool>? _extra;

    internal Gh1SortMigrator(string gh1Id, Func<Component> factory, Func<IGH_Param, bool>? extraInputDroppable = null)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _factory = factory;
      _extra = extraInputDroppable;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component c)
    {
      int books = c.OutputCount;
      if (books < 1 || c.InputCount < books)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not pair its keys and values with outputs.");

      for (int i = books; i < c.InputCount; i++)
      {
        var p = c.Input(i);
        // A wired extra input always fails; unwired data fails unless _extra accepts it.
        if (p.SourceCount > 0 || (!Gh1Persistent.IsEmpty(p) && !(_extra?.Invoke(p) ?? false)))
          throw new MigrationException(
            $"Input {i} of Grasshopper 1 component {Grasshopper1Id} is in use, but has no Grasshopper 2 equivalent.");
      }

      var used = new System.Collections.Generic.List<int>();
      // Starts at 1 because input 0 is always kept.
      for (int i = 1; i < books; i++)
      {
        var p = c.Input(i);
        if (p.SourceCount > 0 || !Gh1Persistent.IsEmpty(p)) used.Add(i);
        else if (c.Output(i).TargetCount > 0)
          throw new MigrationException(
            $"Output {i} of Grasshopper 1 component {Grasshopper1Id} is wired, but its value list is empty.");
      }

      var srt = _factory();
      while (srt.Parameters.InputCount > 1) srt.DoRemoveParameter(Side.Input, srt.Parameters.InputCount - 1, null);
      while (srt.Parameters.InputCount < used.Count + 1) srt.DoCreateParameter(Side.Input, srt.Parameters.InputCount, null);
      srt.VariableParameterMaintenance();

      // Packs the kept indices: with 4 paired inputs and only 1 and 3 in use, the mapping is
      // (0,0), (1,1), (3,2), and the outputs follow the same pairs.
      var mapping = new System.Collections.Generic.List<(int, int)> { (0, 0) };
      for (int i = 0; i < used.Count; i++) mapping.Add((used[i], i + 1));

      c.TransferInputs(srt, [.. mapping]);
      c.TransferOutputs(srt, [.. mapping]);

      return srt;
    }
  }
}

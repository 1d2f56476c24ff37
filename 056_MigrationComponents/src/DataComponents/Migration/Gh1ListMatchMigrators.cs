/*
 * Migrates the GH1 Longest List and Shortest List components through one shared migrator set up
 * per GUID. Each registered instance carries a factory for the GH2 component, a lambda that turns
 * the GH1 m_mode integer into a GH2 method or null, and a setter that writes that method onto the
 * component. Migrate checks that inputs and outputs pair up and maps the mode. It then builds and
 * resizes the component, applies the method, and transfers inputs and outputs index for index.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace DataComponents.Migration
{
  /// <summary>
  /// The list matching components of GH1 share a layout: one input and one output per list.
  /// Each registers under its own GUID. A GH1 mode with no GH2 counterpart makes the migration fail.
  /// </summary>
  internal sealed class Gh1ListMatchMigrator : IMigrateComponent
  {
    /// <summary>
    /// Creates the fresh GH2 component that each migration starts from.
    /// </summary>
    private readonly Func<Component> _factory;
    /// <summary>
    /// Maps the GH1 mode number to a GH2 setting; a null result makes Migrate throw.
    /// </summary>
    private readonly Func<int, object?> _mode;
    /// <summary>
    /// Writes the mapped setting onto the new component; it only ever receives a non-null result of
    /// _mode.
    /// </summary>
    private readonly Action<Component, object> _apply;

    internal Gh1ListMatchMigrator(string gh1Id, Func<Component> factory, Func<int, object?> mode, Action<Component, object> apply)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _factory = factory;
      _mode = mode;
      _apply = apply;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component c)
    {
      int cables = c.InputCount;
      // Each GH1 input needs a matching output, so the counts must be equal and at least one.
      if (cables < 1 || c.OutputCount != cables)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not pair its inputs with its outputs.");

      // With the default of 2, Longest List gets RepeatByList and Shortest List gets Mod.
      int mode = Gh1Fields.Read(c, "m_mode", 2);
      var gh2 = _mode(mode)
        ?? throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} uses mode {mode}, which Grasshopper 2 does not reproduce.");

      var component = _factory();
      // Resizes to exactly one input per cable; e.g. 4 cables on a 2-input component create inputs
      // 2 and 3.
      while (component.Parameters.InputCount < cables)
        component.DoCreateParameter(Side.Input, component.Parameters.InputCount);
      while (component.Parameters.InputCount > cables)
        component.DoRemoveParameter(Side.Input, component.Parameters.InputCount - 1);
      component.VariableParameterMaintenance();
      _apply(component, gh2);

      var mapping = new (int, int)[cables];
      for (int i = 0; i < cables; i++)
        mapping[i] = (i, i);

      c.TransferInputs(component, mapping);
      // Outputs reuse the input mapping, because output i pairs with input i.
      c.TransferOutputs(component, mapping);
      return component;
    }
  }

  /// <summary>
  /// Registers both list matching migrators, each under its own GH1 GUID with its own mode table.
  /// </summary>
  public sealed class Gh1ListMatchMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      // Longest List accepts modes 1, 2, 4 and 5; mode 0 or 3 yields null and stops the migration.
      // Shortest List accepts only 1 and 2.
      yield return new Gh1ListMatchMigrator("8440fd1b-b6e0-4bdb-aa93-4ec295c213e9",
        () => new DataComponents.List.LongestList(),
        mode => mode switch
        {
          1 => ExpandMethod.RepeatByItem,
          2 => ExpandMethod.RepeatByList,
          4 => ExpandMethod.Hold,
          5 => ExpandMethod.Drop,
          _ => null
        },
        (c, m) => ((DataComponents.List.LongestList)c).Mechanism = (ExpandMethod)m);

      yield return new Gh1ListMatchMigrator("5a13ec19-e4e9-43da-bf65-f93025fa87ca",
        () => new DataComponents.List.ShortestList(),
        mode => mode switch
        {
          1 => ShrinkMethod.Clip,
          2 => ShrinkMethod.Mod,
          _ => null
        },
        (c, m) => ((DataComponents.List.ShortestList)c).Mechanism = (ShrinkMethod)m);
    }
  }
}

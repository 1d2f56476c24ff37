/*
 * Migrates Grasshopper 1 interpolation components to CurveThroughPoints, folding the G1 Periodic
 * flag and, when present, the KnotStyle input into the single G2 method input. Literal values are
 * combined during migration. A wired KnotStyle is passed through only when Periodic is an unwired
 * false. A wired Periodic is handled by an ItemFromIndex picker that chooses between the open and
 * the periodic method. Gh1InterpolateMigrators registers the two G1 variants, with and without a
 * knot style.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using MigrationComponents.Core;

namespace CurveComponents.Migration;

internal sealed class Gh1InterpolateMigrator : IMigrateComponent
{
  /// <summary>
  /// True when the G1 component has a KnotStyle at input 3, which raises the required input count
  /// from three to four.
  /// </summary>
  private readonly bool _hasKnotStyle;

  internal Gh1InterpolateMigrator(string gh1Id, bool hasKnotStyle)
  {
    Grasshopper1Id = new Guid(gh1Id);
    _hasKnotStyle = hasKnotStyle;
  }

  public Guid Grasshopper1Id { get; }

  IDocumentObject IMigrateComponent.Migrate(Grasshopper2.Interop.IGH_Component component)
  {
    int minimumInputs = _hasKnotStyle ? 4 : 3;
    if (component.InputCount < minimumInputs)
      throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have {minimumInputs} inputs.");
    if (component.OutputCount < 1)
      throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have a curve output.");

    for (int i = 1; i < component.OutputCount; ++i)
    {
      if (component.Output(i).TargetCount > 0)
        throw new MigrationException($"Output {i} of Grasshopper 1 component {Grasshopper1Id} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");
    }

    var periodic = component.Input(2);
    bool periodicWired = periodic.SourceCount > 0;
    // A wired Periodic is never read as a literal; an unwired one is read with a fallback of
    // false.
    bool periodicValue = !periodicWired && Gh1Persistent.Read(periodic, false);

    var interpolate = new CurveComponents.Freeform.CurveThroughPoints();
    component.TransferInputs(interpolate, (0, 0), (1, 1));

    // The G2 method is the knot style, plus three when the curve is periodic.
    int method = 0;
    if (_hasKnotStyle)
    {
      var knotStyle = component.Input(3);
      if (knotStyle.SourceCount > 0)
      {
        if (periodicWired)
          throw new MigrationException($"Inputs 2 (Periodic) and 3 (KnotStyle) of Grasshopper 1 component {Grasshopper1Id} are both connected, so the knot style cannot be assembled during migration.");
        if (periodicValue)
          throw new MigrationException($"Input 3 (KnotStyle) of Grasshopper 1 component {Grasshopper1Id} is connected and Periodic is true, so the knot style cannot be decided during migration.");

        // A wired knot style maps straight onto the method input, which holds only because
        // Periodic is known here to be an unwired false.
        component.TransferInputs(interpolate, (3, 2));
        component.TransferOutputs(interpolate, (0, 0));
        return interpolate;
      }

      // The stored knot style is read with a fallback of 0 and clamped to 0..2, so 5 becomes 2 and
      // -1 becomes 0.
      method = Math.Max(0, Math.Min(2, Gh1Persistent.Read(knotStyle, 0)));
    }

    if (periodicWired == false)
    {
      // For example, knot style 1 with Periodic true gives method 4.
      if (periodicValue)
        method += 3;
      Grasshopper2.Interop.IGH_Param.SetPersistent(interpolate.Parameters.Input(2), method);

      component.TransferOutputs(interpolate, (0, 0));
      return interpolate;
    }

    // The Periodic value is wired: it picks between the open and the periodic method.
    var picker = new DataComponents.Filter.ItemFromIndex();
    // The picker holds two literal items, method and method + 3, and the wired Periodic moved onto
    // picker input 1 selects between them; with knot style 2 the items are 2 and 5.
    Grasshopper2.Interop.IGH_Param.SetPersistent(picker.Parameters.Input(0), method, method + 3);
    component.TransferInputs(picker, (2, 1));

    var file = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
    file.Add("picker", picker);
    file.Add("curve", interpolate);

    file.Connect("picker[0]", "curve[2]");

    file.Extract("curve[0]", component.Output(0));

    return file;
  }
}

/// <inheritdoc cref="Gh1InterpolateMigrator"/>
public sealed class Gh1InterpolateMigrators : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
  {
    yield return new Gh1InterpolateMigrator("2b2a4145-3dff-41d4-a8de-1ea9d29eef33", true);  // Interpolate
    // This variant has no KnotStyle input, so three inputs suffice and the method starts at 0.
    yield return new Gh1InterpolateMigrator("f5ea9d41-f062-487e-8dbf-7666ca53fbcd", false);
  }
}

using System;
using System.Collections.Generic;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace SurfaceComponents.Migration;

/// <summary>
/// Migrates the Kangaroo MultiPipe component onto one of two GH2 components.
/// The choice depends on whether its second input holds several values, or is connected
/// while its third input is connected or populated.
/// </summary>
public sealed class Gh1MultipipeMigrator : IMigrateComponent
{
  private readonly Guid _gh1Id;
  private readonly bool _hasCaps;

  /// <summary>
  /// hasCaps says whether the GH1 variant has the extra caps input at index 8; it sets the minimum
  /// input count and the mapping chosen below.
  /// </summary>
  public Gh1MultipipeMigrator(string gh1Id, bool hasCaps) {
    _gh1Id = new(gh1Id);
    _hasCaps = hasCaps;
  }

  Guid IMigrateBase.Grasshopper1Id => _gh1Id;

  IDocumentObject IMigrateComponent.Migrate(IGH_Component component) {
    // Every input index read below must exist, so a component with fewer inputs (9 with caps, 8
    // without) or with no pipe output is rejected.
    if (component.InputCount < (_hasCaps ? 9 : 8) || component.OutputCount < 1) {
      throw new MigrationException("Kangaroo MultiPipe does not have its inputs and a pipe.");
    }

    var paramU = component.Input(1);
    var paramJ = component.Input(2);

    Gh1MigrationRule rule;
    int inputToConfigure; // the migrated counterpart of the caps input.

    // The first GH2 target is chosen when input 1 holds more than one stored value, or when it is
    // wired and input 2 is wired or has stored data. Otherwise input 2 is dropped.
    if (Gh1Persistent.Count(paramU) > 1 || (paramU.SourceCount > 0 && (paramJ.SourceCount > 0 || !Gh1Persistent.IsEmpty(paramJ)))) {
      rule = new Gh1MigrationRule(_gh1Id.ToString(), "00000000-6c04-4f9a-b1d7-3e5a0d2b7c48",
        _hasCaps
          ? [(0, 0), (1, 2), (2, 1), (3, 4), (4, 3), (5, 5), (7, 7), (8, 8)]
          : [(0, 0), (1, 2), (2, 1), (3, 4), (4, 3), (5, 5), (7, 7)],
        [(0, 0)]).AngleInput(6, 6);
      // Without a caps input the GH2 caps slot is given 0 explicitly. WithValue is called for its
      // effect on the rule, and its return value is ignored.
      if (!_hasCaps) rule.WithValue(8, 0);
      // This is the GH2 index that GH1 input 5 maps to in this branch; the else branch maps it to
      // 4.
      inputToConfigure = 5;
    } else {
      rule = new Gh1MigrationRule(_gh1Id.ToString(), "00000000-f174-4ba2-bc0e-bc401de15bfa",
        _hasCaps
          ? [(0, 0), (1, 1), (3, 3), (4, 2), (5, 4), (7, 6), (8, 7)]
          : [(0, 0), (1, 1), (3, 3), (4, 2), (5, 4), (7, 6)],
        [(0, 0)]).AngleInput(6, 5).Dropping(2);
      if (!_hasCaps) rule.WithValue(7, 0);
      inputToConfigure = 4;
    }

    var result = ((IMigrateComponent)rule).Migrate(component);
    // Migration may return a bare component or a wrapper. In the wrapper case the component is
    // found under the "main" key.
    var target = result as Grasshopper2.Components.Component ?? (result as Grasshopper2.Doc.Migration.MultiObjectWrapper)?.Find("main") as Grasshopper2.Components.Component;
    if (target is null) {
      throw new MigrationException("Kangaroo MultiPipe did not migrate onto a single multipipe.");
    }

    // Clear the caps value if it is unconnected and not positive.
    var paramCaps = component.Input(5);
    // The negated comparison also clears the value when it cannot be read as a positive number, so
    // a stored value of 0 or -1 is cleared while 0.5 is kept.
    if (paramCaps.SourceCount == 0 && !(Gh1Persistent.Read(paramCaps, 0.0) > 0.0)) {
      target.Parameters.Input(inputToConfigure).PersistentDataWeak = null;
    }

    return result;
  }
}

/// <summary>IMigrationTable contributing the two Kangaroo MultiPipe migrators.</summary>
public sealed class Gh1MultipipeMigrators : IMigrationTable
{
  IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators() {
    yield return new Gh1MultipipeMigrator("4bfe1bf6-fbc9-4ad2-bf28-a7402e1392ee", true);
    yield return new Gh1MultipipeMigrator("f1b75016-5818-4ece-be56-065253a2357d", false);
  }
}

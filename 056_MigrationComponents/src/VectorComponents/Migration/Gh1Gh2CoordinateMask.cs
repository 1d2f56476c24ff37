/*
 * Migrates two Grasshopper 1 components whose second input is a numeric coordinate mask into
 * Grasshopper 2 components that take a text pattern in that slot. A migration table yields one
 * migrator per Grasshopper 1 id, each holding a factory for its new component. The data input and
 * first output always move straight across. An unwired mask is converted once into a persistent
 * pattern, while a wired mask is rerouted through a conversion aide that is wrapped together with
 * the new component.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MigrationComponents.Core;
using Rhino.Geometry;
using VectorComponents.Points;

namespace VectorComponents.Migration
{
  /// <summary>
  /// NumbersToPoints and PointsToNumbers take a numeric coordinate mask in Grasshopper 1
  /// and a text pattern in Grasshopper 2. An unwired mask is converted to the equivalent
  /// pattern right away; a wired one is routed through a conversion aide.
  /// </summary>
  internal sealed class Gh1CoordinateMaskMigrator : IMigrateComponent
  {
    /// <summary>
    /// Called once per Migrate call, so each migration gets its own new component.
    /// </summary>
    private readonly Func<Component> _create;

    internal Gh1CoordinateMaskMigrator(string gh1Id, Func<Component> create)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _create = create;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 2)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have a data input and a mask.");
      if (component.OutputCount < 1)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} " +
                                     "does not have an output.");

      Component main = _create();
      component.TransferInputs(main, (0, 0));
      component.TransferOutputs(main, (0, 0));

      IGH_Param maskInput = component.Input(1);

      if (maskInput.SourceCount == 0)
      {
        IParameter mask = main.Parameters.Input(1);
        // The flag is set before Transfer so that the transfer already sees it; the old numeric
        // value is then read and converted below instead.
        mask.CustomValues.Set("DoNotMigratePersistent", true);
        maskInput.Transfer(mask);

        if (Gh1Persistent.TryRead<int>(maskInput, out int value))
        {
          string pattern = CoordinateMaskMigration.PatternFromMask(value);
          // A mask with no matching pattern leaves the new input without a persistent value.
          if (pattern != null)
            IGH_Param.SetPersistent(mask, pattern);
        }

        return main;
      }

      // A wired mask is converted to a pattern by an aide component.
      var aide = new CoordinateMaskMigration();
      // The same flag is set on the aide's input, so a wired mask arrives with its connections but
      // without its stored number.
      aide.Parameters.Input(0).CustomValues.Set("DoNotMigratePersistent", true);
      maskInput.Transfer(aide.Parameters.Input(0));

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("aide", aide);
      wrapper.Add("main", main);
      // The aide's output feeds input 1 of the new component, the slot the mask used to occupy.
      wrapper.Connect("aide[0]", "main[1]");
      return wrapper;
    }
  }

  public sealed class Gh1CoordinateMaskMigrators : IMigrationTable
  {
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      yield return new Gh1CoordinateMaskMigrator(
        "0ae07da9-951b-4b9b-98ca-d312c252374d", () => new NumbersToPoints());
      yield return new Gh1CoordinateMaskMigrator(
        "d24169cc-9922-4923-92bc-b9222efc413f", () => new PointsToNumbers());
    }
  }
}

using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Doc;
using Grasshopper2.Interop;

namespace AnnotationComponents.Migration
{
  /// <summary>
  /// Migrates a Grasshopper 1 mass-properties component into its Grasshopper 2 counterpart: the
  /// geometry input passes straight through, the measure output maps onto the first output and the
  /// <c>Centroid</c> output onto the second. Any other connected output fails the migration with a
  /// reason rather than being discarded silently.
  /// </summary>
  internal sealed class Gh1MassPropertiesMigrator : IMigrateComponent
  {
    private readonly string _measure;
    private readonly Func<Component> _factory;

    internal Gh1MassPropertiesMigrator (string gh1Id, string measure, Func<Component> factory)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _measure = measure;
      _factory = factory;
    }

    /// <inheritdoc/>
    public Guid Grasshopper1Id { get; }

    /// <inheritdoc/>
    IDocumentObject IMigrateComponent.Migrate (IGH_Component component)
    {
      // The geometry input at index 0 is transferred unconditionally below, so a component without
      // inputs cannot be migrated.
      if (component.InputCount < 1)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} has no geometry input.");

      var mapping = new List<(int gh1, int gh2)>();
      // Outputs are matched by name, not position, so Grasshopper 1 variants with extra or
      // reordered outputs still map onto outputs 0 and 1.
      for (int i = 0; i < component.OutputCount; i++)
      {
        var output = component.Output(i);
        // The measure output name differs per component ("Area" or "Volume"), so it is passed in
        // rather than fixed here.
        if (output.Name == _measure)
          mapping.Add((i, 0));
        else if (output.Name == "Centroid")
          mapping.Add((i, 1));
        // An unmapped output is dropped, which is only acceptable while nothing is connected to it.
        else if (output.TargetCount > 0) throw new MigrationException($"Output '{output.Name}' of Grasshopper 1 component {Grasshopper1Id} has no Grasshopper 2 equivalent and cannot be dropped, as it is connected.");
      }

      // A new replacement is built on every call through the factory, so one migrator can serve
      // many components.
      var replacement = _factory ();
      component.TransferInputs (replacement, (0, 0));
      // An empty mapping is possible when neither named output exists; only unconnected outputs
      // can reach that case.
      component.TransferOutputs (replacement, mapping.ToArray ());
      return replacement;
    }
  }

  /// <summary>
  /// Contributes the migrators which map every Grasshopper 1 mass-properties component onto the
  /// Grasshopper 2 components migrated from it.
  /// </summary>
  public sealed class Gh1MassPropertiesMigrators : IMigrationTable
  {
    /// <inheritdoc/>
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators ()
    {
      // Two Grasshopper 1 area components and two volume components share one Grasshopper 2 target
      // each, differing only in identity.
      yield return new Gh1MassPropertiesMigrator ("86B28A7E-94D9-4791-8306-E13E10D5F8D5", "Area", () => new Analysis.AreaCentroid ());
      yield return new Gh1MassPropertiesMigrator ("1EB7B856-EC7D-40B6-A76C-F216A11DF37C", "Area", () => new Analysis.AreaCentroid ());
      yield return new Gh1MassPropertiesMigrator ("7C0523E8-79C9-45A2-8777-CF0D46BC5432", "Volume", () => new Analysis.VolumeCentroid ());
      yield return new Gh1MassPropertiesMigrator ("2E685FD9-7B8F-461B-B330-44857B099937", "Volume", () => new Analysis.VolumeCentroid ());
    }
  }
}

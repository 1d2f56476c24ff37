using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Special;
using Grasshopper2.Parameters.Standard;
using TransformComponents.Deformations;
using TransformComponents.Linear;

namespace TransformComponents.Migration
{
  /// <summary>Migrates Shear: its Plane input plus Grip and Target vectors map onto ShearFromNormal</summary>
  public sealed class Gh1ShearMigrator : IMigrateComponent
  {
    Guid IMigrateBase.Grasshopper1Id => new Guid("5a27203a-e05f-4eea-b80f-a5f29a00fdf2");

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      // Inputs 1 to 3 are read below, so all four pins must exist.
      if (component.InputCount < 4)
        throw new MigrationException("Grasshopper 1 Shear does not have geometry, a plane, a grip and a target.");

      // Geometry input and both results port cleanly onto the shear
      var shear = new ShearFromNormal();
      component.TransferInputs(shear, (0, 0));
      component.TransferOutputs(shear, (0, 0), (1, 1));

      // Grip (2) and Target (3) go into a ShearVectorMigration, and the plane pin becomes
      // a relay when wired, or a plane parameter otherwise
      var planePin = component.Input(1);
      // A wired plane only needs a relay to pass its wires on; an unwired one needs a Plane
      // parameter to hold its stored value.
      IParameter planeInput = planePin.SourceCount > 0 ? (IParameter)new Relay() : new PlaneParameter();
      // Marks the inserted object as a migration helper regardless of which kind was chosen.
      planeInput.CustomValues.Set("MigrationRelay", true);
      var vector = new ShearVectorMigration();
      // Grip and Target take vector inputs 1 and 2; input 0 is left for the plane wired below.
      component.TransferInputs(vector, (2, 1), (3, 2));

      // Wires and expressions of the plane pin move onto the plane input, its modifiers
      // onto the vector and the shear
      planePin.TransferWiring(planeInput);
      planePin.TransferExpression(planeInput);
      // Modifiers are copied to both plane consumers rather than the relay, which only forwards
      // data.
      planePin.TransferModifiers(vector.Parameters.Input(0));
      planePin.TransferModifiers(shear.Parameters.Input(1));

      var container = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
      container.Add("plane", planeInput);
      container.Add("vector", vector);
      container.Add("shear", shear);
      // The plane feeds both the vector helper and shear input 1; the helper's result drives shear
      // input 2.
      container.Connect("plane", "vector[0]", 0, true);
      container.Connect("vector[0]", "shear[2]", 0, true);
      container.Connect("plane", "shear[1]", 0, false);

      return container;
    }
  }
}

using System;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

namespace TransformComponents.Migration
{
  /// <summary>Migrates Rotate Axis: the Axis line is split into a centre point and a direction</summary>
  public sealed class Gh1RotateAxisMigrator : IMigrateComponent
  {
    /// <summary>
    /// Kept as a constant because the inner rule below has to name the same GH1 id that this
    /// migrator reports.
    /// </summary>
    private const string Gh1Id = "3ac8e589-37f5-477d-aa61-6699702c5728";

    Guid IMigrateBase.Grasshopper1Id => new Guid(Gh1Id);

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      // Input 2 (axis) and output 1 are read further down, so fewer pins cannot be migrated.
      if (component.InputCount < 3 || component.OutputCount < 2)
        throw new MigrationException("Grasshopper 1 Rotate Axis does not have a shape, an angle, an axis and two results.");

      // Geometry, Angle and both results port onto the rotation
      var migration = new Gh1MigrationRule(Gh1Id, "00000000-13ff-4ddb-be41-84d081ca953e",
        new[] { (0, 0) }, new[] { (0, 0), (1, 1) })
        .AngleInput(1, 3).Dropping(2);
      // The rule handles geometry, angle and results; the axis is dropped there and rebuilt by
      // hand below.
      var migrator = (IMigrateComponent)migration;

      var migrated = migrator.Migrate(component);
      var wrapper = migrated as Grasshopper2.Doc.Migration.MultiObjectWrapper;
      // The rule may return either a bare component or a wrapper whose rotation is stored under
      // "main"; both forms are accepted.
      var spin = (migrated as Component) ?? wrapper?.Find("main") as Component;
      if (spin == null)
        throw new MigrationException("Grasshopper 1 Rotate Axis did not migrate onto a single rotation.");

      // A stored axis line is decomposed into its start point and its direction.
      var axis = component.Input(2);
      // An unwired axis needs no extra objects: its stored line, if it reads as valid, becomes the
      // centre and direction values directly.
      if (axis.SourceCount == 0)
      {
        if (Gh1Persistent.TryRead<Line>(axis, out var geometry) && geometry.IsValid)
        {
          IGH_Param.SetPersistent(spin.Parameters.Input(1), geometry.From);
          IGH_Param.SetPersistent(spin.Parameters.Input(2), geometry.Direction);
        }
        // When the stored value is missing or invalid, the rotation keeps its own defaults for
        // centre and direction.
        return migrated;
      }

      // A wired Line is decomposed in the document instead, into its end points and a
      // direction Vector. Wires and expressions of the Axis pin move onto a Line parameter,
      // its modifiers onto the end points and the direction.
      var line = new LineParameter();
      var split = new CurveComponents.Analysis.CurveEndPoints();
      var vector = new VectorParameter();

      // Wiring and expression go to the Line parameter only once; modifiers are copied to both
      // consumers so each side keeps them.
      axis.TransferWiring(line);
      axis.TransferExpression(line);
      axis.TransferModifiers(split.Parameters.Input(0));
      axis.TransferModifiers(vector);

      if (wrapper == null)
      {
        // A bare result from the rule is wrapped here so the helper objects can join it under
        // shared names.
        wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name, Array.Empty<IDocumentObject>());
        wrapper.Add("main", spin);
      }
      wrapper.Add("axis", line);
      wrapper.Add("ends", split);
      wrapper.Add("direction", vector);
      // The line feeds the end-point splitter, whose first output becomes the rotation centre on
      // input 1.
      wrapper.Connect("axis", "ends[0]", 0, true);
      wrapper.Connect("ends[0]", "main[1]", 0, true);
      // The direction is taken straight from the Line through a Vector parameter into rotation
      // input 2.
      wrapper.Connect("axis", "direction", 0, false);
      wrapper.Connect("direction", "main[2]", 0, false);

      return wrapper;
    }
  }
}

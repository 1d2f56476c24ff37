/*
 * Migrates Gh1 trigonometry and angle-unit components, where Gh1 angles are degree numbers and Gh2
 * uses angle values. Gh1TrigFunctionMigrator converts persistent degrees in place. When a degree
 * input is wired or an angle output has targets, it wraps the component in a MultiObjectWrapper
 * and adds conversion components there. Gh1AngleUnitMigrator relays a wired output through
 * DecomposeAngle, choosing the decomposition output given at construction. Both return the bare
 * component when nothing needs bridging.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using MigrationComponents.Core;

namespace MathsComponents.Migration
{
  /// <summary>
  /// Specific migrator for Gh1 trigonometry components. The Gh1 angle inputs are
  /// degrees, the Gh2 angle inputs are radians, so persistent degrees are
  /// converted and a wired degree source is bridged through an angle conversion.
  /// </summary>
  internal sealed class Gh1TrigFunctionMigrator : IMigrateComponent
  {
    /// <summary>
    /// Called once per Migrate, so each migrated Gh1 component gets its own fresh Gh2 component.
    /// </summary>
    private readonly Func<Component> _create;
    private readonly bool _angleInput;
    private readonly bool _angleOutput;

    internal Gh1TrigFunctionMigrator(string gh1Id, Func<Component> create, bool angleInput, bool angleOutput)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _create = create;
      _angleInput = angleInput;
      _angleOutput = angleOutput;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 1 || component.OutputCount < 1)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have an input and an output.");

      var trig = _create();
      var input = component.Input(0);
      var output = component.Output(0);

      // Degree handling applies only when this function takes an angle and the Gh1 input is set to
      // degrees; radian inputs transfer unchanged.
      bool degrees = _angleInput && Gh1Persistent.UsesDegrees(input);
      // A wired input needs bridging only in degrees; a wired radian input is transferred like any
      // other.
      bool wiredInput = degrees && input.SourceCount > 0;
      bool wiredOutput = _angleOutput && output.TargetCount > 0;

      // A wired degree input is not transferred here; AddAngle below connects it through the
      // conversion instead.
      if (!wiredInput)
      {
        component.TransferInputs(trig, (0, 0));
        if (degrees)
        {
          var persistent = new List<object>();
          foreach (var angle in Gh1Persistent.ReadAll<double>(input))
            persistent.Add(Grasshopper2.Types.Numeric.Angle.FromDegrees(angle));
          if (persistent.Count > 0)
            IGH_Param.SetPersistent(trig.Parameters.Input(0), persistent.ToArray());
        }
      }

      // A wired angle output is skipped here because AddAngleOutput takes over its targets below.
      if (!wiredOutput)
        component.TransferOutputs(trig, (0, 0));

      if (!wiredInput && !wiredOutput)
        return trig;

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("trig", trig);

      // Both bridges can be needed on one component, and either failing aborts the migration
      // rather than leaving a half-wired wrapper.
      if (wiredInput && wrapper.AddAngle("trig[0]", input) is null)
        throw new MigrationException("The angle conversion component could not be created.");
      if (wiredOutput && wrapper.AddAngleOutput("trig[0]", output) is null)
        throw new MigrationException("The angle decomposition component could not be created.");

      return wrapper;
    }
  }

  /// <summary>
  /// Specific migrator for the Gh1 angle unit components. A wired output is
  /// relayed through an angle decomposition.
  /// </summary>
  internal sealed class Gh1AngleUnitMigrator : IMigrateComponent
  {
    private readonly Func<Component> _create;
    private readonly int _decomposeOutput;

    internal Gh1AngleUnitMigrator(string gh1Id, Func<Component> create, int decomposeOutput)
    {
      Grasshopper1Id = new Guid(gh1Id);
      _create = create;
      _decomposeOutput = decomposeOutput;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      if (component.InputCount < 1 || component.OutputCount < 1)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have an input and an output.");

      var angle = _create();
      component.TransferInputs(angle, (0, 0));
      var output = component.Output(0);

      // With no targets there is nothing to relay, so the bare angle component is enough.
      if (output.TargetCount == 0)
        return angle;

      var decompose = new MathsComponents.Trigonometry.DecomposeAngle();
      // These values mark the decomposition as a relay from its input 0 to the output chosen by
      // _decomposeOutput.
      decompose.CustomValues.Set("MigrationRelay", true);
      decompose.CustomValues.Set("MigrationRelayInput", 0);
      decompose.CustomValues.Set("MigrationRelayOutput", _decomposeOutput);

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("angle", angle);
      wrapper.Add("decompose", decompose);
      wrapper.Connect("angle[0]", "decompose[0]");
      // Gh1 output targets are reattached to the selected decomposition output, not to the angle
      // component itself.
      wrapper.Extract($"decompose[{_decomposeOutput}]", output);
      return wrapper;
    }
  }
}

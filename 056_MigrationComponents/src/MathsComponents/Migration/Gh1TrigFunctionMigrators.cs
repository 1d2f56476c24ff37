/*
 * Registers Grasshopper 1 trig components for migration and maps triangle-solving components whose
 * angle ports need unit handling. The table yields one migrator per old component id, and several
 * ids share the same Grasshopper 2 factory. Gh1TriangleTrigMigrator moves edge ports straight
 * across by index pairs and handles each angle port on its own. It either inserts a conversion
 * object into a wrapper or writes the old persistent value as an Angle. The wrapper is returned
 * only when at least one conversion object was added.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using MathsComponents.Trigonometry;
using MigrationComponents.Core;
using Grasshopper2.Doc;

namespace MathsComponents.Migration
{
  public sealed class Gh1TrigFunctionMigrators : IMigrationTable
  {
    /// <summary>
    /// Ids differ but factories repeat, so each Grasshopper 2 component here replaces several
    /// Grasshopper 1 ones. The two flags pass through unchanged: true/false for forward functions
    /// and Sinc, and false/true or false/false for the inverse groups.
    /// </summary>
    IEnumerable<IMigrateBase> IMigrationTable.CreateMigrators()
    {
      yield return new Gh1TrigFunctionMigrator("7663efbb-d9b8-4c6a-a0da-c3750a7bbe77", () => new TrigComponent("Sin"), true, false);
      yield return new Gh1TrigFunctionMigrator("d2d2a900-780c-4d58-9a35-1f9d8d35df6f", () => new TrigComponent("Cos"), true, false);
      yield return new Gh1TrigFunctionMigrator("0f31784f-7177-4104-8500-1f4f4a306df4", () => new TrigComponent("Tan"), true, false);
      yield return new Gh1TrigFunctionMigrator("60103def-1bb7-4700-b294-3a89100525c4", () => new TrigComponent("Sec"), true, false);
      yield return new Gh1TrigFunctionMigrator("d222500b-dfd5-45e0-933e-eabefd07cbfa", () => new TrigComponent("Csc"), true, false);
      yield return new Gh1TrigFunctionMigrator("1f602c33-f38e-4f47-898b-359f0a4de3c2", () => new TrigComponent("Cot"), true, false);

      yield return new Gh1TrigFunctionMigrator("ecee923b-1b93-4cf2-acd6-680835503437", () => new TrigComponent("Sin"), true, false);
      yield return new Gh1TrigFunctionMigrator("12278a4b-c131-4735-a3ee-bcb783083856", () => new TrigComponent("Cos"), true, false);
      yield return new Gh1TrigFunctionMigrator("002b2feb-5d1b-41ea-913f-9f203c615792", () => new TrigComponent("Tan"), true, false);

      yield return new Gh1TrigFunctionMigrator("c53932eb-7c8c-4825-ae98-e36bba97232d", () => new TrigComponent("Sin"), true, false);
      yield return new Gh1TrigFunctionMigrator("7874f26c-6f76-4da8-b527-2d567184b2bd", () => new TrigComponent("Cos"), true, false);
      yield return new Gh1TrigFunctionMigrator("0bc93049-e1a7-44b5-8068-c7ddc85a9f46", () => new TrigComponent("Tan"), true, false);
      yield return new Gh1TrigFunctionMigrator("d879e74c-6fe3-4cbf-b3fa-60a7c48b73e7", () => new TrigComponent("Sec"), true, false);
      yield return new Gh1TrigFunctionMigrator("99197a17-d5c7-419b-acde-eca2737f3c58", () => new TrigComponent("Csc"), true, false);
      yield return new Gh1TrigFunctionMigrator("39461433-ac44-4298-94a9-988f983e347c", () => new TrigComponent("Cot"), true, false);

      yield return new Gh1TrigFunctionMigrator("a2d9503d-a83c-4d71-81e0-02af8d09cd0c", () => new Sinc(), true, false);
      yield return new Gh1TrigFunctionMigrator("da4be42b-ba75-4249-a685-69ce78b6ee44", () => new Sinc(), true, false);

      yield return new Gh1TrigFunctionMigrator("cc15ba56-fae7-4f05-b599-cb7c43b60e11", () => new TrigInverseComponent("Asin"), false, true);
      yield return new Gh1TrigFunctionMigrator("49584390-d541-41f7-b5f6-1f9515ac0f73", () => new TrigInverseComponent("Acos"), false, true);
      yield return new Gh1TrigFunctionMigrator("b4647919-d041-419e-99f5-fa0dc0ddb8b6", () => new TrigInverseComponent("Atan"), false, true);

      yield return new Gh1TrigFunctionMigrator("22bba82d-32e8-448c-a59c-f054c8843ee3", () => new TrigInverseComponent("Asin"), false, true);
      yield return new Gh1TrigFunctionMigrator("cfc280bb-332a-4828-bb4e-aca6d88859aa", () => new TrigInverseComponent("Acos"), false, true);
      yield return new Gh1TrigFunctionMigrator("7b312903-4782-438f-aa37-ba43f5083460", () => new TrigInverseComponent("Atan"), false, true);

      yield return new Gh1TrigFunctionMigrator("f18091e9-3264-4dd4-9ba6-32c77fca0ac0", () => new TrigInverseComponent("Asin"), false, false);
      yield return new Gh1TrigFunctionMigrator("8640c519-9bf6-4e9a-a108-75f9d89b2c58", () => new TrigInverseComponent("Acos"), false, false);
      yield return new Gh1TrigFunctionMigrator("4e8aad42-9111-470c-9acd-7ae365d8bba4", () => new TrigInverseComponent("Atan"), false, false);

      // These migrators take a single trailing integer rather than the two flags, 1 here and 0
      // below.
      yield return new Gh1AngleUnitMigrator("0d77c51e-584f-44e8-aed2-c2ddf4803888", () => new AngleFromRadians(), 1);
      yield return new Gh1AngleUnitMigrator("a4cd2751-414d-42ec-8916-476ebf62d7fe", () => new AngleFromDegrees(), 0);
    }
  }

  internal sealed class Gh1TriangleTrigMigrator : IMigrateComponent
  {
    private readonly Func<Component> _factory;
    /// <summary>
    /// Each pair maps a Grasshopper 1 port index to the Grasshopper 2 port index on the object the
    /// factory builds.
    /// </summary>
    private readonly (int gh1, int gh2)[] _angleInputs, _edgeInputs;
    private readonly (int gh1, int gh2)[] _angleOutputs, _edgeOutputs;

    internal Gh1TriangleTrigMigrator(string gh1Id, Func<Component> factory,
      (int, int)[] angleInputs, (int, int)[] edgeInputs,
      (int, int)[] angleOutputs, (int, int)[] edgeOutputs)
    {
      Grasshopper1Id = new Guid(gh1Id);
      this._factory = factory;
      this._angleInputs = angleInputs;
      this._edgeInputs = edgeInputs;
      this._angleOutputs = angleOutputs;
      this._edgeOutputs = edgeOutputs;
    }

    public Guid Grasshopper1Id { get; }

    IDocumentObject IMigrateComponent.Migrate(IGH_Component component)
    {
      // The old component must have at least as many ports as the pairs name; for example, 3 angle
      // and 3 edge pairs require 6 inputs. Only the counts are checked here, not the indices
      // themselves.
      var inputCount = _angleInputs.Length + _edgeInputs.Length;
      var outputCount = _angleOutputs.Length + _edgeOutputs.Length;

      if (component.InputCount < inputCount)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have {inputCount} inputs.");

      if (component.OutputCount < outputCount)
        throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have {outputCount} outputs.");

      // transfer the shared inputs and outputs
      var trig = _factory();
      // Edge ports need no unit handling, so their wires move directly onto the new object.
      component.TransferInputs(trig, _edgeInputs);
      component.TransferOutputs(trig, _edgeOutputs);

      var wrapper = new Grasshopper2.Doc.Migration.MultiObjectWrapper(component.Name);
      wrapper.Add("trig", trig);

      // Counts the conversion objects added, which decides between returning the wrapper and the
      // bare component.
      var count = 0;

      foreach (var (gh1, gh2) in _angleInputs)
      {
        var p1 = component.Input(gh1);
        // A wired angle input gets a conversion object placed in front of trig's matching input
        // instead of a direct wire.
        if (0 < p1.SourceCount) // conversion required
        {
          if (wrapper.AddAngle($"trig[{gh2}]", p1) is null)
            throw new MigrationException("The angle conversion component could not be created.");

          count++;
          continue;
        }

        // explicit default
        if (Gh1Persistent.TryRead<double>(p1, out var value))
        {
          bool degrees = Gh1Persistent.UsesDegrees(p1);
          IGH_Param.SetPersistent(trig.Parameters.Input(gh2), degrees ? Angle.FromDegrees(value) : Angle.FromRadians(value));
        }
      }

      foreach (var (gh1, gh2) in _angleOutputs)
      {
        var p1 = component.Output(gh1);
        // Only outputs with downstream targets need a decomposition object; unwired angle outputs
        // are simply not carried over.
        if (0 < p1.TargetCount)
        {
          if (wrapper.AddAngleOutput($"trig[{gh2}]", p1) is null)
            throw new MigrationException("The angle decomposition component could not be created.");

          count++;
        }
      }

      // With no conversion objects, the wrapper is discarded even though it already holds trig,
      // and trig is returned alone.
      return 0 < count ? wrapper : trig;
    }
  }
}

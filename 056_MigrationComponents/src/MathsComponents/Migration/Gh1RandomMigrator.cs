using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Interop;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using MathsComponents.Random;
using MigrationComponents.Core;

namespace MathsComponents.Migration;

/// <summary>
/// Migrates the Grasshopper 1 random number component.
/// </summary>
internal sealed class Gh1RandomMigrator(string gh1Id) : IMigrateComponent
{
  #region Interface implementations

  /// <summary>
  /// The constructor string must parse as a GUID, or creating the migrator throws.
  /// </summary>
  public Guid Grasshopper1Id { get; } = new Guid(gh1Id);
  /// <summary>
  /// The explicit interface member forwards to the private transform so it stays off the public
  /// surface.
  /// </summary>
  IDocumentObject IMigrateComponent.Migrate(IGH_Component component) => OnTransform(component);

  #endregion

  /// <summary>
  /// Transforms the source Grasshopper component into its Grasshopper 2 equivalent.
  /// </summary>
  /// <param name="component">Source Grasshopper 1 component.</param>
  /// <returns>A valid instance of a Grasshopper 2 component.</returns>
  IDocumentObject OnTransform(IGH_Component component)
  {
    // The seed is read from input 2, so fewer than three inputs cannot be migrated and the whole
    // conversion stops here.
    if (component.InputCount < 3)
    {
      throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have a range, a count and a seed.");
    }

    // Output 0 is rewired below, either onto the rounding parameter or onto the new component, so
    // at least one output must exist.
    if (component.OutputCount < 1)
    {
      throw new MigrationException($"Grasshopper 1 component {Grasshopper1Id} does not have a random output.");
    }

    // A missing "Integers" setting counts as false, which leaves the numbers unrounded.
    bool integers = component.GetValue("Integers", false);
    RandomNumbers random = new();
    // The first two inputs swap places: old input 0 goes to new input 1 and old input 1 to new
    // input 0.
    component.TransferInputs(random, (0, 1), (1, 0));

    Grasshopper2.Doc.Migration.MultiObjectWrapper multi = new(component.Name);
    multi.Add("numbers", random);

    int additionalObjects = 0;

    // Setup RandomEngine input and rounding (optional)
    IGH_Param seedParam = component.Input(2);
    // With no wires into the seed input, its stored value is baked into a fixed engine rather than
    // adding a separate engine component.
    if (seedParam.SourceCount == 0)
    {
      // seed is a value, not a source
      int seed = Gh1Persistent.Read(seedParam, 0);
      // The seed read above, defaulting to 0 when nothing is stored, becomes the engine's
      // persistent value on input 2.
      IGH_Param.SetPersistent(random.Parameters.Input(2), new Grasshopper2.Types.Random.RandomEngine(Engine.Xoshiro256, seed));
    }
    else
    {
      // seed is set by upright component
      RandomEngine engine = new();
      // Input 0 of the engine is pinned to 0, and the old seed wires land on engine input 1.
      IGH_Param.SetPersistent(engine.Parameters.Input(0), 0);
      component.TransferInputs(engine, (2, 1));
      multi.Add("engine", engine);
      // The engine's first output feeds input 2 of the numbers component, the slot that otherwise
      // holds the fixed engine.
      multi.Connect("engine[0]", "numbers[2]", 0, true);
      additionalObjects++;
    }

    if (integers)
    {
      IntegerParameter rounder = new();
      // The old output's wires move to the integer parameter, so downstream objects receive
      // rounded values instead of the raw numbers.
      component.Output(0).Transfer(rounder);
      multi.Add("rounding", rounder);
      multi.Connect("numbers[0]", "rounding", 0, true);
      additionalObjects++;
    }
    else
    {
      // Without rounding, the old output's wires attach straight to output 0 of the new component.
      component.TransferOutputs(random, (0, 0));
    }

    // The wrapper is returned only when an engine or a rounder was added; otherwise the bare
    // component replaces the old one and the wrapper is dropped.
    return additionalObjects > 0 ? multi : random;
  }
}

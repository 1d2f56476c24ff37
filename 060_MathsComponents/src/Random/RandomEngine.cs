/*
 * Grasshopper component that turns an algorithm choice and an integer seed into a pseudo-random
 * engine value for other components to use. The input defaults come from the library's default
 * engine. Each solve builds a new engine from the two inputs and puts it on the single output.
 */
using System;

using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace MathsComponents.Random;

[GrasshopperIO.IoId("00000000-7F96-4F5B-A27A-0EF88C95FE87")]
[Grasshopper2.Author("ObleDor")]
public sealed class RandomEngine : Component
{
    public RandomEngine()
      : base(new Nomen("Random Engine",
                       "Create a new pseudo-random-number engine.",
                       "Maths", "Random"))
    {
    }

    #region (de)serialisation

    public RandomEngine(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    #endregion (de)serialisation

    protected override void AddInputs(InputAdder inputs)
    {
      // The component has the same simple name as the library type, so the library type must be
      // written out in full here and in Process. Reading the shared defaults keeps the inputs in
      // step with that type.
      var defaults = Grasshopper2.Types.Random.RandomEngine.Default;
      inputs.AddInteger("Algorithm", "Ra", "Pseudo-random generator algorithm.", Access.Item)
        .SetEnum(defaults.Algorithm);
      inputs.AddInteger("Seed", "Sd", "Seed for random sequence.",
        new UiInteger(defaults.Seed, 0, 1000));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRandom("Random Engine", "Rn", "Pseudo-random number engine.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Grasshopper2.Maths.Engine algorithm);
      access.GetItem(1, out int seed);

      Grasshopper2.Types.Random.RandomEngine result = new(algorithm, seed);

      access.SetItem(0, result);
    }
  }

/*
 * Removes items from a list at random, giving each item a cull probability from a function
 * evaluated at its index. Process draws one random double per item from a fresh instance of the
 * supplied engine and compares it with that item's probability. The result is a boolean pattern
 * where true means cull. The same pattern filters the list and is published on the second output,
 * so the culled list and the pattern agree item for item.
 */
using System.Linq;
using Grasshopper2;
using Grasshopper2.UI;
using Grasshopper2.Data;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Random;
using Grasshopper2.Types.Functions;

namespace DataComponents.Filter;

/// <summary>
/// `Cull by probability` component.
/// </summary>
[IoId("00000000-5049-4416-be04-ab5c69dc7062")]
[Author("ObleDor")]
public sealed class CullByProbability : Component {
  /// <inheritdoc/>
  public CullByProbability() : base(new Nomen("Cull By Probability",
                                              "Remove items from a list probabilistically.",
                                              "Data",
                                              "Filter",
                                              11,
                                              Rank.Obscure)) { }

  /// <inheritdoc/>
  public CullByProbability(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs) {
    // Each default integer is boxed to object so the array fits the generic input.
    inputs.AddGeneric("List", "Li", "List whose items to cull.", Access.Twig).Set(1.ArrayTo(100).Convert(i => (object)i));
    // The default 0.5 is set as the function, so every index gets the same probability.
    inputs.AddFunction("Probability", "Pr", "Probability function between zero (definitely keep) and one (definitely cull). The function is evaluated at the list's indices to yield per-item probabilities.", Access.Item).Set(0.5);
    inputs.AddRandom("Random engine used for culling.");
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddGeneric("Culled List", "Li", "List without the culled items.", Access.Twig);
    outputs.AddBoolean("Culling Pattern", "Cp", "The applied culling pattern.", Access.Twig);
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access) {
    // Retrieve inputs
    access.GetITwig(0, out var twigIn);
    access.GetItem<Function>(1, out var func);
    access.GetItem<RandomEngine>(2, out var random);

    // An empty list passes through unchanged and no random numbers are drawn.
    if (twigIn.LeafCount == 0) {
      access.SetTwig(0, twigIn);
      return;
    }

    var cull = new bool[twigIn.LeafCount];
    // All random values are drawn up front, one per item, so item i is always compared against
    // randoms[i].
    var randoms = random.CreateInstance().CreateDoubleArray(cull.Length);

    for (var i = 0; i < cull.Length; i++) {
      // The function's input is the item index, so the probability depends on position; for
      // example, item 3 uses Y(3).
      var probability = func.Y(i);

      // Out-of-range results are clamped without consulting the random draw: anything at or below
      // zero always keeps the item, and anything at or above one always culls it.
      if (probability <= 0) {
        cull[i] = false;
        continue;
      }
      if (probability >= 1) {
        cull[i] = true;
        continue;
      }

      // For example, with probability 0.3 a draw of 0.25 culls the item and a draw of 0.7 keeps
      // it.
      cull[i] = probability > randoms[i];
    }

    // True entries are removed, which matches the input's convention that zero keeps and one
    // culls.
    access.SetTwig(0, twigIn.RemovePattern(cull, RemovalMethod.RemoveWhenTrue));
    access.SetTwig(1, cull);
  }
}

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace MathsComponents;

/// <summary>
/// Implements a component that can check whether all values in a list of boolean states
/// are true (or null, which are treated as if they don't say anything about the nothingness of truth)
/// </summary>
[IoId("00000000-1f2e-469b-982a-ed78ee4016b7")]
[Author("JordanP")]
public sealed class CheckAllTrue : Component
{
  /// <summary>
  /// Create a new "True For All" component.
  /// </summary>
  public CheckAllTrue()
    : base(new Nomen("True For All", "Check whether every state in a list of booleans equals true.",
      "Maths", "Operator"))
  { }

  /// <summary>
  /// Create the True For All component for deserialisation.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public CheckAllTrue(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The default list holds both false and true values, so out of the box the output is false.
    inputs.AddBoolean("States", "St", "Boolean states to inspect.", Access.Twig)
      .Set(false, false, true, true);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    // A null entry does not count against the result, so a list of only nulls yields true.
    outputs.AddBoolean("All True", "At", "True if all the input values are either true or null.", Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Attempt to gather the state inputs. If that fails, the component
    // should have had an error raised within the system, telling the
    // user what went wrong.
    access.GetTwig(0, out Twig<bool> states);

    // Handle the case where no states were given. In that case no
    // value is false, so the result below is true.
    if (states is not null)
    {
      // As soon as we find any input that is explicitly false, we
      // can short circuit the whole process.
      // NonNullItems skips the null entries.
      foreach (bool state in states.NonNullItems)
      {
        // Returns on the first false found. The entries after it are never inspected.
        if (!state)
        {
          // The early return skips the final SetItem, so exactly one output value is written.
          access.SetItem(0, false);
          return;
        }
      }
    }

    // If we ever reach this point, it means that none of the values
    // were false, therefore we can state our true characteristics.
    access.SetItem(0, true);
  }
}

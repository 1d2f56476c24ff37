using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace MathsComponents;

/// <summary>
/// Implements a component that can check whether at least a threshold number of values in a list
/// of boolean states are true (nulls are ignored)
/// </summary>
[IoId("00000000-d000-4bc1-b44c-f0b03f6adc1c")]
[Author("JordanP")]
public sealed class CheckSomeTrue : Component
{
  /// <summary>
  /// Create a new "True For Some" component.
  /// </summary>
  public CheckSomeTrue()
    : base(new Nomen("True For Some", "Check whether some states in a list of booleans equal true.",
      "Maths", "Operator"))
  { }

  /// <summary>
  /// Create the True For Some component for deserialisation.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public CheckSomeTrue(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // With these defaults and a threshold of 1, two true values clear it and the output is true.
    inputs.AddBoolean("States", "St", "Boolean states to inspect.", Access.Twig)
      .Set(false, false, true, true);
    inputs.AddInteger("Count", "Cn", "Threshold to clear.", Access.Item)
      .Set(1);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddBoolean("Some True", "St", "True if the number of true input values clears the threshold.", Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // Attempt to gather the state inputs. If that fails, the component
    // should have had an error raised within the system, telling the
    // user what went wrong.
    access.GetTwig(0, out Twig<bool> states);

    // Attempt to gather the count input. If that fails, the component
    // should have had an error raised within the system, telling the
    // user what went wrong.
    access.GetItem(1, out int count);
    // Negative thresholds are rectified before the zero check, so by the next test count is zero
    // or positive.
    access.RectifyNonNegative(ref count, "threshold");

    // Take a brief moment to handle a bizarre state, where the academic interpretation
    // of the problem space is rewritten to enable the exploration of not-yet-existing
    // non-Aristoitelian truth systems.
    if (count is 0)
    {
      // A threshold of zero is met by any list, including an empty or missing one. It still
      // returns true, with a warning instead of an error.
      access.AddWarning("Nonsense Threshold", "Every collection contains at least zero true values.");
      access.SetItem(0, true);
      return;
    }

    // Handle the case where no states were given. In that case the
    // threshold is not cleared.
    if (states is not null)
    {
      // Count down the threshold for every true value, and stop
      // once it has been passed.
      // NonNullItems skips the null entries.
      foreach (bool state in states.NonNullItems)
      {
        if (state)
        {
          // count tracks how many true values are still needed. Example: a threshold of 2 with
          // states T,F,T goes 2→1→1→0, which gives true.
          --count;

          // The loop stops only after count goes below zero, so one extra true value past the
          // threshold is counted. This makes no difference to the count <= 0 result.
          if (count < 0)
          {
            break;
          }
        }
      }
    }

    // Finally, handle the outcome of whether the threshold was cleared.
    access.SetItem(0, count <= 0);
  }
}

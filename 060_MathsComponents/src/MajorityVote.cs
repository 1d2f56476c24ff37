using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.Undo;

namespace MathsComponents;

/// <summary>
/// Implements a component that can determine how many true values were given to the component
/// as the input, and decide whether or not that amount is higher than the number of false values.
/// In the case of a tie, the component will report an error.
/// </summary>
[IoId("00000000-f1e6-4eac-9cae-785550da3a10")]
[Author("JordanP")]
public sealed class MajorityVote : Component
{
  /// <summary>
  /// Create a new "Majority Vote" component.
  /// </summary>
  public MajorityVote()
    : base(new Nomen("Majority Vote", "Adopt the majority vote amongst a set of boolean inputs.",
      "Maths", "Operator"))
  { }

  /// <summary>
  /// Create the Majority Vote component for deserialisation.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public MajorityVote(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // Three default votes, T,F,T, give a net +1, so the default result is true. An odd count
    // avoids a tie out of the box.
    inputs.AddBoolean("", "", "", Access.Item).Set(true);
    inputs.AddBoolean("", "", "", Access.Item).Set(false);
    inputs.AddBoolean("", "", "", Access.Item).Set(true);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddBoolean("Result", "Rs", "Majority vote amongst all inputs.", Access.Item);
  }

  /// <inheritdoc />
  public override bool CanCreateParameter(Side side, int index)
  {
    // Only inputs can be added. The single output is fixed.
    return side is Side.Input;
  }

  /// <inheritdoc />
  public override bool CanRemoveParameter(Side side, int index)
  {
    // We never remove the last input.
    return side is Side.Input && this.Parameters.InputCount > 1;
  }

  /// <inheritdoc />
  public override void DoCreateParameter(Side side, int index, ActionList undo)
  {
    // Added votes are variably optional, so an empty vote input does not block the solution.
    BooleanParameter param = new(Nomen.Empty)
    {
      Requirement = Requirement.MayBeMissing
    };
    this.Parameters.AddInput(param, index, undo);
  }

  /// <inheritdoc />
  public override void VariableParameterMaintenance()
  {
    for (int i = 0; i < this.Parameters.InputCount; i++)
    {
      IParameter p = this.Parameters.Input(i);
      // Names are reassigned by position after each add or remove, so the numbering stays 1..n
      // with no gaps.
      p.FallbackName = $"V{i + 1}";
      p.ModifyNameAndInfo($"Vote {i + 1}",
        $"{(i + 1).ToEnglishOrdinal()} vote to consider. If not specified, this input will be ignored.");
    }
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // We store the result as an integer, because the data may be null which is a third truth state,
    // and those values won't contribute to an increase or a decrease. You could instead create two
    // behaviours, one where null means true, and one where null means false and then the playing field would favour
    // those sides respectively. With the implementation, we say a null input is contribute to no side.
    int result = 0;
    // The net tally adds one for each true and subtracts one for each false, and nulls are
    // skipped. Example: T,T,F,null gives +1, which means true.
    for (int i = 0; i < access.CountIn; i++)
    {
      // We don't do anything if we can't extract a boolean from the value.
      if (!access.GetItem(i, out bool thisVoteValue))
      {
        continue;
      }

      // Add to the pro numbers or the con numbers
      if (thisVoteValue)
      {
        result += 1;
      }
      else
      {
        result -= 1;
      }
    }

    // Check first for errors
    if (result == 0)
    {
      // A tie, including all inputs being null, produces no output value.
      access.AddError("Hung Vote", $"An equal number of TRUE and FALSE values were recorded and no majority emerges.");
      return;
    }

    // result is nonzero here, so >= 0 behaves the same as > 0.
    access.SetItem(0, result >= 0);
  }
}

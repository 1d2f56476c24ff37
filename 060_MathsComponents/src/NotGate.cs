using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace MathsComponents;

/// <summary>
/// Implements basic logic gate with an inversion operator and 1 boolean input.
/// </summary>
/// <seealso cref="LogicGateComponent">For the logic gate with an operator.</seealso>
[IoId("00000000-90e3-47e6-a3f9-ff42fb93ce14")]
[Author("JordanP")]
public sealed class NotGate : Component
{
  /// <summary>
  /// Create a new "Not" component.
  /// </summary>
  public NotGate()
    : base(
      new Nomen("NOT Gate",
        "Apply the NOT operator to a boolean value.",
        "Maths", "Operator"))
  { }

  /// <summary>
  /// Create the Not Gate component for deserialisation.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public NotGate(IReader reader) : base(reader)
  { }

  /// <inheritdoc />
  protected override void AddInputs(InputAdder inputs)
  {
    // The NOT operation takes a single value.
    // This symbolizes that this parameter should only be sent a
    // single value rather than a tree or a list.
    inputs.AddBoolean("Operand", "A", "Boolean operand to invert.", Access.Item)
      .Set(true);
  }

  /// <inheritdoc />
  protected override void AddOutputs(OutputAdder outputs)
  {
    // One response will be given by the calculation. The boolean value
    // is the most fundamental possible result a logical operator can yield.
    outputs.AddBoolean("Result", "¬A", "Inverse of A.", Access.Item);
  }

  /// <inheritdoc />
  protected override void Process(IDataAccess access)
  {
    // A missing input is treated as false, so the output is then true.
    if (!access.GetItem(0, out bool state))
    {
      state = false;
    }

    access.SetItem(0, !state);
  }
}

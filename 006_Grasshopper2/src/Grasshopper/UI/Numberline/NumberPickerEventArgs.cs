using System;

// ReSharper disable ArrangeTypeModifiers

// ReSharper disable CompareOfFloatsByEqualityOperator

// ReSharper disable FunctionComplexityOverflow
namespace Grasshopper.UI.Numberline
{
  public sealed class NumberPickerEventArgs : EventArgs
  {
    public NumberPickerEventArgs (NumberPicker picker)
    {
      // A picker is required; null is rejected when the arguments are created.
      Picker = picker ?? throw new ArgumentNullException(nameof(picker));
    }

    public NumberPicker Picker { get; }
  }
}

using System;

namespace Grasshopper2.UI.Numberline
{
  /// <summary>
  /// Event data for number picker events; it always carries a non-null picker.
  /// </summary>
  public sealed class NumberPickerEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="NumberPickerEventArgs"/> class.
    /// </summary>
    /// <param name="picker" />
    public NumberPickerEventArgs(NumberPicker picker)
    {
      // A null picker is rejected here, so handlers can use Picker without a null check.
      Picker = picker ?? throw new ArgumentNullException(nameof(picker));
    }
    /// <summary>
    /// Gets the <see cref="UI.Numberline.NumberPicker"/> instance that generated this event.
    /// </summary>
    public NumberPicker Picker { get; }
  }
}

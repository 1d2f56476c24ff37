using System;

namespace Grasshopper2.UI.ColourPicker
{
  /// <summary>Provides data for <see cref="ColourPicker.ColourChanged"/> event.</summary>
  public sealed class ColourPickerColourChangedEventArgs : EventArgs
  {
    /// <summary>Initializes a new instance of the <see cref="ColourPickerColourChangedEventArgs"/> class.</summary>
    /// <param name="label">The map label that was changed.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="label"/> is <c>null</c>.
    /// </exception>
    public ColourPickerColourChangedEventArgs(ColourLabel label)
    {
      // A null label is rejected here so handlers can read Label without checking for null.
      Label = label ?? throw new ArgumentNullException(nameof(label));
    }

    /// <summary>Gets the label that was changed.</summary>
    /// <value>The label that was changed.</value>
    public ColourLabel Label { get; }
  }
}

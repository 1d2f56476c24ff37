/*
 * Carries the ColourLabel of a colour picker change as event data, rejecting a null label at
 * construction.
 */
using System;

namespace Grasshopper.UI.ColourPicker
{
  public sealed class ColourPickerColourChangedEventArgs : EventArgs
  {
    public ColourPickerColourChangedEventArgs(ColourLabel label)
    {
      Label = label ?? throw new ArgumentNullException(nameof(label));
    }

    public ColourLabel Label { get; }
  }
}

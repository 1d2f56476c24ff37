/*
 * Carries the slider that raised the event, and rejects a null slider.
 */
using System;

namespace Grasshopper2.UI.Slider
{
  public sealed class SliderEventArgs : EventArgs
  {
    public SliderEventArgs(Slider slider)
    {
      Slider = slider ?? throw new ArgumentNullException(nameof(slider));
    }

    public Slider Slider { get; }
  }
}

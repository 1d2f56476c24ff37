// Stand-in for the older node editor's SDK: raised when a slider's value changes.
using System;

namespace Grasshopper.GUI.Base
{
  public class GH_SliderEventArgs : EventArgs
  {
    public GH_SliderEventArgs(GH_SliderBase slider)
    {
      Slider = slider;
    }

    public GH_SliderBase Slider { get; }
  }
}

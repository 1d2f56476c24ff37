/*
 * Flags choosing which picker parts are shown; each preset ORs single bits together.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.UI.ColourPicker
{
  // PickerLayout provides the different layout modes for the ColourPicker.
  [Flags]
  public enum PickerLayout
  {
    ChannelSliders = 1,
    AlphaSlider = 2, 
    ModelButtons = 4,
    ModelName = 8,
    ColourCode = 16,
    AcceptRevert = 32,
    ContextualModel = 64,
    /// <summary>
    /// Minimum is zero, meaning no flag is set.
    /// </summary>
    Minimum = 0,
    /// <summary>
    /// Maximum is 63 and leaves out ContextualModel (64), so only the two Contextual presets hold
    /// that bit: Contextual is 125, ContextualWithAlpha 127.
    /// </summary>
    Maximum = ChannelSliders | AlphaSlider | ModelButtons | ModelName | ColourCode | AcceptRevert,
    Default = ChannelSliders | ModelButtons | ModelName | ColourCode | AcceptRevert,
    /// <summary>
    /// This equals Maximum (63), so the two names share one value.
    /// </summary>
    DefaultWithAlpha = ChannelSliders | AlphaSlider | ModelButtons | ModelName | ColourCode | AcceptRevert,
    Contextual = ChannelSliders | ModelButtons | ModelName | ColourCode | ContextualModel | AcceptRevert,
    ContextualWithAlpha = ChannelSliders | AlphaSlider | ModelButtons | ModelName | ColourCode | ContextualModel | AcceptRevert,
  }
}

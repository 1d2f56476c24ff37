/*
 * Combinable icon state flags with two masks.
 */
using System;

namespace RhinoCodeEditor.UI;

[Flags]
public enum IconStyle : int
{
  Default = 0x00,
  Toggled = 0x01,
  Errored = 0x02,
  Hover = 0x0100,
  Off = 0x0200,

  /// <summary>
  /// The low byte holds the kind and the high byte holds overlays; for example, Toggled | Hover
  /// gives 0x0101, which masks to Toggled and Hover.
  /// </summary>
  KindsMask = 0x00FF,
  OverlaysMask = 0xFF00
}

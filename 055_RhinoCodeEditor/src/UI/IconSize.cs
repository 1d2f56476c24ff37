/*
 * Named icon size presets.
 */
namespace RhinoCodeEditor.UI;

public enum IconSize
{
  Default = 0,
  Compact = 1,
  Menu = 2
}

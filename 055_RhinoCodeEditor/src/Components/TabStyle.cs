/*
 * Selects whether a tab shows an icon, text, or both.
 */
using Rhino.Runtime.Code.Editor.Aspects;

namespace RhinoCodeEditor.Components;

public enum TabStyle
{
  IconOnly = 0,
  IconAndText = 1,
  TextOnly = 2
}

/*
 * A menu controller that exposes a ButtonMenuItem and a refresh taking a theme.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface IControlMenu
{
    ButtonMenuItem MenuItem { get; }
    void Refresh(Theme theme);
}

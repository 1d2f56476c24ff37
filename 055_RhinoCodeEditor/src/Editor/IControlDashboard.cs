/*
 * A dashboard that exposes its Eto Panel and a refresh taking a theme and a compact flag.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface IControlDashboard
{
    Panel Panel { get; }
    void Refresh(Theme theme, bool compact);
}

/*
 * A control that declares a StyleScope and refreshes its style from an RCE.
 */
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface IStyledControl
{
    StyleScope StyleScope { get; }
    void UpdateStyle(RCE rce);
}

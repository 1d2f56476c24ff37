/*
 * A control that declares a StateScope and refreshes its state from an RCE.
 */
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface IStatedControl
{
    StateScope StateScope { get; }
    void UpdateState(RCE rce);
}

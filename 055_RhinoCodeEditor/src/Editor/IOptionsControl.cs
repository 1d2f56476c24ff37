/*
 * A control that declares an OptionsScope and refreshes its options from an RCE.
 */
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Editor;

interface IOptionsControl
{
    OptionsScope OptionsScope { get; }
    void UpdateOptions(RCE rce);
}

using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
}

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
}

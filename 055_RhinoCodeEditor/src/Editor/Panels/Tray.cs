namespace RhinoCodeEditor.Editor.Panels
{
}

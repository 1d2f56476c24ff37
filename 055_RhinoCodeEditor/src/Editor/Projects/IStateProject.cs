namespace RhinoCodeEditor.Editor.Projects
{
}

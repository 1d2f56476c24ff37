/*
 * Editor backed by a web view that can toggle a developer mode.
 */
namespace RhinoCodeEditor.Editor
{
  interface IWebViewEditor
  {
    void ToggleDevMode();
  }
}

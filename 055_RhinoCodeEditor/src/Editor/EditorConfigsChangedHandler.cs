/*
 * A callback with no arguments that signals a change to the editor configs.
 */
namespace RhinoCodeEditor.Editor;

delegate void EditorConfigsChangedHandler();

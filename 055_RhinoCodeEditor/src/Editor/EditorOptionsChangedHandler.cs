/*
 * A callback with no arguments that signals a change to the editor options.
 */
namespace RhinoCodeEditor.Editor;

delegate void EditorOptionsChangedHandler();

/*
 * A callback that names an editor group and a workspace by Guid for a group execution.
 */
namespace RhinoCodeEditor.Editor;

delegate void EditorGroupExecuteHandler(Guid groupId, Guid workspaceId);

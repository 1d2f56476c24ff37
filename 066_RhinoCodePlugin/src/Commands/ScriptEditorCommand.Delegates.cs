/*
 * Delegate signatures for editor close and open notifications; the open one carries the editor's
 * view model.
 */
using RhinoCodePlatform.PriviZa.Editor;

namespace RhinoCodePlugin.Commands;

public delegate void ScriptEditorClosed();
public delegate void ScriptEditorOpened(StandaloneEditorVM model);

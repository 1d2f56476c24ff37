namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// A switch command bound to an editor.
/// </summary>
public interface IEditorSwitchCommand<TMode> : ISwitchCommand<TMode>, IEditorCommand
{
}

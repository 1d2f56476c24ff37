namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// A toggle command bound to an editor.
/// </summary>
public interface IEditorToggleCommand : IToggleCommand, IEditorCommand
{
}

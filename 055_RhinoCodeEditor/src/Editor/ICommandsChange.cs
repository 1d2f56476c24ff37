/*
 * A command change record with an Id and a flag saying whether the commands changed.
 */
namespace RhinoCodeEditor.Editor;

interface ICommandsChange : IPropertyChange<CommandsScope>
{
    Guid Id { get; }
    bool CommandsChanged { get; }
}

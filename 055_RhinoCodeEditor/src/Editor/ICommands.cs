/*
 * A command registry whose changes are observed by CommandsScope. It enumerates BaseCommand
 * instances, finds them by type or string id and runs them asynchronously. It also attaches and
 * detaches commands and binds or unbinds a BoundCommand to a command id.
 */
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor;

interface ICommands : IProperty<CommandsScope, ICommandsChange>, IEnumerable<BaseCommand>
{
    IEnumerable<BaseCommand> QueryActive<TCommand>() where TCommand : BaseCommand;
    IEnumerable<BaseCommand> Query<TCommand>() where TCommand : BaseCommand;
    /// <summary>
    /// Returns the command typed as TCommand, whereas the Query methods yield BaseCommand items.
    /// </summary>
    TCommand Find<TCommand>() where TCommand : BaseCommand;
    BaseCommand Find(string commandId);
    Task Execute<TCommand>() where TCommand : BaseCommand;
    Task Execute(string commandId);
    Task Execute(BaseCommand command);
    void Attach(BaseCommand command);
    void Detach(BaseCommand command);
    void BindCommand(string commandId, BoundCommand boundCommand);
    void UnbindCommand(string commandId);
    void ClearBindings();
}

/*
 * Defines editor commands through identity and display texts, a group and an exposure level, key
 * bindings, locked and can-execute state, and asynchronous execution with or without a
 * cancellation token. The generic form adds execution with arguments.
 */
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;

namespace Rhino.Runtime.Code.Editor.Commands;

/// <summary>
/// Members run from Public to Hidden in declared order, with values 0 through 3.
/// </summary>
public enum CommandExposure
{
    Public,
    Developer,
    Tester,
    Hidden
}

public interface ICommand : IBinder
{
    string Id { get; }
    string Title { get; }
    string LongTitle { get; }
    string Description { get; }
    string Group { get; }
    CommandExposure Exposure { get; }
    CommandKeys Keys { get; }
    bool CanExecute { get; }
    bool Locked { get; set; }
    Task Execute();
    Task Execute(CancellationToken token);
    /// <summary>
    /// Keys can be bound directly or taken from a key options aspect.
    /// </summary>
    void BindKeys(CommandKeys keys);
    void BindKeys(IKeyOptionsAspect keys);
    bool Passes(string filter);
}

public interface ICommand<TArgs> : ICommand
{
   Task Execute(TArgs args, CancellationToken token);

   /// <summary>
   /// Executes with <paramref name="args"/> and no cancellation.
   /// </summary>
   Task Execute(TArgs args) => Execute(args, CancellationToken.None);
}

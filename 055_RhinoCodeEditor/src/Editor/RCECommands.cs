/*
 * Collects the editor's commands and runs them against one RCE instance. Each instance creates one
 * object of every concrete BaseCommand type that carries CommandIdAttribute and subscribes to its
 * Executed event, so raising Executed runs the command through ExecuteCommand. Bound commands
 * either attach to an existing command with the same id or are kept as standalone entries that
 * enumerate after the builtins, so lookups by type or id find builtins first. Errors during
 * execution are logged and shown to the user instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime.Code;
using Rhino.UI;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Editor.Commands;

namespace RhinoCodeEditor.Editor;

internal sealed class RCECommands : Property<CommandsScope, ICommandsChange>, ICommands
{
  public delegate void CommandExecutedEvent(BaseCommand command);

  /// <summary>
  /// The LINQ query is deferred, so the assembly scan and filtering run each time it is enumerated,
  /// which happens once per constructed RCECommands.
  /// </summary>
  private static readonly IEnumerable<Type> s_commandTypes = typeof(RCECommands)
    .Assembly.GetTypes()
    .Where(t => !t.IsAbstract)
    .Where(t => typeof(BaseCommand).IsAssignableFrom(t))
    .Where(t => t.GetCustomAttributes(typeof(CommandIdAttribute), false).Length > 0);

  private readonly List<BaseCommand> _builtinCommands = [];
  private readonly List<BoundCommand> _boundCommands = [];
  private readonly CommandsChange _change = new();
  private RCE _rce;

  public RCECommands(RCE rce)
  {
    _rce = rce;

    foreach (var type in s_commandTypes)
    {
      // Activator.CreateInstance needs a public parameterless constructor; a command type without
      // one throws here and the constructor fails.
      var command = (BaseCommand)Activator.CreateInstance(type);
      command.Executed += OnCommandExecuted;
      _builtinCommands.Add(command);
    }
  }

  /// <summary>
  /// Runs as async void, so nothing awaits it; the sender must be a BaseCommand, and ExecuteCommand
  /// catches its own exceptions.
  /// </summary>
  private async void OnCommandExecuted(object sender, EventArgs args)
  {
    await ExecuteCommand(_rce, (BaseCommand)sender);
  }

  public override ICommandsChange CurrentChange => _change;

  /// <summary>
  /// Enumerates builtins, then standalone bound commands, keeping only public, unlocked commands of
  /// the requested type.
  /// </summary>
  public IEnumerable<BaseCommand> QueryActive<TCommand>() where TCommand : BaseCommand =>
    this.Where(c => c is TCommand { IsPublicCommand: true, IsLocked: false });

  public IEnumerable<BaseCommand> Query<TCommand>() where TCommand : BaseCommand =>
    this.Where(c => c is TCommand { IsLocked: false });

  public TCommand Find<TCommand>() where TCommand : BaseCommand =>
    this.FirstOrDefault(static c => c is TCommand) as TCommand;

  /// <summary>
  /// String equality here is ordinal and case-sensitive; returns null when no command matches.
  /// </summary>
  public BaseCommand Find(string commandId) =>
    this.FirstOrDefault(c => c.ID == commandId);

  public Task Execute<TCommand>() where TCommand : BaseCommand
  {
    var command = Find<TCommand>();
    return command is not null ? ExecuteCommand(_rce, command) : Task.CompletedTask;
  }

  public Task Execute(string commandId)
  {
    var command = Find(commandId);
    return command is not null ? ExecuteCommand(_rce, command) : Task.CompletedTask;
  }

  public Task Execute(BaseCommand command) => ExecuteCommand(_rce, command);

  /// <summary>
  ///   Register the command event
  /// </summary>
  public void Attach(BaseCommand command)
  {
    command.Executed += OnCommandExecuted;
  }

  /// <summary>
  ///   Unregister the command event
  /// </summary>
  public void Detach(BaseCommand command)
  {
    command.Executed -= OnCommandExecuted;
  }

  private static async Task ExecuteCommand(RCE rce, BaseCommand command)
  {
    try
    {
      // A command that has a binding but does not handle it itself hands execution entirely to the
      // bound command, and its own ExecuteWith is skipped.
      if (!command.HandlesBoundCommand && command.HasBoundCommand)
      {
        // Execute bound command
        await command.BoundCommand.ExecuteWith(rce);
        return;
      }

      await command.ExecuteWith(rce);
    }
    catch (Exception ex)
    {
      // The full exception goes to the log, while the user sees only a localized message naming
      // the command's title.
      RhinoCode.Logger.Error($"Error occured running editor command | {ex}");
      rce.NotifyError(string.Format(Localization.LocalizeString("Error occured in command \"{0}\"", 323),
        command.Title));
    }
  }

  /// <summary>
  ///   Bind a command to a builtin command.
  /// </summary>
  public void BindCommand(string commandId, BoundCommand boundCommand)
  {
    // Find also searches standalone bound commands, so a match may be either a builtin or an
    // earlier bound entry; with no match the bound command is added as its own entry and
    // subscribed.
    var command = Find(commandId);
    if (command is not null)
    {
      command.BindCommand(boundCommand);
      return;
    }

    _boundCommands.Add(boundCommand);
    Attach(boundCommand);
  }

  /// <summary>
  ///   Unbind bound command from a builtin command.
  /// </summary>
  public void UnbindCommand(string commandId)
  {
    var command = Find(commandId);
    // A standalone bound entry is removed and unsubscribed; for any other command only its binding
    // is removed, and an unknown id does nothing.
    if (command is BoundCommand boundCommand)
    {
      _boundCommands.Remove(boundCommand);
      Detach(boundCommand);
      return;
    }

    command?.RemoveBoundCommand();
  }

  /// <summary>
  ///   Clears all bound commands.
  /// </summary>
  public void ClearBindings()
  {
    // Builtins keep their Executed subscription; only their bindings are dropped.
    _builtinCommands.ForEach(c => { c.RemoveBoundCommand(); });

    _boundCommands.ForEach(c => { Detach(c); });

    _boundCommands.Clear();
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      ClearBindings();
      _boundCommands.Clear();
      _builtinCommands.Clear();
      // Cleared so the disposed instance no longer holds the editor.
      _rce = null!;
    }

    base.Dispose(disposing);
  }

  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

  /// <summary>
  /// Yields directly from the live lists, so binding or unbinding while an enumeration is in
  /// progress makes List throw InvalidOperationException.
  /// </summary>
  public IEnumerator<BaseCommand> GetEnumerator()
  {
    foreach (var cmd in _builtinCommands)
      yield return cmd;

    foreach (var cmd in _boundCommands)
      yield return cmd;
  }

  /// <summary>
  /// Scope only grows through bitwise OR; assigning CommandsChanged any value marks Any.
  /// </summary>
  private sealed class CommandsChange : PropertyChange<CommandsScope>, ICommandsChange
  {
    public override CommandsScope Scope { get; protected set; }

    private bool _commands;

    public bool CommandsChanged
    {
      get => _commands;
      set
      {
        _commands = value;
        Scope |= CommandsScope.Any;
      }
    }

    public CommandsChange()
    {
      Scope = CommandsScope.Any;
    }

    public override void SetScope(CommandsScope scope) => Scope |= scope;

    public override void Reset()
    {
      base.Reset();
      _commands = false;
    }
  }
}

/*
 * A menu item that mirrors a command: assigning Command copies its title, description, shortcut
 * keys and executability into the item's text, tooltip, shortcut, enabled state and icon. Bindings
 * on Command's id, title, description and executability keep the item in step afterwards. The icon
 * comes from the current theme, in a style chosen from executability and, for the toggle variant,
 * the command's mode. A click queues execution on the UI thread, and window commands receive their
 * parent window. Disposing clears Command, which resets the item to empty.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;

using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Components
{
  public abstract class CommandButtonMenu<TCommand> : BaseButtonMenuItem
    where TCommand : class, ICommand
  {
    protected TCommand m_command;

    public BindableBinding<CommandButtonMenu<TCommand>, TCommand> CommandBinding =>
     new BindableBinding<CommandButtonMenu<TCommand>, TCommand>(this, Binding.Property<TCommand>("Command"));

    public TCommand Command
    {
      get => m_command;
      set
      {
        // Reassigning the same command is ignored, so the display is not recomputed and no change
        // notification fires.
        if (m_command == value)
          return;
        EndCommand(m_command);
        m_command = value;
        // BeginCommand applies the new command's state at once; the notification that follows lets
        // the property bindings move to the new command's members.
        BeginCommand(m_command);
        OnPropertyChanged("Command");
      }
    }

    public bool HasCommand => !(m_command is null);

    public BindableBinding<CommandButtonMenu<TCommand>, bool> VisibleBinding =>
     new BindableBinding<CommandButtonMenu<TCommand>, bool>(this, Binding.Property<bool>("Visible"));

    public CommandButtonMenu()
    {
      // The getter is null, so each binding here only pushes values from the command into its
      // delegate; a change of command id refreshes the icon because icons are looked up per
      // command.
      this.Bind
      (
        Binding.Delegate<CommandButtonMenu<TCommand>, string>
        (
          null, setValue: (c, id) => SetImage()
        ),
        this,
        Binding.Property<CommandButtonMenu<TCommand>, string>
        (
          m => m.Command.Id
        )
      );

      this.Bind
      (
        Binding.Delegate<CommandButtonMenu<TCommand>, string>
        (
          null, setValue: (c, title) => c.OnCommandTitleChanged(title)
        ),
        this,
        Binding.Property<CommandButtonMenu<TCommand>, string>
        (
          m => m.Command.Title
        )
      );

      this.Bind
      (
        Binding.Delegate<CommandButtonMenu<TCommand>, string>
        (
          null, setValue: (c, desc) => c.OnCommandDescriptionChanged(desc)
        ),
        this,
        Binding.Property<CommandButtonMenu<TCommand>, string>
        (
          m => m.Command.Description
        )
      );

      this.Bind
      (
        Binding.Delegate<CommandButtonMenu<TCommand>, bool>
        (
          null, setValue: (c, ce) => c.OnCommandCanExecuteChanged(ce)
        ),
        this,
        Binding.Property<CommandButtonMenu<TCommand>, bool>
        (
          m => m.Command.CanExecute
        )
      );
    }

    protected override void OnThemeChanged() =>
      SetImage();

    /// <summary>
    /// Off covers both a null command and one that cannot execute.
    /// </summary>
    protected virtual IconStyle GetStyle() =>
      Command?.CanExecute ?? false ? IconStyle.Default : IconStyle.Off;

    protected void OnCommandTitleChanged(string title) =>
      Text = title;

    protected void OnCommandDescriptionChanged(string description) =>
      ToolTip = description;

    protected void OnCommandCanExecuteChanged(bool canExec)
    {
      Enabled = canExec;
      SetImage();
    }

    /// <summary>
    /// Only ShortKeys carry a key combination; any other CommandKeys value clears the shortcut.
    /// </summary>
    protected void OnCommandKeysChanged(CommandKeys keys) =>
      Shortcut = (keys as ShortKeys)?.Keys ?? Keys.None;

    protected void SetImage()
    {
      Icon i;
      // With no theme, or no icon for this command and style, the image is cleared rather than
      // left stale.
      if (Theme?.TryGetIcon(m_command, out i, GetStyle(), IconSize.Menu) ?? false)
        Image = i;
      else
        Image = null;
    }

    /// <summary>
    /// A null command leaves the item with empty text and tooltip, no shortcut and disabled.
    /// </summary>
    protected void BeginCommand(TCommand command)
    {
      if (!(command is null))
      {
        var c = (TCommand)command;
        OnCommandTitleChanged(c.Title);
        OnCommandDescriptionChanged(c.Description);
        OnCommandKeysChanged(c.Keys);
        OnCommandCanExecuteChanged(c.CanExecute);
      }
      else
      {
        OnCommandTitleChanged(string.Empty);
        OnCommandDescriptionChanged(string.Empty);
        OnCommandKeysChanged(CommandKeys.None);
        OnCommandCanExecuteChanged(false);
      }
    }

    protected void EndCommand(TCommand a)
    {

    }

    protected override async void OnClick(EventArgs e)
    {
      try
      {
        // The try covers only queuing the call; the command itself runs later from the UI loop.
        Application.Instance.AsyncInvoke(async () => await ExecuteCommand());
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error on running command from menu | {ex}");
      }
    }

    protected async Task ExecuteCommand()
    {
      // Window commands need the window that owns this item, found by walking up its parents;
      // other commands run with no arguments.
      if (Command is IWindowCommand wCommand)
      {
        var window = this.FindParent<Window>();
        await wCommand.Execute(window, CancellationToken.None);
        return;
      }
      else
        await Command?.Execute();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Going through the setter runs BeginCommand with null, which resets text, tooltip,
        // shortcut and enabled state.
        Command = null;
      }
      base.Dispose(disposing);
    }
  }

  public class CommandButtonMenu : CommandButtonMenu<ICommand>
  {
  }

  public class CommandToggleButtonMenu : CommandButtonMenu<IToggleCommand>
  {
    protected bool m_toggled;

    public CommandToggleButtonMenu()
    {
      // Adds a binding on the command's Mode, so the toggled icon follows the command.
      this.Bind
      (
        Binding.Delegate<CommandToggleButtonMenu, bool>
        (
          null, setValue: (c, m) => c.OnCommandModeChanged(m)
        ),
        this,
        Binding.Property<CommandToggleButtonMenu, bool>
        (
          m => m.Command.Mode
        )
      );
    }

    protected virtual void OnCommandModeChanged(bool mode)
    {
      m_toggled = mode;
      SetImage();
    }

    /// <summary>
    /// Can execute and toggled gives Toggled, can execute and untoggled gives Default, and a null
    /// or non-executable command gives Off.
    /// </summary>
    protected override IconStyle GetStyle() =>
      Command?.CanExecute ?? false ? m_toggled ? IconStyle.Toggled : IconStyle.Default : IconStyle.Off;
  }
}

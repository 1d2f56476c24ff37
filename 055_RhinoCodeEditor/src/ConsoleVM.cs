/*
 * Provides the view model for a log console that either follows the shared script logger's text or
 * shows fixed contents given at construction. Its four commands (errors-only filter, save, copy,
 * clear) are created and bound to the console at construction. Each command watches console
 * properties such as LevelFilter, HasText and HasSelectedText and recomputes its enabled state,
 * title or toggle mode when they change. The main and context menus are built from the save, copy
 * and clear commands. Disposing the console disposes every command before the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;

using Eto.Forms;

using Rhino;
using Rhino.UI;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Logging;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands;
using Rhino.Runtime.Code.Editor.Aspects;
namespace RhinoCodeEditor
{
  using Aspects;
  using Commands;
  using UI;

  public class ConsoleVM : Rhino.Runtime.Code.Editor.Console, IConsole
  {
    /// <summary>
    /// The setter maps null to an empty string and raises a change notification only when the
    /// stored value actually differs.
    /// </summary>
    public string Header
    {
      get => m_header;
      protected set
      {
        string header = value ?? string.Empty;
        if (m_header != header)
        {
          m_header = header;
          OnPropertyChanged(nameof(Header));
        }
      }
    }

    protected string s_defaultTitle = Localization.LocalizeString("Console", 923);
    protected string s_defaultHeader = Localization.LocalizeString("Logs", 924);
    protected string m_header = string.Empty;

    /// <summary>
    /// Starts from the shared logger's current text and uses the default title and header.
    /// </summary>
    public ConsoleVM() : base(RhinoCode.Logger.Text)
    {
      Title = s_defaultTitle;
      Header = s_defaultHeader;
      BindCommands();
    }

    /// <summary>
    /// Turning CanListen off keeps the given contents fixed. A null header falls back to the
    /// default header before the setter's own null-to-empty mapping applies.
    /// </summary>
    public ConsoleVM(string header, string contents) : base(contents)
    {
      CanListen = false;
      Title = s_defaultTitle;
      Header = header ?? s_defaultHeader;
      BindCommands();
    }

    #region Menus
    /// <summary>
    /// Yields exactly one menu, and a new menu object is built on each enumeration.
    /// </summary>
    public System.Collections.Generic.IEnumerable<IGroupMenu> GetMainMenu()
    {
      yield return CreateLogsMenu();
    }

    public IGroupMenu GetContextMenu()
    {
      return CreateLogsMenu();
    }
    #endregion

    #region Initialization
    /// <summary>
    /// Base-class event callbacks routed through here are queued onto the Eto UI thread without
    /// waiting for them to run.
    /// </summary>
    protected override void InvokeEvent(Action action)
    {
      Application.Instance.AsyncInvoke(action);
    }
    #endregion

    #region Commands
    /// <summary>
    /// Fills the command fields that CreateLogsMenu and Dispose read. Both constructors call this
    /// last, after Title and Header are set.
    /// </summary>
    protected void BindCommands()
    {
      ToggleErrorsOnlyCommand toggle = new ToggleErrorsOnlyCommand();
      toggle.Bind(this);
      m_toggleErrorsCmd = toggle;

      SaveCommand saveCmd = new SaveCommand();
      saveCmd.Bind(this);
      m_saveCmd = saveCmd;

      CopyCommand copyCmd = new CopyCommand();
      copyCmd.Bind(this);
      m_copyCmd = copyCmd;

      ClrsCommand clrsCmd = new ClrsCommand();
      clrsCmd.Bind(this);
      m_clrsCmd = clrsCmd;
    }
    #endregion

    #region Menus
    /// <summary>
    /// Only save, copy and clear go into the menu. The errors-only toggle is bound but never added
    /// here.
    /// </summary>
    protected IGroupMenu CreateLogsMenu()
    {
      CommandGroupMenu menu = new CommandGroupMenu("logConsole.context", s_defaultHeader);
      menu.Add(m_saveCmd, false);
      menu.AddSeparator(false);
      menu.Add(m_copyCmd, false);
      menu.Add(m_clrsCmd, false);

      return menu;
    }
    #endregion

    #region Resource Management
    /// <summary>
    /// Command disposal happens only on the explicit dispose path, before the base class releases
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        m_toggleErrorsCmd.Dispose();
        m_saveCmd.Dispose();
        m_copyCmd.Dispose();
        m_clrsCmd.Dispose();
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Commands
    [CommandIdentity("logConsole.toggleErrors", CommandExposure.Hidden)]
    public class ToggleErrorsOnlyCommand : AspectToggleCommand<IConsole>
    {
      protected readonly LogLevel m_level = LogLevel.Error;

      public ToggleErrorsOnlyCommand() : base(false)
      {
        Title = Localization.LocalizeString("Show Errors Only", 1425);
        Description = Localization.LocalizeString("Filter log messages and show errors only.", 1426);
        CanExecute = true;
      }

      public override void Bind(IConsole model)
      {
        base.Bind(model);
        // Rebinding on LevelFilter keeps Mode in step when the filter is changed from outside this
        // command.
        Bind<IConsole>(OnModelChanged, model, m => m.LevelFilter);
      }

      public override Task Switch(bool mode, CancellationToken token)
      {
        // Mode true sets the filter to Error, and mode false clears it to null so all levels show.
        m_model.LevelFilter = !mode ? null : m_level;
        return Task.CompletedTask;
      }

      protected virtual void OnModelChanged()
      {
        // Any filter level other than Error, including null, shows the toggle as off.
        Mode = m_model.LevelFilter == m_level;
      }
    }

    [CommandIdentity("logConsole.saveContents", CommandExposure.Hidden)]
    public class SaveCommand : AspectCommand<IConsole, Window>, IWindowCommand
    {
      /// <summary>
      /// One id per command instance, so every save failure from this command pushes a message with
      /// the same id.
      /// </summary>
      protected readonly Guid m_errId = Guid.NewGuid();
      protected string m_defaultLogsFileName = "ScriptEditor";
      public Keys Shortcut { get; } = UI.Extensions.Modifier | Eto.Forms.Keys.S;

      public SaveCommand() : base(default)
      {
        Title = Localization.LocalizeString("Save Contents", 913);
        Description = Localization.LocalizeString("Save log viewer contents into a log file", 914);
        Keys = new ShortKeys(Shortcut);
      }

      public override void Bind(IConsole model)
      {
        base.Bind(model);
        Bind<IConsole>(OnModelChanged, model, m => m.LevelFilter);
        Bind<IConsole>(OnModelChanged, model, m => m.HasText);
      }

      /// <summary>
      /// When no local storage site is available, the call returns without doing anything. A null
      /// storage from the save dialog also leaves nothing written.
      /// </summary>
      public override Task Execute(Window window, CancellationToken token)
      {
        IStorageSite site = RhinoCode.StorageSites.LocalSite<Form>();

        if (site is not null)
        {
          try
          {
            using (IStorageSiteContext ctx = site.Open(window, ThemeRegistry.Service.GetStorageSiteTheme()))
            {
              StorageExtensionFilter filter = new StorageExtensionFilter("Log File (*.log)", "log");
              IStorage storage = ctx.Store(filter, Localization.LocalizeString("Save Logs", 915), m_defaultLogsFileName);

              if (storage is not null)
                storage.Store(new StorageCharData(m_model.Text));
            }
          }
          catch (Exception ex)
          {
            // Failures are written to the logger and also pushed to the console's own message list
            // as a localized error.
            RhinoCode.Logger.Error($"Error opening logs | {ex}");
            m_model.Messages.Push(new Message(m_errId, Localization.LocalizeString("Error Saving Logs", 916), MessageKind.Error));
          }
        }

        return Task.CompletedTask;
      }

      protected virtual void OnModelChanged()
      {
        // Saving stays enabled while a level filter is active, even if the filtered view reports
        // no text.
        CanExecute = m_model.HasText || m_model.LevelFilter.HasValue;
      }
    }

    [CommandIdentity("logConsole.copyContents", CommandExposure.Hidden)]
    public class CopyCommand : AspectCommand<IConsole>
    {
      protected string m_copyContents = Localization.LocalizeString("Copy Contents", 917);
      protected string m_copySelected = Localization.LocalizeString("Copy Selected", 918);
      public Keys Shortcut { get; } = UI.Extensions.Modifier | Eto.Forms.Keys.C;

      public CopyCommand()
      {
        Title = Localization.LocalizeString("Copy Contents", 919);
        Description = Localization.LocalizeString("Copy log viewer contents", 920);
        Keys = new ShortKeys(Shortcut);
      }

      public override void Bind(IConsole model)
      {
        base.Bind(model);
        Bind<IConsole>(OnModelChanged, model, m => m.HasText);
        Bind<IConsole>(OnModelChanged, model, m => m.HasSelectedText);
      }

      public override Task Execute(CancellationToken token)
      {
        // A selection takes priority, so the whole contents are copied only when nothing is
        // selected.
        if (m_model.HasSelectedText)
          Clipboard.Instance.Text = m_model.SelectedText;
        else
          Clipboard.Instance.Text = m_model.Text;

        return Task.CompletedTask;
      }

      protected virtual void OnModelChanged()
      {
        CanExecute = m_model.HasText || m_model.HasSelectedText;
        // The title follows the selection state, for example "Copy Selected" while text is
        // selected and "Copy Contents" otherwise.
        Title = m_model.HasSelectedText ? m_copySelected : m_copyContents;
      }
    }

    [CommandIdentity("logConsole.clearContents", CommandExposure.Hidden)]
    public class ClrsCommand : AspectCommand<IConsole>
    {
      public Keys Shortcut { get; } = UI.Extensions.Modifier | Eto.Forms.Keys.X;

      public ClrsCommand()
      {
        Title = Localization.LocalizeString("Clear Logs", 921);
        Description = Localization.LocalizeString("Clear log viewer contents", 922);
        Keys = new ShortKeys(Shortcut);
      }

      public override void Bind(IConsole model)
      {
        base.Bind(model);
        // This binding receives the HasText value directly, so clearing the console disables this
        // command through the same binding.
        Bind<IConsole, bool>(v =>
        {
          CanExecute = v;
        }, model, m => m.HasText);
      }

      public override Task Execute(CancellationToken token)
      {
        m_model.Clear();
        return Task.CompletedTask;
      }
    }
    #endregion
  }
}

/*
 * Builds the editor's main menu bar and keeps it in step with the editor's state and style. On
 * each state update, the run item is switched into debug-continue mode while debugging, and menu
 * items tracked as Python-specific are shown or hidden depending on the open codes. On each style
 * update, styled child items are refreshed, and a control board menu is added at the front of the
 * bar or removed from it. SmartRunMenuItem picks one of three run commands, and PythonMenus shows
 * or hides its tracked items as a group.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Languages;
using Rhino.UI;

using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.UI;

using IState = RhinoCodeEditor.Editor.Commands.IState;
using EditorState = RhinoCodeEditor.Editor.Commands.EditorState;

#endregion

namespace RhinoCodeEditor.Editor.Menus;

sealed class MainMenuBar : CommandMenu, IStatedControl, IStyledControl
{
  readonly SmartRunMenuItem _runMenuItem;
  readonly bool _embedded;
  readonly PythonMenus _pythonMenus;

  /// <summary>
  /// True while the control board menu item sits at index 0 of Items, so UpdateStyle inserts it
  /// once and removes only what it inserted.
  /// </summary>
  bool _hasControlsMenu;

  #region Implemented Interfaces

  StateScope IStatedControl.StateScope { get; }

  void IStatedControl.UpdateState(RCE rce)
  {
    var state = rce.ActiveState;
    var cmds  = rce.ActiveCommands;

    // Only the debugging state puts the run item into continue mode; in every other state Refresh
    // chooses between debug-run and plain run.
    if (state.CurrentState == EditorState.DebuggingCode)
      _runMenuItem.InDebug = true;
    else
      _runMenuItem.InDebug = false;

    // With no open codes the Python items stay visible; otherwise they show only if at least one
    // code is Python, e.g. two C# codes plus one Python code keeps them visible.
    if (state.Codes.Any())
      _pythonMenus.ToggleMenus(state.Codes.Any(c => LanguageSpec.Python.Matches(c.Code.Language.Id)));
    else
      _pythonMenus.ToggleMenus(true);
  }

  #endregion

  #region Common code segments

  StyleScope IStyledControl.StyleScope { get; }

  void IStyledControl.UpdateStyle(RCE rce)
  {
    foreach (var item in Items.OfType<IStyledControl>())
      item.UpdateStyle(rce);

    // The quit item is restyled only when the editor is not embedded.
    if (!_embedded)
      (QuitItem as IStyledControl)?.UpdateStyle(rce);

    var controlBoard = rce.ActiveStyle.ControlBoard;
    if (controlBoard?.MenuController is { } menu)
    {
      // The first time a controller appears its item is inserted; later calls only re-theme it.
      if (!_hasControlsMenu)
      {
        _hasControlsMenu = true;
        Items.Insert(0, menu.MenuItem);
      }

      menu.Refresh(ThemeRegistry.ActiveTheme);
    }
    else if (_hasControlsMenu)
    {
      // Removing index 0 relies on the controls item still being first, so anything later inserted
      // at index 0 would be removed instead.
      _hasControlsMenu = false;
      Items.RemoveAt(0);
    }
  }

  #endregion

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      _runMenuItem?.Dispose();
      Items.Clear();
    }

    base.Dispose(disposing);
  }

  sealed class CommandSubMenu : RhinoCodeEditor.Menus.CommandSubMenu, IStyledControl
  {
    StyleScope IStyledControl.StyleScope { get; }

    void IStyledControl.UpdateStyle(RCE rce) => UpdateTheme();
  }

  /// <summary>
  /// An F5 item whose action, text, tooltip and icon follow one of three commands, plus a companion
  /// Ctrl+F5 item that always runs the plain run command.
  /// </summary>
  sealed class SmartRunMenuItem : ButtonMenuItem, IThemeable
  {
    readonly CodeRunCommand _runCommand;
    readonly CodeRunDebugCommand _runDebugCommand;
    readonly DebugContinueCommand _runDebugContinueCommand;

    public ButtonMenuItem RunNoDebugMenuItem { get; }

    BaseCommand _activeCmd;
    string _iconId;

    bool _inDebug;

    public SmartRunMenuItem(ICommands cmds)
    {
      RunNoDebugMenuItem = new ButtonMenuItem
      {
        Text = Localization.LocalizeString("Run Without Debugging", 689),
        ToolTip = Localization.LocalizeString("Run script without stopping at breakpoints", 690),
        Shortcut = Keys.Control | Keys.F5,
        Enabled = false
      };

      _runCommand = cmds.Find<CodeRunCommand>();
      // Each binding feeds a delegate that ignores the value and calls Refresh, so a title,
      // description or enabled change on any of the three commands recomputes the whole item.
      this.Bind<string>(Binding.Delegate<SmartRunMenuItem, string>(null, (i, v) => Refresh()), Binding.Property(_runCommand, c => c.Title), DualBindingMode.OneWay);
      this.Bind<string>(Binding.Delegate<SmartRunMenuItem, string>(null, (i, v) => Refresh()), Binding.Property(_runCommand, c => c.Description), DualBindingMode.OneWay);
      this.Bind<bool>(Binding.Delegate<SmartRunMenuItem, bool>(null, (i, v) => Refresh()), Binding.Property(_runCommand, c => c.Enabled), DualBindingMode.OneWay);

      _runDebugCommand = cmds.Find<CodeRunDebugCommand>();
      this.Bind<string>(Binding.Delegate<SmartRunMenuItem, string>(null, (i, v) => Refresh()), Binding.Property(_runDebugCommand, c => c.Title), DualBindingMode.OneWay);
      this.Bind<string>(Binding.Delegate<SmartRunMenuItem, string>(null, (i, v) => Refresh()), Binding.Property(_runDebugCommand, c => c.Description), DualBindingMode.OneWay);
      this.Bind<bool>(Binding.Delegate<SmartRunMenuItem, bool>(null, (i, v) => Refresh()), Binding.Property(_runDebugCommand, c => c.Enabled), DualBindingMode.OneWay);

      _runDebugContinueCommand = cmds.Find<DebugContinueCommand>();
      this.Bind<string>(Binding.Delegate<SmartRunMenuItem, string>(null, (i, v) => Refresh()), Binding.Property(_runDebugContinueCommand, c => c.Title), DualBindingMode.OneWay);
      this.Bind<string>(Binding.Delegate<SmartRunMenuItem, string>(null, (i, v) => Refresh()), Binding.Property(_runDebugContinueCommand, c => c.Description), DualBindingMode.OneWay);
      this.Bind<bool>(Binding.Delegate<SmartRunMenuItem, bool>(null, (i, v) => Refresh()), Binding.Property(_runDebugContinueCommand, c => c.Enabled), DualBindingMode.OneWay);

      // Plain run is the action until the first Refresh picks another.
      _activeCmd = _runCommand;

      RunNoDebugMenuItem.Click += OnRunNoDebugClick;
      Shortcut = Keys.F5;
    }

    public bool InDebug
    {
      get => _inDebug;
      set
      {
        _inDebug = value;
        Refresh();
      }
    }

    public void UpdateTheme()
    {
      // _iconId is set by Refresh, but only this method applies it, so a new icon appears at the
      // next theme update; an unknown id leaves no image.
      Image = ThemeRegistry.ActiveTheme.TryGetIcon(_iconId, out var icon, IconStyle.Default, IconSize.Menu) ? icon : null;
    }

    public void Refresh()
    {
      // Priority is debugging, then debug-run enabled, then plain run; e.g. not debugging with
      // debug-run enabled gives the debug-run command and enables Ctrl+F5.
      var debugRun = _runDebugCommand?.Enabled ?? false;

      if (_inDebug)
      {
        _activeCmd = _runDebugContinueCommand;
        _iconId = _runDebugContinueCommand.IconId;
        Text = _runDebugContinueCommand.Title;
        ToolTip = _runDebugContinueCommand.Description;
        Enabled = true;

        RunNoDebugMenuItem.Enabled = false;
      }
      else if (debugRun)
      {
        _activeCmd = _runDebugCommand;
        _iconId = _runDebugCommand.IconId;
        Text = _runDebugCommand.Title;
        ToolTip = _runDebugCommand.Description;
        Enabled = true;

        RunNoDebugMenuItem.Enabled = true;
      }
      else
      {
        _activeCmd = _runCommand;
        _iconId = _runCommand.IconId;
        Text = _runCommand.Title;
        ToolTip = _runCommand.Description;
        Enabled = _runCommand.Enabled;

        RunNoDebugMenuItem.Enabled = false;
      }
    }

    /// <summary>
    /// Runs whichever command Refresh last chose, dispatched through the application's InvokeAsync.
    /// </summary>
    protected override async void OnClick(EventArgs e) => await Application.Instance.InvokeAsync(() => _activeCmd.Execute());

    void OnRunNoDebugClick(object sender, EventArgs e) => _runCommand.Execute();

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaches the handler attached in the constructor before the base disposes the item.
        RunNoDebugMenuItem.Click -= OnRunNoDebugClick;
      }

      base.Dispose(disposing);
    }
  }

  sealed class PythonMenus
  {
    readonly List<MenuItem> _pythonItems = [];

    public void Add(MenuItem item)
    {
      _pythonItems.Add(item);
    }

    /// <summary>
    /// The separator is added to the given menu and also tracked, so it hides and shows with the
    /// Python items.
    /// </summary>
    public void AddSeparator(CommandSubMenu menu)
    {
      var separator = new SeparatorMenuItem();

      _pythonItems.Add(separator);
      menu.Items.Add(separator);
    }

    public void ToggleMenus(bool state)
    {
      foreach (var item in _pythonItems)
        item.Visible = state;
    }
  }
}

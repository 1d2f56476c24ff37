/*
 * Builds a compact status bar whose left side switches between button trays according to the
 * editor's compact-browser and compact-console options. The constructor creates two left trays.
 * The first holds browser buttons, a separator and console buttons; the second holds console
 * buttons only. Both options are bound so that any change calls OnCompactChanged, which picks tray
 * index 1, 2 or 0 and recolours the background to match. Each button's visibility is also bound to
 * its own option, so the first tray shows console buttons only when both options are on.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Text;
using System.Linq;

namespace RhinoCodeEditor.Components
{
  public class MiniStatusBar : EditorStatusBar<IMiniEditor>
  {
    /// <summary>
    /// Index passed to SetLeftTray: 1 when the compact browser is on, 2 when only the compact
    /// console is, 0 otherwise.
    /// </summary>
    protected int m_currentTray;

    public MiniStatusBar()
    {
      LeftTraysSpacing = 0;
      LeftTraysPadding = 0;

      // Tray:1 (compact browser)

      var search = CreateLeftTray();

      // Only the first tab gets the extra left padding; the rest keep the tab defaults.
      CreateCompactBrowserButtons(search,
        new Eto.Drawing.Padding(RightTraysPadding + s_tabPad, 0, s_tabPad, 0)
        );

      // separator

      var sTrayToggle = search.AddSeparatorToTray(true);

      // The separator between browser and console buttons appears only when the compact console is
      // also on.
      sTrayToggle.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      sTrayToggle.ThemeBinding
        .Bind(this, t => t.Theme);

      // add console buttons

      CreateCompactConsoleButtons(search, m_padding);

      // Tray:2 (compact console)

      var console = CreateLeftTray();

      CreateCompactConsoleButtons(console,
        new Eto.Drawing.Padding(RightTraysPadding + s_tabPad, 0, s_tabPad, 0)
        );

      // The bound bool is ignored; OnCompactChanged re-reads both options, so a change to either
      // one re-selects the tray.
      this.BindDataContext(
        Binding
        .Delegate(null, (MiniStatusBar ms, bool _) =>
            ms.OnCompactChanged()),
        Binding
        .Property((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactBrowser));

      this.BindDataContext(
        Binding
        .Delegate(null, (MiniStatusBar ms, bool _) =>
            ms.OnCompactChanged()),
        Binding
        .Property((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole));
    }

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      SetBackgroundByTray();
    }

    protected void OnCompactChanged()
    {
      var editor = GetModel();
      if (editor == null)
        return;

      // The browser option takes precedence: with both on, tray 1 is used, and its console buttons
      // appear through their own bindings.
      if (editor.Options.GeneralOptionsAspect.CompactBrowser)
      {
        m_currentTray = 1;
        SetLeftTray(m_currentTray);
      }
      else
        if (editor.Options.GeneralOptionsAspect.CompactConsole)
      {
        m_currentTray = 2;
        SetLeftTray(m_currentTray);
      }
      else
      {
        m_currentTray = 0;
        SetLeftTray(m_currentTray);
      }

      SetBackgroundByTray();
    }

    protected override void OnMessagesChanged()
    {
      // With one or more messages the tabs get a transparent highlight; with no messages or no
      // list, null is assigned.
      var color = (m_messages?.Count > 0) ?
        Colors.Transparent :
        (Color?)null
        ;

      var tray = GetLeftTray();

      foreach (var tab in tray?.Items.OfType<TrayTab>())
      {
        tab.HighlightColor = color;
      }

      base.OnMessagesChanged();
    }

    protected void SetBackgroundByTray()
    {
      // Both compact trays use the tab colour and index 0 uses the tray colour; without a theme
      // the current colour is kept, and any other index leaves it unchanged.
      switch (m_currentTray)
      {
        case 1:
        case 2:
          BackgroundColor = Theme?.StatusTrayTabColor ?? BackgroundColor;
          break;
        case 0:
          BackgroundColor = Theme?.StatusTrayColor ?? BackgroundColor;
          break;
      }
    }

    /// <summary>
    /// Adds search and help tray tabs, visible only while the compact browser option is on; their
    /// commands are bound one way from the editor's command set.
    /// </summary>
    protected void CreateCompactBrowserButtons(ControlBoardTray tray, Eto.Drawing.Padding padFirst)
    {
      var search = CreateTab();

      search.Padding = padFirst;

      search.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleSearchTrayCommand, DualBindingMode.OneWay);

      search.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactBrowser);

      tray.AddToTray(search, false);

      var assistant = CreateTab();

      assistant.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleHelpTrayCommand, DualBindingMode.OneWay);

      assistant.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactBrowser);

      tray.AddToTray(assistant, false);
    }

    /// <summary>
    /// Adds six tabs in order: terminal, problems, breakpoints, variables, call stack and help
    /// card. All are visible only under the compact console option, and only the first receives
    /// padFirst.
    /// </summary>
    protected void CreateCompactConsoleButtons(ControlBoardTray tray, Eto.Drawing.Padding padFirst)
    {
      var terminal = CreateTab();

      terminal.Padding = padFirst;

      terminal.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleTerminalTrayCommand, DualBindingMode.OneWay);

      terminal.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      // Shows the terminal tab as toggled whenever the terminal holds text.
      terminal.ToggledBinding
        .BindDataContext((IEditor m) => m.Terminal.HasText, DualBindingMode.OneWay);

      tray.AddToTray(terminal, false);

      var problems = CreateTab();

      problems.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleProblemsTrayCommand, DualBindingMode.OneWay);

      problems.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      // Marks the problems tab as errored while the problem list reports errors.
      problems.ErroredBinding
        .BindDataContext((IEditor m) => m.Problems.HasErrors, DualBindingMode.OneWay);

      tray.AddToTray(problems, false);

      var pointer = CreateTab();

      pointer.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleDebuggerBreakpointsTrayCommand, DualBindingMode.OneWay);

      pointer.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      tray.AddToTray(pointer, false);

      var watcher = CreateTab();

      watcher.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleDebuggerVariablesTrayCommand, DualBindingMode.OneWay);

      watcher.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      tray.AddToTray(watcher, false);

      var stacker = CreateTab();

      stacker.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleDebuggerCallStackTrayCommand, DualBindingMode.OneWay);

      stacker.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      tray.AddToTray(stacker, false);

      var assistant = CreateTab();

      assistant.CommandBinding
        .BindDataContext((IMainEditor m) => m.Commands.ToggleHelpCardTrayCommand, DualBindingMode.OneWay);

      assistant.VisibleBinding
        .BindDataContext((IMiniEditor m) => m.Options.GeneralOptionsAspect.CompactConsole);

      tray.AddToTray(assistant, false);
    }
  }
}

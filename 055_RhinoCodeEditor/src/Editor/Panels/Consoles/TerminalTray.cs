/*
 * Hosts a terminal text area beneath a header strip of copy, clear and capture-toggle buttons,
 * positioned by hand in a pixel layout that is resized on every size change. The four command
 * instances are looked up once from the shared command set and reused by both the header buttons
 * and a context menu that is built fresh on each request. An error flag, set when the terminal
 * reports error text and reset when it is cleared, chooses between the theme's error and normal
 * background colors for both the tray and its header.
 */
using System;

using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Editor.Commands;
using RhinoCodeEditor.Menus;
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code.Execution;

using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
  internal sealed class TerminalTray : BaseConsoleTray
  {
    private readonly TerminalCopyContentsCommand _copyContentsCommand;
    private readonly TerminalClearCommand _clearContentsCommand;
    private readonly TerminalResetZoomCommand _resetZoomCommand;
    private readonly TerminalToggleCaptureLineByLineCommand _toggleCaptureKindCommand;
    public override ConsoleTray TrayType => ConsoleTray.Terminal;

    /// <summary>
    /// True from the first error text written until the terminal is cleared, and read by
    /// SetBackground to pick the color.
    /// </summary>
    public bool            HasError  { get; private set; }
    private readonly PixelLayout  _container  = new();
    public ITerminal       TextArea  { get; } = new Terminal();

    /// <summary>
    /// Both colors stay transparent until UpdateStyle loads them from the active theme, so an error
    /// reported before then leaves the background transparent.
    /// </summary>
    private Color _bgcolor = Colors.Transparent;
    private Color _errorColor = Colors.Transparent;

    public TerminalTray(ICommands cmds, CodeEditorLaunchOptions options)
      : base(Localization.LocalizeString("Terminal", 393), options)
    {
      _copyContentsCommand    = cmds.Find<TerminalCopyContentsCommand>();
      _clearContentsCommand   = cmds.Find<TerminalClearCommand>();
      _resetZoomCommand       = cmds.Find<TerminalResetZoomCommand>();
      _toggleCaptureKindCommand = cmds.Find<TerminalToggleCaptureLineByLineCommand>();

      TextArea.ErrorTextAdded += OnTerminalErrorWrote;
      TextArea.TextCleared    += OnTerminalCleared;
      TextArea.ContextMenu    += OnTerminalContextMenu;

      m_header.BottomBorderThickness = 0;
      // Every insert goes to index 0, so the last one inserted ends up first, giving the final
      // order copy, clear, toggle, separator.
      m_header.LeftTray.InsertSeparatorToTray(0, true);
      m_header.LeftTray.InsertToTray(0, _toggleCaptureKindCommand.CreateButton (showText: true), false);
      m_header.LeftTray.InsertToTray(0, _clearContentsCommand.   CreateButton  (showText: true), false);
      m_header.LeftTray.InsertToTray(0, _copyContentsCommand.    CreateButton  (showText: true), false);

      _container.Add(m_header,      0, 0);
      // The text area is offset down by the header height so the two do not overlap.
      _container.Add(TextArea.As<Control>(), 0, m_header.Height);

      base.Content = _container;
    }
    public void ShowError(ExecuteException execEx)
    {
      // A null exception is ignored instead of being written to the terminal.
      if (execEx is null) return;

      TextArea.WriteError(execEx.ToString());
    }

    public override void UpdateStyle(RCE rce)
    {
      base.UpdateStyle(rce);
      ( TextArea as IThemeable )?.UpdateTheme();

      _bgcolor = ThemeRegistry.ActiveTheme.TerminalBackgroundColor;
      _errorColor = ThemeRegistry.ActiveTheme.TerminalErrorColor;
      SetBackground();
    }
    public override void ClearView ( ) => TextArea.ClearText();

    public void CopyContents()  => TextArea.CopyText();
    public void ResetZoom()     => TextArea.Zoom = 1;

    private sealed class TerminalContextMenu : CommandContextMenu
    {
      public TerminalContextMenu(TerminalTray tray)
      {
        Items.Add(tray._copyContentsCommand.     CreateMenuItem());
        Items.Add(tray._clearContentsCommand.    CreateMenuItem());

        // Reset zoom and capture toggle are added only if their commands are enabled at the moment
        // the menu is built.
        if (tray._resetZoomCommand.Enabled)
          Items.Add(tray._resetZoomCommand.CreateMenuItem());

        if (tray._toggleCaptureKindCommand.Enabled)
          Items.Add(tray._toggleCaptureKindCommand.CreateMenuItem());
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      if (Size.Width > 0)
      {
        // Resizing waits until the height exceeds the header, which keeps the text area height
        // computed below positive.
        if (Size.Height > m_header.Height)
        {
          _container.Size            = Size;
          m_header.Width              = Size.Width;
          TextArea.As<Control>().Size = new Size(Size.Width, Size.Height - m_header.Height);
        }
      }
    }
    #region Private Methods

    private void OnTerminalErrorWrote (ITerminal terminal)
    {
      this.HasError = true;
      this.SetBackground();
    }

    private void OnTerminalCleared(ITerminal terminal)
    {
      this.HasError = false;
      this.SetBackground();
    }

    private void OnTerminalContextMenu(object? sender, MouseEventArgs e)
    {
      var contextMenu = new TerminalContextMenu(this);
      contextMenu.UpdateTheme();
      contextMenu.Show();
    }

    private void SetBackground ( )
    {
      var back = this.HasError
        ? _errorColor
        : _bgcolor;
      this.BackgroundColor = back;
      m_header.BackgroundColor = back;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The handlers are removed before base disposal so that terminal events no longer reach
        // this tray.
        TextArea.ErrorTextAdded -= OnTerminalErrorWrote;
        TextArea.TextCleared    -= OnTerminalCleared;
        TextArea.ContextMenu    -= OnTerminalContextMenu;
      }
      base.Dispose(disposing);
    }
    #endregion
  }
}

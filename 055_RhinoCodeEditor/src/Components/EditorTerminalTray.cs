/*
 * Read-only terminal view whose text, selection, title and zoom are bound to the editor model's
 * terminal, with capture, clear and copy buttons in its header. Ctrl+wheel and Ctrl+plus/minus
 * resize the font in steps through ZoomStep. A model zoom change rescales from the theme's base
 * size saved in OnThemeChanged, and both paths pass through ZoomFont's size limits. Right-clicks
 * on the text or the tray build a fresh context menu from the model.
 */
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class EditorTerminalTray : BaseConsoleTray
{
  /// <summary>
  /// Base terminal font size taken from the theme in OnThemeChanged. It is zero until then, so a
  /// zoom change gives size 0, which ZoomFont rejects.
  /// </summary>
  protected float m_fontSize;

  protected PureTextArea m_text = new()
  {
    ReadOnly = true,
  };

  public EditorTerminalTray(CodeEditorLaunchOptions options)
    : base(options)
  {
    m_text.TextBinding.BindDataContext((IEditor m) => m.Terminal.Text);
    m_text.SelectedTextBinding.BindDataContext((IEditor m) => m.Terminal.SelectedText, DualBindingMode.TwoWay);
    m_text.ThemeBinding.Bind(this, c => c.Theme);
    m_text.MouseWheel += (s, e) => HandleMouseWheel(e);
    m_text.KeyUp += (s, e) => HandleKeyUp(e);
    m_text.MouseDown += (s, e) =>
    {
      if (e.Buttons == MouseButtons.Alternate)
      {
        e.Handled = true;
        OnTerminalContextMenu();
      }
    };

    m_header.BorderBottom = 0;
    // Each InsertToTray(0, ...) below goes in front of the earlier items, so the header ends up as
    // copy, clear, toggle, then the separator.
    m_header.LeftTray.InsertSeparatorToTray(0);

    var toggle = new ToggleButton();
    toggle.CommandBinding.BindDataContext(
      (IEditor m) => m.Commands.TerminalToggleCaptureLineByLineCommand);
    toggle.ThemeBinding.Bind(this, t => t.Theme);
    m_header.LeftTray.InsertToTray(0, toggle);

    var clear = new PushButton();
    clear.CommandBinding.BindDataContext(
      (IEditor m) => m.Commands.TerminalClearCommand);
    clear.ThemeBinding.Bind(this, t => t.Theme);
    m_header.LeftTray.InsertToTray(0, clear);

    var copy = new PushButton();
    copy.CommandBinding.BindDataContext(
      (IEditor m) => m.Commands.TerminalCopyContentsCommand);
    copy.ThemeBinding.Bind(this, t => t.Theme);
    m_header.LeftTray.InsertToTray(0, copy);

    this.BindDataContext(
      Binding.Delegate<EditorTerminalTray, float>(null, (c, z) => c.OnZoomChanged(z)),
      Binding.Property((IEditor m) => m.Terminal.Zoom));

    TitleBinding.BindDataContext((IEditor m) => m.Terminal.Title);
    ContextIdentityBinding.BindDataContext((IEditor m) => m.Codes.Current.DebugFrame.ContextId);
    m_container.Content = m_text;
  }

  protected IEditor? GetModel()
  {
    return DataContext as IEditor;
  }

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();

    m_text.Font = Theme.FontTerminal;
    m_fontSize = Theme.FontTerminal.Size;
    BackgroundColor = Theme.TerminalBackgroundColor;
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    base.OnMouseDown(e);

    if (e.Buttons == MouseButtons.Alternate)
    {
      OnTerminalContextMenu();
    }
  }

  protected override void OnMouseWheel(MouseEventArgs e)
  {
    base.OnMouseWheel(e);

    HandleMouseWheel(e);
  }

  protected override void OnKeyUp(KeyEventArgs e)
  {
    base.OnKeyUp(e);

    HandleKeyUp(e);
  }

  protected void HandleMouseWheel(MouseEventArgs e)
  {
    var mm = Keyboard.Modifiers;

    if (mm.HasFlag(Keys.Control))
    {
      if (e.Delta.Height != 0)
      {
        ZoomStep(e.Delta.Height > 0);

        e.Handled = true;
      }
    }
  }

  protected void HandleKeyUp(KeyEventArgs e)
  {
    if (e.Modifiers.HasFlag(Keys.Control))
    {
      var plus = Keys.Plus == e.Key;
      var minus = Keys.Minus == e.Key;

      if (plus || minus)
      {
        ZoomStep(plus);

        e.Handled = true;
      }
    }
  }

  protected void ZoomStep(bool up)
  {
    // Example: a base size of 12 gives 12/13 ≈ 0.92, so each step moves the current size by just
    // under one point. The step is derived from the base size, not from the current one.
    float fratio = m_fontSize / (m_fontSize + 1f);
    float z = up ? fratio : -fratio;

    ZoomFont(m_text.Font.Size + z);
  }

  protected void ZoomFont(float size)
  {
    // Sizes at or below 4 or at or above 72 are ignored and the font is left unchanged rather than
    // clamped.
    if (size > 4 && size < 72)
    {
      m_text.Font = m_text.Font.WithSize(size);
    }
  }

  protected void OnZoomChanged(float zoom)
  {
    // Zoom acts as a multiplier of the theme base size, e.g. 1.5 × 12 = 18 points.
    ZoomFont(zoom * m_fontSize);
  }

  protected void OnTerminalContextMenu()
  {
    var model = GetModel();

    if (model is null)
      return;

    // Fresh new instance as some states might have changed since its constructor original state.
    var groupStore = model.MenuBar.GetTerminalContextMenu();

    var element = new CommandContextMenu();
    element.DataStoreBinding.Bind(groupStore, g => g.Menus);
    element.ThemeBinding.Bind(this, m => m.Theme);
    element.Show();
  }
}

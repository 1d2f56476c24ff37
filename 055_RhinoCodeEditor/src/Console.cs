/*
 * Shows a resizable window with a read-only, themed text area bound to an IConsole model, a header
 * tray of command buttons, a status bar and a menu bar built from the model's menus. The static
 * Open methods create the window and turn the model's listening on when it is shown. On close they
 * detach the data context, stop listening and dispose the model. Zoom is kept both as the text
 * area's font size and as the model's Zoom, a ratio to the theme's terminal font size. Ctrl with
 * the wheel, Ctrl+U or Ctrl+minus changes the zoom, and right clicks open the model's context
 * menu.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor {
public class Console : BaseForm {

  #region protected fields

  protected PureTextArea m_text;
  /// <summary>
  /// Theme terminal font size that zoom ratios are measured against; it stays zero until
  /// OnThemeChanged runs.
  /// </summary>
  protected float m_fontSize;

  #endregion

  #region public static Open methods

  public static Console Open(Window owner) {
    return Open(owner, new ConsoleVM());
  }

  public static Console Open(Window owner, string header, string contents) {
    return Open(owner, new ConsoleVM(header, contents));
  }

  public static Console Open(Window owner, IConsole vm) {
    var console = new Console(owner, vm);
    console.Shown += (s, e) => { vm.IsListening = true; };
    // The data context is cleared before the model is disposed, so the window's bindings let go of
    // the model first.
    console.Closed += (s, e) => {
      console.DataContext = null;
      vm.IsListening = false;
      vm.Dispose();
    };
    console.ThemeBinding.Bind(ThemeRegistry.Service, x => x.CurrentTheme);
    console.Show();
    return console;
  }

  #endregion

  #region constructors

  public Console(Window owner) : base(owner) {
    m_text = new PureTextArea { ReadOnly = true };
    CompactTitleBar = true;
    Resizable = true;
    Size = new Size(800, 500);

    // Bind outputs to user interface
    m_text.TextBinding.BindDataContext<IConsole>(m => m.Text);

    // Bind inputs to data context
    m_text.SelectedTextBinding.BindDataContext<IConsole>(m => m.SelectedText,
      DualBindingMode.OneWay);

    m_text.ThemeBinding.Bind(this, c => c.Theme);
    m_text.MouseWheel += (s, e) => { HandleMouseWheel(e); };
    m_text.KeyUp += (s, e) => { HandleKeyUp(e); };
    // Keeps the newest output in view each time the bound text changes.
    m_text.TextChanged += (s, e) => { m_text.ScrollToEnd(); };
    m_text.MouseDown += (s, e) => {
      if (e.Buttons is MouseButtons.Alternate) {
        // Marks the right click as handled once the model's context menu is opened from the text
        // area.
        e.Handled = true;
        OnContextMenu();
      }
    };

    // Put components together
    var status = new StatusBar();
    status.MessagesBinding.BindDataContext<IConsole>(m => m.Messages);
    status.ThemeBinding.Bind(this, c => c.Theme);

    var header = new H(m_text);
    header.TitleBinding.BindDataContext<IConsole>(m => m.Header);
    header.ThemeBinding.Bind(this, c => c.Theme);

    // Put components together inside the window
    var menu = new M();
    menu.ThemeBinding.Bind(this, c => c.Theme);
    Menu = menu;

    // Reads only: the setter is null, so Zoom flows from the model into OnZoomChanged, and
    // ZoomStep writes it back to the model directly.
    var zoomBinding = Eto.Forms.Binding.Delegate<Console, float>(null, (c, z) => c.OnZoomChanged(z));
    var modelZoom = Eto.Forms.Binding.Property<IConsole, float>(m => m.Zoom);
    this.BindDataContext(zoomBinding, modelZoom);
    TitleBinding.BindDataContext<IConsole>(m => m.Title);

    // The header, which wraps the text area, takes the spare height, while the status bar keeps
    // its own height.
    Content = new TableLayout {
      Rows = {
        new TableRow { ScaleHeight = true, Cells = { header } },
        new TableRow { ScaleHeight = false, Cells = { status } }
      }
    };
  }

  public Console(Window owner, IConsole vm) : this(owner) {
    DataContext = vm;
  }

  #endregion

  #region protected getters and methods

  /// <summary>
  /// Returns null when there is no data context or it is not an IConsole, so callers check before
  /// use.
  /// </summary>
  protected IConsole GetModel() {
    return DataContext as IConsole;
  }

  /// <summary>
  /// Resets the font to the theme size and rebases m_fontSize, so any font zoom is dropped while
  /// the model's Zoom keeps its value.
  /// </summary>
  protected override void OnThemeChanged() {
    base.OnThemeChanged();
    m_text.Font = Theme.FontTerminal;
    m_fontSize = Theme.FontTerminal.Size;
    BackgroundColor = Theme.TrayConsoleTermFieldColor;
  }

  protected override void OnMouseDown(MouseEventArgs e) {
    base.OnMouseDown(e);
    if (e.Buttons is MouseButtons.Alternate) {
      OnContextMenu();
    }
  }

  protected override void OnMouseWheel(MouseEventArgs e) {
    base.OnMouseWheel(e);
    HandleMouseWheel(e);
  }

  protected override void OnKeyUp(KeyEventArgs e) {
    base.OnKeyUp(e);
    HandleKeyUp(e);
  }

  protected void HandleMouseWheel(MouseEventArgs e) {
    // Only Ctrl with a non-zero vertical delta zooms; a positive delta steps in, a negative one
    // steps out.
    if (Keyboard.Modifiers.HasFlag(Keys.Control) &&
      e.Delta.Height is not 0F) {
      ZoomStep(e.Delta.Height > 0);
      e.Handled = true;
    }
  }

  /// <summary>
  /// Ctrl+U zooms in and Ctrl+Subtract or Ctrl+Minus zooms out.
  /// </summary>
  protected void HandleKeyUp(KeyEventArgs e) {
    if (e.Modifiers.HasFlag(Keys.Control)) {
      var upPressed = Keys.U == e.Key;
      var downPressed = Keys.Subtract == e.Key || Keys.Minus == e.Key;
      if (upPressed || downPressed) {
        ZoomStep(upPressed);
        e.Handled = true;
      }
    }
  }

  protected void ZoomStep(bool up) {
    // Step is f/(f+1): with a base of 12 it is 12/13, about 0.923, so a 12 point font becomes
    // about 12.92 and Zoom about 1.077.
    var stepMod = m_fontSize / (m_fontSize + 1F);
    var step = up ? stepMod : -stepMod;
    var size = m_text.Font.Size + step;
    ZoomFont(size);
    var model = GetModel();
    if (model is null) return;
    model.Zoom = size / m_fontSize;
  }

  protected void ZoomFont(float size) {
    const float minSize = 4;
    const float maxSize = 72;
    // Sizes outside the open range 4 to 72 leave the font as it is.
    if (size > minSize && size < maxSize) {
      m_text.Font = m_text.Font.WithSize(size);
    }
  }

  protected void OnZoomChanged(float zoom) {
    // Turns the model's ratio back into a point size, e.g. a Zoom of 1.5 on a base of 12 asks for
    // 18.
    ZoomFont(zoom * m_fontSize);
  }

  protected void OnContextMenu() {
    var model = GetModel();
    if (model is null) return;
    // Builds a fresh menu from the model on each right click and shows it over the parent window.
    var groupMenu = model.GetContextMenu();
    var menu = new EditorMenu();
    menu.DataStoreBinding.Bind(groupMenu, g => g.Menus);
    menu.ThemeBinding.Bind(this, m => m.Theme);
    menu.Show(FindParent<Window>());
  }

  #endregion

  #region protected classes

  protected class M : BaseMenuBar {

    public M() {
      // System menu items are included only when the target OS is Mac.
      IncludeSystemItems = TargetOS.Mac == RhinoCode.TargetOS
        ? MenuBarSystemItems.Common
        : MenuBarSystemItems.None;
    }

    protected override void OnDataContextChanged(EventArgs e) {
      base.OnDataContextChanged(e);
      // Adds one themed submenu for each main menu group the model gives; when the context is not
      // an IConsole, the items are unbound and cleared.
      if (DataContext is IConsole model) {
        foreach (var group in model.GetMainMenu()) {
          var menu = new EditorSubMenu();
          menu.TextBinding.Bind(group, g => group.Title);
          menu.DataStoreBinding.Bind(group, g => g.Menus);
          menu.ThemeBinding.Bind(this, m => m.Theme);
          Items.Add(menu);
        }
      } else {
        RemoveMenus();
      }
    }

    protected void RemoveMenus() {
      RemoveMenus(Items);
      Items.Clear();
    }

    /// <summary>
    /// Walks nested submenus recursively, dropping each item's command and bindings.
    /// </summary>
    protected static void RemoveMenus(IEnumerable<MenuItem> items) {
      foreach (var item in items) {
        item.Command = null;
        item.Bindings.Unbind();
        item.Bindings.Clear();
        if (item is SubMenuItem subMenu) {
          RemoveMenus(subMenu.Items);
        }
      }
    }

  }

  protected class H : HeaderedPanel {
    public H(Control content) {
      m_header.Height = Ruler.HeaderHeight;
      m_header.BorderTop = 0;
      m_header.BorderBottom = 1;

      // Every item is inserted at index 0, so the last one added ends up first: save, separator,
      // copy, clear, separator, toggle errors, separator.
      m_header.LeftTray.InsertSeparatorToTray(0, true)
        .ThemeBinding.Bind(this, t => t.Theme);

      var toggleErrors = new RhinoCodeEditor.Components.ToggleButton(true);
      toggleErrors.CommandBinding.BindDataContext<IConsole>(m => m.ToggleErrorsCommand);
      toggleErrors.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, toggleErrors, false);

      m_header.LeftTray.InsertSeparatorToTray(0, true)
        .ThemeBinding.Bind(this, t => t.Theme);

      var clear = new PushButton(true);
      clear.CommandBinding.BindDataContext<IConsole>(m => m.ClearCommand);
      clear.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, clear, false);

      var copy = new PushButton(true);
      copy.CommandBinding.BindDataContext<IConsole>(m => m.CopyContentsCommand);
      copy.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, copy, false);

      m_header.LeftTray.InsertSeparatorToTray(0, true)
        .ThemeBinding.Bind(this, t => t.Theme);

      var save = new PushButton(true);
      save.CommandBinding.BindDataContext<IConsole>(m => m.SaveContentsCommand);
      save.ThemeBinding.Bind(this, t => t.Theme);
      m_header.LeftTray.InsertToTray(0, save, false);

      // The panel's body is the content passed in, here the console's text area.
      m_container.Content = content;
    }

    protected override void OnThemeChanged() {
      base.OnThemeChanged();
      m_header.BackgroundColor = Theme.FieldColor;
    }
  }

  #endregion
}

}

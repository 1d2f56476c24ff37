/*
 * Captures a key combination for search and hosts a toggle command in the same box. Its caught
 * keys bind two-way to the data context's SearchKeys through a converter, while the placeholder,
 * prompt and command bind one-way. Capturing follows focus, so the box records keys only while
 * focused. Mouse presses on the command area run the command and do not take focus, and releasing
 * one fixed key switches the command off.
 */
using System;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class KeysBox : KeysCatcher
{
#region Members

  protected bool m_isCapturing;
  protected IToggleCommand m_command;

  public BindableBinding<KeysBox, bool> IsCapturingBinding => new(this, Binding.Property<bool>(nameof(IsCapturing)));

  public bool IsCapturing
  {
    get => m_isCapturing;
    // Raises the change and repaints only when the value actually changes; the setter is visible
    // only to subclasses.
    protected set
    {
      if (m_isCapturing != value)
      {
        m_isCapturing = value;
        OnPropertyChanged();
        Invalidate();
      }
    }
  }

  public BindableBinding<KeysBox, IToggleCommand> CommandBinding => new(this, Binding.Property<IToggleCommand>(nameof(Command)));

  public virtual IToggleCommand Command
  {
    get => m_command;
    set
    {
      if (m_command == value) { return; }
      m_command = value;
      OnPropertyChanged();
      Invalidate();
    }
  }

  protected string m_placeholder = string.Empty;
  public BindableBinding<KeysBox, string> PlaceholderTextBinding => new(this, Binding.Property<string>(nameof(PlaceholderText)));

  public string PlaceholderText
  {
    get => m_placeholder;
    set
    {
      // A null value is stored as an empty string.
      var v = value ?? string.Empty;
      if (m_placeholder != v)
      {
        m_placeholder = v;
        OnPropertyChanged();
        Invalidate();
      }
    }
  }

  protected string m_prompt = string.Empty;
  public BindableBinding<KeysBox, string> PromptTextBinding => new(this, Binding.Property<string>(nameof(PromptText)));

  public string PromptText
  {
    get => m_prompt;
    set
    {
      var v = value ?? string.Empty;
      if (m_prompt != v)
      {
        m_prompt = v;
        OnPropertyChanged();
        Invalidate();
      }
    }
  }

  protected Rectangle m_cmdHitbox = Rectangle.Empty;
  protected Point m_mouse = Point.Empty;

#endregion

  public KeysBox()
  {
    // These three bindings watch the command's Id, CanExecute and Mode, and repaint whenever one
    // of them changes.
    this.Bind(
      Binding.Delegate<KeysBox, string>(null, (KeysBox c, string id) =>
      {
        c.Invalidate();
      }),
      this,
      Binding.Property((KeysBox m) => m.Command.Id),
      DualBindingMode.OneWay);

    this.Bind(
      Binding.Delegate<KeysBox, bool>(null, (KeysBox c, bool ce) =>
      {
        c.Invalidate();
      }),
      this,
      Binding.Property((KeysBox m) => m.Command.CanExecute),
      DualBindingMode.OneWay);

    this.Bind(
      Binding.Delegate<KeysBox, bool>(null, (KeysBox c, bool ce) =>
      {
        c.Invalidate();
      }),
      this,
      Binding.Property((ToggleButton m) => m.Command.Mode),
      DualBindingMode.OneWay);

    // Hook up the DataContext to the keys
    this.KeysBinding.Convert(g =>
    {
      // Keys.None maps to CommandKeys.None and any other value is wrapped in ShortKeys. Going
      // back, only a ShortKeys yields keys; anything else becomes Keys.None.
      return g switch
      {
        Keys.None => CommandKeys.None,
        _ => new ShortKeys(g, false)
      };

    }, s => (s as ShortKeys)?.Keys ?? Keys.None).BindDataContext((IEditorKeyOptions m) =>
      m.Keys.SearchKeys, DualBindingMode.TwoWay);

    PlaceholderTextBinding.BindDataContext((IEditorKeyOptions m) => m.SearchKeysPlaceholder, DualBindingMode.OneWay);
    PromptTextBinding.BindDataContext((IEditorKeyOptions m) => m.SearchKeysPrompt, DualBindingMode.OneWay);
    CommandBinding.BindDataContext((IEditorKeyOptions m) => m.ToggleBoundOnlyCommand, DualBindingMode.OneWay);
  }

  protected override bool IsCommit(Keys keys)
  {
    return GetModel()?.KeysAspect.IsCommitKey(keys) ?? false;
  }

  protected override bool IsCancel(Keys keys)
  {
    // With no model, every key counts as cancel.
    return GetModel()?.KeysAspect.IsCancelKey(keys) ?? true;
  }

  protected override bool CanCommit()
  {
    // Committing is always allowed here, unlike the assign view, which asks its model.
    return true;
  }

  protected IEditorKeyOptions GetModel()
  {
    return DataContext as IEditorKeyOptions;
  }

  protected void DrawStr(Graphics g, Color color, string text, bool centered)
  {
    using var brush = new SolidBrush(color);
    var textFont = Theme.FontPrimary;
    var textSize = g.MeasureString(textFont, text);
    // Text is centered horizontally or placed at the ruler padding, and is always centered
    // vertically.
    var textX = centered ? Convert.ToInt32((Size.Width - textSize.Width) / 2) : Ruler.Padding;
    var textY = Convert.ToInt32((Size.Height - textSize.Height) / 2);
    g.DrawText(textFont, brush, textX, textY, text);
  }

  protected override void OnKeyUp(KeyEventArgs e)
  {
    // Scan-code modifiers are stripped before the main key is compared with a fixed code; on a
    // match the command is switched off without awaiting the result.
    if ((e.KeyData.CleanModifierScanCodes() & Keys.KeyMask) == (Keys)72)
    {
      _ = ExecuteCommand(false);
    }
    base.OnKeyUp(e);
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
    m_mouse = (Point)e.Location;
    // The tooltip shows the command's description only while the pointer is over the command area.
    ToolTip = m_cmdHitbox.Contains(m_mouse) ? m_command?.Description : null;
    base.OnMouseMove(e);
  }

  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);
    m_mouse = Point.Empty;
    Invalidate();
  }

  protected override void OnMouseDown(MouseEventArgs e)
  {
    base.OnMouseDown(e);
    // Marking the press handled and returning early keeps focus away, so a click on the command
    // does not start capturing.
    if (m_cmdHitbox.Contains((Point)e.Location))
    {
      e.Handled = true;
      return;
    }
    Focus();
  }

  protected override void OnMouseUp(MouseEventArgs e)
  {
    // Releasing over the command area toggles it and skips the base handling.
    if (m_cmdHitbox.Contains((Point)e.Location))
    {
      _ = ExecuteCommand();
      return;
    }
    base.OnMouseUp(e);
  }

  protected override void OnLostFocus(EventArgs e)
  {
    IsCapturing = false;
    base.OnLostFocus(e);
  }

  protected override void OnGotFocus(EventArgs e)
  {
    base.OnGotFocus(e);
    IsCapturing = true;
  }

  /// <summary>
  /// With no mode the command toggles; otherwise it switches to the given mode. Exceptions are
  /// logged and not rethrown, and the box repaints either way.
  /// </summary>
  protected async Task ExecuteCommand(bool? mode = null)
  {
    if (m_command == null) { return; }

    try
    {
      if (mode.HasValue)
      {
        await m_command.Switch(mode.Value, System.Threading.CancellationToken.None);
      }
      else
      {
        await m_command.Toggle(System.Threading.CancellationToken.None);
      }
    }
    catch (Exception e)
    {
      RhinoCode.Logger.Error(e.ToString());
    }

    Invalidate();
  }

  protected IconStyle GetStyle()
  {
    // Hover or Default, plus Off when there is no command or it cannot execute, and Toggled when
    // its mode is on.
    var style = m_cmdHitbox.Contains(m_mouse) ? IconStyle.Hover : IconStyle.Default;
    if (!(m_command?.CanExecute ?? false))
    {
      style |= IconStyle.Off;
    }
    if (m_command?.Mode ?? false)
    {
      style |= IconStyle.Toggled;
    }
    return style;
  }
}

/*
 * Defines an abstract Eto combo box that holds a Theme, reports property changes, and exposes
 * bindings for Theme, typed text, Enabled, Visible and the item list. Setting a non-null Theme
 * runs the OnThemeChanged hook and then invalidates the control. Invalidating afterwards makes the
 * repaint use whatever the subclass changed in the hook.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;


using static System.String;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components;

public abstract class BaseComboBox : ComboBox, INotifyPropertyChanged
{
  protected Theme m_theme;

  #region Bindings
  public BindableBinding<BaseComboBox, Theme> ThemeBinding
    => new(this, Binding.Property<Theme>(nameof(Theme)));
  public Theme Theme
  {
    get => m_theme;
    set
    {
      m_theme = value;
      OnPropertyChanged(nameof(Theme));

      if (m_theme is not null)
      {
        OnThemeChanged();
        // Runs after the hook so the redraw picks up the colors the subclass just applied.
        Invalidate();
      }
    }
  }

  /// <summary>
  /// Built from a getter, a setter and TextChanged subscribe and unsubscribe delegates, so bound
  /// models follow each edit of the text rather than waiting for a PropertyChanged event.
  /// </summary>
  public BindableBinding<BaseComboBox, string> InputBinding
    => new(
      this,
      c =>   c.Text,
      (c, v) => c.Text = v,
      (c, h) => c.TextChanged += h,
      (c, h) => c.TextChanged -= h);

  public BindableBinding<BaseComboBox, bool> EnabledBinding
    => new(this, Binding.Property<bool>(nameof(Enabled)));

  public BindableBinding<BaseComboBox, bool> VisibleBinding
    => new(this, Binding.Property<bool>(nameof(Visible)));

  public BindableBinding<BaseComboBox, System.Collections.Generic.IEnumerable<object>> DataStoreBinding
    => new(this, Binding.Property<System.Collections.Generic.IEnumerable<object>>(nameof(DataStore)));
  #endregion Bindings

  protected virtual void OnThemeChanged() { /* Abstract */ }
  #region INPC
  public event PropertyChangedEventHandler PropertyChanged;
  protected void OnPropertyChanged([CallerMemberName] string memberName = null)
  {
    if (IsNullOrEmpty(memberName))
      return;

    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
  }
  #endregion INPC 
}

/*
 * Defines an abstract Eto check box that holds a Theme and reports property changes, so views can
 * bind Theme, Enabled and Visible through the binding properties. Setting Theme stores the value,
 * notifies listeners, and then calls the OnThemeChanged hook only when the new theme is not null,
 * which is where subclasses restyle.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;


using static System.String;
using Theme = RhinoCodeEditor.UI.Theme;


namespace RhinoCodeEditor.Components;

public abstract class BaseCheckBox : CheckBox, INotifyPropertyChanged
{
  protected Theme m_theme;

  #region Bindings
  public BindableBinding<BaseCheckBox, Theme> ThemeBinding
    => new(this, Binding.Property<Theme>(nameof(Theme)));
  public Theme Theme
  {
    get => m_theme;
    set
    {
      m_theme = value;
      OnPropertyChanged(nameof(Theme));
      // A null theme still raises the notification above, but the hook is skipped so subclasses
      // never restyle with nothing.
      if (m_theme is not null)
        OnThemeChanged();
    }
  }

  public BindableBinding<BaseCheckBox, bool> EnabledBinding
    => new(this, Binding.Property<bool>(nameof(Enabled)));

  public BindableBinding<BaseCheckBox, bool> VisibleBinding
    => new(this, Binding.Property<bool>(nameof(Visible)));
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

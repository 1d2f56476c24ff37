/*
 * Defines an abstract Eto drawable that holds a Theme, reports property changes, and redraws
 * itself when its look may have changed. A non-null Theme runs the OnThemeChanged hook and then
 * invalidates the control. Enabled is overridden so that a real change both notifies binders and
 * repaints, letting subclasses draw a disabled state.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;


using static System.String;
using Theme = RhinoCodeEditor.UI.Theme;
namespace RhinoCodeEditor.Components;

public abstract class BaseDrawable : Drawable, INotifyPropertyChanged
{
  protected Theme m_theme;

  #region Bindings
  public BindableBinding<BaseDrawable, Theme> ThemeBinding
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
        // The control repaints even if an override of OnThemeChanged does not call the base
        // version.
        Invalidate();
      }
    }
  }

  public BindableBinding<BaseDrawable, bool> EnabledBinding
    => new(this, Binding.Property<bool>(nameof(Enabled)));

  public override bool Enabled
  {
    get => base.Enabled;
    set
    {
      // Setting the same value again does nothing. This avoids redundant notifications and
      // repaints, and breaks feedback loops with two-way bindings.
      if (base.Enabled == value) return;
      base.Enabled = value;
      OnPropertyChanged(nameof(Enabled));
      Invalidate();
    }
  }

  public BindableBinding<BaseDrawable, bool> VisibleBinding
    => new(this, Binding.Property<bool>(nameof(Visible)));
  #endregion Bindings

  /// <summary>
  /// By default the hook only repaints. Subclasses override it to recompute colors or cached
  /// brushes from m_theme.
  /// </summary>
  protected virtual void OnThemeChanged()
  {
    Invalidate();
  }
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

/*
 * Adds a bindable theme to a drop-down and exposes bindings for its Enabled, Visible and DataStore
 * properties. Setting Theme stores the value and raises PropertyChanged. A non-null theme then
 * runs the OnThemeChanged hook and repaints the control.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseDropDown : DropDown, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseDropDown, Theme> ThemeBinding => new BindableBinding<BaseDropDown, Theme>(this, Binding.Property((BaseDropDown r) => r.Theme));

    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        OnPropertyChanged();

        // A null theme skips both the hook and the repaint.
        if (m_theme != null)
        {
          OnThemeChanged();
          // Invalidate runs after the hook, so the repaint picks up whatever the override changed.
          Invalidate();
        }
      }
    }

    public BindableBinding<BaseDropDown, bool> EnabledBinding => new BindableBinding<BaseDropDown, bool>(this, Binding.Property((BaseDropDown r) => r.Enabled));
    public BindableBinding<BaseDropDown, bool> VisibleBinding => new BindableBinding<BaseDropDown, bool>(this, Binding.Property((BaseDropDown r) => r.Visible));
    /// <summary>
    /// Each of these binding properties builds a new binding on every read.
    /// </summary>
    public BindableBinding<BaseDropDown, System.Collections.Generic.IEnumerable<object>> DataStoreBinding => new BindableBinding<BaseDropDown, System.Collections.Generic.IEnumerable<object>>(this, Binding.Property((BaseDropDown r) => r.DataStore));

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

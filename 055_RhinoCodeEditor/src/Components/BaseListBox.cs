/*
 * Turns a list box into a themed, bindable control, exposing bindings for its DataStore, Enabled
 * and Visible. Setting Theme records the value and raises PropertyChanged. For a non-null theme
 * only, it calls OnThemeChanged; no repaint is requested here.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseListBox : ListBox, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseListBox, Theme> ThemeBinding => new BindableBinding<BaseListBox, Theme>(this, Binding.Property((BaseListBox r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        OnPropertyChanged();

        // Assigning null still notifies listeners but leaves the hook uncalled.
        if (m_theme != null)
          OnThemeChanged();
      }
    }

    /// <summary>
    /// Each read creates a new binding over the DataStore property.
    /// </summary>
    public BindableBinding<BaseListBox, System.Collections.Generic.IEnumerable<object>> DataStoreBinding => new BindableBinding<BaseListBox, System.Collections.Generic.IEnumerable<object>>(this, Binding.Property((BaseListBox r) => r.DataStore));
    public BindableBinding<BaseListBox, bool> EnabledBinding => new BindableBinding<BaseListBox, bool>(this, Binding.Property((BaseListBox r) => r.Enabled));
    public BindableBinding<BaseListBox, bool> VisibleBinding => new BindableBinding<BaseListBox, bool>(this, Binding.Property((BaseListBox r) => r.Visible));

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// From the Theme setter the compiler passes Theme as the name; with no listeners attached, the
    /// null-conditional call does nothing.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

/*
 * Gives a submenu item a theme that can be bound. Setting Theme saves it, raises PropertyChanged,
 * and calls the overridable OnThemeChanged hook when the value is not null.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseSubMenu : SubMenuItem, INotifyPropertyChanged
  {
    protected Theme m_theme;

    /// <summary>
    /// Each access builds a new binding to Theme.
    /// </summary>
    public BindableBinding<BaseSubMenu, Theme> ThemeBinding => new BindableBinding<BaseSubMenu, Theme>(this, Binding.Property((BaseSubMenu r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        OnPropertyChanged();

        if (m_theme != null)
          OnThemeChanged();
      }
    }

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises nothing for a null or empty name.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

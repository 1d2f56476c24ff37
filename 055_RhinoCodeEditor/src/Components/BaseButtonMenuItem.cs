/*
 * Gives a menu button item a theme that can be bound. Setting Theme stores it and raises
 * PropertyChanged with the name Theme. Only when the new value is not null does it then call the
 * OnThemeChanged hook, which subclasses override to restyle themselves.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseButtonMenuItem : ButtonMenuItem, INotifyPropertyChanged
  {
    protected Theme m_theme;

    /// <summary>
    /// Each read builds a new binding object over the Theme property.
    /// </summary>
    public BindableBinding<BaseButtonMenuItem, Theme> ThemeBinding => new BindableBinding<BaseButtonMenuItem, Theme>(this, Binding.Property((BaseButtonMenuItem r) => r.Theme));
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
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

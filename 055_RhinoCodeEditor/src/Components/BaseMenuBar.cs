/*
 * Gives a menu bar a theme that can be bound through ThemeBinding. Setting Theme stores it and
 * raises PropertyChanged. It calls the overridable OnThemeChanged hook only when the new value is
 * not null.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseMenuBar : MenuBar, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseMenuBar, Theme> ThemeBinding => new BindableBinding<BaseMenuBar, Theme>(this, Binding.Property((BaseMenuBar r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        // The value is stored before notifying, so listeners that read Theme see the new one.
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

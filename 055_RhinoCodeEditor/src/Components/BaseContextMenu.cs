/*
 * Lets a context menu carry a theme that can be bound: the Theme setter records the value,
 * notifies listeners, and hands any non-null theme to the overridable OnThemeChanged hook.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseContextMenu : ContextMenu, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseContextMenu, Theme> ThemeBinding => new BindableBinding<BaseContextMenu, Theme>(this, Binding.Property((BaseContextMenu r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        // PropertyChanged fires on every set, even for the same value or for null; the hook runs
        // only after it.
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

using Eto.Forms;
#if WINDOWS
using Eto.Wpf.Forms.Controls;
#endif
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Base for themed scroll areas that are created without a border.
  /// </summary>
  public abstract class BaseScrollable : Scrollable, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseScrollable, Theme> ThemeBinding => new BindableBinding<BaseScrollable, Theme>(this, Binding.Property((BaseScrollable r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        // The event fires on every set, including null.
        m_theme = value;
        OnPropertyChanged();

        // Only a non-null theme reaches the hook; there is no repaint here.
        if (m_theme != null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseScrollable, bool> EnabledBinding => new BindableBinding<BaseScrollable, bool>(this, Binding.Property((BaseScrollable r) => r.Enabled));
    public BindableBinding<BaseScrollable, bool> VisibleBinding => new BindableBinding<BaseScrollable, bool>(this, Binding.Property((BaseScrollable r) => r.Visible));

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    /// <summary>
    /// The cast assumes the WPF ScrollableHandler and throws InvalidCastException on any other
    /// handler.
    /// </summary>
    public BaseScrollable()
    {
#if WINDOWS
      ((ScrollableHandler)Handler).Border = BorderType.None;
#endif
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      // Skips an empty name so listeners do not treat it as every property changed.
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

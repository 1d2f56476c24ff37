/*
 * Gives a pixel layout a theme that can be bound, plus bindings for Enabled and Visible. Setting
 * Theme saves it and raises PropertyChanged with the name Theme. It runs the OnThemeChanged hook
 * only for a non-null value.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BasePixelLayout : PixelLayout, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BasePixelLayout, Theme> ThemeBinding => new BindableBinding<BasePixelLayout, Theme>(this, Binding.Property((BasePixelLayout r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        // Storing the value first means a hook or listener that reads Theme already sees the new
        // value.
        m_theme = value;
        OnPropertyChanged();

        if (m_theme != null)
          OnThemeChanged();
      }
    }

    /// <summary>
    /// Every read of these properties returns a new binding object.
    /// </summary>
    public BindableBinding<BasePixelLayout, bool> EnabledBinding => new BindableBinding<BasePixelLayout, bool>(this, Binding.Property((BasePixelLayout r) => r.Enabled));
    public BindableBinding<BasePixelLayout, bool> VisibleBinding => new BindableBinding<BasePixelLayout, bool>(this, Binding.Property((BasePixelLayout r) => r.Visible));

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// A null or empty name returns early without raising anything.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

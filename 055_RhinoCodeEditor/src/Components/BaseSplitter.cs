/*
 * Gives a splitter a bindable theme and Enabled and Visible bindings, and paints the splitter with
 * the theme's border colour. Setting Theme stores it and raises PropertyChanged. A non-null theme
 * then reaches OnThemeChanged, which sets the background.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseSplitter : Splitter, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseSplitter, Theme> ThemeBinding => new BindableBinding<BaseSplitter, Theme>(this, Binding.Property((BaseSplitter r) => r.Theme));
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

    public BindableBinding<BaseSplitter, bool> EnabledBinding => new BindableBinding<BaseSplitter, bool>(this, Binding.Property((BaseSplitter r) => r.Enabled));
    public BindableBinding<BaseSplitter, bool> VisibleBinding => new BindableBinding<BaseSplitter, bool>(this, Binding.Property((BaseSplitter r) => r.Visible));

    /// <summary>
    /// Reads Theme.BorderColor without a null check and relies on the setter calling it only for a
    /// non-null theme. An override that skips the base call leaves the background unset.
    /// </summary>
    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
      this.BackgroundColor = Theme.BorderColor;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

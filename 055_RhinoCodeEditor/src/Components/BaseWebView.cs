/*
 * Gives a WebView the shared Theme pattern. Assigning Theme stores it and tells PropertyChanged
 * subscribers using the name "Theme". If the value is not null, it also calls OnThemeChanged,
 * which is left empty here for subclasses to fill in.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Text;
using RhinoCodeEditor.UI;
using Control = Eto.Forms.Control;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseWebView : WebView, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseWebView, Theme> ThemeBinding => new BindableBinding<BaseWebView, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged("Theme");
        // Subscribers hear about null too; only the restyling hook is skipped for it.
        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseWebView, bool> EnabledBinding => new BindableBinding<BaseWebView, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseWebView, bool> VisibleBinding => new BindableBinding<BaseWebView, bool>(this, Binding.Property<bool>("Visible"));

    protected virtual void OnThemeChanged() { }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      // Guards the explicit-name and caller-name paths alike against an empty name.
      if (string.IsNullOrEmpty(memberName))
        return;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

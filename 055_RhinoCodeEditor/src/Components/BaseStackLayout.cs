/*
 * Wraps a StackLayout with a Theme property that bindings can follow. Setting it stores the value
 * and raises PropertyChanged named "Theme". For a non-null value it also calls the OnThemeChanged
 * hook, which does nothing here and is overridden by subclasses to restyle.
 */
using Rhino.Runtime.Code.Text;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Control = Eto.Forms.Control;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseStackLayout : StackLayout, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseStackLayout, Theme> ThemeBinding => new BindableBinding<BaseStackLayout, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged("Theme");
        // Null is still announced, but the hook is skipped, so overrides can read Theme without
        // checking for null.
        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseStackLayout, bool> EnabledBinding => new BindableBinding<BaseStackLayout, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseStackLayout, bool> VisibleBinding => new BindableBinding<BaseStackLayout, bool>(this, Binding.Property<bool>("Visible"));

    protected virtual void OnThemeChanged() { }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName))
        return;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

/*
 * Adds to a TableLayout a Theme property that bindings can track. An assignment stores the value
 * and raises PropertyChanged named "Theme", and only a non-null theme triggers OnThemeChanged, an
 * empty hook that subclasses override to apply colours.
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
  public abstract class BaseTableLayout : TableLayout, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseTableLayout, Theme> ThemeBinding => new BindableBinding<BaseTableLayout, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged("Theme");
        // Subscribers are told of the change before the hook restyles.
        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseTableLayout, bool> EnabledBinding => new BindableBinding<BaseTableLayout, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseTableLayout, bool> VisibleBinding => new BindableBinding<BaseTableLayout, bool>(this, Binding.Property<bool>("Visible"));

    protected virtual void OnThemeChanged() { }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      // A null or empty name returns early, so no event goes out without a property name.
      if (string.IsNullOrEmpty(memberName))
        return;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

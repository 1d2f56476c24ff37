/*
 * Adds a Theme to a TextBox that raises PropertyChanged on every assignment and calls
 * OnThemeChanged only for a non-null value. Bindings for Enabled, Visible, PlaceholderText and
 * Font let a view model drive those properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Control = Eto.Forms.Control;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseTextBox : TextBox, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseTextBox, Theme> ThemeBinding => new BindableBinding<BaseTextBox, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged("Theme");
        // Skipping null keeps overrides from dereferencing a missing theme.
        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseTextBox, bool> EnabledBinding => new BindableBinding<BaseTextBox, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseTextBox, bool> VisibleBinding => new BindableBinding<BaseTextBox, bool>(this, Binding.Property<bool>("Visible"));

    /// <summary>
    /// Each of these getters returns a new binding keyed by property name, so repeated reads give
    /// separate objects.
    /// </summary>
    public BindableBinding<BaseTextBox, string> PlaceholderTextBinding => new BindableBinding<BaseTextBox, string>(this, Binding.Property<string>("PlaceholderText"));
    public BindableBinding<BaseTextBox, Eto.Drawing.Font> FontBinding => new BindableBinding<BaseTextBox, Eto.Drawing.Font>(this, Binding.Property<Eto.Drawing.Font>("Font"));

    protected virtual void OnThemeChanged() { }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      // Without a name there is nothing to report, so the event is not raised.
      if (string.IsNullOrEmpty(memberName))
        return;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

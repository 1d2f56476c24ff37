/*
 * Gives a group box a theme that can be bound, plus bindings for Enabled, Visible and its Text.
 * The Theme setter saves the value and notifies listeners. For a non-null theme it also calls
 * OnThemeChanged and then repaints.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseGroupBox : GroupBox, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseGroupBox, Theme> ThemeBinding => new BindableBinding<BaseGroupBox, Theme>(this, Binding.Property((BaseGroupBox r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        // CallerMemberName supplies the name Theme here, so listeners see that property change. It
        // fires even when the new value is null or the same as before.
        OnPropertyChanged();

        if (m_theme != null)
        {
          OnThemeChanged();
          // The repaint comes after the hook so it shows the hook's changes.
          Invalidate();
        }
      }
    }

    public BindableBinding<BaseGroupBox, bool> EnabledBinding => new BindableBinding<BaseGroupBox, bool>(this, Binding.Property((BaseGroupBox r) => r.Enabled));
    public BindableBinding<BaseGroupBox, bool> VisibleBinding => new BindableBinding<BaseGroupBox, bool>(this, Binding.Property((BaseGroupBox r) => r.Visible));
    public BindableBinding<BaseGroupBox, string> TextBinding => new BindableBinding<BaseGroupBox, string>(this, Binding.Property((BaseGroupBox r) => r.Text));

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

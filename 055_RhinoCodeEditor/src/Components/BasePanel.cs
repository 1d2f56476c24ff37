/*
 * Adds a bindable theme to a panel, along with Enabled and Visible bindings. The Theme setter
 * keeps the value, raises PropertyChanged, and passes non-null themes to the OnThemeChanged hook;
 * it asks for no repaint.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BasePanel : Panel, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BasePanel, Theme> ThemeBinding => new BindableBinding<BasePanel, Theme>(this, Binding.Property((BasePanel r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        // Listeners are told even when the same theme is set again, since the setter does not
        // compare values.
        OnPropertyChanged();

        if (m_theme != null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BasePanel, bool> EnabledBinding => new BindableBinding<BasePanel, bool>(this, Binding.Property((BasePanel r) => r.Enabled));
    public BindableBinding<BasePanel, bool> VisibleBinding => new BindableBinding<BasePanel, bool>(this, Binding.Property((BasePanel r) => r.Visible));

    /// <summary>
    /// The base hook does nothing, so a subclass needs no base call.
    /// </summary>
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

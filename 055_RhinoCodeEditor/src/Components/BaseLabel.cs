/*
 * Gives a label a bindable theme and bindings for Enabled and Visible. Assigning Theme saves it
 * and tells PropertyChanged listeners. For any non-null value it then calls OnThemeChanged before
 * asking the label to repaint.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseLabel : Label, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseLabel, Theme> ThemeBinding => new BindableBinding<BaseLabel, Theme>(this, Binding.Property((BaseLabel r) => r.Theme));
    public Theme Theme
    {
      get { return m_theme; }
      set
      {
        m_theme = value;
        OnPropertyChanged();

        if (m_theme != null)
        {
          OnThemeChanged();
          Invalidate();
        }
      }
    }

    public BindableBinding<BaseLabel, bool> EnabledBinding => new BindableBinding<BaseLabel, bool>(this, Binding.Property((BaseLabel r) => r.Enabled));
    public BindableBinding<BaseLabel, bool> VisibleBinding => new BindableBinding<BaseLabel, bool>(this, Binding.Property((BaseLabel r) => r.Visible));

    /// <summary>
    /// In this class it is called only from the Theme setter, after a non-null check.
    /// </summary>
    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      // Returns without raising for a null or empty name; when called from a property setter, the
      // compiler fills in the property name.
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

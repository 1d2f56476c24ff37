/*
 * Wraps an image view with a bindable theme and bindings for Enabled and Visible. Setting Theme
 * stores it and raises PropertyChanged; only a non-null theme goes on to the OnThemeChanged hook
 * and a repaint.
 */
using Eto.Forms;
using RhinoCodeEditor.UI;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseImageView : ImageView, INotifyPropertyChanged
  {
    protected Theme m_theme;

    /// <summary>
    /// Every read returns a fresh binding.
    /// </summary>
    public BindableBinding<BaseImageView, Theme> ThemeBinding => new BindableBinding<BaseImageView, Theme>(this, Binding.Property((BaseImageView r) => r.Theme));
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

    public BindableBinding<BaseImageView, bool> EnabledBinding => new BindableBinding<BaseImageView, bool>(this, Binding.Property((BaseImageView r) => r.Enabled));
    public BindableBinding<BaseImageView, bool> VisibleBinding => new BindableBinding<BaseImageView, bool>(this, Binding.Property((BaseImageView r) => r.Visible));

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The name defaults to the calling member, so a call from the Theme setter reports Theme; a
    /// null or empty name raises nothing.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

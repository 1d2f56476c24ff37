using Eto.Forms;
#if WINDOWS
using Eto.Wpf;
using Eto.Wpf.Forms.Controls;
#endif
using RhinoCodeEditor.UI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
#if WINDOWS
using System.Windows;
#endif
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Base for themed grids that also draws a one-pixel border coloured from the theme.
  /// </summary>
  public abstract class BaseGridView : GridView, INotifyPropertyChanged
  {
    protected Theme m_theme;

    public BindableBinding<BaseGridView, System.Collections.Generic.IEnumerable<object>> DataStoreBinding => new BindableBinding<BaseGridView, System.Collections.Generic.IEnumerable<object>>(this, Binding.Property((BaseGridView r) => r.DataStore));
    public BindableBinding<BaseGridView, Theme> ThemeBinding => new BindableBinding<BaseGridView, Theme>(this, Binding.Property((BaseGridView r) => r.Theme));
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

    public BindableBinding<BaseGridView, bool> EnabledBinding => new BindableBinding<BaseGridView, bool>(this, Binding.Property((BaseGridView r) => r.Enabled));
    public BindableBinding<BaseGridView, bool> VisibleBinding => new BindableBinding<BaseGridView, bool>(this, Binding.Property((BaseGridView r) => r.Visible));

    protected virtual void OnThemeChanged()
    {
      // do stuff when theme gets changed
      SetBorder();
    }

    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      // The native grid may not exist before loading, so the border is applied once loading has
      // finished.
      SetBorder();
    }

    protected void SetBorder()
    {
      // When the native control is not an EtoDataGrid, nothing changes.
#if WINDOWS
      var n = this.ToNative(false);
      if (n is EtoDataGrid internalToolbar)
      {
        internalToolbar.BorderThickness = new Thickness(1.0);
        // With no theme or border colour, the system inactive border brush is used.
        internalToolbar.BorderBrush = m_theme?.BorderColor != null ? new System.Windows.Media.SolidColorBrush(m_theme.BorderColor.ToWpf()) : System.Windows.SystemColors.InactiveBorderBrush;
      }
#endif
    }

    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName)) return;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }
  }
}

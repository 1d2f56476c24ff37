/*
 * Gives a TabPage the same bindable Theme as the other base controls. Each assignment raises
 * PropertyChanged named "Theme", and a non-null theme runs the OnThemeChanged hook and then
 * repaints. Further bindings expose Enabled, Visible and the tab's Text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseTabPage : TabPage, INotifyPropertyChanged
  {
    protected Theme m_theme;

    /// <summary>
    /// A fresh binding is made on each read and finds the property by its string name, so that name
    /// must match Theme.
    /// </summary>
    public BindableBinding<BaseTabPage, Theme> ThemeBinding => new BindableBinding<BaseTabPage, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged("Theme");
        if (m_theme is not null)
        {
          OnThemeChanged();

          // Invalidate comes after the hook so the repaint uses whatever colours the override just
          // set.
          Invalidate();
        }
      }
    }

    public BindableBinding<BaseTabPage, bool> EnabledBinding => new BindableBinding<BaseTabPage, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseTabPage, bool> VisibleBinding => new BindableBinding<BaseTabPage, bool>(this, Binding.Property<bool>("Visible"));
    public BindableBinding<BaseTabPage, string> TextBinding => new BindableBinding<BaseTabPage, string>(this, Binding.Property<string>("Text"));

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

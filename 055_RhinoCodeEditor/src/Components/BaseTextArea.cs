/*
 * Makes a TextArea themable and bindable. Theme raises PropertyChanged and, when non-null, runs
 * OnThemeChanged, while separate bindings expose Font, Enabled, Visible and the selected text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.UI;
using Control = Eto.Forms.Control;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  public abstract class BaseTextArea : TextArea, INotifyPropertyChanged
  {
    protected Theme m_theme;

    /// <summary>
    /// Built from getter, setter and event delegates so bound targets refresh whenever
    /// SelectionChanged fires; the last delegate unhooks the handler when the binding is released.
    /// </summary>
    public BindableBinding<BaseTextArea, string> SelectedTextBinding => new BindableBinding<BaseTextArea, string>
      (
        this,
        c => c.SelectedText,
        (c, v) => c.SelectedText = v,
        (c, h) => c.SelectionChanged += h,
        (c, h) => c.SelectionChanged -= h
      );
    /// <summary>
    /// Font is found by name, so this binding depends on the base property being called Font.
    /// </summary>
    public BindableBinding<BaseTextArea, Eto.Drawing.Font> FontBinding => new BindableBinding<BaseTextArea, Eto.Drawing.Font>(this, Binding.Property<Eto.Drawing.Font>("Font"));
    public BindableBinding<BaseTextArea, Theme> ThemeBinding => new BindableBinding<BaseTextArea, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        m_theme = value;
        OnPropertyChanged("Theme");
        // A null theme notifies bindings but skips the hook.
        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    public BindableBinding<BaseTextArea, bool> EnabledBinding => new BindableBinding<BaseTextArea, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseTextArea, bool> VisibleBinding => new BindableBinding<BaseTextArea, bool>(this, Binding.Property<bool>("Visible"));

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

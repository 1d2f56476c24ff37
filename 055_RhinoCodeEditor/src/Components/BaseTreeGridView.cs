using System.ComponentModel;
using System.Runtime.CompilerServices;
#if WINDOWS
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
#endif
using Eto.Drawing;
using Eto.Forms;
#if WINDOWS
using Eto.Wpf.Forms;
#endif
using RhinoCodeEditor.UI;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Themed tree grid on the WPF backend; the native DataGrid is styled directly for thin scroll
  /// bars and transparent rows and cells.
  /// </summary>
  public abstract class BaseTreeGridView : TreeGridView, INotifyPropertyChanged
  {
    protected Theme m_theme;
#if WINDOWS
    /// <summary>
    /// Native WPF DataGrid behind this control, fetched once in the constructor.
    /// </summary>
    protected readonly DataGrid m_dg;
#endif

    public BindableBinding<BaseTreeGridView, Theme> ThemeBinding => new BindableBinding<BaseTreeGridView, Theme>(this, Binding.Property<Theme>("Theme"));
    public Theme Theme
    {
      get => m_theme;
      set
      {
        // Null is announced to bindings without restyling.
        m_theme = value;
        OnPropertyChanged("Theme");
        if (m_theme is not null)
          OnThemeChanged();
      }
    }

    /// <summary>
    /// Hides the base property under the same name and type, passing straight through to it.
    /// </summary>
    public new Eto.Drawing.Color BackgroundColor
    {
      get => base.BackgroundColor;
      set => base.BackgroundColor = value;
    }

    public BindableBinding<BaseTreeGridView, bool> EnabledBinding => new BindableBinding<BaseTreeGridView, bool>(this, Binding.Property<bool>("Enabled"));
    public BindableBinding<BaseTreeGridView, bool> VisibleBinding => new BindableBinding<BaseTreeGridView, bool>(this, Binding.Property<bool>("Visible"));
    public BindableBinding<BaseTreeGridView, ITreeGridStore<ITreeGridItem>> DataStoreBinding => new BindableBinding<BaseTreeGridView, ITreeGridStore<ITreeGridItem>>(this, Binding.Property<ITreeGridStore<ITreeGridItem>>("DataStore"));

    public BaseTreeGridView()
    {
      // Only works on the WPF platform, where the native control is a DataGrid; the cast throws
      // otherwise.
#if WINDOWS
      m_dg = (DataGrid)this.ToNative(false);
      UpdateScrollBarStyle();
      UpdateCellStyles();
#endif
    }

    /// <summary>
    /// Overrides should call base to keep the background transparent so the themed parent shows
    /// through.
    /// </summary>
    protected virtual void OnThemeChanged() => BackgroundColor = Eto.Drawing.Colors.Transparent;
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      if (string.IsNullOrEmpty(memberName))
        return;

      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }

#if WINDOWS
    protected void UpdateScrollBarStyle()
    {
      // Removed first because Add throws when the key is already in the dictionary.
      m_dg.Resources.Remove(SystemParameters.VerticalScrollBarWidthKey);
      // Vertical scroll bars in this grid become 5 device-independent pixels wide.
      m_dg.Resources.Add(SystemParameters.VerticalScrollBarWidthKey, 5.0);
    }

    private void UpdateCellStyles()
    {
      var brush = System.Windows.Media.Brushes.Transparent;
      // Based on the app-wide DataGridRow style so other setters are kept; with none found the
      // base is null and only these setters apply.
      var rowStyle = new Style(typeof(DataGridRow), System.Windows.Application.Current.TryFindResource(typeof(DataGridRow)) as Style);
      {
        rowStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
        rowStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, brush));
      }

      var cellStyle = new Style(typeof(DataGridCell), System.Windows.Application.Current.TryFindResource(typeof(DataGridCell)) as Style);
      {
        cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
        cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, brush));
      }


      // Styles are set once in the constructor and are not redone on theme change.
      m_dg.RowStyle = rowStyle;
      m_dg.CellStyle = cellStyle;
    }
#endif
  }
}

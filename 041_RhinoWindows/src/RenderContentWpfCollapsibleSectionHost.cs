using Rhino.Render;
using Rhino.UI.Controls;
using Rhino.UI.Controls.DataSource;
using System.ComponentModel;
using System.Windows;

namespace RhinoWindows
{
  /// <summary>
  ///  Base class for WPF collapsible sections that automatically provides support for a ContentSelection DataSource
  /// </summary>
  public abstract class RenderContentWpfCollapsibleSectionHost : WpfCollapsibleSectionHost
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="control"></param>
    /// <param name="notify"></param>
    public RenderContentWpfCollapsibleSectionHost(FrameworkElement control, INotifyPropertyChanged notify) : base(control, notify) 
    {
    }

    /// <summary>
    /// Implementations can get the selected data from this member
    /// </summary>
    public RenderContentCollection SelectedRenderContent { get { return ViewModel.GetData(ProviderIds.ContentSelection, false, false) as RenderContentCollection; } }
  }
}

using System;
using System.Windows.Forms;
using System.Windows.Interop;
using WControls = System.Windows.Controls;
using WMedia = System.Windows.Media;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// Represents a Windows Forms control that hosts a WPF element.
  /// </summary>
  public class WpfHost : Control
  {
    /// <summary>
    /// Initializes a new instance of the WpfHost class and
    /// hosts the specified framework element.
    /// </summary>
    /// <param name="frameworkElement"></param>
    public WpfHost(System.Windows.FrameworkElement frameworkElement, System.ComponentModel.INotifyPropertyChanged viewModel)
    {
      FrameworkElement = frameworkElement;
      ViewModel = viewModel;
    }

    #region Methods

    /// <summary>
    /// Performs the work of setting up the specified HwndSource for its HwndTarget.
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      System.Windows.FrameworkElement frameworkElement = FrameworkElement;
      if(frameworkElement == null)
        throw new NullReferenceException("FrameworkElement must return a value.");

      // The size is a starting value; the HwndSource below sizes itself to its content.
      HwndSourceParameters param = new HwndSourceParameters("WPF Host Container", Width, Height);
      // WS_CHILD | WS_VISIBLE
      param.WindowStyle = 0x50000000;
      param.SetPosition(0, 0);
      param.ParentWindow = Handle;
      param.HwndSourceHook = HookProc;

      m_hwnd_source = new HwndSource(param)
      {
        SizeToContent = System.Windows.SizeToContent.WidthAndHeight // In Xaml this would be equivalent to: AutoSize
      };

      if(ViewModel != null)
        frameworkElement.DataContext = ViewModel;

      m_hwnd_source.RootVisual = frameworkElement;

      // Width falls back from render size to actual width to the larger of Width and MinWidth,
      // because layout may not have run yet.
      double scaled_width = ScaleWpfValue(frameworkElement.RenderSize.Width, true, true);
      if (scaled_width < 1)
        scaled_width = ScaleWpfValue(frameworkElement.ActualWidth, true, true);
      if(scaled_width < 1)
        scaled_width = ScaleWpfValue(Math.Max(frameworkElement.Width, frameworkElement.MinWidth), true, true);

      double scaled_height = ScaleWpfValue(frameworkElement.RenderSize.Height, true, false);
      if (scaled_height < 1)
        scaled_height = ScaleWpfValue(frameworkElement.ActualHeight, true, false);
      if(scaled_height < 1)
        scaled_height = ScaleWpfValue(Math.Max(frameworkElement.Height, frameworkElement.MinHeight), true, false);

      // Vertical margins are outside the element's measured height, so they are added to the
      // control height.
      scaled_height += ScaleWpfValue(frameworkElement.Margin.Top + frameworkElement.Margin.Bottom, true, false);

      this.Width = (int)scaled_width;
      this.Height = (int)scaled_height;

      var composition_target = m_hwnd_source.CompositionTarget;
      if(composition_target != null)
      {
        var back_color = BackColor;
        composition_target.BackgroundColor = WMedia.Color.FromArgb(back_color.A, back_color.R, back_color.G, back_color.B);
      }
    }

    /// <summary>
    /// Performs the work of tearing down the specified HwndSource for its HwndTarget.
    /// </summary>
    /// <param name="disposing">true if the source is disposing.</param>
    protected override void Dispose(bool disposing)
    {
      // The source is disposed only on explicit disposal; during finalization it may already be
      // collected.
      base.Dispose(disposing);

      if(!disposing) return;
      if(m_hwnd_source == null) return;

      m_hwnd_source.Dispose();
      m_hwnd_source = null;
    }

    HwndSource m_hwnd_source;

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // Zero sizes while minimizing or laying out would give the element invalid dimensions.
      if(Width < 1 || Height < 1)
      {
        return;
      }

      if(FrameworkElement == null) return;

      if(m_hwnd_source == null)
      {
        return;
      }

      // Converts the client size back to WPF units; the right and vertical margins are taken off so
      // the element fits inside the control.
      FrameworkElement.Width = ScaleWpfValue(ClientRectangle.Width, false, true) - FrameworkElement.Margin.Right;
      FrameworkElement.Height = Math.Max(0, ScaleWpfValue(ClientRectangle.Height, false, false) - (FrameworkElement.Margin.Top + FrameworkElement.Margin.Bottom));
    }

    protected override void OnBackColorChanged(EventArgs e)
    {
      base.OnBackColorChanged(e);

      if(m_hwnd_source == null) return;
      var compositionTarget = m_hwnd_source.CompositionTarget;
      if(compositionTarget == null) return;
      compositionTarget.BackgroundColor = WMedia.Color.FromArgb(this.BackColor.A, this.BackColor.R, this.BackColor.G, this.BackColor.B);
    }

    double ScaleWpfValue(double value, bool toPixel, bool useXScale) => WpfElementHostBase.ScaleWpfValue(this, value, toPixel, useXScale);

    protected virtual IntPtr HookProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      switch (message)
      {
        case 0x0087/*WM_GETDLGCODE*/:
          // Keeps navigation and Enter keys in the WPF content instead of the containing dialog.
          handled = true;
          return new IntPtr(13);
      }

      return IntPtr.Zero;
    }

    #endregion

    #region Properties

    public System.Windows.FrameworkElement FrameworkElement { get; private set; }

    /// <summary>
    /// Gets or sets the view model used as the data context of the hosted element.
    /// </summary>
    public System.ComponentModel.INotifyPropertyChanged ViewModel
    {
      // The view model is not stored; it is read back from the element's data context.
      get { return FrameworkElement.DataContext as System.ComponentModel.INotifyPropertyChanged; }
      set
      {
        if(this.ViewModel == value)
          return;

        FrameworkElement.DataContext = value;
        Refresh();
      }
    }
    #endregion
  }
}

/*
 * Supplies a stacked dialog with window handles, icons, parenting, redraw and minimum sizes for
 * pages built with WinForms, WPF or Eto. The page overload of GetNativePageWindow takes the page's
 * PageControl and passes it to the control overload. That overload returns the handle directly for
 * WinForms windows. It wraps WPF and Eto controls in a host, returns the host through the out
 * parameter, and returns the host's handle. Each host mirrors its own visibility changes onto the
 * wrapped control. When null is not allowed, the icon methods fall back to an embedded plug-in
 * image.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Rhino.UI;
using RhinoWindows.Controls;
using ThemeZone = Rhino.UI.Theme.ThemeZone;

namespace RhinoWindows.Forms
{
  /// <summary>
  /// Provides an implementation of the IStackedDialogPageService interface.
  /// </summary>
  class StackedDialogPageService : IStackedDialogPageService
  {
    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

    /// <summary>
    /// Only a Bitmap yields an HICON, so other Image types and null give zero. With canBeNull false
    /// and no icon made, the embedded resource image is tried, and zero comes back only if that
    /// image also fails to load as a Bitmap.
    /// </summary>
    public IntPtr GetImageHandle(Image image, bool canBeNull)
    {
      IntPtr handle = (image is Bitmap) ? ((Bitmap)image).GetHicon() : IntPtr.Zero;
      if (canBeNull || handle != IntPtr.Zero)
      {
        return handle;
      }

      Bitmap fallback = DrawingUtilities.ImageFromResource("RhinoWindows.Resources.plug-in@3x.png", null) as Bitmap;

      return fallback != null ? fallback.GetHicon() : IntPtr.Zero;
    }

    /// <summary>
    /// A null icon with canBeNull false goes to the Image overload with null, which skips straight
    /// to the embedded fallback image.
    /// </summary>
    public IntPtr GetImageHandle(Icon icon, bool canBeNull)
    {
      IntPtr handle = (icon != null)  ?  icon.Handle  :  IntPtr.Zero;
      if (canBeNull || handle != IntPtr.Zero)
      {
        return handle;
      }
      return this.GetImageHandle((Image)null, false);
    }

    /// <summary>
    /// Returns false and does nothing when host is not an IWin32Window.
    /// </summary>
    public bool SetNativeParent(IntPtr hwndParent, object host)
    {
      IWin32Window parent = host as IWin32Window;
      if (parent != null)
      {
        SetParent(parent.Handle, hwndParent);
        return true;
      }
      return false;
    }
    public IntPtr NativeHandle(object host)
    {
      if (host == null)
      {
        return IntPtr.Zero;
      }

      var win32 = host as IWin32Window;
      if (win32 != null)
      {
        return win32.Handle;
      }

      return IntPtr.Zero;
    }
    /// <summary>
    /// Types are tried in this order: WinForms Control, IWin32Window, WPF FrameworkElement, Eto
    /// Control, so a WinForms Control is never wrapped. For the first two cases host stays null.
    /// Any other type throws.
    /// </summary>
    public IntPtr GetNativePageWindow(object nativeObject, bool isRhinoPanel, bool applyPanelStyles, out object host)
    {
      host = null;
      if (nativeObject == null)
        return IntPtr.Zero;

      var windowsControl = nativeObject as Control;
      if (windowsControl != null)
      {
        windowsControl.Font = Rhino.UI.Fonts.NormalFont;
        // Reading Handle on a WinForms Control creates its window if it does not exist yet.
        return windowsControl.Handle;
      }

      var win32 = nativeObject as IWin32Window;
      if (win32 != null)
      {
        return win32.Handle;
      }

      var wpf_control = nativeObject as System.Windows.FrameworkElement;
      if (wpf_control != null)
      {
        var wpfhost = new WpfElementHost(wpf_control, null);
        host = wpfhost;

        wpfhost.VisibleChanged += (sender, args) =>
        {
          // Hidden, not Collapsed, is used when the host hides. The comparison skips a set when
          // the value already matches.
          var wpf_val = wpfhost.Visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
          if(wpf_control.Visibility != wpf_val)
            wpf_control.Visibility = wpf_val;
        };

        return wpfhost.Handle;
      }

      var eto_control = nativeObject as Eto.Forms.Control;
      if (eto_control != null)
      {
        if (applyPanelStyles)
        {
          eto_control.UseRhinoStyle();
        }

        var etohost = new EtoElementHost(eto_control);

        //this allows us to get this back from the host
        etohost.HostObject = nativeObject;
        host = etohost;

        if (applyPanelStyles)
        {
          // The handler sits on a static event and is detached on the Eto control's UnLoad. It is
          // run once right away so the first background matches the current theme.
          EventHandler recolor_eto_control = (sender, args) =>
          {
            etohost.BackColor = ThemeSettings.Content.Background.ToSystemDrawing();
          };

          ThemeSettings.ThemeChanged += recolor_eto_control;
          eto_control.UnLoad += (sender, args) => ThemeSettings.ThemeChanged -= recolor_eto_control;

          recolor_eto_control(null, EventArgs.Empty);
        }

        etohost.VisibleChanged += (sender, args) => {
          // The IsDisposed check stops a later host visibility change from touching an Eto control
          // that has already been disposed.
          if(eto_control.IsDisposed == false && eto_control.Visible != etohost.Visible)
            eto_control.Visible = etohost.Visible;
        };

        return etohost.Handle;
      }

      throw new Exception("Page control must either implement IWin32Window or be derived from either System.Windows.FrameworkElement or Eto.Forms.Control");
    }

    public IntPtr GetNativePageWindow(object pageObject, bool isRhinoPanel, bool applyPanelStyles, out object nativeObject, out object host)
    {
      //see if it's a valid page
      var page = pageObject as StackedDialogPage;
      var objpage = pageObject as ObjectPropertiesPage;

      // StackedDialogPage is tried first, then ObjectPropertiesPage. If neither matches,
      // nativeObject is null and the call below returns zero with host null.
      nativeObject = page?.PageControl ?? objpage?.PageControl;

      var handle = this.GetNativePageWindow(nativeObject, isRhinoPanel, applyPanelStyles, out host);

      // For a WpfElementHostBase host, HostObject is set to the page object itself, so the page
      // can be recovered from the host.
      var control_host_base = host as WpfElementHostBase;
      if(control_host_base != null)
        control_host_base.HostObject = pageObject;

      return handle;
    }

    /// <summary>
    /// Types that match none of the three kinds, including null, are silently ignored.
    /// </summary>
    public void RedrawPageControl(object pageControl)
    {
      var win_control = pageControl as Control;
      if (win_control != null)
      {
        win_control.Refresh();
        return;
      }

      var wpf_control = pageControl as System.Windows.FrameworkElement;
      if (wpf_control != null)
      {
        RedrawFrameworkElement(wpf_control);
        return;
      }

      var eto_control = pageControl as Eto.Forms.Control;
      eto_control?.Invalidate();
    }

    private void RedrawFrameworkElement(System.Windows.UIElement element)
    {
      // UpdateLayout runs any pending layout now. InvalidateMeasure then marks the element for a
      // new measure pass.
      element?.UpdateLayout();
      element?.InvalidateMeasure();
    }

    /// <summary>
    /// An Eto Panel is checked before a WinForms Control. WPF's double MinWidth and MinHeight are
    /// narrowed to float. Any other type gives false with SizeF.Empty.
    /// </summary>
    public bool TryGetControlMinimumSize(object controlObject, out SizeF size)
    {
      var etoPanel = controlObject as Eto.Forms.Panel;
      if (etoPanel != null)
      {
        size = new SizeF(etoPanel.MinimumSize.Width, etoPanel.MinimumSize.Height);
        return true;
      }

      var winControl = controlObject as Control;
      if (winControl != null)
      {
        size = new SizeF(winControl.MinimumSize.Width, winControl.MinimumSize.Height);
        return true;
      }

      var wpfControl = controlObject as System.Windows.FrameworkElement;
      if (wpfControl != null)
      {
        size = new SizeF((float)wpfControl.MinWidth, (float)wpfControl.MinHeight);
        return true;
      }

      size = SizeF.Empty;
      return false;
    }
  }
}

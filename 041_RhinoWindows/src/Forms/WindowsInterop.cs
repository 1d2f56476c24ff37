/*
 * Turns loosely typed UI objects into an IWin32Window that WinForms calls can use as an owner or
 * parent. ObjectAsIWin32Window tries raw IntPtr handles, WinForms windows, Eto controls, stacked
 * dialog pages and finally WPF objects, in that order. ProxyHwnd holds a fixed handle.
 * ProxyParentWindow replaces a missing parent with the application's main window. ProxyWindow gets
 * a handle from a WPF element's HwndSource, or from the nearest Window among its logical parents.
 */
using System;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace RhinoWindows.Forms
{
  public static class WindowsInterop
  {
    public static System.Windows.Forms.IWin32Window ObjectAsIWin32Window(object value)
    {
      // An IntPtr, even IntPtr.Zero, and a page's Handle are wrapped without a zero check, unlike
      // the Eto and WPF paths.
      if (value is IntPtr)
        return new ProxyHwnd((IntPtr) value);

      var control = value as System.Windows.Forms.IWin32Window;
      if (control != null)
        return control;

      var etoControl = value as Eto.Forms.Control;
      if (etoControl != null)
      {
        var etoHandle = etoControl.NativeHandle;
        if (etoHandle != IntPtr.Zero)
        {
          return new ProxyHwnd(etoHandle);
        }
        return null;
      }

      var page = value as StackedDialogPage;
      if (page != null)
      {
        return new ProxyHwnd(page.Handle);
      }

      // This is the fallback for all other values, including null. For non-WPF values
      // ProxyWindow's handle is zero, so null is returned.
      var window = new ProxyWindow(value);
      if (window.Handle != IntPtr.Zero)
        return window;

      return null;
    }

    public class ProxyHwnd : System.Windows.Forms.IWin32Window
    {
      protected ProxyHwnd() { }

      public ProxyHwnd(IntPtr parent)
      {
        Handle = parent;
      }

      public IntPtr Handle { get; protected set; }
    }

    public class ProxyParentWindow : ProxyHwnd
    {
      public ProxyParentWindow(IntPtr parent)
      {
        Handle = parent == IntPtr.Zero ? RhinoApp.MainWindowHandle() : parent;
      }

      public ProxyParentWindow(System.Windows.Forms.IWin32Window parent)
      {
        // If the parent is null, the main window is used. If that is also null, the handle is
        // zero.
        var parentWindow = parent ?? RhinoWinApp.MainWindow;
        Handle = parentWindow?.Handle ?? IntPtr.Zero;
      }
    }

    private class ProxyWindow : System.Windows.Forms.IWin32Window
    {
      readonly System.Windows.Interop.WindowInteropHelper m_window_interop_helper;
      readonly IntPtr m_window_handle;

      public ProxyWindow(Object parent)
      {
        var parentControl = parent as System.Windows.Media.Visual;
        // Only an HwndSource carries a Win32 handle. An element not yet connected to a
        // presentation source gives null here.
        var hwnd_source = (parentControl == null ? null : System.Windows.PresentationSource.FromVisual(parentControl)) as System.Windows.Interop.HwndSource;
        if (hwnd_source != null)
        {
          m_window_handle = hwnd_source.Handle;
          return;
        }
        m_window_handle = IntPtr.Zero;
        var window = WindowFromObject(parent);
        if (window == null)
          return;

        // The helper's Handle is read each time the Handle property is used, not once here.
        m_window_interop_helper = new System.Windows.Interop.WindowInteropHelper(window);
      }

      System.Windows.Window WindowFromObject(object value)
      {
        var element = value as System.Windows.FrameworkElement;

        while (element != null)
        {
          var window = element as System.Windows.Window;
          if (window != null)
            return window;
          // The walk follows logical parents and stops at the first parent that is not a
          // FrameworkElement.
          element = element.Parent as System.Windows.FrameworkElement;
        }

        return null;
      }

      public IntPtr Handle
      {
        // The stored handle is used only when no helper was created. A helper whose window has no
        // handle yet still takes precedence and gives zero.
        get { return m_window_interop_helper?.Handle ?? m_window_handle; }
      }
    }
  }
}

/*
 * Implements the panel service that the shared UI layer uses on Windows. It decides which control
 * kinds may host a panel, tears down Eto, WinForms, WPF or raw Win32 panel hosts, wires F1 to a
 * help hook, and creates and drives dock bars. Every dock bar operation except creation looks the
 * bar up by id through DockBar.FromDictionary and returns false when no bar is registered under
 * that id. CreateDockBar builds a hidden TabPanelDockBar, floats or docks it, shows it only after
 * that, and reapplies any saved placement info. FactoryResetSettings deletes one registry subtree
 * found from the current scheme path.
 */
using System;
using Rhino.UI;
using System.Windows.Forms;
using Rhino.Runtime.InteropWrappers;
using System.Windows;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;
using RhinoWindows.Controls;
using Rhino.UI.Internal.TabPanels;
using Rhino.Runtime;
using Microsoft.Win32;
using WpfElementHost = RhinoWindows.Controls.WpfElementHost;
using DockBarCreateOptions = RhinoWindows.Controls.DockBarCreateOptions;

namespace RhinoWindows.Runtime
{
  /// <summary>
  /// Has no instance fields, so each new instance that ServiceLocator.GetService hands out behaves
  /// exactly like any other.
  /// </summary>
  class PanelsServices : IPanelsService
  {
    public bool SupportedType(Type type, out string exceptionMessage)
    {
      exceptionMessage = "panelType must implement IWin32Window or be derived from System.Windows.FrameworkElement or Eto.Forms.Controls";
      // The interface is matched by name only. IsSubclassOf excludes the type itself, so
      // FrameworkElement or Eto.Forms.Control passed directly returns false. The message is set on
      // every call, so a caller can report it whenever false comes back.
      return (type.GetInterface("IWin32Window") != null || type.IsSubclassOf(typeof(FrameworkElement)) || type.IsSubclassOf(typeof(Eto.Forms.Control)));
    }

    /// <summary>
    /// Teardown runs on the UI thread through Eto's Invoke. The branch is chosen by object kind: an
    /// Eto control comes first, then a WinForms control, then a live Win32 handle.
    /// disposeOfNativeObject is cleared whenever a branch has already disposed the native object,
    /// which keeps the last step from disposing it again.
    /// </summary>
    public void DestroyNativeWindow(object host, object nativeObject, bool disposeOfNativeObject)
    {
      // Only both-null returns early. With one null, each branch tries host first and then
      // nativeObject.
      if (host == null && nativeObject == null)
        return;
      Eto.Forms.Application.Instance.Invoke(() =>
      {
        try
        {
          var hostControl = host as Eto.Forms.Control ?? nativeObject as Eto.Forms.Control;
          if (hostControl != null)
          {
            if (hostControl.IsDisposed)
              return;
            // When the native object is just the WPF view of this Eto control, or is the control
            // itself, disposing the Eto control already covers it.
            if (Eto.Forms.WpfHelpers.ToNative(hostControl) == nativeObject)
              disposeOfNativeObject = false;
            if (hostControl == nativeObject)
              disposeOfNativeObject = false;
            hostControl.Dispose();
            // Eto can deal with disposing the control, but just in case it throws..
            if (host is Control winHost && !winHost.IsDisposed)
              winHost.Dispose();
          }
          else
          {
            var loadedWindowsControl = host as Control ?? nativeObject as Control;
            if (loadedWindowsControl != null)
            {
              // A WPF element hosted in WinForms can carry a disposable view model, which is
              // released before the host control is disposed.
              if (loadedWindowsControl is WpfElementHost windowsWpfElement && windowsWpfElement.ViewModel is IDisposable disposable)
                disposable.Dispose();

              loadedWindowsControl.Visible = false;
              // Turn into a top-level window so we don't keep leaving parent hanging around
              loadedWindowsControl.Parent = null;
              if (!loadedWindowsControl.IsDisposed)
                loadedWindowsControl.Dispose();
              if (loadedWindowsControl == nativeObject)
                disposeOfNativeObject = false;
            }
            else
            {
              // Neither object is a control. The handle is destroyed only if it still names a live
              // window; otherwise the host is disposed if it can be.
              if (nativeObject is IWin32Window win32 && RhinoWindows.Interop.UnsafeNativeMethods.IsWindow(win32.Handle))
              {
                RhinoWindows.Interop.UnsafeNativeMethods.DestroyWindow(win32.Handle);
              }
              else
              {
                if (host is IDisposable d)
                  d.Dispose();
              }
            }
          }
          // Skipped when nativeObject is the host, because the branches above already handled the
          // host. Exceptions inside the delegate are caught and dropped here.
          if (disposeOfNativeObject && nativeObject != host)
          {
            if (nativeObject is IDisposable d)
              d.Dispose();
          }
        }
        catch (Exception)
        {
        }
      });
    }

    /// <summary>
    /// Only the first matching kind gets a handler, checked in the order WinForms, then WPF, then
    /// Eto. The hook always receives the original nativeObject as sender. A null argument or any
    /// other type does nothing.
    /// </summary>
    public void SetF1Hook(object nativeObject, EventHandler hook)
    {
      if (nativeObject == null || hook == null)
      {
        return;
      }

      if (nativeObject is Control control)
      {
        control.KeyDown += (sender, args) =>
        {
          if (args.KeyCode == Keys.F1)
          {
            hook(nativeObject, EventArgs.Empty);
          }
        };
        return;
      }

      if (nativeObject is FrameworkElement framework)
      {
        framework.KeyDown += (sender, args) =>
        {
          if (args.Key == System.Windows.Input.Key.F1)
          {
            hook(nativeObject, EventArgs.Empty);
          }
        };
        return;
      }

      if (nativeObject is Eto.Forms.Control etoControl)
      {
        etoControl.KeyDown += (sender, args) =>
        {
          if (args.Key == Eto.Forms.Keys.F1)
          {
            hook(nativeObject, EventArgs.Empty);
          }
        };
        return;
      }
    }

    public bool CreateDockBar(object optionsObject)
    {
      bool rc = false;

      // Any other options type creates nothing and returns false. An empty Id throws.
      if (optionsObject is ControlBarCreateOptions options)
      {
        Guid id = options.Id;
        if (id == Guid.Empty)
        {
          throw new ArgumentNullException("Id");
        }
        TabPanelDockBar tabPanelDockBar = new TabPanelDockBar(options, id);
        // A non-empty docked size is stored for the orientation the bar starts in. Any other
        // location leaves Sizes unchanged.
        if (!options.DockedSize.IsEmpty)
        {
          switch (options.ControlLocation)
          {
            case ControlBarDockLocation.Right:
            case ControlBarDockLocation.Left:
            {
              tabPanelDockBar.Sizes.DockedRightOrLeft = options.DockedSize;
              break;
            }
            case ControlBarDockLocation.Bottom:
            case ControlBarDockLocation.Top:
            {
              tabPanelDockBar.Sizes.DockedTopOrButtom = options.DockedSize;
              break;
            }
          }
        }
        // The enums are cast across by numeric value, so the ControlBar and DockBar location and
        // style enums must keep matching values.
        DockBarCreateOptions dockBarCreateOptions = new DockBarCreateOptions()
        {
          Visible = options.Visible,
          FloatPoint = options.FloatPoint,
          DockLocation = (DockBarDockLocation)options.ControlLocation,
          DockStyle = (DockBarDockStyle)options.ControlStyle
        };

        // Saved placement overrides visibility, location and float point from options. A floating
        // bar gets the Floating location; otherwise the saved most-recent dock id is cast to a
        // location.
        if (options.PlacementInfo != null)
        {
          dockBarCreateOptions.Visible = options.PlacementInfo.Visible;
          dockBarCreateOptions.DockLocation = options.PlacementInfo.Floating ? DockBarDockLocation.Floating : (DockBarDockLocation)options.PlacementInfo.MruDockId;
          dockBarCreateOptions.FloatPoint = options.PlacementInfo.MruFloatPos;
        }

        // The bar is created hidden and placed first, then shown once at its final position if it
        // was meant to be visible.
        bool show_afterwards = dockBarCreateOptions.Visible;
        dockBarCreateOptions.Visible = false;
        rc = tabPanelDockBar.Create(dockBarCreateOptions);
        if (rc)
        {
          if (dockBarCreateOptions.DockLocation == DockBarDockLocation.Floating)
          {
            // Uses the saved float point when placement info exists, else options.FloatPoint. For
            // example, a point of (0,0) counts as empty and the bar floats at (100,100).
            System.Drawing.Point floatpos = options.PlacementInfo?.MruFloatPos ?? options.FloatPoint;
            if (floatpos.IsEmpty)
              floatpos = new System.Drawing.Point(100, 100);
            if (floatpos.X == 0 && floatpos.Y == 0)
            {
              System.Drawing.Rectangle workingArea = System.Windows.Forms.Screen.FromPoint(floatpos).WorkingArea;
              floatpos.X = workingArea.X + workingArea.Width / 2;
              floatpos.Y = workingArea.Y + workingArea.Height / 2;
            }
            DockBar.Float(tabPanelDockBar.Id, floatpos);
          }
          else
          {
            DockBar.Dock(tabPanelDockBar.Id, dockBarCreateOptions.DockLocation);
          }
          if (show_afterwards)
          {
            DockBar.Show(tabPanelDockBar.Id, true);
          }

          // With saved placement, the bar is resized to its current size and its docking is
          // toggled. The saved fields are then copied one by one into a DockBarInfo and applied
          // last.
          if (options.PlacementInfo != null)
          {
            DockBarInfo dockBarInfo = new DockBarInfo()
            {
              BarId = options.PlacementInfo.BarId,
              DockBar = options.PlacementInfo.DockBar,
              Docking = options.PlacementInfo.Docking,
              DpiRead = options.PlacementInfo.DpiRead,
              Floating = options.PlacementInfo.Floating,
              Horz = options.PlacementInfo.Horz,
              MruDockId = options.PlacementInfo.MruDockId,
              MruDockPos = options.PlacementInfo.MruDockPos,
              MruFloatPos = options.PlacementInfo.MruFloatPos,
              MruFloatStyle = options.PlacementInfo.MruFloatStyle,
              MruWidth = options.PlacementInfo.MruWidth,
              Position = options.PlacementInfo.Position,
              Visible = options.PlacementInfo.Visible
            };

            ResizeFloating(tabPanelDockBar.Id, tabPanelDockBar.Size);
            ToggleDocking(tabPanelDockBar.Id);
            tabPanelDockBar.SetBarInfo(dockBarInfo);
          }

        }
      }

      return rc;
    }

    // ReSharper disable once InconsistentNaming
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern IntPtr GetCapture();
    // ReSharper disable once InconsistentNaming
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool ReleaseCapture();

    /// <summary>
    /// If a window on this thread holds mouse capture, it releases it before the bar's own drag
    /// starts from the screen start point.
    /// </summary>
    public bool StartDraggingDockBar(Guid barId, Point mouseDownPoint, Point screenStartPoint)
    {
      DockBar dockBar = DockBar.FromDictionary(barId);
      if (dockBar == null)
        return false;
      if (GetCapture() != IntPtr.Zero)
        ReleaseCapture();
      dockBar.StartDrag(screenStartPoint);
      return true;
    }

    public bool ResizeFloating(Guid barId, Size size)
    {
      DockBar dockBar = DockBar.FromDictionary(barId);
      if (dockBar == null)
        return false;
      dockBar.ResizeFloating(size);
      return true;
    }

    public bool ToggleDocking(Guid barId)
    {
      DockBar dockBar = DockBar.FromDictionary(barId);
      if (dockBar == null)
        return false;
      dockBar.ToggleDocking();
      return true;
    }

    public bool ShowDockBar(Guid barId, bool show)
    {
      DockBar dockBar = DockBar.FromDictionary(barId);
      if (dockBar == null)
        return false;
      // Returns what Show or Hide reports. The other lookups return true as soon as the bar is
      // found.
      return show ? dockBar.Show() : dockBar.Hide();
    }

    public bool DockBarIdInUse(Guid barId)
    {
      return DockBar.FromDictionary(barId) != null;
    }

    public bool DockBarIsVisible(Guid barId)
    {
      DockBar dockBar = DockBar.FromDictionary(barId);
      return dockBar?.IsVisible ?? false;
    }

    public bool Float(Guid barId, System.Drawing.Point point)
    {
      DockBar target = DockBar.FromDictionary(barId);
      target?.Float(point);
      // True only means the bar was found, not that floating changed anything.
      return target != null;
    }


    public bool UnhookDeleteAndDestroyDockBar(Guid id)
    {
      return DockBar.UnhookDeleteAndDestroyDockBar(id);
    }

    /// <summary>
    /// Resets MSRHINO key.
    /// </summary>
    public void FactoryResetSettings()
    {
      try
      {
        string exec_keyname;
        using (var ss = new StringHolder())
        {
          // The native call writes the scheme registry path into the StringHolder. The holder is
          // disposed once the text is copied into a managed string.
          var p_string = ss.NonConstPointer();
          UnsafeNativeMethods.CRhinoApp_GetRhinoSchemeRegistryPath(true, p_string);
          exec_keyname = ss.ToString();
        }
        if (!string.IsNullOrEmpty(exec_keyname))
        {
          // Cuts the path before the last "scheme:" (any case) and also drops the separator before
          // it. For example, "Software\App\Scheme: Default" becomes "Software\App". A match at
          // index 0 leaves the path unchanged.
          var index = exec_keyname.LastIndexOf("scheme:", StringComparison.OrdinalIgnoreCase);
          if (index > 0)
            // note: this might not work for other scheme names (tweaker should all the registry work, it gets scheme)
            exec_keyname = exec_keyname.Substring(0, index - 1);
          // The rhiexec subtree is deleted only when it opens. Any registry error is reported and
          // swallowed.
          if (Registry.CurrentUser.OpenSubKey(exec_keyname + "\\Install\\rhiexec") != null)
            Registry.CurrentUser.DeleteSubKeyTree(exec_keyname + "\\Install\\rhiexec");
        }
      }
      catch (Exception ex)
      {
        HostUtils.ExceptionReport(ex);
      }
    }
  }
}

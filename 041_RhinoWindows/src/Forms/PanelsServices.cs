/*
 * Provides Rhino's panel services on Windows. It decides which types may act as panels, tears down
 * hosted native windows, and hooks the F1 key. The accepted panel types are IWin32Window
 * implementers, WPF FrameworkElement subclasses and Eto controls, and SetF1Hook handles the same
 * three families. Teardown runs through Application.Instance.Invoke.
 */
using System;
using System.Drawing;
using Rhino.PlugIns;
using System.Windows.Interop;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using Application = Eto.Forms.Application;
using RhinoWindows.Interop;
using Rhino.Display;
using Color = System.Drawing.Color;

namespace RhinoWindows.Forms
{
  /// <summary>
  /// Implementation of Rhino.UI.IPanelsService
  /// </summary>
  partial class PanelsServices : Rhino.UI.IPanelsService
  {
    public bool SupportedType(Type type, out string exceptionMessage)
    {
      // The message is set even when the type is supported, so callers should read it only when
      // the result is false.
      exceptionMessage = "panelType must implement IWin32Window or be derived from System.Windows.FrameworkElement or Eto.Forms.Controls";
      return (type.GetInterface("IWin32Window") != null
        || type.IsSubclassOf(typeof(System.Windows.FrameworkElement))
        || type.IsSubclassOf(typeof(Eto.Forms.Control)));
    }

    public void DestroyNativeWindow(object host, object nativeObject, bool disposeOfNativeObject)
    {
      if (null == host || null == nativeObject)
        return;

      // All window teardown runs inside the Eto application's Invoke call.
      Application.Instance.Invoke(() =>
      {
        // A WPF ElementHost host is hidden, detached from its parent and disposed. Otherwise, a
        // WinForms Control's window is destroyed only if its handle still names a live window.
        var elementHost = host as ElementHost;
        if (null != elementHost)
        {
          elementHost.Visible = false;
          elementHost.Parent = null;
          elementHost.Dispose();
        }
        else {
          var control = nativeObject as Control;
          if (null != control && RhinoWindows.Interop.UnsafeNativeMethods.IsWindow(control.Handle))
            RhinoWindows.Interop.UnsafeNativeMethods.DestroyWindow(control.Handle);
        }

        // Disposal follows either branch and applies only to objects that implement IDisposable.
        if (disposeOfNativeObject)
        {
          (nativeObject as IDisposable)?.Dispose();
        }
      });
    }

    public void SetF1Hook(object nativeObject, EventHandler hook)
    {
      if (null == nativeObject || null == hook)
        return;

      var control = nativeObject as Control;
      if (control != null)
      {
        // Each call adds a new handler, so hooking the same object twice makes one F1 press fire
        // the hook twice.
        control.KeyDown += (sender, args) =>
        {
          if (args.KeyCode == Keys.F1)
            hook(nativeObject, EventArgs.Empty);
        };
      }
      // The three type checks are independent, so an object matching more than one type gets a
      // handler for each.
      var uiElement = nativeObject as System.Windows.FrameworkElement;
      if (null != uiElement)
      {
        uiElement.KeyDown += (sender, args) =>
        {
          if (args.Key == System.Windows.Input.Key.F1)
            hook(nativeObject, EventArgs.Empty);
        };
      }
      var etoControl = nativeObject as Eto.Forms.Control;
      if (null != etoControl)
      {
        etoControl.KeyDown += (sender, args) =>
        {
          if (args.Key == Eto.Forms.Keys.F1)
            hook(nativeObject, EventArgs.Empty);
        };
      }
    }

    /// <summary>
    /// Does nothing; no panel settings are reset here.
    /// </summary>
    public void FactoryResetSettings()
    {
    }
  }
}

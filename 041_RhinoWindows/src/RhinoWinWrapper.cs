using System;
using System.Windows.Forms;
using Rhino;

namespace RhinoWindows
{
  class WinWrapper : IWin32Window
  {
    public WinWrapper(IntPtr handle)
    {
      Handle = handle;
    }
    public IntPtr Handle { get; private set; }
  }

  /// <summary>
  /// Allows legacy WinForms code to access the main window handle from the Rhino Application class
  /// </summary>
  public class RhinoWinApp
  {
    /// <summary>
    /// The wrapper is cached on the first nonzero handle and never refreshed. Until the handle
    /// exists, every read tries again and returns null.
    /// </summary>
    static WinWrapper g_mainwnd;//use RhinoWinApp
    /// <summary>
    /// IWin32Winodw wrapper around MainWindowHandle
    /// </summary>
    public static IWin32Window MainWindow
    {
      get
      {
        if (g_mainwnd == null)
        {
          IntPtr ptr = RhinoApp.MainWindowHandle();
          if (IntPtr.Zero != ptr)
            g_mainwnd = new WinWrapper(ptr);
        }
        return g_mainwnd;
      }
    }

  }
}

using System.Collections.Generic;

namespace RhinoWindows.Runtime
{
  /// <summary>
  /// Shows a dialog semi-modally: while it is up, the host's command line can still reach it and
  /// press its OK or Cancel. The dialog's window is registered from the time its handle exists
  /// (SetHandle) until it is gone (Done).
  /// </summary>
  public abstract class SemiModalHelper
  {
    static readonly HashSet<object> g_windows = new HashSet<object>();

    protected SemiModalHelper(object window)
    {
    }

    public abstract bool? ShowDialog(object parent);
    public abstract void OnOk();
    public abstract void OnCancel();
    public abstract bool IsVisible { get; }
    public abstract System.Windows.Forms.IWin32Window Win32Window { get; }

    /// <summary>Shows the dialog and returns its result.</summary>
    public bool? DoModal(object parent) => ShowDialog(parent);

    /// <summary>The dialog's window now has a handle: it is registered as semi-modal.</summary>
    public static void SetHandle(object window)
    {
      if (window != null)
        g_windows.Add(window);
    }

    /// <summary>The dialog's window is gone: it is no longer registered.</summary>
    public static void Done(object window)
    {
      if (window != null)
        g_windows.Remove(window);
    }
  }
}

using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Rhino.UI.Runtime;

namespace RhinoWindows.Runtime
{
  /// <summary>
  /// The Windows platform services the host asks for: Eto windows for native handles, and bringing
  /// this process to the front.
  /// </summary>
  class WinPlatformService : IPlatformServiceProvider, IPlatformServiceProviderExtension
  {
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool SetForegroundWindow(IntPtr hWnd);

    public Eto.Forms.Window GetEtoWindow(IntPtr windowHandle) => Eto.Forms.WpfHelpers.ToEtoWindow(windowHandle);

    public void BringCurrentProcessToForeground()
    {
      using (var process = Process.GetCurrentProcess())
        SetForegroundWindow(process.MainWindowHandle);
    }
  }
}

// Stand-in for part 020's register of native controllers (RhinoMac.Interop, not in the repository; compiled
// into RhinoMac): which view model and which view belong to a native view controller. It keeps the
// registrations; the native core that looks them up is not here.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace RhinoMac
{
  static class Interop
  {
    static readonly ConcurrentDictionary<IntPtr, INotifyPropertyChanged> g_window_controllers = new ConcurrentDictionary<IntPtr, INotifyPropertyChanged>();
    static readonly ConcurrentDictionary<IntPtr, View> g_view_controllers = new ConcurrentDictionary<IntPtr, View>();

    internal static void RegisterRhinoWindowController(IntPtr controller, INotifyPropertyChanged viewModel) => g_window_controllers[controller] = viewModel;
    internal static void RegisterRhinoViewController(IntPtr controller, View view) => g_view_controllers[controller] = view;
  }
}

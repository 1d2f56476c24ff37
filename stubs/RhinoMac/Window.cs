// Compile-only stand-in for part 020's nib windows (RhinoMac.Window, not in the repository; compiled into
// RhinoMac): an AppKit window made from a nib of a plug-in or of the application, bound to a view model
// (RhinoWindows.ViewModels.ViewModelBase), with the result of the dialog it shows. Nibs are loaded by the
// host's native core, which is not here: making or showing one throws PlatformNotSupportedException.
using System;
using System.ComponentModel;
using AppKit;

namespace RhinoMac
{
  [CLSCompliant(false)]
  public class Window : NSWindow
  {
    static PlatformNotSupportedException NoCore => new PlatformNotSupportedException("macOS only: the host's native core is not here.");

    public bool? DialogResult { get; set; }

    public static Window FromNib(string nib, INotifyPropertyChanged viewModel) => throw NoCore;
    public static Window FromApplicationNib(string nib, INotifyPropertyChanged viewModel) => throw NoCore;

    public void ShowModal() => throw NoCore;
    public void ShowDialog() => throw NoCore;
  }
}

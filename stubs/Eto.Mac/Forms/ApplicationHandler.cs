// Compile-only stand-in for Eto.Mac (Eto's macOS platform): Eto.Mac.Forms.ApplicationHandler, the handler of
// Eto's Application over NSApplication. Every member needs AppKit.
using System.Collections.Generic;
using AppKit;
using Eto.Forms;

namespace Eto.Mac.Forms
{
  public class ApplicationHandler : WidgetHandler<NSApplication, Application, Application.ICallback>, Application.IHandler
  {
    bool Application.IHandler.QuitIsSupported { get => throw MacOnly.Error; }
    Keys Application.IHandler.CommonModifier { get => throw MacOnly.Error; }
    Keys Application.IHandler.AlternateModifier { get => throw MacOnly.Error; }
    string Application.IHandler.BadgeLabel { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    bool Application.IHandler.IsActive { get => throw MacOnly.Error; }
    Theme Application.IHandler.Theme { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    void Application.IHandler.Attach(object context) => throw MacOnly.Error;
    /// <summary>
    /// Unlike Eto.Mac, where Run starts the NSApplication loop and Invoke runs an action on the
    /// main thread, each member here throws MacOnly.Error at once.
    /// </summary>
    void Application.IHandler.Run() => throw MacOnly.Error;
    void Application.IHandler.Quit() => throw MacOnly.Error;
    void Application.IHandler.Open(string url) => throw MacOnly.Error;
    void Application.IHandler.Invoke(Action action) => throw MacOnly.Error;
    void Application.IHandler.AsyncInvoke(Action action) => throw MacOnly.Error;
    void Application.IHandler.OnMainFormChanged() => throw MacOnly.Error;
    void Application.IHandler.Restart() => throw MacOnly.Error;
    void Application.IHandler.RunIteration() => throw MacOnly.Error;
  }
}

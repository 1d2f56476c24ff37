/*
 * Exposes the main Eto window of Rhino through an instance method.
 */
namespace TelteRa.Network
{
  class RhinoMainWindowHelper
  {
      public Eto.Forms.Window GetMainWindow()
      {
          return Rhino.UI.RhinoEtoApp.MainWindow;
      }
  }
}

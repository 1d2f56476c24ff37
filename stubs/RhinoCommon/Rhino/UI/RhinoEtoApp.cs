// Stand-in for the host SDK: Rhino.UI.RhinoEtoApp, the host's main window as an Eto window. The host
// example has no main window: these are null, and Eto dialogs shown with a null owner have none.
using Eto.Forms;

namespace Rhino.UI
{
  public static class RhinoEtoApp
  {
    public static Window MainWindow => null;
    public static Window MainWindowForOwner => MainWindow;
    public static Window MainWindowForDocument(RhinoDoc doc) => MainWindow;
  }
}

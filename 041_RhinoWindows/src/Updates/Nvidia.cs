/*
 * Shows the driver-update form modally over Rhino's main window, then stores in the args, under
 * "result", whether the user chose OK.
 */
using System.Windows.Forms;

namespace RhinoWindows.Updates
{
  static class Nvidia
  {
    public static void UpdateNvidiaDriverMessage(object sender, Rhino.Runtime.NamedParametersEventArgs args)
    {
      using (RhinoWindows.Forms.UpdateNvidiaDriverForm form = new Forms.UpdateNvidiaDriverForm())
      {
        bool rc = (form.ShowDialog(RhinoWinApp.MainWindow) == DialogResult.OK);
        args.Set("result", rc);
      }
    }
  }
}

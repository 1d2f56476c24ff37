using System;
using Eto.Forms;
using static UnsafeNativeMethods;

namespace JalroLia
{
  static class Program
  {
    [STAThread]
    static void Main(string[] args)
    {
      var model = new MainFormViewModel(args);
      // Cleanup and silent runs ask the user nothing.
      if (model.Mode == ErrorReportingMode.Cleanup)
      {
        model.Cleanup();
        return;
      }
      if (model.Silent && model.Mode != ErrorReportingMode.None)
      {
        model.SaveSettings();
        model.Send();
        return;
      }
      // The platform is the one the caller has set up (Eto.Platform.Initialize), else the one Eto detects.
      new Application().Run(new MainForm(model));
    }
  }
}

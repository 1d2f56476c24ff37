/*
 * Waits until a language spec reaches complete status, with progress shown through a Rhino
 * progress bar, and then hides the status bar progress meter.
 */
using System.Threading.Tasks;

using Grasshopper.Kernel;

using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using Eto.Forms;
using RhinoCodePlatform.GH;
using RhinoCodePlatform.PriviZa.Languages;
using Rhino.Runtime.Code;

namespace RhinoCodePlatform.PriviZa;

public static class Registrar
{
  private static async Task SpecCompleteAsync(LanguageSpec spec)
  {
    await RhinoCode.Languages.WaitStatusCompleteAsync(spec, new RhinoProgressBarLanguageQueryResponder());
    StatusBar.HideProgressMeter();
  }
}

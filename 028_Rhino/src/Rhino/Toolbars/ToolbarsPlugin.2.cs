using Rhino.PlugIns;
using Rhino.UI.Runtime;

// ReSharper disable once CheckNamespace
namespace Rhino.Toolbars
{
  public class ToolBarsPlugin : PlugIn
  {
    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      // Native callbacks are set only when the new toolbars are enabled, and loading continues
      // either way.
      if (Initialization.UseNewToolBars)
        global::Toolbars.Native.NamedCallbacks.SetNamedCallbacks();
      return base.OnLoad(ref errorMessage);
    }
  }
}

using Rhino.PlugIns;
using Rhino.UI.Runtime;

// ReSharper disable once CheckNamespace
namespace Rhino.Toolbars
{
  public class ToolBarsPlugin : PlugIn
  {
    public ToolBarsPlugin()
    {
      ThePlugIn = this;
    }

    /// <summary>The plug-in, as the assembly's forms attach to it.</summary>
    internal static ToolBarsPlugin ThePlugIn { get; private set; }

    protected override LoadReturnCode OnLoad(ref string errorMessage)
    {
      // The host's core gets the toolbar files' hooks (through them it has the files loaded).
      global::Toolbars.ToolBarHooks.SetHooks();
      // Native callbacks are set only when the new toolbars are enabled, and loading continues
      // either way.
      if (Initialization.UseNewToolBars)
        global::Toolbars.Native.NamedCallbacks.SetNamedCallbacks();
      return base.OnLoad(ref errorMessage);
    }
  }
}

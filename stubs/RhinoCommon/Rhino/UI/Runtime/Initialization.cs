// Stand-in for the host SDK: Rhino.UI.Runtime.Initialization, start-up switches of the host's UI,
// held in memory. The new toolbars are off until something turns them on.
namespace Rhino.UI.Runtime
{
  public static class Initialization
  {
    public static bool UseNewToolBars { get; set; }

    /// <summary>Called once the platform layer has published its services; the stand-in has nothing more to set up.</summary>
    public static void Initialize() { }
  }
}

// Stand-in for the host SDK: Rhino.PlugIns.PlugInLoadTime, when the host loads a plug-in.
namespace Rhino.PlugIns
{
  public enum PlugInLoadTime
  {
    AtStartup = 1,
    WhenNeeded = 2
  }
}

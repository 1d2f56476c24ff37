using Grasshopper2.Framework;

namespace CurveComponents
{
  /// <summary>
  /// Plugin object for loading/unloading of this plug-in.
  /// </summary>
  public sealed class CurveComponentsPluginInfo : Plugin
  {
  }
}

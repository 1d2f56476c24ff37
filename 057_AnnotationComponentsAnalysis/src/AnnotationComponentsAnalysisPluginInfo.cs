using Grasshopper2.Framework;

namespace AnnotationComponents
{
  /// <summary>
  /// Plugin object for loading/unloading of this plug-in.
  /// </summary>
  public sealed class AnnotationComponentsAnalysisPluginInfo : Plugin
  {
  }
}

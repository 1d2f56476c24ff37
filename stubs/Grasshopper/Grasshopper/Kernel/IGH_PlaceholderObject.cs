// Stand-in for the older node editor's SDK: an object standing in for one of a plug-in that is not loaded.
namespace Grasshopper.Kernel
{
  public interface IGH_PlaceholderObject
  {
    GH_PluginInfo PluginInfo { get; }
  }
}

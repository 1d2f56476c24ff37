// Stand-in for the older node editor's SDK: what a document knows of a plug-in it needs.
using System;

namespace Grasshopper.Kernel
{
  public class GH_PluginInfo
  {
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string Author { get; set; }
    public string Version { get; set; }
  }
}

// Stand-in for the older node editor's SDK: a document object that takes part in solutions.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  public interface IGH_ActiveObject : IGH_DocumentObject
  {
    bool Locked { get; set; }
    bool Hidden { get; set; }
    GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
    IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
    void ClearData();
    void CollectData();
    void ComputeData();
    void ExpireSolution(bool recompute);
  }
}

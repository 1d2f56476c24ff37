// Stand-in for the older node editor's SDK: an object that can live in a document.
using System;

namespace Grasshopper.Kernel
{
  public interface IGH_DocumentObject : GH_IO.GH_ISerializable
  {
    string Name { get; set; }
    string NickName { get; set; }
    string Description { get; set; }
    Guid InstanceGuid { get; }
    Guid ComponentGuid { get; }
    IGH_Attributes Attributes { get; }
    System.Drawing.Bitmap Icon_24x24 { get; }
    GH_Document OnPingDocument();
    void CreateAttributes();
    void NewInstanceGuid();
    void ExpireSolution(bool recompute);
  }
}

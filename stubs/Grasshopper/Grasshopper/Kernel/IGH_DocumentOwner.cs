// Stand-in for the older node editor's SDK: what owns a document (a cluster's parent document).
namespace Grasshopper.Kernel
{
  public interface IGH_DocumentOwner
  {
    GH_Document OwnerDocument();
  }
}

// Stand-in for the older node editor's SDK: the events a document raises for its objects (on while enabled).
namespace Grasshopper.Kernel
{
  public class GH_DocumentEventServer
  {
    public bool Enabled { get; set; } = true;
  }
}

// Stand-in for the older node editor's SDK: an assembly a script refers to, for the editor's completion.
namespace Grasshopper.GUI.Script
{
  public class GH_CustomReference
  {
  }
}

// Stand-in for the older node editor's SDK: a list of planar nodes.
using System.Collections.Generic;

namespace Grasshopper.Kernel.Geometry
{
  public class Node2List : List<Node2>
  {
  }
}

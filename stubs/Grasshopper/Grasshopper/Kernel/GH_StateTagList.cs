// Stand-in for the older node editor's SDK: the state tags a parameter shows.
using System.Collections.Generic;

namespace Grasshopper.Kernel
{
  public class GH_StateTagList : List<GH_StateTag>
  {
  }
}

// Stand-in for the older node editor's SDK: the editor's helper that adds and removes the parameters
// of a variable-parameter component; NameConstructor names new ones.
using Grasshopper.Kernel;

namespace Grasshopper.GUI
{
  public class GH_VariableParameterManager
  {
    public GH_StringPattern NameConstructor { get; set; }
  }
}

// Stand-in for the older node editor's SDK: a component whose definition runs in a context (its archive).
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public interface IGH_ContextualComponent
  {
    GH_Archive Archive { get; }
  }
}

// Stand-in for the older node editor's SDK: a document object with input and output parameters.
namespace Grasshopper.Kernel
{
  public interface IGH_Component : IGH_ActiveObject
  {
    GH_ComponentParamServer Params { get; }
  }
}

// Stand-in for the host SDK: Rhino.Runtime.IShrinkWrapService, the service a shrink-wrap plug-in hands
// the host through GetPlugInObject. The stand-in's Mesh.ShrinkWrap does not call it, so it declares no members.
namespace Rhino.Runtime
{
  public interface IShrinkWrapService
  {
  }
}

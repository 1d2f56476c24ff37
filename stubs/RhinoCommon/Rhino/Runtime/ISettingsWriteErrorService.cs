// Stand-in for the host SDK: Rhino.Runtime.ISettingsWriteErrorService, told by the host how writing its settings files went.
namespace Rhino.Runtime
{
  public interface ISettingsWriteErrorService
  {
  }
}

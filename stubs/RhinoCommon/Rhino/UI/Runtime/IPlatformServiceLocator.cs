// Stand-in for the host SDK: Rhino.UI.Runtime.IPlatformServiceLocator, where the host asks a platform layer for its services.
namespace Rhino.UI.Runtime
{
  public interface IPlatformServiceLocator
  {
    T GetService<T>() where T : class;
  }
}

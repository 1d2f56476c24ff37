// Stand-in for the host SDK: Rhino.Runtime.IPlatformServiceLocator, where the host asks a platform layer for its services.
namespace Rhino.Runtime
{
  public interface IPlatformServiceLocator
  {
    T GetService<T>() where T : class;
  }
}

// Stand-in for the host SDK: Rhino.UI.Runtime.IPlatformServiceProviderExtension, further services a platform layer gives the host.
namespace Rhino.UI.Runtime
{
  public interface IPlatformServiceProviderExtension
  {
  }
}

// Stand-in for the host SDK: Rhino.UI.Runtime.PlatformServiceProviderExtension, where a platform layer publishes its further services.
namespace Rhino.UI.Runtime
{
  public static class PlatformServiceProviderExtension
  {
    public static IPlatformServiceProviderExtension Service { get; set; }
  }
}

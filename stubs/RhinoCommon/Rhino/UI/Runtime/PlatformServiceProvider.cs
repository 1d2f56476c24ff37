// Stand-in for the host SDK: Rhino.UI.Runtime.PlatformServiceProvider, where a platform layer publishes
// its services. The host example publishes none, so Service is null unless a platform part sets it.
namespace Rhino.UI.Runtime
{
  public static class PlatformServiceProvider
  {
    public static IPlatformServiceProvider Service { get; set; }
  }
}

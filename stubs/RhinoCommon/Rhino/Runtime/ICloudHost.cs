// Stand-in for the host SDK: Rhino.Runtime.ICloudHost, a cloud host's entitlement check (a platform service).
namespace Rhino.Runtime
{
  public interface ICloudHost
  {
    bool IsEntitled { get; }
    void CheckEntitlement();
  }
}

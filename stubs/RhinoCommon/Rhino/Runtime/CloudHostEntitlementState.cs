// Stand-in for the host SDK: Rhino.Runtime.CloudHostEntitlementState, what a cloud host's entitlement check found.
namespace Rhino.Runtime
{
  public enum CloudHostEntitlementState
  {
    OpenSource,
    EntitledMarketplaceAmi,
    UnregisteredMarketplaceAmi,
  }
}

// Stand-in for the host SDK: Rhino.Runtime.CloudHostUtils, the host's cloud-marketplace entitlement.
// There is no cloud host here: the check finds nothing and nothing is entitled.
namespace Rhino.Runtime
{
  public static class CloudHostUtils
  {
    public static void CheckEntitlement() { }

    public static bool IsEntitled => false;
  }
}

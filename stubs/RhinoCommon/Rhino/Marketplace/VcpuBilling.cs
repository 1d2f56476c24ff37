// Stand-in for the host SDK: Rhino.Marketplace.VcpuBilling, the vCPU count usage is billed for. The
// stand-in knows no instance types: it bills the processors the process sees.
namespace Rhino.Marketplace
{
  public static class VcpuBilling
  {
    public static int Resolve(string instanceType, int processorCount) => processorCount;
  }
}

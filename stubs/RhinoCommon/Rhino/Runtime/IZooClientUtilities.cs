// Stand-in for the host SDK: Rhino.Runtime.IZooClientUtilities, the interface the licence client (ZooClient.dll) implements.
namespace Rhino.Runtime
{
  public interface IZooClientUtilities
  {
  }
}

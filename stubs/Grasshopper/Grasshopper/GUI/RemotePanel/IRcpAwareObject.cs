// Stand-in for the older node editor's SDK: an object that can publish itself to the remote control panel.
namespace Grasshopper.GUI.RemotePanel
{
  public interface IRcpAwareObject
  {
    IRcpItem PublishRcpItem();
  }
}

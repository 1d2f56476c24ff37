// Stand-in for the older node editor's SDK: an item shown on the remote control panel.
namespace Grasshopper.GUI.RemotePanel
{
  public interface IRcpItem
  {
  }
}

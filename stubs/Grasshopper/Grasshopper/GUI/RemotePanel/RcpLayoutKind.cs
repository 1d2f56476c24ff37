// Stand-in for the older node editor's SDK: which part of the remote control panel layout changed.
namespace Grasshopper.GUI.RemotePanel
{
  public enum RcpLayoutKind
  {
    Inputs,
  }
}

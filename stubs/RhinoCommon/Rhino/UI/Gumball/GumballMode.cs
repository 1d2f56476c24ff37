// Stand-in for the host SDK: Rhino.UI.Gumball.GumballMode, which part of the gumball is under the mouse.
namespace Rhino.UI.Gumball
{
  public enum GumballMode
  {
    None = 0
  }
}

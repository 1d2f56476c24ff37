// Stand-in for the host SDK: the gumball test on mouse events. No gumball is shown here, so the mouse
// is never over one.
namespace Rhino.UI.Gumball
{
  public static class GumballExtensions
  {
    public static GumballMode IsOverGumball(this MouseCallbackEventArgs args) => GumballMode.None;
  }
}

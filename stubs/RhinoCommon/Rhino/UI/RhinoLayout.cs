// Stand-in for the host SDK: Rhino.UI.RhinoLayout, the sizes the host's panels and dialogs are laid out with.
namespace Rhino.UI
{
  public static class RhinoLayout
  {
    public static int SplitterWidth => 5;
  }
}

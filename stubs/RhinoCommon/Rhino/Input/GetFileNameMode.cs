// Stand-in for the host SDK: Rhino.Input.GetFileNameMode, what kind of file a file prompt asks for.
namespace Rhino.Input
{
  public enum GetFileNameMode
  {
    OpenRhinoOnly = 2
  }
}

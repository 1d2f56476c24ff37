// Stand-in for the host SDK: Rhino.DocObjects.ActiveSpace, model space or page space.
namespace Rhino.DocObjects
{
  public enum ActiveSpace
  {
    ModelSpace = 1
  }
}

// Stand-in for the host SDK: Rhino.DocObjects.ObjectColorSource, where an object's display colour comes from.
namespace Rhino.DocObjects
{
  public enum ObjectColorSource
  {
    ColorFromLayer = 0,
    ColorFromObject = 1
  }
}

// Stand-in for the host SDK: Rhino.DocObjects.ObjectMode, whether an object is normal, hidden or locked.
namespace Rhino.DocObjects
{
  public enum ObjectMode
  {
    Normal = 0,
    Hidden = 1,
    Locked = 2
  }
}

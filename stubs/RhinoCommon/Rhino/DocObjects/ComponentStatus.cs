// Stand-in for the host SDK: Rhino.DocObjects.ComponentStatus, the hidden and locked states of a model component.
namespace Rhino.DocObjects
{
  public struct ComponentStatus
  {
    internal ComponentStatus(bool hidden, bool locked)
    {
      IsHidden = hidden;
      IsLocked = locked;
    }

    public bool IsHidden { get; }
    public bool IsLocked { get; }
  }
}

// Stand-in for the host SDK: Rhino.DocObjects.Custom.UserData, plug-in data attached to an object.
// Duplicating the owner makes a new instance of the same class and calls OnDuplicate, as the host does.
using System;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Rhino.DocObjects.Custom
{
  public abstract class UserData : IDisposable
  {
    protected UserData() { }

    public virtual string Description => "User Data";
    public virtual bool ShouldWrite => false;
    public Transform Transform { get; set; } = Transform.Identity;

    protected virtual void OnDuplicate(UserData source) { }
    protected virtual bool Write(BinaryArchiveWriter archive) => true;
    protected virtual bool Read(BinaryArchiveReader archive) => true;

    internal UserData DuplicateForCopy()
    {
      var copy = (UserData)Activator.CreateInstance(GetType(), true);
      copy.Transform = Transform;
      copy.OnDuplicate(this);
      return copy;
    }

    public void Dispose() { }
  }
}

// Stand-in for the host scripting core (Rhino.Runtime.Code): the base of an image kind that is read and written with its set.

namespace Rhino.Runtime.Code.Display;

public abstract class Image : ISerializable
{
  public abstract bool HasImage { get; }
  public abstract void Read(IReader reader);
  public abstract void Write(IWriter writer);
}

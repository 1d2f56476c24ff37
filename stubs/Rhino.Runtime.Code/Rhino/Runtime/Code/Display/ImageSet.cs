// Stand-in for the host scripting core (Rhino.Runtime.Code): a set of images (light and dark) that stands for a code.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Display;

public class ImageSet : ISerializable
{
  protected ImageSet() { }

  public ImageSet(ImageSet other) { }

  public virtual bool HasImage => false;

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }
}

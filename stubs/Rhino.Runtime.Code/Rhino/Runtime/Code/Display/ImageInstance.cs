// Stand-in for the host scripting core (Rhino.Runtime.Code): an image that wraps a platform image object (such as a System.Drawing.Bitmap).
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Display;

public class ImageInstance<T> : Image where T : class
{
  public ImageInstance(T instance) { Instance = instance; }
  public T Instance { get; }
  public override bool HasImage => Instance is not null;
  public override void Read(IReader reader) { }
  public override void Write(IWriter writer) { }
}

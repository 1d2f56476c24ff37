// Stand-in for the host scripting core (Rhino.Runtime.Code): a set of images (light and dark) that stands for a code.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Display;

public class ImageSet : ISerializable
{
  protected ImageSet() { }

  public ImageSet(ImageSet other) { }

  public virtual bool HasImage => false;

  /// <summary>The light and dark images (an Svg or a Bitmap, by the kind of set).</summary>
  public object Light => GetImage(dark: false);
  public object Dark => GetImage(dark: true);

  protected virtual object GetImage(bool dark) => null;

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }
}

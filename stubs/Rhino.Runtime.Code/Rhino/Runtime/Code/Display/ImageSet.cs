// Stand-in for the host scripting core (Rhino.Runtime.Code): a set of images (light and dark) that stands for a code.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Display;

public class ImageSet : ISerializable
{
  protected ImageSet() { }

  public ImageSet(ImageSet other) { }

  /// <summary>A set of the given light and dark images.</summary>
  public ImageSet(Image light, Image dark) { m_light = light; m_dark = dark; }
  readonly Image m_light, m_dark;

  /// <summary>A set without images.</summary>
  public static ImageSet Empty { get; } = new ImageSet();

  public virtual bool HasImage => m_light?.HasImage == true || m_dark?.HasImage == true;

  /// <summary>The light and dark images (an Svg or a Bitmap, by the kind of set).</summary>
  public object Light => GetImage(dark: false);
  public object Dark => GetImage(dark: true);

  protected virtual object GetImage(bool dark) => dark ? m_dark : m_light;

  public virtual void Read(IReader reader) { }
  public virtual void Write(IWriter writer) { }
}

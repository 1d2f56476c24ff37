// Stand-in for the host scripting core (Rhino.Runtime.Code): an image set of a light and a dark bitmap.
using Rhino.Runtime.Code.Serialization;

namespace Rhino.Runtime.Code.Display;

public class BitmapSet : ImageSet
{
  protected BitmapSet() { }

  public BitmapSet(Bitmap light, Bitmap dark)
  {
    Light = light;
    Dark = dark;
  }

  public Bitmap Light { get; private set; }
  public Bitmap Dark { get; private set; }

  public override bool HasImage => Light is not null || Dark is not null;
}
